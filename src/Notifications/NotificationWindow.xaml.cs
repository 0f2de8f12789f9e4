using Branevan.Extensions;
using Branevan.Localization;
using Branevan.Managers;
using Branevan.Models;
using Branevan.Transfer;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Branevan.Notifications
{
    /// <summary>
    /// A small topmost window in the bottom right corner of the screen that hosts the notification
    /// bars: one for the photos received (the count of the batch and the sending device) and one
    /// per device of the signed-in user that goes online or offline. A bar leaves when it hides.
    /// </summary>
    public partial class NotificationWindow : Window
    {
        /// <summary>
        /// The key of the photos bar; the device bars are keyed by the device's UUID.
        /// </summary>
        private const string PhotosKey = "photos";

        private readonly Dictionary<string, NotificationBar> bars = new Dictionary<string, NotificationBar>();

        /// <summary>
        /// The UUIDs of the devices last seen online; a device not listed counts as offline.
        /// </summary>
        private readonly HashSet<string> online = new HashSet<string>();

        /// <summary>
        /// The device that last started sending photos.
        /// </summary>
        private volatile Device sender;

        public NotificationWindow()
        {
            InitializeComponent();
            Left = SystemParameters.WorkArea.Right - Width;
            Top = SystemParameters.WorkArea.Bottom - Height;

            LatestTransferredManager.Instance.onPictureAdded += onPictureAdded;
            Device.TransferringStateChanged += (s, e) =>
            {
                if (e.ClientState == ClientState.RECEIVING)
                    sender = s as Device;
            };

            // Each sign-in and each reload of the user brings new device objects.
            User.LocalUserChanged += (s, e) => followDevices();
            followDevices();
        }

        /// <summary>
        /// Runs on the receiving thread, under the manager's lock, so the bar is shown later on the
        /// UI thread.
        /// </summary>
        private void onPictureAdded(object s, PictureAddedEventArgs e)
        {
            var device = sender;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                var bar = getBar(PhotosKey, true);
                bar.NoOfPhotos.Text = e.Count == 1 ? this.FindString(LocalMessages.NewPhoto) : this.FindString(LocalMessages.NewPhotos).FormatWith(e.Count);
                bar.DeviceName.Text = device == null ? "" : this.FindString(LocalMessages.FromDevice).FormatWith(device.Alias);
                bar.Show();
            }));
        }

        private void followDevices()
        {
            var user = User.LocalUser;
            if (user == null)
                return;

            foreach (var device in user.Devices)
            {
                device.StateChanged -= device_StateChanged;
                device.StateChanged += device_StateChanged;
            }
        }

        /// <summary>
        /// Shows a device of the signed-in user, other than this PC, whose state went from offline
        /// to online or back. The set follows every change, also while nobody is signed in, so a
        /// new sign-in starts from the true state.
        /// </summary>
        private void device_StateChanged(object s, StateChangedArgs e)
        {
            var device = (Device)s;
            lock (online)
            {
                if (!(e.DeviceState == DeviceState.OFFLINE ? online.Remove(device.UUID) : online.Add(device.UUID)))
                    return;
            }

            if (User.LocalUser == null || device.UUID == Device.HostUID)
                return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                var bar = getBar(device.UUID, false);
                bar.DeviceOnlineName.Text = device.Alias;
                bar.SetDeviceState(e.DeviceState);
                bar.Show();
            }));
        }

        /// <summary>
        /// The bar of the key, added when none is shown; only the panel that applies is visible, so
        /// a click opens the right view.
        /// </summary>
        private NotificationBar getBar(string key, bool photos)
        {
            NotificationBar bar;
            if (!bars.TryGetValue(key, out bar))
            {
                bar = new NotificationBar { Opacity = 0 };
                bar.PhotosReceivedPanel.Visibility = photos ? Visibility.Visible : Visibility.Collapsed;
                bar.DeviceOnlinePanel.Visibility = photos ? Visibility.Collapsed : Visibility.Visible;
                bar.HideCompleted += (s, e) =>
                {
                    _bars.Children.Remove(bar);
                    bars.Remove(key);
                };

                bars[key] = bar;
                _bars.Children.Add(bar);
            }

            return bar;
        }
    }
}
