/*
 * Keeps one shared AES key and IV taken from a password, and wraps encryption and decryption
 * through the AES256 type so that any exception from it becomes the ERROR_HEADER bytes instead of
 * being thrown. SetPassword must run before the parameterless Encrypt and Decrypt and the
 * private-format methods, because each of those calls checkForPassword first. ResetPassword, or
 * passing a null password, clears that state again. The private format is plain ciphertext
 * prefixed with the eight ASCII bytes of FPRIVATE_HEADER, which insertHeader adds and deleteHeader
 * strips.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using Branevan.Models;
using Branevan.Utils;

namespace Branevan.Managers
{
    class AESManager
    {
        /// <summary>
        /// Each char is cast to one byte, so this header is 8 bytes long and ERROR_HEADER is 17.
        /// </summary>
        public static byte[] FPRIVATE_HEADER = "FPRIVATE".Select(r => (byte)r).ToArray();
        public static byte[] ERROR_HEADER = "CRYPTOGRAPHYERROR".Select(r => (byte)r).ToArray();
        /// <summary>
        /// Derived from FPRIVATE_HEADER so that insertHeader and deleteHeader always agree on the
        /// prefix size of 8.
        /// </summary>
        private static int HEADER_LENGTH { get { return FPRIVATE_HEADER.Length; } }

        private byte[] key;
        private byte[] IV;

        //SINGLETON IMPLEMENTATION
        private static AESManager _instance;
        public static AESManager Instance {
            get
            {
                if (_instance == null)
                {
                    _instance = new AESManager();
                }
                return _instance;
            }
            private set { _instance = value; }
        }
        private AESManager() { }
        public static AESManager GetAESManager() { return Instance; }

        public void SetPassword(string password)
        {
            SetPassword(Global.HashPassword(password));
        }
        /// <summary>
        /// The hashed password bytes become the key unchanged, and the IV is a copy of their first
        /// 16 bytes; an array shorter than 16 makes Array.Copy throw.
        /// </summary>
        public void SetPassword(byte[] password)
        {
            if (password == null){ ResetPassword(); return;}

            byte[] NewKey = password;
            byte[] NewIV = new byte[16];

            Array.Copy(NewKey, NewIV, NewIV.Length);

            key = NewKey;
            IV = NewIV;
        }
        public void ResetPassword()
        {
            key = null;
            IV = null;
        }

        /// <summary>
        /// Uses the stored key and IV; the three-argument overload does no password check and works
        /// with any key the caller passes.
        /// </summary>
        public byte[] Decrypt(byte[] data) { checkForPassword(); return Decrypt(data, key, IV); }

        public byte[] Decrypt(byte[] data, byte[] key, byte[] IV)
        {
            using (AES256 aes = new AES256(key, IV))
            {
                try
                {
                    return aes.Decrypt(data);
                }
                catch
                {
                    return ERROR_HEADER;
                }
            }
        }
        public byte[] DecryptBranevanPrivate(byte[] data)
        {
            checkForPassword();

            // Drops the first 8 bytes without comparing them to FPRIVATE_HEADER; input shorter
            // than 8 bytes gives a negative array size and throws before any decryption.
            byte[] NoHeaderData = deleteHeader(data);
            using (AES256 aes = new AES256(key, IV))
            {
                try
                {
                    return aes.Decrypt(NoHeaderData);
                }
                catch
                {
                    return ERROR_HEADER;
                }
            }
        }

        public byte[] Encrypt(byte[] data) { checkForPassword(); return Encrypt(data, key, IV); }
        public byte[] Encrypt(byte[] data, byte[] key, byte[] IV)
        {
            using (AES256 aes = new AES256(key, IV))
            {
                try
                {
                    return aes.Encrypt(data);
                }
                catch
                {
                    return ERROR_HEADER;
                }
            }
        }
        public byte[] EncryptBranevanPrivate(byte[] data)
        {
            checkForPassword();
            byte[] encrypted;
            using (AES256 aes = new AES256(key, IV))
            {
                try
                {
                    encrypted = aes.Encrypt(data);
                }
                catch
                {
                    // A failure still gets the prefix, so the result is 8 + 17 = 25 bytes:
                    // FPRIVATE followed by CRYPTOGRAPHYERROR.
                    encrypted = ERROR_HEADER;
                }
            }
            return insertHeader(encrypted);
        }
        
        private byte[] deleteHeader(byte[] data)
        {
            byte[] newData = new byte[data.Length - HEADER_LENGTH];
            Array.Copy(data, HEADER_LENGTH, newData, 0, newData.Length);
            return newData;
        }
        private byte[] insertHeader(byte[] data)
        {
            byte[] newData = new byte[data.Length + HEADER_LENGTH];
            Array.Copy(FPRIVATE_HEADER, 0, newData, 0, HEADER_LENGTH);
            Array.Copy(data, 0, newData, HEADER_LENGTH, data.Length);
            return newData;
        }
        private void checkForPassword()
        {
            // Only key is checked, because SetPassword and ResetPassword always set key and IV
            // together.
            if (key == null)
            {
                throw new NullReferenceException("You must first set password!");
            }
        }
    }
}
