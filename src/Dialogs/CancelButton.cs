using Branevan.Extensions;
using Branevan.Localization;

namespace Branevan.Dialogs
{
    /// <summary>
    /// The OK button's look with the text "Cancel".
    /// </summary>
    public class CancelButton : OkButton
    {
        public CancelButton()
        {
            _text.Text = this.FindString(LocalMessages.Cancel);
        }
    }
}
