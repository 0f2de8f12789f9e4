/*
 * Keeps a peer-to-peer connection open, signs the user in and tracks which of the user's devices
 * are online, all inside a WPF user control. A 15-second timer calls TryReconnect, which
 * subscribes to the SP2PManager events once and reopens the connection whenever it is neither
 * connected nor connecting. Status events set the State property, which repaints the status label
 * and chooses the panel to show. On connect, a remembered user is signed in automatically or an
 * existing user is reauthenticated, and QueryActivePeers then asks for that user's peers, whose
 * responses attach Peer objects to Device entries. Manual sign-in and account creation run on
 * worker threads and both end in FinalizeSignIn, which saves the user and local device before
 * publishing User.LocalUser. Work started from those threads reaches the UI through
 * Dispatcher.Invoke.
 */
using Branevan.Dialogs;
using Branevan.Exceptions;
using Branevan.Extensions;
using Branevan.Localization;
using Branevan.Models;
using Branevan.Managers;
using sP2PLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Timers;
using EventManager = Branevan.Managers.EventManager;
namespace Branevan.Transfer
{
    /// <summary>
    /// Interaction logic for TransferControl.xaml
    /// </summary>
    public partial class TransferControl : UserControl,IDisposable
    {
        /// <summary>
        /// Interval is 15 × 1000 = 15000 ms. Elapsed is raised on a thread-pool thread, so
        /// TryReconnect must reach the UI through the dispatcher.
        /// </summary>
        private System.Timers.Timer tryReconnectTimer = new System.Timers.Timer(System.TimeSpan.FromSeconds(15).TotalMilliseconds);
        /// <summary>
        /// Upper limit on visible thumbnails; any thumbnails beyond this count are hidden, oldest
        /// first, in LatestTransferredManager_onPictureAdded.
        /// </summary>
        const int MAX_THUMB_COUNT = 15;
        /// <summary>
        /// Format string whose {0} is filled with the escaped username in CreateAccount.
        /// </summary>
        const string URL_SEND_MOBILE_APP = "http://photo-vendor.example/resources/mail/?e={0}&n=sendappstorelink";
        /// <summary>
        /// Opened in the default browser when the email request fails or returns anything other
        /// than "0".
        /// </summary>
        const string URL_APP_STORE = "https://play.google.com/store/apps/details?id=com.application.branevan";
        /// <summary>
        /// Kept in a field so that wc_DownloadStringCompleted can dispose the client after its
        /// request completes.
        /// </summary>
        WebClient wc;
        /// <summary>
        /// Set after TryReconnect has subscribed to all SP2PManager events, so later timer ticks do
        /// not add duplicate handlers.
        /// </summary>
        bool EventHandlersSet;

        /// <summary>
        /// Thread running SignIn, kept so that Logout can abort a sign-in that is still in
        /// progress.
        /// </summary>
        Thread signIn;
        /// <summary>
        /// User returned by login or account creation, shared between worker threads. It becomes
        /// User.LocalUser only after FinalizeSignIn has saved it.
        /// </summary>
        User signingInUser;

        /// <summary>
        /// The Tag string of the ConnectionState text block is the only store for this state. The
        /// setter touches UI elements, so callers on worker threads wrap it in Dispatcher.Invoke.
        /// </summary>
        public ClientState State
        {
            get
            {
                // A Tag that is null or holds an unknown string falls through to NONE, which is
                // the case before the setter has first run.
                switch ((string)ConnectionState.Tag)
                {
                    case "ONLINE":
                        return ClientState.ONLINE;
                    case "OFFLINE":
                        return ClientState.OFFLINE;
                    case "RECEIVING":
                        return ClientState.RECEIVING;
                    default:
                        return ClientState.NONE;
                }
            }
            set
            {
                // NONE and any other value leave the label and the panels unchanged.
                switch (value)
                {
                    case ClientState.ONLINE:
                        ConnectionState.Text = this.FindString(LocalMessages.Online).ToUpper();
                        ConnectionState.Tag = "ONLINE";
                        ConnectionState.Foreground = (SolidColorBrush)this.FindResource("ConnectedColor");

                        // A non-null Peer is how the code marks a device as online, so going
                        // online gives the local device a new Peer and going offline clears it.
                        if (Device.LocalDevice != null)
                            Device.LocalDevice.Peer = new Peer();

                        // When nobody is signed in, reaching the server brings up the sign-in
                        // panel.
                        if (User.LocalUser == null)
                            ShowSignInPanel();
                        break;
                    case ClientState.OFFLINE:
                        ConnectionState.Text = this.FindString(LocalMessages.Offline).ToUpper();
                        ConnectionState.Tag = "OFFLINE";
                        ConnectionState.Foreground = (SolidColorBrush)this.FindResource("OfflineColor");

                        if (Device.LocalDevice != null)
                            Device.LocalDevice.Peer = null;

                        // Only an unsigned user sees the unreachable panel; a signed-in user keeps
                        // the current panel while offline.
                        if (User.LocalUser == null)
                            ShowPanel(ServerUnreachable);

                        break;
                    // RECEIVING changes only the label; it leaves peers and panels alone.
                    case ClientState.RECEIVING:
                        ConnectionState.Text = this.FindString(LocalMessages.Receiving).ToUpper();
                        ConnectionState.Tag = "RECEIVING";
                        ConnectionState.Foreground = (SolidColorBrush)this.FindResource("ReceivingColor");
                        break;
                }
            }
        }

        /// <summary>
        /// The handlers are wired before the first call to TryReconnect. That call runs right away,
        /// so the first connection attempt does not wait 15 seconds; the timer then repeats it.
        /// </summary>
        public TransferControl()
        {
            InitializeComponent();

            Device.TransferringStateChanged += Device_onTransferringStateChanged;
            LatestTransferredManager.Instance.onPictureAdded += LatestTransferredManager_onPictureAdded;
            tryReconnectTimer.Elapsed += TryReconnect;
            // TryReconnect does not read its event arguments, so passing null is enough for this
            // direct call.
            TryReconnect(this, null);
            tryReconnectTimer.Start();
        }

        #region SyncProtocols
        /// <summary>
        /// Once a session opens, location and device information are reported through EventManager.
        /// </summary>
        private void ConnectionManager_onSessionOpenSuccess(ConnectionManager ConnectionManager)
        {
            EventManager.Instance.AddLocation();
            EventManager.Instance.DeviceInfo();
        }

        /// <summary>
        /// The failure reason is logged as an exception message. The unreachable panel appears only
        /// when no user is signed in. Any error raised while handling the failure is logged too.
        /// </summary>
        private void ConnectionManager_onSessionOpenFailure(ConnectionManager ConnectionManager, ConnectionManager.SessionFailReason Reason)
        {
            try
            {
                EventManager.Instance.Error("ConnectionManager_onSessionOpenFailure", new Exception(Reason.ToString()));

                if (User.LocalUser == null)
                    ShowPanel(ServerUnreachable);
            }
            catch (Exception e)
            {
                EventManager.Instance.Error("ConnectionManager_onSessionOpenFailure", e);
            }
        }

        /// <summary>
        /// Connected updates the tray icon, signs the user in or reauthenticates, and then sets
        /// ONLINE. Disconnected grays the icon, drops every device peer and sets OFFLINE. Any other
        /// status is ignored.
        /// </summary>
        private void ConnectionManager_onStatusChange(object sender, ConnectionManager.ConnectionManagerStatus Status)
        {
            switch (Status)
            {
                case ConnectionManager.ConnectionManagerStatus.Connected:
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            // Errors while loading the icon are swallowed, so a tray problem
                            // cannot stop the sign-in steps that follow.
                            Global.TrayIcon.Icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Branevan;component/Media/Icons/branevan_ico256.ico")).Stream);
                            Global.TrayIcon.Text = LocalMessages.Branevan + " " + Global.MainWindow.FindString(LocalMessages.Online);
                        }
                        catch { }
                    }));

                    // Marks a successful auto sign-in, so the reauthentication block below is
                    // skipped for a user that FinalizeSignIn has just set up.
                    bool signedIn = false;
                    // Auto sign-in needs three things: no current user, RememberMe set, and a
                    // stored username in email format.
                    if (User.LocalUser == null && UserSettingsManager.Instance.RememberMe && UserSettingsManager.Instance.Username.IsEmailFormat())
                    {
                        try
                        {
                            StartLoading((string)this.FindResource(LocalMessages.AutoSigningIn));

                            // The stored password is passed without the hashing that SignIn
                            // applies, because it is the value FinalizeSignIn saved from
                            // signingInUser.Password.
                            signingInUser = User.LogInUser(UserSettingsManager.Instance.Username, UserSettingsManager.Instance.Password);

                            EventManager.Instance.SignInAuto();
                            signedIn = true;

                            // FinalizeSignIn reads only Username and RememberMe from these
                            // credentials and takes the password from signingInUser, so an empty
                            // Password is enough here.
                            FinalizeSignIn(new Dialogs.UserCredentials()
                            {
                                Username = UserSettingsManager.Instance.Username,
                                Password = "",
                                RememberMe = UserSettingsManager.Instance.RememberMe,
                                Result = ResultType.OK
                            });
                        }
                        catch
                        {
                            // FinalizeSignIn handles its own exceptions, so a failure here comes
                            // from the login or the event call, and the loading panel gives way to
                            // the sign-in panel.
                            this.Dispatcher.Invoke(new Action(() => { ShowSignInPanel(); }));
                        }
                    }

                    // A user already in memory, for example after a reconnect, is reauthenticated.
                    // If that fails, the user is logged out locally, cleared, and sent back to the
                    // sign-in panel, and the error is logged.
                    if (User.LocalUser != null && !signedIn)
                    {
                        try
                        {
                            User.LocalUser = User.LocalUser.Authenticate();
                        }
                        catch (Exception e)
                        {
                            try
                            {
                                // Errors from Logout are ignored, so the local user is still
                                // cleared below.
                                User.LocalUser.Logout();
                            }
                            catch { }
                            User.LocalUser = null;

                            ShowSignInPanel();

                            EventManager.Instance.Error("Reauthentication failed", e);
                        }

                        // The user's peers are queried only when reauthentication succeeded.
                        if (User.LocalUser != null)
                            QueryActivePeers();
                    }

                    // ONLINE is set after the sign-in work. If still nobody is signed in, the
                    // setter then shows the sign-in panel.
                    this.Dispatcher.Invoke(new Action(() => { State = ClientState.ONLINE; }));
                    break;
                case ConnectionManager.ConnectionManagerStatus.Disconnected:
                    Global.MainWindow.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            Global.TrayIcon.Icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Branevan;component/Media/Icons/branevan_ico256_gray.ico")).Stream);
                            Global.TrayIcon.Text = LocalMessages.Branevan + " " + Global.MainWindow.FindString(LocalMessages.Offline);
                        }
                        catch { }
                    }));

                    // Every device peer is destroyed, so recheckOnlineDevices counts no device as
                    // online while the connection is down.
                    if (User.LocalUser != null)
                    {
                        foreach (Device device in User.LocalUser.Devices)
                            device.DestroyDevicePeer();
                    }

                    this.Dispatcher.Invoke(new Action(() => { State = ClientState.OFFLINE; }));
                    break;
            }
        }

        /// <summary>
        /// Handles a message from another peer according to MessageType. Every branch except
        /// UserBackground reads User.LocalUser as already set, and unknown types are ignored.
        /// </summary>
        private void ConnectionManager_onReceiveInstantMessage(Guid FromPeer, Guid FromPeerCheckpoint, Guid MessageGUID, int MessageType, byte[] Data)
        {
            // UserOnline from a peer that no device holds yet leads to a query by that peer's UID.
            // Its response reaches ConnectionManager_onPeerQueryResponse, which attaches the peer
            // to a device.
            if (MessageType == (int)MessageTypes.UserOnline)
            {
                if (User.LocalUser.Devices.Count(d => d.Peer != null && d.Peer.UID.Equals(FromPeer)) == 0)
                {
                    SP2PManager.Instance.Query("UID:\"" + FromPeer + "\"");
                    return;
                }
            }
            else if (MessageType == (int)MessageTypes.UserSaved)
            {
                // UserSaved means the user record was changed elsewhere. The local copy is
                // destroyed and reloaded from the index by UID, the old password is carried over,
                // and peers are queried again. If the index returns no user, nothing more happens.
                User.LocalUser.Destroy(false);
                var users = SP2PManager.Instance.VNIndexManager.QueryUsers("UID:\"" + User.LocalUser.UID + "\"");
                if (users.Count > 0)
                {
                    // The password is read before User.LocalUser is replaced, because the new
                    // object is built from the index result.
                    string password = User.LocalUser.Password;
                    User.LocalUser = new User(users.First());
                    User.LocalUser.Password = password;

                    QueryActivePeers();
                    return;
                }
            }
            else if (MessageType == (int)MessageTypes.UserOffline)
            {
                try
                {
                    // First throws when no device holds this peer, and the empty catch below
                    // absorbs that. Setting ONLINE resets the label, for example after RECEIVING,
                    // and the recount updates the online text.
                    Device device = User.LocalUser.Devices.First(d => d.Peer != null && d.Peer.UID == FromPeer);
                    if (device != null)
                    {
                        device.DestroyDevicePeer();
                        this.Dispatcher.Invoke(new Action(() => { State = ClientState.ONLINE; }));
                        recheckOnlineDevices();
                    }
                }
                catch
                {

                }
            }
            else if (MessageType == (int)MessageTypes.UserBackground)
            {
                // The data is a background image for the sending device; saving it is retried, see
                // HandleUserBackgroundInstantMessage.
                HandleUserBackgroundInstantMessage(FromPeer, Data);
            }
            else if (MessageType == (int)MessageTypes.ResetTransfer)
            {
                // Resets the transfer on the device that holds this peer; an unknown peer is
                // ignored.
                Device device = User.LocalUser.Devices.FirstOrDefault(d => d.Peer != null && d.Peer.UID.Equals(FromPeer));
                if (device != null)
                {
                    device.ResetTransfer();
                    return;
                }
            }
            else if (MessageType == (int)MessageTypes.UserRemoved)
            {
                // Data must hold exactly the 16 bytes that Guid(byte[]) accepts; it is the UID of
                // the removed device. Both UIDs are compared as strings, and the freshly loaded
                // record decides what happens.
                Device deviceToRemove = Device.FindDeviceByUID(new Guid(Data));
                Device remDevice = User.LocalUser.Devices.FirstOrDefault(t => t.UID.ToString() == deviceToRemove.UID.ToString());
                if (remDevice != null)
                {
                    // An empty Username means the device no longer belongs to a user. If it is
                    // this machine the user is logged out on the UI thread; otherwise its peer is
                    // destroyed and it is removed from both device lists. A device that still has
                    // a user only gets its VObject refreshed.
                    if (deviceToRemove.Username == "")
                    {
                        if (deviceToRemove.UID.ToString() == Device.LocalDevice.UID.ToString())
                        {
                            this.Dispatcher.Invoke(new Action(() => { Logout(); }));
                            return;
                        }

                        remDevice.DestroyDevicePeer();
                        User.LocalUser.Devices.Remove(remDevice);
                        Global.MainWindow._devices.RemoveDevice(remDevice);
                    }
                    else
                    {
                        remDevice.VObject = deviceToRemove.VObject;
                    }
                }
            }
        }

        /// <summary>
        /// Waits 500 ms through Helper.Delay, then looks for the device holding FromPeer; the peer
        /// may not be attached yet. If none is found it sleeps 1500 ms and tries again, so attempts
        /// are about 2 s apart. With tries = 5 and no match ever, five attempts run before tries
        /// reaches 0. The image is written to the app data folder under the device UUID.
        /// </summary>
        private static void HandleUserBackgroundInstantMessage(Guid FromPeer, byte[] Data, int tries = 5)
        {
            // Ends the chain once the tries are used up: 5, 4, 3, 2, 1, then 0 returns.
            if (tries <= 0)
                return;

            sP2PLib.Helper.Delay(500, delegate()
            {
                Device device = User.LocalUser.Devices.FirstOrDefault(d => d.Peer != null && d.Peer.UID.Equals(FromPeer));
                if (device != null)
                {
                    string wallpaperPath = Path.Combine(UserSettingsManager.AppDataFolder, device.UUID);
                    try
                    {
                        File.WriteAllBytes(wallpaperPath, Data);
                    }
                    catch (Exception e)
                    {
                        EventManager.Instance.Error("Wallpaper saving", e);
                        // A write error logs and starts another attempt with one try fewer;
                        // RefreshWallpaper below still runs for this attempt.
                        HandleUserBackgroundInstantMessage(FromPeer, Data, tries - 1);
                    }

                    device.RefreshWallpaper();
                }
                else
                {
                    Thread.Sleep(1500);
                    HandleUserBackgroundInstantMessage(FromPeer, Data, tries - 1);
                }
            });

        }

        /// <summary>
        /// Only completed responses attach peers. Each found peer other than this machine, matched
        /// by UUID without regard to case, gets a Device that is found or created. The device
        /// receives the peer, is notified and sent the wallpaper, and its UID is collected.
        /// Afterwards state tracking is registered so ConnectionManager_onPeerStateChanged gets
        /// updates, WasChanged is cleared and the online count is redrawn.
        /// </summary>
        private void ConnectionManager_onPeerQueryResponse(List<Peer> FoundPeers, bool Completed, Guid QueryTransactionID, int Page, int PageLimit, int TotalPeers)
        {
            if (User.LocalUser == null)
                return;

            // FirstHookUp at DateTime.MinValue means no peer has ever been found; the first
            // non-empty response stamps and saves it.
            if (FoundPeers.Count > 0 && User.LocalUser.FirstHookUp == DateTime.MinValue)
            {
                User.LocalUser.FirstHookUp = DateTime.Now;
                User.LocalUser.SaveChanges();
            }

            List<Guid> peersUID = new List<Guid>();
            if (User.LocalUser != null)
            {
                // An incomplete response attaches nothing, but the steps after this block still
                // run, including clearing WasChanged.
                if (Completed)
                {

                    foreach (Peer peer in FoundPeers)
                    {
                        if (!Device.LocalDevice.UUID.Equals(peer["uuid"].ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            Device device = User.LocalUser.Devices.Where(dev => dev.UUID.Equals(peer["uuid"].ToString(), StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                            if (device == null)
                            {
                                // A device not yet in the user's list is loaded by UUID and
                                // appended to it.
                                device = Device.FindDeviceByUUID(peer["uuid"].ToString());
                                User.LocalUser.Devices.Add(device);
                            }

                            device.Peer = peer;

                            // FinalizeSignIn sets WasChanged after adding a new local device.
                            // Peers are then told UserSaved so they reload the user, as the
                            // UserSaved branch above does; otherwise they get UserOnline.
                            if (User.LocalUser.WasChanged)
                                device.SendUserSaved();
                            else
                                device.SendUserOnline();

                            //send wallpaper of this user to the new device
                            device.SendUserWallpaper();

                            peersUID.Add(peer.UID);

                            if (device.Type == DeviceType.SENDER)
                            {
                                // A SENDER device coming online replaces the no-device panel with
                                // the status panel.
                                this.Dispatcher.Invoke(new Action(() => { if (NoDeviceFoundPanel.Visibility == Visibility.Visible) ShowPanel(StatusPanel); }));
                            }

                            EventManager.Instance.DeviceOnline(device.UUID);
                        }
                    }
                }
            }

            if (peersUID.Count > 0)
            {
                // Only the peers from this response are registered for state tracking.
                SP2PManager.Instance.RegisterStateTracking(peersUID);
            }

            // Cleared after every response, so UserSaved goes only to the peers of the first
            // response after a change.
            User.LocalUser.WasChanged = false;

            recheckOnlineDevices();
        }

        /// <summary>
        /// Counts devices other than this one that hold a peer and picks a localized phrase. Counts
        /// 1 to 4 have their own strings; 0 and 5 or more use the formatted string. For example, 2
        /// gives DevicesTwoOnline and 7 gives DevicesOnline filled with 7. The main window's device
        /// list is then refreshed.
        /// </summary>
        void recheckOnlineDevices()
        {
            int totalOnline = User.LocalUser.Devices.Count(d => d.Peer != null && d.UID != Device.LocalDevice.UID);

            DevicesOnline.Dispatcher.Invoke(new Action(() =>
            {
                if (totalOnline == 1)
                    DevicesOnline.Text = " " + this.FindString(LocalMessages.DeviceOnline);
                else if (totalOnline == 2)
                    DevicesOnline.Text = " " + this.FindString(LocalMessages.DevicesTwoOnline);
                else if (totalOnline == 3)
                    DevicesOnline.Text = " " + this.FindString(LocalMessages.DevicesThreeOnline);
                else if (totalOnline == 4)
                    DevicesOnline.Text = " " + this.FindString(LocalMessages.DevicesFourOnline);
                else
                    DevicesOnline.Text = " " + this.FindString(LocalMessages.DevicesOnline).FormatWith(totalOnline);
            }));

            Global.MainWindow.RefreshDevices();
        }

        /// <summary>
        /// A state of 0 takes the offline branch and drops the device's peer; any other value
        /// attaches the peer again. A peer that no device holds makes First throw, which the empty
        /// catch ignores.
        /// </summary>
        private void ConnectionManager_onPeerStateChanged(Peer Peer, uint state)
        {
            try
            {
                Device device = User.LocalUser.Devices.First(d => d.Peer != null && d.Peer.UID == Peer.UID);

                if (state == 0)
                {
                    EventManager.Instance.DeviceOffline(device.UUID);
                    device.DestroyDevicePeer();
                }
                else
                {
                    device.Peer = Peer;
                    EventManager.Instance.DeviceOnline(device.UUID);
                }

                recheckOnlineDevices();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Finds the device by the peer's uuid, refreshes its object from the index when a lookup
        /// succeeds, attaches the peer and starts the transfer under the given transaction. An
        /// unknown uuid throws inside First and is ignored.
        /// </summary>
        private void ConnectionManager_onPeerAccepted(Peer Peer, Guid TransactionUID)
        {
            try
            {
                Device device = User.LocalUser.Devices.First(d => d.UUID == Peer["uuid"].ToString());
                VObject deviceObject = null;
                try
                {
                    // A failed lookup leaves deviceObject null, so the device keeps its current
                    // object.
                    deviceObject = SP2PManager.Instance.VNIndexManager.QueryObjects("UID:\"" + device.UID + "\"").FirstOrDefault();
                }
                catch
                {

                }

                if (deviceObject != null)
                    device.SetObject(deviceObject);

                device.Peer = Peer;
                device.StartTransfer(Peer, TransactionUID);
            }
            catch
            {

            }
        }
        #endregion

        /// <summary>
        /// Sends a query of the form UID:{$in:[...]}, filled with the JSON list of the user's peer
        /// UIDs. The results arrive through ConnectionManager_onPeerQueryResponse, and errors are
        /// logged and shown on the UI thread.
        /// </summary>
        private void QueryActivePeers()
        {
            try
            {
                string uidsJson = User.LocalUser.GetPeersUidsJson();
                string query = "UID:{$in:" + uidsJson + "}";

                SP2PManager.Instance.Query(query);
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        EventManager.Instance.Error("Error getting active peers", ex);
                        MessageDialog.ShowError("Error getting active peers", ex.Message);
                    }));
            }
        }

        /// <summary>
        /// Forwards only ONLINE and RECEIVING to State, on the UI thread; other states are ignored.
        /// </summary>
        private void Device_onTransferringStateChanged(object sender, TransferringStateChangedArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    switch (e.ClientState)
                    {
                        case ClientState.ONLINE:
                            State = ClientState.ONLINE;
                            break;
                        case ClientState.RECEIVING:
                            State = ClientState.RECEIVING;
                            break;
                    }
                }));
        }

        /// <summary>
        /// Adds a MiniThumb for each new picture, placed further left for each thumbnail already
        /// shown, and hides the oldest ones beyond MAX_THUMB_COUNT. A thumb leaves the panel when
        /// it raises onCompleted.
        /// </summary>
        private void LatestTransferredManager_onPictureAdded(object sender, PictureAddedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    MiniThumb thumb = new MiniThumb(e.LastPicture);
                    thumb.onCompleted += new MiniThumb.OnCompleted(MiniThumb_AnimationCompleted);

                    // Each existing thumbnail moves the new one 30 left. For example, with ActualWidth
                    // 300 and 2 children, marginLeft is 240 and the thumb's left margin is 210.
                    double marginLeft = this.ActualWidth - (LatestTransferred.Children.Count * 30);

                    // The thumb is placed 30 further left than marginLeft.
                    thumb.Margin = new Thickness(marginLeft - 30, 0, 0, 0);
                    LatestTransferred.Children.Add(thumb);

                    // The count includes the thumb just added. With 17 children and a limit of 15,
                    // i runs over 0 and 1, hiding the two oldest.
                    for (int i = 0; i < LatestTransferred.Children.Count - MAX_THUMB_COUNT; i++)
                    {
                        try
                        {
                            (LatestTransferred.Children[i] as MiniThumb).Hide();
                        }
                        catch { }
                    }
                }));
        }

        /// <summary>
        /// Removes a thumb from the panel once it reports completion; errors are ignored.
        /// </summary>
        private void MiniThumb_AnimationCompleted(object sender, EventArgs e)
        {
            try
            {
                LatestTransferred.Children.Remove(sender as MiniThumb);
            }
            catch { }
        }

        #region Status Panel
        /// <summary>
        /// Subscribes to the SP2PManager events once, then opens the connection unless it is
        /// Connected or Connecting, so ticks during an attempt do nothing. On an exception the
        /// handlers are unsubscribed if registration did not finish, so the next tick starts clean.
        /// The error is logged and the unreachable panel is shown, except for exception code 8994.
        /// </summary>
        private void TryReconnect(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (!EventHandlersSet)
                {
                    SP2PManager.Instance.onStatusChange += ConnectionManager_onStatusChange;
                    SP2PManager.Instance.onPeerQueryResponse += ConnectionManager_onPeerQueryResponse;
                    SP2PManager.Instance.onReceiveInstantMessage += ConnectionManager_onReceiveInstantMessage;
                    SP2PManager.Instance.onPeerStateChanged += ConnectionManager_onPeerStateChanged;
                    SP2PManager.Instance.onPeerAccepted += ConnectionManager_onPeerAccepted;
                    SP2PManager.Instance.onSessionOpenSuccess += ConnectionManager_onSessionOpenSuccess;
                    SP2PManager.Instance.onSessionOpenFailure += ConnectionManager_onSessionOpenFailure;
                    // The flag is set only after all seven subscriptions have succeeded.
                    EventHandlersSet = true;
                }

                if (SP2PManager.Instance.Status != ConnectionManager.ConnectionManagerStatus.Connected &&
                    SP2PManager.Instance.Status != ConnectionManager.ConnectionManagerStatus.Connecting)
                {
                    SP2PManager.Instance.Open();
                }
            }
            catch (Exception ex)
            {
                // Removing a handler that was never added has no effect on these events, so
                // unsubscribing all seven is harmless after a partial registration.
                if (!EventHandlersSet)
                {
                    try
                    {
                        SP2PManager.Instance.onStatusChange -= ConnectionManager_onStatusChange;
                        SP2PManager.Instance.onPeerQueryResponse -= ConnectionManager_onPeerQueryResponse;
                        SP2PManager.Instance.onReceiveInstantMessage -= ConnectionManager_onReceiveInstantMessage;
                        SP2PManager.Instance.onPeerStateChanged -= ConnectionManager_onPeerStateChanged;
                        SP2PManager.Instance.onPeerAccepted -= ConnectionManager_onPeerAccepted;
                        SP2PManager.Instance.onSessionOpenSuccess -= ConnectionManager_onSessionOpenSuccess;
                        SP2PManager.Instance.onSessionOpenFailure -= ConnectionManager_onSessionOpenFailure;
                    }
                    catch { }
                }

                EventManager.Instance.Error("TryReconnect", ex);

                if (ex is sP2PException)
                {
                    var castedEx = ex as sP2PException;
                    // For exception code 8994 the error is only logged and the panels stay as they
                    // are.
                    if (castedEx != null && castedEx.ExceptionCode == 8994)
                    {
                        return;
                    }
                }

                // Always invoked on the dispatcher, because the timer calls TryReconnect from a
                // thread-pool thread.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    SignInPanel.Visibility = Visibility.Hidden;
                    ServerUnreachable.Visibility = Visibility.Visible;
                }));
            }
        }

        /// <summary>
        /// Opens the sign up dialog.
        /// </summary>
        private void CreateAccount_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The dialog runs on the UI thread; the account is then created on a new foreground
            // thread, unlike the background thread that SignIn uses.
            var data = SignUpDialog.GetSignUpData();

            if (data.Result == ResultType.CANCEL)
                return;

            new Thread(CreateAccount).Start(data);
        }

        /// <summary>
        /// Creates a branevan account.
        /// </summary>
        /// <param name="credentials">UserCredentials</param>
        private void CreateAccount(object credentials)
        {
            // An argument that is not UserCredentials is ignored.
            if (!(credentials is UserCredentials))
                return;

            StartLoading(this.FindString(LocalMessages.CreatingUserAccount));

            UserCredentials data = credentials as UserCredentials;

            #region Creating User Account
            try
            {
                // The credential is the ToSHA256 value of username followed by password, as in
                // SignIn, so both yield the same value for the same input.
                signingInUser = User.CreateUser(data.Username, (data.Username + data.Password).ToSHA256());
            }
            catch (UserAlreadyExistsException)
            {
                // Every failure returns to the sign-in panel before showing its message. When the
                // user already exists, the sign-up dialog reopens prefilled, and unless it is
                // cancelled creation runs again on a new thread.
                ShowSignInPanel();

                this.Dispatcher.Invoke(new Action(() =>
                {
                    MessageDialog.ShowError(this.FindString(LocalMessages.UserAlreadyExistsTitle), this.FindString(LocalMessages.UserAlreadyExists).FormatWith(data.Username));
                    data = SignUpDialog.GetSignUpData(data.Username, data.Password);

                    if (data.Result != ResultType.CANCEL)
                        new Thread(CreateAccount).Start(data);
                }));

                return;
            }
            catch (AuthenticationServerUnreachableException)
            {
                ShowSignInPanel();

                this.Dispatcher.Invoke(new Action(() =>
                {
                    MessageDialog.ShowError(this.FindString(LocalMessages.NoConnection), this.FindString(LocalMessages.NoMobileDeviceFound));
                }));

                return;
            }
            catch (Exception ex)
            {
                ShowSignInPanel();

                this.Dispatcher.Invoke(new Action(() =>
                {
                    MessageDialog.ShowError(this.FindString(LocalMessages.Error), ex.Message);
                }));

                return;
            }
            #endregion

            EventManager.Instance.SignUp();

            // After sign-up, a request is sent with the escaped username, null becoming an empty
            // string. wc_DownloadStringCompleted reacts to the answer and disposes the client.
            wc = new WebClient();
            wc.DownloadStringAsync(new Uri(string.Format(URL_SEND_MOBILE_APP, Uri.EscapeDataString(data.Username ?? ""))));
            wc.DownloadStringCompleted += wc_DownloadStringCompleted;

            FinalizeSignIn(data);
        }

        /// <summary>
        /// A result of "0" shows the email-sent message. Any other result, or a failed request,
        /// shows the install message and opens the store page. The client is disposed afterwards in
        /// every case.
        /// </summary>
        void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                if (e.Result == "0")
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageDialog.ShowInfo(this.FindString(LocalMessages.DownloadBranevanMobile), this.FindString(LocalMessages.WeSentYouEmail));
                    }));
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageDialog.ShowInfo(this.FindString(LocalMessages.DownloadBranevanMobile), this.FindString(LocalMessages.InstallBranevanMobile));
                    }));

                    try
                    {
                        System.Diagnostics.Process.Start(URL_APP_STORE);
                    }
                    catch { }
                }
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    MessageDialog.ShowInfo(this.FindString(LocalMessages.DownloadBranevanMobile), this.FindString(LocalMessages.InstallBranevanMobile));
                }));

                try
                {
                    System.Diagnostics.Process.Start(URL_APP_STORE);
                }
                catch { }
            }

            try
            {
                if (wc != null)
                    wc.Dispose();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Opens the sign in dialog.
        /// </summary>
        private void SignIn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The dialog is modal on the UI thread; the sign-in itself runs on a background thread
            // kept in signIn.
            var data = SignInDialog.GetSignInData();

            if (data.Result == ResultType.CANCEL)
                return;

            signIn = new Thread(SignIn);
            signIn.IsBackground = true;
            signIn.Start(data);
        }

        /// <summary>
        /// Signs in the branevan user.
        /// </summary>
        /// <param name="credentials">UserCredentials</param>
        private void SignIn(object credentials)
        {
            if (!(credentials is UserCredentials))
                return;

            // The loading panel covers the sign-in panel until one of the outcomes below replaces
            // it.
            StartLoading((string)this.FindResource(LocalMessages.SigningIn));

            UserCredentials data = credentials as UserCredentials;

            #region Sign in User
            try
            {
                // The same credential as in CreateAccount: ToSHA256 of username followed by
                // password.
                signingInUser = User.LogInUser(data.Username, (data.Username + data.Password).ToSHA256());
            }
            catch (UserNotFoundException)
            {
                // For an unknown user the person is asked whether to sign up. Yes opens the
                // sign-up dialog prefilled, and unless it is cancelled CreateAccount runs on a new
                // thread.
                ShowSignInPanel();

                this.Dispatcher.Invoke(new Action(() =>
                {
                    ResultType result = YesNoDialog.Show(this.FindString(LocalMessages.UserNotFoundTitle), this.FindString(LocalMessages.UserNotFound).FormatWith(data.Username));

                    if (result == ResultType.YES)
                    {
                        data = SignUpDialog.GetSignUpData(data.Username, data.Password);

                        if (data.Result != ResultType.CANCEL)
                        {
                            Thread thread = new Thread(CreateAccount);
                            thread.Start(data);
                        }
                    }
                }));

                return;
            }
            catch (AuthenticationServerUnreachableException)
            {
                ShowSignInPanel();

                this.Dispatcher.Invoke(new Action(() =>
                {
                    MessageDialog.ShowError(this.FindString(LocalMessages.NoConnection), this.FindString(LocalMessages.NoMobileDeviceFound));
                }));

                return;
            }
            catch (Exception ex)
            {
                ShowSignInPanel();

                this.Dispatcher.Invoke(new Action(() =>
                {
                    MessageDialog.ShowError(this.FindString(LocalMessages.Error), ex.Message);
                }));

                return;
            }
            #endregion

            EventManager.Instance.SignIn();

            FinalizeSignIn(data);
        }

        /// <summary>
        /// Saves the settings, finds or creates the local device, syncs the peer name, then saves
        /// the device and the user before publishing User.LocalUser and querying peers. Any
        /// exception restarts the whole block after 1 s, for at most maxTries attempts. With the
        /// default of 5 and constant failure, the call that reaches 0 shows an error and returns to
        /// the sign-in panel.
        /// </summary>
        private void FinalizeSignIn(UserCredentials data, int maxTries = 5)
        {
            if (maxTries <= 0)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    MessageDialog.ShowError("Error Signing in", "We could not sign in you this time.");
                }));

                ShowSignInPanel();
                return;
            }

            try
            {
                #region Finalize Settings
                UserSettingsManager.Instance.Username = data.Username;
                UserSettingsManager.Instance.RememberMe = data.RememberMe;

                // The password is stored only with RememberMe. It is signingInUser.Password, the
                // value auto sign-in later passes to LogInUser.
                if (UserSettingsManager.Instance.RememberMe)
                    UserSettingsManager.Instance.Password = signingInUser.Password;
                else
                    UserSettingsManager.Instance.Password = "";

                Device.LocalDevice = Device.FindDeviceByUUID(Device.HostUID);

                // A new local device starts as a RECEIVER named after the host, with zero
                // counters. WasChanged is set so the next peer response sends UserSaved to the
                // other devices.
                if (Device.LocalDevice == null)
                {
                    Device.LocalDevice = new Device();
                    Device.LocalDevice.Username = signingInUser.Username;
                    Device.LocalDevice.UserUID = signingInUser.UID;
                    Device.LocalDevice.UUID = Device.HostUID;
                    Device.LocalDevice.Alias = System.Net.Dns.GetHostName();
                    Device.LocalDevice.CreateDate = DateTime.Now;
                    Device.LocalDevice.LastTransferDate = DateTime.MinValue;
                    Device.LocalDevice.PicturesToTransfer = 0;
                    Device.LocalDevice.TransferredImages = 0;
                    Device.LocalDevice.Type = DeviceType.RECEIVER;

                    signingInUser.Devices.Add(Device.LocalDevice);

                    signingInUser.WasChanged = true;
                }
                else if (signingInUser.Devices.Count(d => d.UUID == Device.LocalDevice.UUID) == 0)
                {
                    signingInUser.Devices.Add(Device.LocalDevice);
                }

                // The peer name is kept equal to the device alias.
                if (Device.LocalDevice.Alias != (string)SP2PManager.Instance.LocalPeer["name"])
                {
                    SP2PManager.ChangeName(Device.LocalDevice.Alias);
                }

                Device.LocalDevice.Username = signingInUser.Username;
                Device.LocalDevice.UserUID = signingInUser.UID;
                signingInUser.LastSignInPC = DateTime.Now;
                // Removes every "v" from the Version resource and appends " Win"; for example
                // "v2.1" becomes "2.1 Win".
                Device.LocalDevice.Version = ((string)this.FindResource("Version")).Replace("v","") + " Win";

                // The device is saved before the user. Its entry is then replaced by UID, so the
                // list holds the current object exactly once when the user is saved.
                Device.LocalDevice.SaveChanges();
                signingInUser.Devices.RemoveAll(d => d.UID == Device.LocalDevice.UID);
                signingInUser.Devices.Add(Device.LocalDevice);
                signingInUser.SaveChanges();

                // Published only after both saves succeed; the event handlers treat a null
                // LocalUser as signed out.
                User.LocalUser = signingInUser;
                #endregion

                // The status panel is shown first. With no SENDER device, the no-device panel is
                // made visible on top of it, since that branch of ShowPanel changes only its own
                // panel.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        Username.Text = User.LocalUser.Username;
                        ShowPanel(StatusPanel);

                        if (signingInUser.Devices.Count(d => d.Type == DeviceType.SENDER) == 0)
                        {
                            EventManager.Instance.OnlyOneDevice();

                            ShowPanel(NoDeviceFoundPanel);
                        }
                    }
                    catch { }
                }));

                QueryActivePeers();
            }
            catch (Exception ex)
            {
                EventManager.Instance.Error("Finalize settings", ex);
                // The sleep blocks the worker thread between attempts, never the UI thread.
                Thread.Sleep(1000);
                FinalizeSignIn(data, maxTries - 1);
            }
        }

        private void ForgottenPassword_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The dialog is prefilled with the stored username.
            ForgottenPasswordDialog.Show(UserSettingsManager.Instance.Username);
        }

        /// <summary>
        /// Aborts any pending sign-in thread; errors, such as no thread having been started, are
        /// ignored. The user is logged out on a background thread and the panel is chosen from
        /// State.
        /// </summary>
        public void Logout()
        {
            try
            {
                try
                {
                    signIn.Abort();
                }
                catch { }

                // LocalUser is cleared before the network logout, so handlers running meanwhile
                // already see no user.
                Thread t = new Thread(() => { User user = User.LocalUser; User.LocalUser = null; user.Logout(); });
                t.IsBackground = true;
                t.Start();

                EventManager.Instance.LogOut();

                // Any state other than ONLINE, including RECEIVING, leads to the unreachable
                // panel.
                if (State == ClientState.ONLINE)
                    ShowPanel(SignInPanel);
                else
                    ShowPanel(ServerUnreachable);
            }
            catch (Exception ex)
            {
                EventManager.Instance.Error("Logout", ex);
            }
        }

        public void ShowSignInPanel()
        {
            ShowPanel(SignInPanel);
        }

        /// <summary>
        /// Callable from any thread; it runs synchronously on the dispatcher. It hides the other
        /// main panels and shows the loading panel with the given text and a random fact.
        /// </summary>
        public void StartLoading(string loadingText)
        {
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ServerUnreachable.Visibility = Visibility.Hidden;
                    SignInPanel.Visibility = Visibility.Collapsed;
                    StatusPanel.Visibility = Visibility.Collapsed;
                    LoadingMessage.Text = loadingText;
                    LoadingFunFact.Text = FunFacts.GetRandomFact();
                    LoadingPanel.Visibility = Visibility.Visible;
                }));
            }
        }

        private void ShowPanel(Grid panel)
        {
            // Calls from other threads are forwarded to the UI thread and wait there, so the
            // checks below always run on the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() => { ShowPanel(panel); }));
                return;
            }

            // Panels are matched by their Uid values, so each panel needs a different Uid. A grid
            // matching none of them changes nothing.
            if (panel.Uid == LoadingPanel.Uid)
            {
                StatusPanel.Visibility = Visibility.Collapsed;
                SignInPanel.Visibility = Visibility.Collapsed;
                NoDeviceFoundPanel.Visibility = Visibility.Collapsed;
                LoadingPanel.Visibility = Visibility.Visible;
                ServerUnreachable.Visibility = Visibility.Hidden;
            }
            else if (panel.Uid == SignInPanel.Uid)
            {
                StatusPanel.Visibility = Visibility.Collapsed;
                NoDeviceFoundPanel.Visibility = Visibility.Collapsed;
                LoadingPanel.Visibility = Visibility.Collapsed;
                SignInPanel.Visibility = Visibility.Visible;
                ServerUnreachable.Visibility = Visibility.Hidden;
            }
            else if (panel.Uid == StatusPanel.Uid)
            {
                SignInPanel.Visibility = Visibility.Collapsed;
                NoDeviceFoundPanel.Visibility = Visibility.Collapsed;
                LoadingPanel.Visibility = Visibility.Collapsed;
                StatusPanel.Visibility = Visibility.Visible;
                ServerUnreachable.Visibility = Visibility.Hidden;
            }
            else if (panel.Uid == ServerUnreachable.Uid)
            {
                // This branch uses Hidden rather than Collapsed, so the other panels keep their
                // layout space.
                ServerUnreachable.Visibility = Visibility.Visible;
                SignInPanel.Visibility = Visibility.Hidden;
                NoDeviceFoundPanel.Visibility = Visibility.Hidden;
                LoadingPanel.Visibility = Visibility.Hidden;
                StatusPanel.Visibility = Visibility.Hidden;
            }
            else if(panel.Uid == NoDeviceFoundPanel.Uid)
            {
                // Only the no-device panel changes here; it lies over whatever is already visible.
                NoDeviceFoundPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Opens a web page in the default browser; failures are logged.
        /// </summary>
        private void NoDeviceFoundPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://photo-vendor.example/r?awinapp");
            }
            catch (Exception ex)
            {
                EventManager.Instance.Error("No Device Clicked", ex);
            }
        }

        /// <summary>
        /// Asks the main window to show the recently transferred photos.
        /// </summary>
        private void LatestTransferred_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Global.MainWindow.ShowLatestTransferredPhotos();
        }
        #endregion

        /// <summary>
        /// disposing true also closes the SP2P connection through the static Close; the reconnect
        /// timer is disposed in both cases.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                SP2PManager.Close();
            }

            tryReconnectTimer.Dispose();
        }

        /// <summary>
        /// Disposes managed resources and skips finalization for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
