using Branevan.Extensions;
using Branevan.Localization;

namespace Branevan.Dialogs
{
    /// <summary>
    /// The OK button's look with the text "Browse...", for picking a folder.
    /// </summary>
    public class BrowseButton : OkButton
    {
        public BrowseButton()
        {
            _text.Text = this.FindString(LocalMessages.Browse);
        }
    }
}
