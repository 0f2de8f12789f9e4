using System;
using System.Linq;

namespace Branevan.Utils
{
    public static class VideoUtils
    {
        private static readonly string[] VideoExtensions = { ".mp4", ".m4v", ".mov", ".avi", ".wmv", ".mkv", ".3gp", ".mpg", ".mpeg" };

        /// <summary>
        /// True for a path with a video extension.
        /// </summary>
        public static bool IsVideo(string path)
        {
            return VideoExtensions.Contains(System.IO.Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);
        }
    }
}
