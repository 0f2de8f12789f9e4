using Branevan.Extensions;
using Branevan.Localization;
using Branevan.Managers;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Branevan.Dialogs
{
    /// <summary>
    /// Asks for the e-mail and password of an account; for a new account (SignUpDialog) the
    /// password a second time. The data is checked before it is returned.
    /// </summary>
    public partial class SignInDialog : Window
    {
        private readonly bool signUp;
        private readonly UserCredentials data = new UserCredentials { Result = ResultType.CANCEL };

        internal SignInDialog(bool signUp, string username, string password)
        {
            InitializeComponent();
            MessageDialog.SetOwner(this);
            KeyDown += (s, e) => OkButton.HandleKeys(this, e, _okButton);

            this.signUp = signUp;
            if (signUp)
            {
                Title = _title.Text = this.FindString(LocalMessages.CreateAnAccount);
                _confirmPanel.Visibility = Visibility.Visible;
                _confirmPassword.Password = password;
            }

            _email.Text = username;
            _password.Password = password;
            _rememberMe.IsChecked = UserSettingsManager.Instance.RememberMe;

            if (username == "")
                _email.Focus();
            else
                _password.Focus();
        }

        /// <summary>
        /// Shows the dialog; Result is OK with the checked data, or CANCEL when it was closed.
        /// </summary>
        internal UserCredentials Ask()
        {
            ShowDialog();
            return data;
        }

        /// <summary>
        /// The e-mail starts as the one last signed in.
        /// </summary>
        public static UserCredentials GetSignInData()
        {
            return new SignInDialog(false, UserSettingsManager.Instance.Username, "").Ask();
        }

        /// <summary>
        /// A bad e-mail, an empty password or (signing up) an unconfirmed one is refused. The
        /// e-mail is taken in lower case, as the settings keep it, so the password hash made of it
        /// does not depend on how it was typed.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        private void _okButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            string username = _email.Text.Trim().ToLower();

            if (!DataChecks.CheckEmail(username))
            {
                MessageDialog.ShowError(this.FindString(LocalMessages.WrongEmailTitle), this.FindString(LocalMessages.WrongEmail));
                return;
            }

            if (!DataChecks.CheckPassword(_password.Password))
            {
                MessageDialog.ShowError(this.FindString(LocalMessages.PasswordIsEmptyTitle), this.FindString(LocalMessages.PasswordIsEmpty));
                return;
            }

            if (signUp && !DataChecks.CheckPassword(_password.Password, _confirmPassword.Password))
            {
                MessageDialog.ShowError(this.FindString(LocalMessages.PasswordsDoNotMatchTitle), this.FindString(LocalMessages.PasswordsDoNotMatch));
                return;
            }

            data.Username = username;
            data.Password = _password.Password;
            data.RememberMe = _rememberMe.IsChecked == true;
            data.Result = ResultType.OK;
            Close();
        }

        [Obfuscation(Feature = "renaming")]
        private void Cancel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
