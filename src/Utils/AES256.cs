/*
 * Fixes the AES wrapper to 256-bit keys, so keys must be 32 bytes.
 */
namespace Branevan.Utils
{
    class AES256 : AES
    {
        public AES256(byte[] key, byte[] IV)
            : base(key, IV, 256)
        {

        }
    }
}
