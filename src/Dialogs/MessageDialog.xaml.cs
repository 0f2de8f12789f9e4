using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Branevan.Extensions;
using Branevan.Localization;

namespace Branevan.Dialogs
{
    /// <summary>
    /// A message with an icon and one button per answer. YesNoDialog and YesNoHideDialog use it
    /// too.
    /// </summary>
    public partial class MessageDialog : Window
    {
        private static readonly Dictionary<ResultType, string> ButtonTexts = new Dictionary<ResultType, string>
        {
            { ResultType.OK, LocalMessages.Ok },
            { ResultType.YES, LocalMessages.Yes },
            { ResultType.NO, LocalMessages.No },
            { ResultType.HIDE, LocalMessages.Hide }
        };

        private ResultType result;

        private MessageDialog(string title, string message, Icon icon, ResultType[] answers)
        {
            InitializeComponent();
            SetOwner(this);

            Title = title;
            _title.Text = title;
            Message.Text = message;
            _icon.Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            // The first answer is the default (Enter); the last one is also the answer of Escape
            // and of closing the window.
            foreach (var answer in answers)
            {
                var button = new Button { Content = this.FindString(ButtonTexts[answer]), MinWidth = 75, Margin = new Thickness(5, 0, 0, 0), IsDefault = answer == answers[0] };
                button.Click += (s, e) =>
                {
                    result = answer;
                    Close();
                };
                _buttons.Children.Add(button);
            }

            result = answers.Last();
        }

        /// <summary>
        /// Shows the dialog modally and returns the chosen answer.
        /// </summary>
        internal static ResultType Ask(string title, string message, Icon icon, params ResultType[] answers)
        {
            var dialog = new MessageDialog(title, message, icon, answers);
            dialog.ShowDialog();
            return dialog.result;
        }

        /// <summary>
        /// Makes the application's active window the owner of a dialog, so it opens centred over
        /// it; with no active window the dialog opens at the centre of the screen.
        /// </summary>
        internal static void SetOwner(Window dialog)
        {
            dialog.Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            if (dialog.Owner == null)
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        public static void ShowInfo(string title, string message)
        {
            Ask(title, message, SystemIcons.Information, ResultType.OK);
        }

        public static void ShowWarning(string title, string message)
        {
            Ask(title, message, SystemIcons.Warning, ResultType.OK);
        }

        public static void ShowError(string title, string message)
        {
            Ask(title, message, SystemIcons.Error, ResultType.OK);
        }

        private void window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }
    }
}
