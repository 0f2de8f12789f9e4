/*
 * Reads the first bytes of a file given by path, open stream or FileData path, and leaves a passed
 * stream rewound to its start.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Branevan.Utils
{
	public static class FileUtils
	{
		public static byte[] GetHeader(string filePath, long length) 
		{
			var r = File.OpenRead(filePath);
			// A length equal to the file size is allowed: a 100-byte file accepts 100 and rejects
			// 101.
			if (length < 0 || r.Length < length)
			{
				var fileLength = r.Length;
				r.Close();
				throw new ArgumentOutOfRangeException("length", "Should be greater than 0 and lower than filesize. Got " + length + " expected max " + fileLength);
			}

			var ret = GetHeader(r, length);
			r.Close();
			return ret;
		}

		public static byte[] GetHeader(FileStream fs, long length)
		{
			var hb = new byte[length];
			fs.Read(hb, 0, hb.Length);
			fs.Position = 0;
			return hb;
		}

		public static byte[] GetHeader(Branevan.Models.FileData data, long length)
		{
			return GetHeader(data.Path, length);
		}
	}
}
