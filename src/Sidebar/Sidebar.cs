/*
 * Wires the sidebar to login state, to newly transferred pictures and to a hover animation, and
 * sends button clicks to the main window or to dialogs. The constructor records the control in
 * Global.MainSidebar and subscribes to two events whose handlers run their UI changes through
 * Dispatcher.Invoke. Hovering animates the top margin of _elements to 100 over 200 ms, and leaving
 * animates it back. ScrollElements and ResetScrollElements change only the left margin. SetLock
 * swaps the password button's icon, tag, tooltip and text, and PasswordSet reads that tag back.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Reflection;
using Branevan.Dialogs;
using Branevan.Managers;
using Branevan.Localization;
using Branevan.Extensions;
using Branevan.Models;

namespace Branevan.Sidebar
{
    /// <summary>
    /// Interaction logic for Sidebar.xaml
    /// </summary>
    public partial class Sidebar : UserControl
    {
        /// <summary>
        /// Moves the element list down to a top margin of 100. It keeps the default hold-at-end
        /// behavior, so the margin stays there while the pointer is over the sidebar.
        /// </summary>
        private ThicknessAnimation sidebarElementsAnimationIn = new ThicknessAnimation(new Thickness(0, 100, 0, 0), TimeSpan.FromMilliseconds(200));
        /// <summary>
        /// The target of zero here is only a starting value, because every MouseEnter replaces it
        /// with the margin current at that moment.
        /// </summary>
        private ThicknessAnimation sidebarElementsAnimationOut = new ThicknessAnimation(new Thickness(0, 0, 0, 0), TimeSpan.FromMilliseconds(200));

        /// <summary>
        /// Each storyboard wraps one of the two animations, which InitAnimation sets up.
        /// </summary>
        private Storyboard showStory = new Storyboard();
        private Storyboard hideStory = new Storyboard();

        public Sidebar()
        {
            // InitAnimation has to run after InitializeComponent, because it targets _elements,
            // and _elements exists only once the XAML has loaded.
            InitializeComponent();
            InitAnimation();

            Global.MainSidebar = this;

            User.LocalUserChanged += new User.OnLocalUserChanged(User_LocalUserChanged);
            LatestTransferredManager.Instance.onPictureAdded += new LatestTransferredManager.OnPictureAdded(Instance_onPictureAdded);
        }

        /// <summary>
        /// The event may come from another thread, so each change runs through the button's
        /// Dispatcher.Invoke, which blocks until the UI thread applies it. A non-null LocalUser
        /// shows both the Devices and Logout buttons, and null hides both.
        /// </summary>
        void User_LocalUserChanged(object sender, EventArgs e)
        {
            if (User.LocalUser != null)
            {
                Devices.Dispatcher.Invoke(new Action(() => Devices.Show()));
                Logout.Dispatcher.Invoke(new Action(() => Logout.Show()));
            }
            else
            {
                Devices.Dispatcher.Invoke(new Action(() => Devices.Hide()));
                Logout.Dispatcher.Invoke(new Action(() => Logout.Hide()));
            }

        }

        private void InitAnimation()
        {
            // With FillBehavior.Stop, the hide animation lets go of Margin when it ends, and the
            // property returns to its local value instead of staying at the animated end value.
            sidebarElementsAnimationOut.FillBehavior = FillBehavior.Stop;
            Storyboard.SetTarget(sidebarElementsAnimationIn, _elements);
            Storyboard.SetTargetProperty(sidebarElementsAnimationIn, new PropertyPath(StackPanel.MarginProperty));

            Storyboard.SetTarget(sidebarElementsAnimationOut, _elements);
            Storyboard.SetTargetProperty(sidebarElementsAnimationOut, new PropertyPath(StackPanel.MarginProperty));

            showStory.Children.Add(sidebarElementsAnimationIn);
            hideStory.Children.Add(sidebarElementsAnimationOut);
        }

        [Obfuscation(Feature = "renaming")]
        private void _parent_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Stores the pre-hover margin, including any scroll offset, as the hide target.
            // Example: with Left -60 and Top 0, hovering animates to (0,100,0,0), and leaving
            // animates back to (-60,0,0,0).
            sidebarElementsAnimationOut.To = _elements.Margin;
            showStory.Begin();
        }

        [Obfuscation(Feature = "renaming")]
        private void _parent_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The hide animation takes over from the show animation's 100 top margin; the show
            // storyboard is stopped only then, as stopping it first would snap the margin back.
            hideStory.Begin();
            showStory.Stop();
        }

        internal void ResetScrollElements()
        {
            // Thickness is a value type, so the margin is copied, changed and assigned back. Only
            // Left is reset, and the top, right and bottom values are kept.
            Thickness margin = _elements.Margin;
            margin.Left = 0;
            _elements.Margin = margin;
        }

        internal void ScrollElements(double horizontalOffset)
        {
            // Same copy-and-reassign pattern as ResetScrollElements.
            Thickness margin = _elements.Margin;
            // Shifts the list left by twice the offset: 30 gives Left -60. While hovered, the show
            // animation's margin masks this.
            margin.Left = horizontalOffset * -2;
            _elements.Margin = margin;
        }

        [Obfuscation(Feature = "renaming")]
        private void Home_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Global.MainWindow.ShowHome();
        }

        [Obfuscation(Feature = "renaming")]
        private void LatestPhotos_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Global.MainWindow.ShowLatestTransferredPhotos();
        }

        /// <summary>
        /// Is password currently set?
        /// </summary>
        public bool PasswordSet
        {
            get
            {
                // Returns true for any tag other than "Locked", including null before SetLock has
                // ever run. SetLock(true) stores "Locked", so the locked state reads as no
                // password set.
                return (PasswordLock.Tag as string != "Locked");
            }
        }

        [Obfuscation(Feature = "renaming")]
        private void PasswordLock_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string password = PasswordDialog.Show();
            // A null result means the dialog was dismissed, and the current password stays as it
            // is.
            if (password == null)
                return;

            Global.SetPassword(password);
        }

        /// <summary>
        /// true means no password: the locked icon, PasswordNotSet text and a hidden remove button.
        /// false shows the unlocked icon, PasswordIsSet text and a visible remove button.
        /// </summary>
        public void SetLock(bool locked)
        {
            if (locked)
            {
                PasswordLock._icon.Source = new BitmapImage(new Uri("pack://application:,,,/Branevan;component/Media/sidebar_locked.png"));
                PasswordLock.Tag = "Locked";
                PasswordLock.ToolTip = FindResource("PasswordLockButtonTooltip");

                PasswordLock._text.Text = this.FindString(LocalMessages.PasswordNotSet);
                PasswordLock._removePassword.Visibility = Visibility.Hidden;
            }
            else
            {
                PasswordLock._icon.Source = new BitmapImage(new Uri("pack://application:,,,/Branevan;component/Media/sidebar_unlocked.png"));
                PasswordLock.Tag = "Unlocked";
                PasswordLock.ToolTip = FindResource("PasswordUnLockButtonTooltip");

                PasswordLock._text.Text = this.FindString(LocalMessages.PasswordIsSet);
                PasswordLock._removePassword.Visibility = Visibility.Visible;
            }

            // ForceRedraw is set before RedrawPhotosGrid is called, so the redraw happens even if
            // the grid would otherwise skip it.
            Global.MainWindow.ForceRedraw = true;
            Global.MainWindow.RedrawPhotosGrid();
        }

        [Obfuscation(Feature = "renaming")]
        private void SidebarSettings_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The settings event is recorded before the dialog opens.
            Branevan.Managers.EventManager.Instance.SettingsShown();
            SettingsDialog.Show();
        }

        [Obfuscation(Feature = "renaming")]
        private void SidebarAbout_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Branevan.Managers.EventManager.Instance.AboutShown();
            AboutDialog ad = new AboutDialog();
            // ShowDialog is modal and returns only after the About window closes.
            ad.ShowDialog();
        }

        [Obfuscation(Feature = "renaming")]
        private void SidebarSupport_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any failure to launch the page is swallowed, so the click then does nothing.
            try
            {
                System.Diagnostics.Process.Start("http://support.example");
            }
            catch { }
        }

        [Obfuscation(Feature = "renaming")]
        private void Devices_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Global.MainWindow.ShowDevices();
        }

        [Obfuscation(Feature = "renaming")]
        private void SidebarLogout_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Global.MainWindow.TransferControl.Logout();
        }

        void Instance_onPictureAdded(object sender, PictureAddedEventArgs e)
        {
            // Runs on the UI thread. Only a Count of exactly 1 shows the latest-photos button, so
            // the first added picture reveals it, and later counts such as 2 or 3 leave it
            // unchanged.
            Dispatcher.Invoke(new Action(() =>
            {
                if (e.Count == 1)
                    LatestPhotos.Show();
            }));
        }

        [Obfuscation(Feature = "renaming")]
        public void Gallery_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Global.MainWindow.ShowGallery();
        }
    }
}
