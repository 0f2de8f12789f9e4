namespace Branevan.Dialogs
{
    /// <summary>
    /// The OK button's look with the text "Cancel".
    /// </summary>
    public class CancelButton : OkButton
    {
        public CancelButton()
        {
            _text.Text = "Cancel";
        }
    }
}
