/*
 * Slides a notification into view and hides it again on request, on a click of its close element,
 * or ten seconds after the latest Show through a timer. Each storyboard is looked up by resource
 * key and started through the dispatcher, so the timer's thread-pool callback can start it on the
 * UI thread. When the hide animation finishes, HideCompleted subscribers are raised and the timer
 * stops. Clicking the bar opens the main-window view that matches whichever content panel is
 * visible.
 */
namespace Branevan.Notifications
{
    using Branevan.Extensions;
    using Branevan.Models;
    using System;
    using System.Reflection;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    public partial class NotificationBar : UserControl
    {
        private NotificationBar.OnHideCompleted HideCompleteEvent;
        /// <summary>
        /// Interval is in milliseconds, so 10000.0 is ten seconds; AutoReset keeps its default, so
        /// the timer keeps firing until DoubleAnimation_Completed stops it.
        /// </summary>
        private Timer ToClose = new Timer(10000.0);

        public NotificationBar()
        {
            this.InitializeComponent();
            this.ToClose.Elapsed += new ElapsedEventHandler(this.ToClose_Elapsed);
        }

        [Obfuscation(Feature="renaming")]
        private void Close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Hide();
            // Marking the event handled stops it from bubbling further up the element tree.
            e.Handled = true;
        }

        [Obfuscation(Feature="renaming")]
        private void DoubleAnimation_Completed(object sender, EventArgs e)
        {
            // Senders are passed as an object array, first this and then an empty EventArgs,
            // matching the OnHideCompleted signature.
            DelegateExtensions.RaiseEvent(this.HideCompleteEvent, new object[] { this, new EventArgs() });
            this.ToClose.Stop();
        }

        protected virtual void Dispose(bool disposing)
        {
            try
            {
                this.ToClose.Dispose();
                this.ToClose = null;
            }
            catch
            {
            }
        }

        ~NotificationBar()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        [Obfuscation(Feature="renaming")]
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The photos panel is tested first, so if both panels are visible the photos view
            // wins; if neither is visible the click does nothing.
            if (this.PhotosReceivedPanel.Visibility == Visibility.Visible)
            {
                Global.MainWindow.ShowLatestTransferredPhotos();
            }
            else if (this.DeviceOnlinePanel.Visibility == Visibility.Visible)
            {
                Global.MainWindow.ShowDevices();
            }
        }

        public void Hide()
        {
            this.Dispatcher.Invoke(new Action(() => ((Storyboard) base.FindResource("hideNotification")).Begin()));
        }

        internal void SetDeviceState(DeviceState state)
        {
            // TRANSFERRING counts as online; every other state shows the offline indicator.
            if ((state == DeviceState.ONLINE) || (state == DeviceState.TRANSFERRING))
            {
                this.DeviceStatusOffline.Visibility = Visibility.Collapsed;
                this.DeviceStatusOnline.Visibility = Visibility.Visible;
            }
            else
            {
                this.DeviceStatusOnline.Visibility = Visibility.Collapsed;
                this.DeviceStatusOffline.Visibility = Visibility.Visible;
            }
        }

        public void Show()
        {
            this.Dispatcher.Invoke(new Action(() => ((Storyboard) base.FindResource("showNotification")).Begin()));
            // Stopping before starting restarts the countdown, so each Show gets a full ten
            // seconds even if an earlier one was still counting.
            this.ToClose.Stop();
            this.ToClose.Start();
        }

        [Obfuscation(Feature="renaming")]
        private void ThicknessAnimation_Completed(object sender, EventArgs e)
        {
            // The thickness animation's end starts a separate "completeHide" storyboard after the
            // main hide.
            this.Dispatcher.Invoke(new Action(() => ((Storyboard) base.FindResource("completeHide")).Begin()));
        }

        private void ToClose_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Hide();
        }

        public event NotificationBar.OnHideCompleted HideCompleted
        {
            add
            {
                NotificationBar.OnHideCompleted original;
                NotificationBar.OnHideCompleted current = this.HideCompleteEvent;
                // Lock-free subscribe: the combined delegate is written only if the field still
                // holds the value that was read; otherwise another thread changed it, and the loop
                // retries with the new value.
                do
                {
                    original = current;
                    NotificationBar.OnHideCompleted combined = (NotificationBar.OnHideCompleted) Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange<NotificationBar.OnHideCompleted>(ref this.HideCompleteEvent, combined, original);
                }
                while (current != original);
            }
            remove
            {
                NotificationBar.OnHideCompleted original;
                NotificationBar.OnHideCompleted current = this.HideCompleteEvent;
                // Same retry loop as add, using Delegate.Remove, which leaves the list unchanged
                // when the handler is absent.
                do
                {
                    original = current;
                    NotificationBar.OnHideCompleted remaining = (NotificationBar.OnHideCompleted) Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange<NotificationBar.OnHideCompleted>(ref this.HideCompleteEvent, remaining, original);
                }
                while (current != original);
            }
        }

        public delegate void OnHideCompleted(object sender, EventArgs e);
    }
}
