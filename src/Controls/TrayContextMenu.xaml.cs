/*
 * Tray popup window that opens at the mouse cursor with the "Show" storyboard and plays the "Hide"
 * storyboard whenever it loses focus. Its Show item restores the main window maximized and
 * notifies EventManager. Its Close item asks for localized exit confirmation, then force-closes
 * the main window. Failures are reported to EventManager, and a failure in the exit path shuts the
 * application down.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Branevan.Dialogs;
using Branevan.Extensions;
using Branevan.Localization;
using Branevan.Managers;
using System.Reflection;
using EventManager = Branevan.Managers.EventManager;

namespace Branevan.Controls
{
    /// <summary>
    /// Interaction logic for TrayContextMenu.xaml
    /// </summary>
    public partial class TrayContextMenu : Window
    {
        public TrayContextMenu()
        {
            InitializeComponent();
            Activate();
        }

        #region Show and Hide Window

        [Obfuscation(Feature = "renaming")]
        private void _window_Deactivated(object sender, EventArgs e)
        {
            // FindResource throws if "Hide" is not defined, and that exception is not caught here.
            Storyboard story = (Storyboard)FindResource("Hide");
            story.Begin();
        }

        public void ShowContextMenu()
        {
            try
            {
                // Show must come before Activate, because a window that is not shown cannot take
                // focus; once it is active, clicking elsewhere raises Deactivated and hides the
                // menu.
                Show();
                Activate();
                MoveToCursor();
                Storyboard story = (Storyboard)FindResource("Show");
                story.Begin();
            }
            catch (Exception e)
            {
                EventManager.Instance.Error("Show Tray Context", e);
            }
        }

        #endregion

        #region Position

        /// <summary>
        /// Puts the menu's bottom-right corner at the cursor: for example, cursor (1900, 1050) with
        /// size 200x120 gives Left 1700 and Top 930. If GetCursorPos fails, the window keeps its
        /// previous position.
        /// </summary>
        private void MoveToCursor()
        {
            NativeMethods.W32Point pt;

            pt = new NativeMethods.W32Point();
            if (!NativeMethods.GetCursorPos(ref pt))
            {
                return;
            }
            Left = pt.X - Width;
            Top = pt.Y - Height;
        }

        #endregion

        #region Click Handling

        [Obfuscation(Feature = "renaming")]
        private void Show_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                EventManager.Instance.Show();
                Global.MainWindow.WindowState = WindowState.Maximized;
                Global.MainWindow.Show();
                Global.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                EventManager.Instance.Error("Show", ex);
            }
        }

        [Obfuscation(Feature = "renaming")]
        private void Close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ResultType result = YesNoDialog.Show(this.FindString(LocalMessages.ExitTitle), this.FindString(LocalMessages.ExitConfirm));
                if (result == ResultType.YES)
                {
                    // ForceClose is set before Close, so it is already true while the main window
                    // closes.
                    Global.MainWindow.ForceClose = true;
                    Global.MainWindow.Close();
                }
                // Hides the menu whether or not exit was confirmed.
                _window_Deactivated(this, new EventArgs());
            }
            catch (Exception ex)
            {
                EventManager.Instance.Error("Close From Tray", ex);
                // Force a close
                App.Instance.Shutdown();
            }
        }

        #endregion
    }
}
