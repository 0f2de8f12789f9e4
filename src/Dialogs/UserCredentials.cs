namespace Branevan.Dialogs
{
    /// <summary>
    /// What the sign-in and sign-up dialogs return; Result is CANCEL when the dialog was closed.
    /// </summary>
    public class UserCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public bool RememberMe { get; set; }
        public ResultType Result { get; set; }
    }
}
