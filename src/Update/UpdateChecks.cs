using System.IO;
using System.Security.Cryptography;
using Branevan.Models;

namespace Branevan.Update
{
    static class UpdateChecks
    {
        private const int HASH_SIZE = 256;
        private const string PUBLIC_RSA_KEY_FILE = "public.RSA";

        public static bool CheckSignature(byte[] data)
        {
            byte[] dataPart = new byte[data.Length - HASH_SIZE];
            byte[] hashPart = new byte[HASH_SIZE];
            System.Array.Copy(data, dataPart, dataPart.Length);
            System.Array.Copy(data, dataPart.Length, hashPart, 0, hashPart.Length);

            bool resultSig = false;

            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                try
                {
                    rsa.FromXmlString(System.IO.File.ReadAllText(System.IO.Path.Combine(Update.UpdateControl.INSTALL_LOCATION, PUBLIC_RSA_KEY_FILE)));
                    if (rsa.VerifyData(dataPart, new SHA1CryptoServiceProvider(), hashPart))
                    {
                        resultSig = true;
                    }
                }
                finally
                {
                    rsa.PersistKeyInCsp = false;
                }
            }
            return resultSig;
        }
    }
}
