using Branevan.Extensions;
using Branevan.Localization;
using Branevan.Managers;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

namespace Branevan.Dialogs
{
    /// <summary>
    /// Edits the folder the received photos go to and the home folder (shown from the next Home).
    /// </summary>
    public partial class SettingsDialog : Window
    {
        private SettingsDialog()
        {
            InitializeComponent();
            MessageDialog.SetOwner(this);
            KeyDown += (s, e) => OkButton.HandleKeys(this, e, _okButton);

            Title = this.FindString(LocalMessages.Settings);
            _storeFolder.Text = UserSettingsManager.Instance.StoreFolder;
            _homeFolder.Text = UserSettingsManager.Instance.HomeFolder;
        }

        public static new void Show()
        {
            new SettingsDialog().ShowDialog();
        }

        /// <summary>
        /// Picks the folder of the row whose button was pressed, starting at the folder it shows.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        private void Browse_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock folder = sender == _browseStore ? _storeFolder : _homeFolder;

            using (var dialog = new FolderBrowserDialog { SelectedPath = folder.Text })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    folder.Text = dialog.SelectedPath;
            }
        }

        [Obfuscation(Feature = "renaming")]
        private void _okButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UserSettingsManager.Instance.StoreFolder = _storeFolder.Text;
            UserSettingsManager.Instance.HomeFolder = _homeFolder.Text;
            Close();
        }

        [Obfuscation(Feature = "renaming")]
        private void Cancel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
