/*
 * String helpers: null becomes empty, a loose e-mail check, a string.Format shorthand, exact date
 * parsing with a fallback, and SHA-256 of UTF-8 text as raw bytes or hex. ToSHA256 builds on
 * GetSHA256, which Global.HashPassword uses for the password.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Branevan.Extensions
{
    public static class StringExtensions
    {
        private static readonly Regex EmailFormat = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static string EmptyIfNull(this string value)
        {
            return value ?? "";
        }

        public static bool IsEmailFormat(this string value)
        {
            // A null value gives false instead of reaching IsMatch, which throws on null.
            return value != null && EmailFormat.IsMatch(value);
        }

        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// Gives defaultValue when the text is missing or not in the format.
        /// </summary>
        public static DateTime ParseExactOrDefault(this string value, string format, IFormatProvider provider, DateTime defaultValue)
        {
            DateTime result;
            // DateTimeStyles.None allows no surrounding whitespace, so padded text falls back to
            // the default, as does null.
            if (DateTime.TryParseExact(value, format, provider, DateTimeStyles.None, out result))
                return result;

            return defaultValue;
        }

        /// <summary>
        /// SHA-256 of the text's UTF-8 bytes.
        /// </summary>
        public static byte[] GetSHA256(this string value)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(value));
            }
        }

        /// <summary>
        /// SHA-256 of the text as 64 lowercase hex digits.
        /// </summary>
        public static string ToSHA256(this string value)
        {
            // "x2" writes each byte as two lowercase digits, so byte 10 gives "0a" and the 32 hash
            // bytes give 64 characters.
            return string.Concat(value.GetSHA256().Select(b => b.ToString("x2")));
        }
    }
}
