namespace Branevan.Dialogs
{
    /// <summary>
    /// The sign-in dialog for a new account: the password is asked twice.
    /// </summary>
    public static class SignUpDialog
    {
        public static UserCredentials GetSignUpData()
        {
            return GetSignUpData("", "");
        }

        /// <summary>
        /// Opens with the e-mail, the password and its confirmation filled in.
        /// </summary>
        public static UserCredentials GetSignUpData(string username, string password)
        {
            return new SignInDialog(true, username, password).Ask();
        }
    }
}
