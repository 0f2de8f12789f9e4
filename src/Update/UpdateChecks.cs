/*
 * Verifies an update package whose last 256 bytes are an RSA signature over all bytes before them,
 * using a SHA-1 digest and a public key read as XML from public.RSA under
 * UpdateControl.INSTALL_LOCATION.
 */
using System.IO;
using System.Security.Cryptography;
using Branevan.Models;

namespace Branevan.Update
{
    static class UpdateChecks
    {
        private const int SIGNATURE_SIZE = 256;
        private const string PUBLIC_RSA_KEY_FILE = "public.RSA";

        public static bool CheckSignature(byte[] data)
        {
            // For a 1000-byte package, bytes 0–743 are the signed payload and bytes 744–999 the
            // signature; 256 bytes is the signature size of a 2048-bit key.
            byte[] dataPart = new byte[data.Length - SIGNATURE_SIZE];
            byte[] signature = new byte[SIGNATURE_SIZE];
            System.Array.Copy(data, dataPart, dataPart.Length);
            System.Array.Copy(data, dataPart.Length, signature, 0, signature.Length);

            bool resultSig = false;

            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                try
                {
                    rsa.FromXmlString(System.IO.File.ReadAllText(System.IO.Path.Combine(Update.UpdateControl.INSTALL_LOCATION, PUBLIC_RSA_KEY_FILE)));
                    if (rsa.VerifyData(dataPart, new SHA1CryptoServiceProvider(), signature))
                    {
                        resultSig = true;
                    }
                }
                finally
                {
                    // Stops the provider from storing the loaded key in the key container when it
                    // is disposed.
                    rsa.PersistKeyInCsp = false;
                }
            }
            return resultSig;
        }
    }
}
