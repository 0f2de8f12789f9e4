using System;
using Branevan.Controls;
using Branevan.Extensions;
using Branevan.Managers;
using Branevan.Notifications;

namespace Branevan
{
    /// <summary>
    /// Process-wide state shared by the windows and managers.
    /// </summary>
    public static class Global
    {
        public static MainWindow MainWindow { get; set; }

        public static Sidebar.Sidebar MainSidebar { get; set; }

        /// <summary>
        /// "" is the drive list. The start sets it to the home folder before the window opens.
        /// </summary>
        public static string CurrentPath { get; set; } = "";

        /// <summary>
        /// The global password for private files; null while none is set.
        /// </summary>
        public static string Password { get; private set; }

        public static Random Random { get; } = new Random();

        /// <summary>
        /// The main window's tray icon, so its icon and text follow the connection state.
        /// </summary>
        public static System.Windows.Forms.NotifyIcon TrayIcon
        {
            get { return MainWindow == null ? null : MainWindow.TrayBarIcon; }
        }

        public static TrayContextMenu TrayContextMenu { get; set; }

        public static NotificationWindow NotificationWindow { get; set; }

        /// <summary>
        /// Sets the password (null removes it), the key of the private files and the lock of the
        /// sidebar.
        /// </summary>
        public static void SetPassword(string password)
        {
            Password = password;
            AESManager.Instance.SetPassword(password);
            MainSidebar.SetLock(password == null);

            if (password == null)
                EventManager.Instance.PasswordReset();
            else
                EventManager.Instance.PasswordSet();
        }

        /// <summary>
        /// SHA-256 of the password's UTF-8 bytes; null for null, so that AESManager resets.
        /// </summary>
        public static byte[] HashPassword(string password)
        {
            return password == null ? null : password.GetSHA256();
        }
    }
}
