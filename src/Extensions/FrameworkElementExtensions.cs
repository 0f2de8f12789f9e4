using System.Windows;

namespace Branevan.Extensions
{
    public static class FrameworkElementExtensions
    {
        /// <summary>
        /// The string resource of the key, looked up from the element up to the application.
        /// </summary>
        public static string FindString(this FrameworkElement element, string key)
        {
            return (string)element.FindResource(key);
        }
    }
}
