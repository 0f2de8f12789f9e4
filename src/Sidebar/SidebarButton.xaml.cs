/*
 * Gives the sidebar an icon-and-text button that grows or collapses through the storyboards
 * "showButton" and "hideButton", which are looked up from its resources. Each subclass passes a
 * fixed pack-URI image and a localized string from App.Instance to the base constructor, so the
 * buttons can be created with no arguments. The text is looked up only once, at construction.
 * SidebarPasswordLock adds a hidden remove-password image to the button's grid. Sidebar.SetLock
 * shows or hides that image and changes the button's icon and text.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using Branevan.Extensions;
using Branevan.Localization;
using System.Windows;

namespace Branevan.Sidebar
{
    /// <summary>
    /// Interaction logic for SidebarButton.xaml
    /// </summary>
    public partial class SidebarButton : UserControl
    {
        /// <summary>
        /// InitializeComponent creates _icon and _text, so they can only be filled after it runs.
        /// </summary>
        public SidebarButton(BitmapImage icon, string text)
        {
            InitializeComponent();
            _icon.Source = icon;
            _text.Text = text;
        }

        /// <summary>
        /// A Height of 100 counts as already shown, and nothing runs then. Any other value,
        /// including an unset NaN height, starts the show animation. The hide storyboard is stopped
        /// first so the two animations do not both drive the button.
        /// </summary>
        public void Show()
        {
            if (this.Height != 100)
            {
                (this.FindResource("hideButton") as Storyboard).Stop();
                (this.FindResource("showButton") as Storyboard).Begin();
            }
        }

        /// <summary>
        /// The mirror of Show. A Height of 0 counts as already hidden, and the show storyboard is
        /// stopped before the hide storyboard begins.
        /// </summary>
        public void Hide()
        {
            if (this.Height != 0)
            {
                (this.FindResource("showButton") as Storyboard).Stop();
                (this.FindResource("hideButton") as Storyboard).Begin();
            }
        }
    }

    class SidebarHome : SidebarButton
    {
        /// <summary>
        /// The pack URI loads the image from the Branevan assembly's Media/ModernUI resources.
        /// </summary>
        public SidebarHome()
            : base(new BitmapImage(new Uri("pack://application:,,,/Branevan;component/Media/ModernUI/home.png")), App.Instance.FindString(LocalMessages.Home))
        { }
    }

    class SidebarSettings : SidebarButton
    {
        public SidebarSettings()
            : base(new BitmapImage(new Uri("pack://application:,,,/Branevan;component/Media/ModernUI/settings.png")), App.Instance.FindString(LocalMessages.Settings))
        {
        }
    }

    class SidebarLatestPhotos : SidebarButton
    {
        public SidebarLatestPhotos()
            : base(new BitmapImage(new Uri("pack://application:,,,/Branevan;component/Media/ModernUI/images.png")), App.Instance.FindString(LocalMessages.LastTransferredFiles))
        {
        }
    }

    class SidebarSupport : SidebarButton
    {
        public SidebarSupport()
            : base(new BitmapImage(new Uri("pack://application:,,,/Branevan;component/Media/ModernUI/question.png")), App.Instance.FindString(LocalMessages.Support))
        {
        }
    }

    class SidebarAbout : SidebarButton
    {
        public SidebarAbout()
            : base(new BitmapImage(new Uri("pack://application:,,,/Branevan;component/Media/ModernUI/info.png")), App.Instance.FindString(LocalMessages.About))
        {
        }
    }

    class SidebarDevices : SidebarButton
    {
        public SidebarDevices()
            : base(new BitmapImage(new Uri("pack://application:,,,/Branevan;component/Media/ModernUI/device.png")), App.Instance.FindString(LocalMessages.Devices))
        {
        }
    }

    class SidebarLogout : SidebarButton
    {
        public SidebarLogout()
            : base(new BitmapImage(new Uri("pack://application:,,,/Branevan;component/Media/ModernUI/logout.png")), App.Instance.FindString(LocalMessages.LogOut))
        {
        }
    }

    class SidebarGallery : SidebarButton
    {
        public SidebarGallery()
            : base(new BitmapImage(new Uri("pack://application:,,,/Branevan;component/Media/ModernUI/image.png")), App.Instance.FindString(LocalMessages.Gallery))
        {
        }
    }

    class SidebarPasswordLock : SidebarButton
    {
        /// <summary>
        /// Public so that Sidebar.SetLock can toggle its Visibility.
        /// </summary>
        public Image _removePassword;

        public SidebarPasswordLock()
            : base(new BitmapImage(new Uri("pack://application:,,,/Branevan;component/Media/sidebar_locked.png")), App.Instance.FindString(LocalMessages.PasswordNotSet))
        {
            // A 32x32 image pinned at the top left, offset (12,43), that starts hidden until
            // SetLock(false) makes it visible.
            _removePassword = new Image();
            _removePassword.Source = new BitmapImage(new Uri("pack://application:,,,/Branevan;component/Media/x.png"));
            _removePassword.Margin = new Thickness(12, 43, 0, 0);
            _removePassword.ToolTip = FindResource("PasswordRemoveButtonTooltip");
            _removePassword.Width = 32;
            _removePassword.Height = 32;
            _removePassword.HorizontalAlignment = HorizontalAlignment.Left;
            _removePassword.VerticalAlignment = VerticalAlignment.Top;
            _removePassword.Visibility = Visibility.Hidden;
            _removePassword.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(_removePassword_MouseLeftButtonUp);
            (Content as Grid).Children.Add(_removePassword);
        }

        /// <summary>
        /// Passing null to SetPassword clears the password. Marking the click handled means
        /// handlers further up the route that skip handled events, such as the enclosing lock
        /// button's, do not also act on it.
        /// </summary>
        private void _removePassword_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Global.SetPassword(null);
            e.Handled = true;
        }
    }
}
