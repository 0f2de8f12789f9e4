/*
 * Wraps an AES provider in CBC mode with PKCS7 padding, building one encryptor and one decryptor
 * from the given key and IV at construction and reusing them for every Encrypt and Decrypt call
 * until Dispose releases them.
 */
using System;
using System.Security.Cryptography;

namespace Branevan.Utils
{
    internal class AES : IDisposable
    {
        private SymmetricAlgorithm AESProvider;
        private ICryptoTransform encryptor;
        private ICryptoTransform decryptor;

        public AES(byte[] key, byte[] IV, int keyLength)
        {
            AESProvider = new AesCryptoServiceProvider();
            AESProvider.KeySize = keyLength;
            // Key must be keyLength/8 bytes, e.g. 32 for 256, and the IV must be 16 bytes, or the
            // setters throw.
            AESProvider.Key = key;
            AESProvider.IV = IV;
            AESProvider.Mode = CipherMode.CBC;
            AESProvider.Padding = PaddingMode.PKCS7;

            //Create AES encryptor
            encryptor = AESProvider.CreateEncryptor();
            //Create AES decryptor
            decryptor = AESProvider.CreateDecryptor();
        }

        /// <summary>
        /// Each call handles a whole message: 20 bytes encrypt to 32, and 16 bytes also give 32
        /// because PKCS7 always adds padding.
        /// </summary>
        public byte[] Encrypt(byte[] data)
        {
            return encryptor.TransformFinalBlock(data, 0, data.Length);
        }
        public byte[] Decrypt(byte[] data)
        {
            return decryptor.TransformFinalBlock(data, 0, data.Length);
        }
        public void Dispose()
        {
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (encryptor != null)
                    encryptor.Dispose();
                if (decryptor != null)
                    decryptor.Dispose();
                if (AESProvider != null)
                    AESProvider.Dispose();
            }
        }
    }
}
