using Branevan.Managers;
using System;
using System.Diagnostics;

namespace Branevan.Dialogs
{
    /// <summary>
    /// Sends the user to the service's page that resets the password.
    /// </summary>
    public static class ForgottenPasswordDialog
    {
        const string URL_RESET_PASSWORD = "http://photo-vendor.example/resources/password/?e={0}";

        /// <summary>
        /// Opens the reset page for that e-mail address in the browser.
        /// </summary>
        public static void Show(string username)
        {
            try
            {
                Process.Start(string.Format(URL_RESET_PASSWORD, Uri.EscapeDataString(username ?? "")));
            }
            catch (Exception ex)
            {
                EventManager.Instance.Error("Forgotten password", ex);
            }
        }
    }
}
