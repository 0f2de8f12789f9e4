/*
 * Sorts a gallery file into picture, video or other from its path; the extension list is checked
 * first, so the video check only sees files it rejects.
 */
using System;
using System.Linq;
using Branevan.Utils;

namespace Branevan.Models
{
    /// <summary>
    /// A file of the gallery; its type follows the extension.
    /// </summary>
    public class FileData
    {
        private static readonly string[] PictureExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff", ".fjpg" };

        public string Path { get; private set; }
        public string Name { get; private set; }
        public FileType FileType { get; private set; }

        public FileData(string path)
        {
            Path = path;
            Name = System.IO.Path.GetFileName(path);

            // GetExtension keeps the leading dot, as the list does, and the ordinal ignore-case
            // match lets ".JPG" count too.
            if (PictureExtensions.Contains(System.IO.Path.GetExtension(path), StringComparer.OrdinalIgnoreCase))
                FileType = FileType.PICTURE;
            else if (VideoUtils.IsVideo(path))
                FileType = FileType.VIDEO;
            else
                FileType = FileType.OTHER;
        }
    }
}
