/*
 * Shows a modal window with the program's name and version, read from the string resources, and
 * closes it through one button or the keys that dialog buttons share.
 */
using Branevan.Extensions;
using Branevan.Localization;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Branevan.Dialogs
{
    /// <summary>
    /// Shows the name and the version of the program.
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
            MessageDialog.SetOwner(this);
            // Enter, or Space on the focused button, raises _okButton's MouseUp, whose handler
            // closes the window; Escape closes it directly.
            KeyDown += (s, e) => OkButton.HandleKeys(this, e, _okButton);

            Title = this.FindString(LocalMessages.About);
            _name.Text = this.FindString(LocalMessages.Branevan);
            _version.Text = this.FindString("Version");
        }

        [Obfuscation(Feature = "renaming")]
        private void _okButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
