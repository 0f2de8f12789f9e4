using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Branevan.Dialogs
{
    /// <summary>
    /// Asks for one line of text, such as a new name.
    /// </summary>
    public partial class InputDialog : Window
    {
        private string result;

        private InputDialog(string title, string message)
        {
            InitializeComponent();
            MessageDialog.SetOwner(this);
            KeyDown += (s, e) => OkButton.HandleKeys(this, e, _okButton);

            Title = title;
            _title.Text = title;
            Message.Text = message;
            _input.Focus();
        }

        /// <summary>
        /// The text typed, or null when the dialog was cancelled.
        /// </summary>
        public static string Show(string title, string message)
        {
            var dialog = new InputDialog(title, message);
            dialog.ShowDialog();
            return dialog.result;
        }

        [Obfuscation(Feature = "renaming")]
        private void _okButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            result = _input.Text;
            Close();
        }

        [Obfuscation(Feature = "renaming")]
        private void Cancel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
