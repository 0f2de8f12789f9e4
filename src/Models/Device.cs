using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Branevan.Extensions;
using Branevan.Managers;
using sP2PLib;

namespace Branevan.Models
{
    /// <summary>
    /// Wraps a VObject of the index, as User wraps a VUser: the properties read and write its
    /// string entries. Events may be raised off the UI thread.
    /// </summary>
    public partial class Device
    {
        #region -- STATIC PROPERTIES & EVENTS

        private const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

        public static Device LocalDevice { get; set; }

        /// <summary>
        /// This PC's uuid: 64 hex digits of SHA-256 over the machine and user name, which stay
        /// the same across restarts. It also keys the stored password.
        /// </summary>
        public static string HostUID { get; } = (Environment.MachineName + "\\" + Environment.UserName).ToSHA256();

        /// <summary>
        /// Raised with RECEIVING when a transfer starts and ONLINE when it ends.
        /// </summary>
        public static event EventHandler<TransferringStateChangedArgs> TransferringStateChanged;

        #endregion

        #region -- STATIC METHODS

        /// <summary>
        /// This PC's record from the index, or a new RECEIVER record for it.
        /// </summary>
        public static Device GetLocalDeviceOrNew()
        {
            return FindDeviceByUUID(HostUID) ?? new Device
            {
                UUID = HostUID,
                Alias = System.Net.Dns.GetHostName(),
                Type = DeviceType.RECEIVER,
                CreateDate = DateTime.Now,
                LastTransferDate = DateTime.MinValue
            };
        }

        /// <summary>
        /// Reads the record from the index; null when there is none.
        /// </summary>
        public static Device FindDeviceByUID(Guid uid)
        {
            return find("UID:\"" + uid + "\"");
        }

        public static Device FindDeviceByUUID(string uuid)
        {
            return find("Properties.device_uuid:\"" + uuid + "\"");
        }

        private static Device find(string query)
        {
            VObject obj = SP2PManager.Instance.VNIndexManager.QueryObjects(query).FirstOrDefault();
            return obj == null ? null : new Device(obj);
        }

        #endregion

        #region -- INSTANCE BACKING FIELD(s)

        private VObject deviceObject;
        private Peer peer;

        #endregion

        #region -- INSTANCE PROPERTIES & EVENTS

        public event EventHandler<StateChangedArgs> StateChanged;
        public event EventHandler<TransferredImagesChangedArgs> TransferredImagesChanged;
        public event EventHandler<PicturesToTransferChangedArgs> PicturesToTransferChanged;
        public event EventHandler DeviceChanged;
        public event EventHandler<WallpaperChangedArgs> WallpaperChanged;
        public event EventHandler ReceivingStarted;
        public event EventHandler ReceivingStopped;
        public event EventHandler<ReceivingProgressChangedEventArgs> ReceivingProgressChanged;

        /// <summary>
        /// Setting it raises DeviceChanged.
        /// </summary>
        public VObject VObject
        {
            get { return deviceObject; }
            set
            {
                deviceObject = value;
                DeviceChanged.RaiseEvent(this, EventArgs.Empty);
            }
        }

        public Guid UID { get { return deviceObject.UID; } }

        public string UUID
        {
            get { return deviceObject["device_uuid"]; }
            set { deviceObject["device_uuid"] = value; }
        }

        public string Alias
        {
            get { return deviceObject["alias"]; }
            set { deviceObject["alias"] = value; }
        }

        public string Username
        {
            get { return deviceObject["Username"]; }
            set { deviceObject["Username"] = value; }
        }

        public Guid UserUID
        {
            get { Guid uid; return Guid.TryParse(deviceObject["user_uid"], out uid) ? uid : Guid.Empty; }
            set { deviceObject["user_uid"] = value.ToString(); }
        }

        public DeviceType Type
        {
            get { return (DeviceType)getNumber("type"); }
            set { deviceObject["type"] = ((int)value).ToString(); }
        }

        public DateTime CreateDate
        {
            get { return getDate("create_date"); }
            set { setDate("create_date", value); }
        }

        public DateTime LastTransferDate
        {
            get { return getDate("last_transfer_date"); }
            set { setDate("last_transfer_date", value); }
        }

        public string Version
        {
            get { return deviceObject["version"]; }
            set { deviceObject["version"] = value; }
        }

        public int TransferredImages
        {
            get { return getNumber("transferred_images"); }
            set
            {
                deviceObject["transferred_images"] = value.ToString();
                TransferredImagesChanged.RaiseEvent(this, new TransferredImagesChangedArgs { TransferredImages = value });
            }
        }

        public int PicturesToTransfer
        {
            get { return getNumber("pictures_to_transfer"); }
            set
            {
                deviceObject["pictures_to_transfer"] = value.ToString();
                PicturesToTransferChanged.RaiseEvent(this, new PicturesToTransferChangedArgs { PicturesToTransfer = value });
            }
        }

        /// <summary>
        /// Null while the device is offline. Setting it raises StateChanged.
        /// </summary>
        public Peer Peer
        {
            get { return peer; }
            set
            {
                peer = value;
                StateChanged.RaiseEvent(this, new StateChangedArgs { DeviceState = State });
            }
        }

        /// <summary>
        /// TRANSFERRING while photos are received from the device.
        /// </summary>
        public DeviceState State { get { return peer == null ? DeviceState.OFFLINE : receiving ? DeviceState.TRANSFERRING : DeviceState.ONLINE; } }

        /// <summary>
        /// The file the device's UserBackground message is written to.
        /// </summary>
        public string WallpaperPath { get { return Path.Combine(UserSettingsManager.AppDataFolder, UUID); } }

        #endregion

        #region -- CONSTRUCTORS

        public Device()
            : this(new VObject())
        {
        }

        public Device(VObject deviceObject)
        {
            this.deviceObject = deviceObject;
        }

        #endregion

        #region -- INSTANCE METHODS

        public void SaveChanges()
        {
            SP2PManager.Instance.VNIndexManager.SaveObject(deviceObject);
        }

        /// <summary>
        /// Takes the record read again from the index; the tile shows its count of files waiting.
        /// </summary>
        public void SetObject(VObject obj)
        {
            VObject = obj;
            PicturesToTransferChanged.RaiseEvent(this, new PicturesToTransferChangedArgs { PicturesToTransfer = PicturesToTransfer });
        }

        public void Rename(string alias)
        {
            Alias = alias;
        }

        /// <summary>
        /// Detaches the device from its user and drops its wallpaper copy. SaveChanges keeps the
        /// record in the index with the user cleared, which is how the other devices learn of
        /// the removal when they read it on UserRemoved.
        /// </summary>
        public void Delete()
        {
            Username = "";
            UserUID = Guid.Empty;
            File.Delete(WallpaperPath);
        }

        public void DestroyDevicePeer()
        {
            Peer = null;
        }

        public void RefreshWallpaper()
        {
            WallpaperChanged.RaiseEvent(this, new WallpaperChangedArgs { WallpaperPath = WallpaperPath });
        }

        public void SendUserOnline()
        {
            send(MessageTypes.UserOnline, null);
        }

        public void SendUserSaved()
        {
            send(MessageTypes.UserSaved, null);
        }

        public void SendUserLogout()
        {
            send(MessageTypes.UserOffline, null);
        }

        /// <summary>
        /// Sends the file the desktop shows as wallpaper, when there is one.
        /// </summary>
        public void SendUserWallpaper()
        {
            string wallpaper = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Themes", "TranscodedWallpaper");
            if (File.Exists(wallpaper))
                send(MessageTypes.UserBackground, File.ReadAllBytes(wallpaper));
        }

        /// <summary>
        /// Tells the device that the device with this UID (16 Guid bytes) was renamed or removed.
        /// </summary>
        public void SendDeviceChanged(byte[] uid)
        {
            send(MessageTypes.UserRemoved, uid);
        }

        /// <summary>
        /// Nothing is sent to an offline device or to this PC itself.
        /// </summary>
        private void send(MessageTypes type, byte[] data)
        {
            if (peer == null || (LocalDevice != null && LocalDevice.UID == UID))
                return;

            SP2PManager.Instance.SendInstantMessage(peer.UID, (int)type, data ?? new byte[0]);
        }

        /// <summary>
        /// A device is the same device as another instance with its UID, so lists rebuilt from
        /// the index still find and remove the instance a tile holds.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Device && ((Device)obj).UID == UID;
        }

        public override int GetHashCode()
        {
            return UID.GetHashCode();
        }

        /// <summary>
        /// A missing or non-numeric value reads as 0.
        /// </summary>
        private int getNumber(string key)
        {
            int number;
            return int.TryParse(deviceObject[key], out number) ? number : 0;
        }

        /// <summary>
        /// Dates are stored as User stores them; a missing value reads as DateTime.MinValue.
        /// </summary>
        private DateTime getDate(string key)
        {
            return deviceObject[key].ParseExactOrDefault(DATE_FORMAT, CultureInfo.InvariantCulture, DateTime.MinValue);
        }

        private void setDate(string key, DateTime value)
        {
            deviceObject[key] = DateTimeExtensions.ToString(value, DATE_FORMAT, "");
        }

        #endregion
    }
}
