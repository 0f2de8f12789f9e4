/*
 * A WPF control that displays one Device: its name, wallpaper, transferred and waiting counts,
 * status circle and receive progress, and lets the user rename or remove it. Assigning the Device
 * property subscribes to the device's events and refreshes the name, count, wallpaper and status
 * from it. Each event handler then applies its change through Dispatcher.Invoke. Rename and
 * removal update the screen at once and run saving and the peer notification on a separate thread.
 * The current status lives only in StatusCircle.Tag as a string, which the State getter reads
 * back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Branevan.Models;
using Branevan.Managers;
using System.Threading;
using System.IO;
using Branevan.Utils;

namespace Branevan.Transfer
{
    /// <summary>
    /// Interaction logic for DeviceUIElement.xaml
    /// </summary>
    public partial class DeviceUIElement : UserControl
    {
        private Device device;
        static int BASE_SIZE = 150;

        /// <summary>
        /// The getter maps the Tag string back to a DeviceState, so an unset or unknown tag reads
        /// as OFFLINE. The setter changes the colour and tag, and for ONLINE and OFFLINE it also
        /// starts a storyboard; TRANSFERRING starts none.
        /// </summary>
        public DeviceState State
        {
            get
            {
                // Tag holds whatever the setter last wrote, so this reports what is displayed, not
                // what the device object currently says.
                switch((string)StatusCircle.Tag)
                {
                    case "Online":
                        return DeviceState.ONLINE;
                    case "Offline":
                        return DeviceState.OFFLINE;
                    case "Transferring":
                        return DeviceState.TRANSFERRING;
                    default:
                        return DeviceState.OFFLINE;
                }
            }
            set
            {
                switch(value)
                {
                    case DeviceState.ONLINE:
                        StatusCircle.Foreground = (SolidColorBrush)FindResource("ConnectedColor");
                        StatusCircle.Tag = "Online";
                        (FindResource("ShowOnline") as System.Windows.Media.Animation.Storyboard).Begin(this);
                        break;
                    case DeviceState.OFFLINE:
                        StatusCircle.Foreground = (SolidColorBrush)FindResource("OfflineColor");
                        StatusCircle.Tag = "Offline";
                        (FindResource("ShowOffline") as System.Windows.Media.Animation.Storyboard).Begin(this);
                        break;
                    case DeviceState.TRANSFERRING:
                        StatusCircle.Foreground = (SolidColorBrush)FindResource("ReceivingColor");
                        StatusCircle.Tag = "Transferring";
                        break;
                }
            }
        }

        public Device Device
        {
            get
            {
                return device;
            }
            set
            {
                device = value;
                // Handlers are attached before the fields are read, so a change raised after this
                // point reaches the control.
                SetEventHandlers();
                CheckScreenSize();
                // Only senders get the mobile image and the resized, shifted background; no branch
                // restores the defaults for other types.
                if (device.Type == DeviceType.SENDER)
                {
                    SetDeviceAsSender();
                }
                TransferredFilesCount.Text = device.TransferredImages.ToString();
                DeviceName.Text = device.Alias;
                SetWallpaper(device.WallpaperPath);
                // The local device cannot be removed from its own view, so its remove button is
                // hidden.
                if (device.UID == Device.LocalDevice.UID)
                {
                    ButtonRemove.Visibility = Visibility.Collapsed;
                }

                if (device.UID == Device.LocalDevice.UID)
                {
                    // For the local device the status follows the transfer control's client state
                    // rather than the device; any client state other than ONLINE or OFFLINE leaves
                    // State unchanged.
                    switch (Global.MainWindow.TransferControl.State)
                    {
                        case ClientState.ONLINE:
                            State = DeviceState.ONLINE;
                            break;
                        case ClientState.OFFLINE:
                            State = DeviceState.OFFLINE;
                            break;
                    }
                }
                else
                {
                    State = device.State;
                }
            }
        }

        private void CheckScreenSize()
        {
            // Below a primary screen height of 870 the info panel starts hidden and transparent,
            // and ButtonShowInfo is shown so the user can toggle it.
            if (SystemManager.Instance.GetPrimaryScreenHeight() < 870)
            {
                DeviceInfoHolder.Visibility = Visibility.Collapsed;
                DeviceInfoHolder.Opacity = 0;
                ButtonShowInfo.Visibility = Visibility.Visible;
            }
        }

        private void SetDeviceAsSender()
        {
            DeviceImage.Source = new BitmapImage(new Uri("../Media/device.mobile.png", UriKind.Relative));
            DeviceBackgroundHolder.Width = 136;
            DeviceBackgroundHolder.Height = 169;
            DeviceBackgroundHolder.Margin = new Thickness(82, 55, 0, 0);
        }

        /// <summary>
        /// Each handler is removed before it is added so the control stays subscribed exactly once.
        /// device_DeviceChanged reassigns Device, which calls this again, and without the removals
        /// every device change would add one more set of handlers.
        /// </summary>
        private void SetEventHandlers()
        {
            try
            {
                device.StateChanged -= device_StateChanged;
                device.TransferredImagesChanged -= device_TransferredImagesChanged;
                device.PicturesToTransferChanged -= device_PicturesToTransferChanged;
                device.DeviceChanged -= device_DeviceChanged;
                device.WallpaperChanged -= device_WallpaperChanged;
                device.ReceivingStarted -= device_ReceivingStarted;
                device.ReceivingStopped -= device_ReceivingStopped;
                device.ReceivingProgressChanged -= device_ReceivingProgressChanged;
            }
            catch { }

            device.StateChanged += device_StateChanged;
            device.TransferredImagesChanged += device_TransferredImagesChanged;
            device.PicturesToTransferChanged += device_PicturesToTransferChanged;
            device.DeviceChanged += device_DeviceChanged;
            device.WallpaperChanged += device_WallpaperChanged;
            device.ReceivingStarted += device_ReceivingStarted;
            device.ReceivingStopped += device_ReceivingStopped;
            device.ReceivingProgressChanged += device_ReceivingProgressChanged;
        }

        public DeviceUIElement()
        {
            InitializeComponent();
        }

        public DeviceUIElement(Device d)
        {
            InitializeComponent();
            Device = d;
        }

        private void device_DeviceChanged(object sender, EventArgs e)
        {
            // Dispatcher.Invoke runs the update on the control's own thread and waits for it, so
            // events raised on another thread can still touch the UI elements.
            Dispatcher.Invoke(new Action(delegate
                {
                    // Reassigning the device reruns the whole Device setter: handlers are
                    // re-attached and the name, count, wallpaper and status are redrawn.
                    Device = (sender as Device);                   
                }));
        }

        private void device_PicturesToTransferChanged(object sender, PicturesToTransferChangedArgs e)
        {
            Dispatcher.Invoke(new Action(delegate
                {
                    // The waiting count is set only from this event; the Device setter does not
                    // fill it.
                    FilesWaitingCount.Text = e.PicturesToTransfer.ToString();
                }));
        }

        private void device_TransferredImagesChanged(object sender, TransferredImagesChangedArgs e)
        {
            Dispatcher.Invoke(new Action(delegate
                {
                    TransferredFilesCount.Text = e.TransferredImages.ToString();
                }));
        }

        private void device_StateChanged(object sender, StateChangedArgs e)
        {
            Dispatcher.Invoke(new Action(delegate
                {
                    State = e.DeviceState;                    
                }));
        }

        private void device_WallpaperChanged(object sender, WallpaperChangedArgs e)
        {
            Dispatcher.Invoke(new Action(delegate
                {
                    SetWallpaper(e.WallpaperPath);
                }));
        }

        private void device_ReceivingProgressChanged(object sender, ReceivingProgressChangedEventArgs e)
        {
            Dispatcher.Invoke(new Action(delegate
            {
                ReceivedProgress.Value = e.Percentage;
            }));
        }

        private void device_ReceivingStopped(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(delegate
            {
                ReceivedProgress.Visibility = Visibility.Collapsed;
            }));
        }
        
        private void device_ReceivingStarted(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(delegate
            {
                ReceivedProgress.Visibility = Visibility.Visible;
            }));
        }

        private void SetWallpaper(string path)
        {
            // A missing file, or one that fails to load, falls back to the bundled online
            // background image; a load failure is also logged.
            if (File.Exists(path))
            {
                try
                {
                    DeviceBackground.Source = ImageUtils.GetBitmapImage(path, 0, 0);
                }
                catch (Exception ex)
                {
                    Managers.EventManager.Instance.Error("Wallpaper loaded", ex);
                    DeviceBackground.Source = new BitmapImage(new Uri("../Media/device.background.online.jpg", UriKind.Relative));
                }
            }
            else
            {
                DeviceBackground.Source = new BitmapImage(new Uri("../Media/device.background.online.jpg", UriKind.Relative));
            }
        }

        private void ShowRenameInput()
        {
            // Hidden keeps the name's space in the layout while the input box is shown in its
            // place.
            DeviceNameHolder.Visibility = Visibility.Hidden;
            DeviceNameInputHolder.Visibility = Visibility.Visible;
            DeviceNameInput.Text = DeviceName.Text;
            // Focus and select-all are sent through the dispatcher at Input priority instead of
            // running inline; selecting the whole current name means typing replaces it.
            DeviceNameInput.Dispatcher.Invoke(new Action(delegate
                {
                    DeviceNameInput.Focusable = true;
                    DeviceNameInput.Focus();
                    Keyboard.Focus(DeviceNameInput);
                    DeviceNameInput.SelectAll();
                }), DispatcherPriority.Input);
        }

        private void HideRenameInput()
        {
            DeviceNameInputHolder.Visibility = Visibility.Collapsed;
            DeviceNameHolder.Visibility = Visibility.Visible;
        }

        private void AcceptInput()
        {
            string input = DeviceNameInput.Text;
            // An empty name is ignored and the input stays open; a name of only spaces is not
            // caught here.
            if (input == string.Empty)
            {
                return;
            }
            // Saving and notifying run on a background thread, so the label below changes before
            // the save has finished, and the thread does not keep the process alive on exit.
            new Thread(new ThreadStart(delegate
                {
                    // Renaming the local device also pushes the new name through SP2PManager
                    // before the device record is saved.
                    if (Device.LocalDevice.UID == device.UID)
                    {
                        SP2PManager.ChangeName(input);
                    }
                    device.Rename(input);
                    device.SaveChanges();
                    // Other parties are told about the change by device UID only when a local user
                    // is set; otherwise the rename stays local.
                    if (User.LocalUser != null)
                    {
                        User.LocalUser.SendDeviceChanged(device.UID.ToByteArray());
                    }
                })) { IsBackground = true }.Start();
            DeviceName.Text = input;
            HideRenameInput();
        }

        private void InputCancel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideRenameInput();
        }

        private void ButtonRename_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowRenameInput();
        }

        private void InputAccept_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AcceptInput();
        }

        private void DeviceNameInput_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Return accepts and Escape cancels; marking the key handled stops it from being
                // processed further up the tree.
                case Key.Return:
                    AcceptInput();
                    e.Handled = true;
                    break;
                case Key.Escape:
                    HideRenameInput();
                    e.Handled = true;
                    break;
            }
        }

        private void ButtonShowInfo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the panel that CheckScreenSize hid, setting visibility and opacity together.
            bool show = DeviceInfoHolder.Visibility != Visibility.Visible;
            DeviceInfoHolder.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            DeviceInfoHolder.Opacity = show ? 1 : 0;
        }

        private void ButtonRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Removal takes two steps: this shows the confirmation, and only DeleteAccept calls
            // RemoveDevice.
            DeleteConfirmHolder.Visibility = Visibility.Visible;
        }

        private void DeleteCancel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DeleteConfirmHolder.Visibility = Visibility.Collapsed;
        }

        private void DeleteAccept_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RemoveDevice();
        }

        /// <summary>
        /// Clears the device's owner on the UI thread, then deletes, saves, notifies and drops it
        /// from the local user's list on a separate thread. The view's list is updated immediately
        /// without waiting for that thread.
        /// </summary>
        private void RemoveDevice()
        {
            device.Username = "";
            device.UserUID = Guid.Empty;
            // Unlike the rename thread, this one is not marked as background, so it can keep the
            // process running until the delete has been saved.
            Thread thread = new Thread(new ThreadStart(delegate
            {
                device.Delete();
                device.SaveChanges();
                if (User.LocalUser != null)
                {
                    User.LocalUser.SendDeviceChanged(device.UID.ToByteArray());
                    User.LocalUser.Devices.Remove(device);
                }
            }));
            thread.Start();
            Global.MainWindow._devices.RemoveDevice(device);
        }
    }
}
