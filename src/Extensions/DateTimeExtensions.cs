using System;
using System.Globalization;

namespace Branevan.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Formats the date in the named culture; "" is the invariant culture.
        /// </summary>
        public static string ToString(this DateTime value, string format, string cultureName)
        {
            return value.ToString(format, CultureInfo.GetCultureInfo(cultureName));
        }
    }
}
