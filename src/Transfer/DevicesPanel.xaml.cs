using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Branevan.Models;
using System.Threading;
using System.Windows.Media.Animation;
using Branevan.Properties;

namespace Branevan.Transfer
{
    /// <summary>
    /// Interaction logic for DevicesPanel.xaml
    /// </summary>
    public partial class DevicesPanel : UserControl
    {
        #region Fields
        private Thread loadingThread;
        #endregion

        #region Properties
        public bool IsSet
        {
            // A panel with no devices, or one not yet filled by the background thread, reports
            // false.
            get { return devicesList != null && devicesList.Count > 0; }
        }
        #endregion

        #region Animations

        // Fade in
        DoubleAnimation fadeInAnimation = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(350));
        #endregion

        List<Device> devicesList = new List<Device>();

        #region Constructor
        public DevicesPanel()
        {
            InitializeComponent();
        }

        /// <param name="devices"> Initial devices list to show</param>
        public DevicesPanel(List<Device> devices)
        {
            InitializeComponent();
            SetDevices(devices);
        }
        #endregion



        #region Methods
        /// <summary>
        /// Refresh Devices 
        /// </summary>
        /// <param name="devices">List of Devices.</param>
        public void SetDevices(List<Device> devices)
        {
            try
            {
                // On the first call loadingThread is still null and Abort throws; the empty catch
                // swallows that, and any failure from a thread that has already ended.
                loadingThread.Abort();
            }
            catch { }
            // Each refresh gets its own thread, so a new list replaces a refresh still running
            // instead of queueing behind it.
            loadingThread = new Thread(refreshDevices);
            loadingThread.Start(devices);
        }
        
        /// <summary>
        /// refresh devices
        /// </summary>
        /// <param name="list"> list of dev</param>
        private void refreshDevices(object list)
        {
            // Any argument that is not a List<Device>, including null, does nothing.
            if (list is List<Device>)
            {
                if (devicesList == null)
                {
                    devicesList = new List<Device>();
                    this._parent.Dispatcher.Invoke(new Action(() =>
                    {
                        _parent.Children.Clear();
                    }));
                }

                var devices = list as List<Device>;
                foreach (Device dev in devices)
                {
                    // Devices are matched by UID alone, so a known UID updates the shown tile and
                    // adds no new one. The list is read on the UI thread, where it is changed.
                    var device = this._parent.Dispatcher.Invoke(new Func<Device>(() => devicesList.FirstOrDefault((Device d) => { return d.UID == dev.UID; })));
                    if (device != null)
                    {
                        this._parent.Dispatcher.Invoke(new Action(() =>
                        {
                            foreach (DeviceUIElement tile in _parent.Children)
                            {
                                if (tile.Device.UID == dev.UID)
                                {
                                    tile.Device = dev;
                                    break;
                                }
                            }
                        }));
                    }
                    else
                    {
                        // WPF elements can only be created and changed on the dispatcher thread,
                        // so every tile change is marshalled with a blocking Invoke.
                        this._parent.Dispatcher.Invoke(new Action(() =>
                        {
                            var tile = new DeviceUIElement(dev);
                            // The local device always goes to index 0 so it shows first, in both
                            // the tiles and devicesList.
                            if (dev.UID == Models.Device.LocalDevice.UID)
                                this._parent.Children.Insert(0, tile);
                            else
                                this._parent.Children.Add(tile);
                            // devicesList is updated in the same Invoke that adds the tile, so a
                            // refresh aborted between the two can't leave a tile without its entry.
                            if (dev.UID == Models.Device.LocalDevice.UID)
                            {
                                devicesList.Insert(0, dev);
                            }
                            else
                              devicesList.Add(dev);
                            // The "Show" storyboard must be found in the tile's own resources, or
                            // FindResource throws.
                            tile.BeginStoryboard((Storyboard)tile.FindResource("Show"));
                        }));
                    }

                }
            }
        }

        /// <summary>
        /// Remove component and device from the panel list
        /// </summary>
        /// <param name="device">Device to be removed</param>
        internal void RemoveDevice(Device device)
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    UIElement elementToRemove = null;
                    // Removing from devicesList depends on Device equality, while tiles are
                    // matched by UID.
                    devicesList.Remove(device);
                    // The whole loop runs, so when several tiles share a UID the last one is
                    // removed.
                    foreach (var element in _parent.Children)
                    {
                        DeviceUIElement deviceElement = element as DeviceUIElement;
                        if (deviceElement.Device.UID == device.UID)
                        {
                            elementToRemove = deviceElement;
                        }

                    }

                    if ( elementToRemove != null)
                    this._parent.Children.Remove(elementToRemove);
                }));

        }

        /// <summary>
        /// Clear everything
        /// </summary>
        internal void Clear()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                devicesList.Clear();
                this._parent.Children.Clear();
            }));
        }

        #endregion
    }
}
