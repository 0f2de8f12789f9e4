using Branevan.Extensions;
using Branevan.Localization;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Branevan.Dialogs
{
    /// <summary>
    /// Asks for the global password of the private files.
    /// </summary>
    public partial class PasswordDialog : Window
    {
        private string password;

        private PasswordDialog()
        {
            InitializeComponent();
            MessageDialog.SetOwner(this);
            KeyDown += (s, e) => OkButton.HandleKeys(this, e, _okButton);
            _password.Focus();
        }

        /// <summary>
        /// The password typed, or null when the dialog was cancelled. An empty one is refused.
        /// </summary>
        public static new string Show()
        {
            var dialog = new PasswordDialog();
            dialog.ShowDialog();
            return dialog.password;
        }

        [Obfuscation(Feature = "renaming")]
        private void _okButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!DataChecks.CheckPassword(_password.Password))
            {
                MessageDialog.ShowError(this.FindString(LocalMessages.PasswordIsEmptyTitle), this.FindString(LocalMessages.PasswordIsEmpty));
                return;
            }

            password = _password.Password;
            Close();
        }

        [Obfuscation(Feature = "renaming")]
        private void Cancel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
