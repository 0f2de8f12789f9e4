using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Branevan.Dialogs
{
    /// <summary>
    /// A dialog button: a click is its MouseUp, so the XAML wires MouseUp="handler". It takes the
    /// keyboard focus, so the dialogs' KeyDown can act on the focused button.
    /// </summary>
    public partial class OkButton
    {
        private static readonly Brush Normal = new SolidColorBrush(Color.FromRgb(0xE5, 0xE5, 0xE5));
        private static readonly Brush Active = new SolidColorBrush(Color.FromRgb(0xBE, 0xE6, 0xFD));

        public OkButton()
        {
            InitializeComponent();
            MouseEnter += refresh;
            MouseLeave += refresh;
            GotFocus += refresh;
            LostFocus += refresh;
        }

        private void refresh(object sender, RoutedEventArgs e)
        {
            _border.Background = IsMouseOver || IsFocused ? Active : Normal;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
        }

        /// <summary>
        /// The keys of a dialog built with these buttons: Escape closes it, Enter or Space presses
        /// the focused button, Enter elsewhere presses the default one.
        /// </summary>
        internal static void HandleKeys(Window dialog, KeyEventArgs e, OkButton defaultButton)
        {
            var focused = Keyboard.FocusedElement as OkButton;

            if (e.Key == Key.Escape)
                dialog.Close();
            else if (focused != null && (e.Key == Key.Return || e.Key == Key.Space))
                focused.press();
            else if (e.Key == Key.Return)
                defaultButton.press();
        }

        /// <summary>
        /// Raises the MouseUp of a click, so the handler the XAML wires runs.
        /// </summary>
        private void press()
        {
            RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Left) { RoutedEvent = MouseUpEvent });
        }
    }
}
