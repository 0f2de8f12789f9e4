/*
 * Tests private files: a picture is encrypted with AESManager under a password into an .fjpg file,
 * then decrypted and saved under the extension recognised from its bytes. AESManager.Instance
 * holds one shared password. Encrypt sets that password before encrypting, and the wrong-password
 * test replaces it. Dispose puts Global.Password back after each test. ImageUtils tells pictures
 * and private files apart by their content rather than by name.
 */
using System;
using System.IO;
using System.Text;
using Branevan.Managers;
using Branevan.Models;
using Branevan.Utils;
using Xunit;

namespace Branevan.Tests
{
    /// <summary>
    /// Private files as the encryption and decryption dialogs' workers make and read them.
    /// </summary>
    public class PrivateFilesTests : IDisposable
    {
        /// <summary>
        /// PNG bytes kept as base64, so the tests can write a real picture without a file on disk.
        /// </summary>
        private static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        private readonly string folder = TestEnvironment.NewFolder();

        public void Dispose()
        {
            // The dialogs give the shared key back to the global password (none here).
            AESManager.Instance.SetPassword(Global.Password);
        }

        private string Encrypt(string password)
        {
            AESManager.Instance.SetPassword(password);
            // The name is taken from the free names in the test folder, so a second encryption
            // into one folder would not overwrite the first.
            string path = FileManager.Instance.FindNextAvaiableFileName("photo.fjpg", folder);
            File.WriteAllBytes(path, AESManager.Instance.EncryptBranevanPrivate(Png));
            return path;
        }

        [Fact]
        public void APictureEncryptedAndDecryptedWithItsPasswordComesBack()
        {
            string encrypted = Encrypt("secret");
            Assert.True(ImageUtils.IsFjpg(encrypted));
            // FileData counts an encrypted private file as a picture.
            Assert.Equal(FileType.PICTURE, new FileData(encrypted).FileType);

            byte[] plain = AESManager.Instance.DecryptBranevanPrivate(File.ReadAllBytes(encrypted));
            // The extension comes from the decrypted bytes, so the restored file is named
            // photo.png although it was stored as photo.fjpg.
            string extension = ImageUtils.GetExtension(plain);
            string decrypted = FileManager.Instance.FindNextAvaiableFileName("photo." + extension, folder);
            File.WriteAllBytes(decrypted, plain);

            Assert.Equal(Path.Combine(folder, "photo.png"), decrypted);
            Assert.Equal(Png, File.ReadAllBytes(decrypted));
        }

        [Fact]
        public void AWrongPasswordGivesNoExtensionSoTheFileIsSkipped()
        {
            string encrypted = Encrypt("secret");
            // The password changes after encrypting, so decryption runs with a key that doesn't
            // match.
            AESManager.Instance.SetPassword("wrong");

            byte[] plain = AESManager.Instance.DecryptBranevanPrivate(File.ReadAllBytes(encrypted));

            // Decrypting with the wrong key doesn't throw here; its output just isn't recognised
            // as a picture, and the empty extension marks the file to be skipped.
            Assert.Equal("", ImageUtils.GetExtension(plain));
            Assert.False(ImageUtils.IsPicture(plain));
        }

        [Fact]
        public void PictureAndPrivateFileAreToldByTheirBytes()
        {
            string png = Path.Combine(folder, "a.png"), text = Path.Combine(folder, "b.fjpg"), empty = Path.Combine(folder, "c.fjpg");
            File.WriteAllBytes(png, Png);
            File.WriteAllText(text, "just some text");
            // An empty file checks that IsFjpg answers false when there are no bytes to read.
            File.WriteAllBytes(empty, new byte[0]);

            Assert.True(ImageUtils.IsPicture(Png));
            Assert.False(ImageUtils.IsPicture(Encoding.ASCII.GetBytes("just some text")));
            // Neither a real PNG nor plain text under the .fjpg extension counts as fjpg, so the
            // extension alone doesn't decide.
            Assert.False(ImageUtils.IsFjpg(png));
            Assert.False(ImageUtils.IsFjpg(text));
            Assert.False(ImageUtils.IsFjpg(empty));
        }
    }
}
