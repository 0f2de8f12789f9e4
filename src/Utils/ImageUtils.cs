using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using Branevan.Managers;

namespace Branevan.Utils
{
    public static class ImageUtils
    {
        /// <summary>
        /// Leading bytes of each picture format and the extension it is saved with.
        /// </summary>
        private static readonly Tuple<byte[], string>[] Signatures =
        {
            Tuple.Create(new byte[] { 0xFF, 0xD8, 0xFF }, "jpg"),
            Tuple.Create(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, "png"),
            Tuple.Create(new byte[] { 0x47, 0x49, 0x46, 0x38 }, "gif"),
            Tuple.Create(new byte[] { 0x42, 0x4D }, "bmp"),
            Tuple.Create(new byte[] { 0x49, 0x49, 0x2A, 0x00 }, "tif"),
            Tuple.Create(new byte[] { 0x4D, 0x4D, 0x00, 0x2A }, "tif")
        };

        /// <summary>
        /// True when the file starts with the private-file header ("FPRIVATE").
        /// </summary>
        public static bool IsFjpg(string path)
        {
            byte[] header = AESManager.FPRIVATE_HEADER;
            return File.Exists(path) && new FileInfo(path).Length >= header.Length
                && FileUtils.GetHeader(path, header.Length).SequenceEqual(header);
        }

        /// <summary>
        /// True when the bytes start like a picture; decrypted bytes of a wrong password give false.
        /// </summary>
        public static bool IsPicture(byte[] data)
        {
            return GetExtension(data) != "";
        }

        /// <summary>
        /// The extension (without dot) of the picture format the bytes start with, or "" for
        /// bytes that are no picture.
        /// </summary>
        public static string GetExtension(byte[] data)
        {
            var match = Signatures.FirstOrDefault(s => data != null && data.Length >= s.Item1.Length && data.Take(s.Item1.Length).SequenceEqual(s.Item1));
            return match == null ? "" : match.Item2;
        }

        /// <summary>
        /// Decodes the bytes at full size; the bitmap is frozen so any thread may use it.
        /// </summary>
        public static BitmapImage GetBitmapImage(byte[] data)
        {
            return GetBitmapImage(data, 0, 0);
        }

        /// <summary>
        /// Decodes the bytes; a width or height of 0 keeps the picture's own.
        /// </summary>
        public static BitmapImage GetBitmapImage(byte[] data, int width, int height)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                return decode(image => image.StreamSource = stream, width, height);
            }
        }

        public static BitmapImage GetBitmapImage(string path)
        {
            return GetBitmapImage(path, 0, 0);
        }

        /// <summary>
        /// Decodes the file; a width or height of 0 keeps the picture's own. The file is read at
        /// once and not held open.
        /// </summary>
        public static BitmapImage GetBitmapImage(string path, int width, int height)
        {
            return decode(image => image.UriSource = new Uri(path), width, height);
        }

        private static BitmapImage decode(Action<BitmapImage> setSource, int width, int height)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            setSource(image);
            image.DecodePixelWidth = width;
            image.DecodePixelHeight = height;
            image.CacheOption = BitmapCacheOption.OnLoad;
            // A file rewritten under the same path (a device wallpaper) is read again.
            image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}
