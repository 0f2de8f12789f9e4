/*
 * Wraps a library VUser record, exposing its string properties as typed values and managing the
 * user's list of devices. Devices are loaded from two stored formats, numbered deviceN_uuid
 * entries and a bracketed list of UIDs in "devices", by querying the index manager. SaveChanges
 * writes both formats back. Static methods create, log in and look up users, converting known
 * exception messages into specific exceptions. The static LocalUser setter raises
 * LocalUserChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using sP2PLib;
using System.Windows;
using Branevan.Managers;
using Branevan.Extensions;
using System.Net.Sockets;
using Branevan.Exceptions;
using System.Globalization;
using EventManager = Branevan.Managers.EventManager;

namespace Branevan.Models
{
    public class User
    {
        #region -- STATIC BACKING FIELD(s)

        public delegate void OnLocalUserChanged(object sender, EventArgs e);

        private static User _localUser;
        private static OnLocalUserChanged _localUserChanged;

        #endregion

        #region -- STATIC PROPERTIES & EVENTS

        /// <summary>
        /// Every assignment raises LocalUserChanged with a null sender, even when the same user is
        /// assigned again.
        /// </summary>
        public static User LocalUser
        {
            get { return _localUser; }
            set
            {
                _localUser = value;
                _localUserChanged.RaiseEvent(null, new EventArgs());
            }
        }

        /// <summary>
        /// Explicit accessors forward subscriptions to the static delegate field that the LocalUser
        /// setter raises.
        /// </summary>
        public static event OnLocalUserChanged LocalUserChanged
        {
            add { _localUserChanged += value; }
            remove { _localUserChanged -= value; }
        }

        #endregion

        #region -- INSTANCE BACKING FIELD(s)

        /// <summary>
        /// Holds every persisted property, read and written by string key. It is replaced only by
        /// CreateUser.
        /// </summary>
        private sP2PLib.VUser userObject;
        /// <summary>
        /// Null until loaded. The Devices getter loads it on first access, but RemoveDevice uses
        /// this field directly.
        /// </summary>
        public List<Device> _devices = null;

        /// <summary>
        /// Device count at the last load or save. DevicesChanged compares against it.
        /// </summary>
        private int devicesCount;

        #endregion

        #region -- INSTANCE PROPERTIES & EVENTS

        public Guid UID { get { return userObject.UID; } }

        public string Username
        {
            get { return userObject["Username"]; }
            set { userObject["Username"] = value; }
        }

        public DateTime SignUpDate
        {
            // Stored as text with second precision, so milliseconds are lost on a round trip.
            // DateTime.MinValue is passed as the fallback for missing or unparsable values.
            get { return userObject["sign_up_date"].ParseExactOrDefault("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTime.MinValue); }
            set { userObject["sign_up_date"] = DateTimeExtensions.ToString(value, "yyyy-MM-dd HH:mm:ss", ""); }
        }

        public DateTime LastSignInPC
        {
            get { return userObject["last_sign_in_date_pc"].ParseExactOrDefault("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTime.MinValue); }
            set { userObject["last_sign_in_date_pc"] = DateTimeExtensions.ToString(value, "yyyy-MM-dd HH:mm:ss", ""); }
        }

        public DateTime FirstHookUp
        {
            get { return userObject["hook_up_date_first"].ParseExactOrDefault("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTime.MinValue); }
            set { userObject["hook_up_date_first"] = DateTimeExtensions.ToString(value, "yyyy-MM-dd HH:mm:ss", ""); }
        }

        public int UseLevel
        {
            get
            {
                try
                {
                    // Any failure, such as a missing, non-numeric or out-of-range value, is caught
                    // and read as 0.
                    return int.Parse(userObject["use_level"]);
                }
                catch
                {
                    return 0;
                }
            }
            set { userObject["use_level"] = value.ToString(); }
        }

        /// <summary>
        /// Kept only in memory, not in userObject. It is passed to SaveUser and AuthenticateUser.
        /// </summary>
        public string Password { get; set; }

        public List<Device> Devices
        {
            get
            {
                if (_devices == null)
                    getDevices();

                return _devices;
            }
        }

        public bool DevicesChanged
        {
            get
            {
                // Detects only a change in count. For example, with 3 devices loaded and one
                // added, 4 differs from 3, so it returns true.
                return !(Devices.Count == devicesCount);
            }
        }

        public bool WasChanged { get; set; }
        #endregion

        #region -- INSTANCE METHODS

        public string GetPeersUidsJson()
        {
            // Produces a bracketed, comma-separated list of quoted GUID strings. With no peers the
            // list is "[]".
            var formatted = userObject.PeerUIDS.Select(g => "\"" + g.ToString() + "\"").ToArray();
            return "[{0}]".FormatWith(string.Join(",", formatted));
        }

        public string GetDevicesJsonList()
        {
            // Reading Devices here may trigger a device load. UIDs are quoted without escaping.
            var quoted = Devices.Select(d => "\"" + d.UID + "\"").ToArray();
            return "[{0}]".FormatWith(string.Join(",", quoted));
        }

        internal string GetDevicesUUIDJsonList()
        {
            var quoted = Devices.Select(d => "\"" + d.UUID + "\"").ToArray();
            return "[{0}]".FormatWith(string.Join(",", quoted));
        }

        private void getDevices()
        {
            // Ids come from both storage formats. Each list feeds a separate index query, one
            // matching device_uuid and one matching UID.
            var oldDevicesUID = getOldDevicesUID();
            var newDevicesUID = getNewVersionDevices();

            List<VObject> uuidMatches = new List<VObject>();
            List<VObject> uidMatches = new List<VObject>();
            // Each query is skipped when its list is empty. uuidMatches holds the matches by
            // device_uuid and uidMatches the matches by UID. Both are merged below, so their order
            // does not matter.
            if (oldDevicesUID.Count > 0)
                 uuidMatches = SP2PManager.Instance.VNIndexManager.QueryObjects("\"Properties.device_uuid\":{$in: " + converToJson(oldDevicesUID) + "}", 0, 0, null, null).ToList();
            if (newDevicesUID.Count > 0)
                uidMatches = SP2PManager.Instance.VNIndexManager.QueryObjects("\"UID\":{$in: " + converToJson(newDevicesUID) + "}", 0, 0, null, null).ToList();
            _devices = new List<Device>();
            foreach (VObject devVO in uuidMatches.Union(uidMatches))
            {
                // Skips a match when a device with the same UID or device_uuid is already added,
                // so a device found by both queries is added once. It also skips devices stored
                // under another username.
                if (_devices.Count(dev => dev.UID == devVO.UID || dev.UUID == devVO["device_uuid"]) == 0 && devVO["Username"] == this.Username)
                {
                    // Devices of type "1" are kept only when their device_uuid is longer than 60
                    // characters. All other types are kept.
                    if (devVO["type"] != "1")
                    {
                        _devices.Add(new Device(devVO));
                    }
                    else if (devVO["type"] == "1" && devVO["device_uuid"].Length > 60)
                    {
                        _devices.Add(new Device(devVO));
                    }
                }
            }

            // Recorded after loading, so DevicesChanged is false right after a load.
            devicesCount = _devices.Count;
        }

        private List<string> getNewVersionDevices()
        {
            // Strips brackets and spaces, then splits on commas. For example, ["a", "b"] gives a
            // and b, while "[]" becomes one empty piece, which the next line drops, giving an
            // empty list.
            var jsonDev = userObject["devices"].EmptyIfNull().Replace("[", "").Replace("]", "").Replace(" ", "").Split(',');
            return jsonDev.Where(d => d.Trim() != "").Select(d => d.Replace("\"", "")).ToList();

        }

        private string converToJson(List<string> values)
        {
            // Each value is escaped and quoted, e.g. a"b becomes "a\"b".
            var quoted = values.Select(s => "\"" + escapeQueryValue(s) + "\"").ToArray();
            return "[{0}]".FormatWith(string.Join(",", quoted));
        }

        private static string escapeQueryValue(string value)
        {
            if (value == null)
                return null;

            // Backslashes must be doubled first. In the reverse order a lone " would become \" and
            // then \\", leaving the quote unescaped.
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        private List<string> getOldDevicesUID()
        {
            var devList = new List<string>();

            // Reads device1_uuid, device2_uuid and so on until the first empty entry. If device2
            // is missing, device3 is never read.
            for (int i = 1; userObject["device" + i + "_uuid"].EmptyIfNull() != ""; i++)
            {
                devList.Add(userObject["device" + i + "_uuid"]);
            }
            return devList;
        }

        public User()
        {
            userObject = new VUser();
            // Seeds an empty list so the UID query is skipped when Devices is first read.
            userObject["devices"] = "[]";
        }

        public User(sP2PLib.VUser userObject)
        {
            this.userObject = userObject;
            // Loads devices eagerly, so devicesCount matches the stored list from the start.
            getDevices();
        }

        public void SaveChanges()
        {
            // Removes the old numbered entries before rewriting them. Otherwise, entries beyond
            // the new device count would survive. The loop stops at the first empty uuid, as
            // getOldDevicesUID does, so an empty alias doesn't end it early.
            int i = 1;
            while (userObject["device" + i + "_uuid"].EmptyIfNull() != "")
            {
                userObject.RemoveProperty("device" + i + "_uuid");
                userObject.RemoveProperty("device" + i + "_alias");
                i++;
            }

            // Builds the UID list in the same order used for renumbering. Entries restart at
            // device1 and leave no gaps, e.g. two devices give ["u1","u2"].
            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            i = 1;
            foreach (Device device in Devices)
            {
                userObject["device" + i + "_uuid"] = device.UUID;
                userObject["device" + i + "_alias"] = device.Alias;
                sb.AppendFormat("\"{0}\",", device.UID);
                i++;
            }
            // Drops the trailing comma. With no devices nothing is removed and the result is "[]".
            if (Devices.Count > 0)
                sb.Remove(sb.Length - 1, 1);
            sb.Append("]");

            userObject["devices"] = sb.ToString();

            // The in-memory Password goes with the save. devicesCount is updated only after
            // SaveUser returns, so if it throws DevicesChanged still reports the unsaved change.
            SP2PManager.Instance.VNIndexManager.SaveUser(userObject, Password);
            devicesCount = Devices.Count;
        }

        public void RemoveDevice( Device device)
        {
            // Requires devices to be loaded already, since it reads _devices rather than Devices.
            // Removes the first device with a matching UID, in memory only, until SaveChanges.
            if (_devices.Count(d => d.UID == device.UID) > 0)
                _devices.RemoveAt(_devices.FindIndex(d => d.UID == device.UID));
        }

        public static User CreateUser(string username, string password)
        {
            var user = new User();
            user.Username = username;
            user.Password = password;
            user.SignUpDate = DateTime.Now;
            user.LastSignInPC = DateTime.Now;
            user.UseLevel = 0;

            var device = Device.GetLocalDeviceOrNew();
            device.Username = username;

            // The first read of Devices on a fresh User loads an empty list, which the local
            // device is then added to.
            user.Devices.Add(device);

            try
            {
                // The order matters. The device and user are saved, then authenticated to get the
                // stored user object. Its UID is copied into the device, which is saved a second
                // time.
                device.SaveChanges();
                user.SaveChanges();
                user.userObject = SP2PManager.Instance.VNIndexManager.AuthenticateUser(username, password);
                device.UserUID = user.userObject.UID;
                device.SaveChanges();
            }
            catch (Exception ex)
            {
                EventManager.Instance.Error("Create user", ex);

                // Known failures are recognised by message text: a duplicate name or an
                // unreachable host maps to a specific exception. Any other exception is rethrown
                // after logging.
                if (ex.Message.EndsWith("already exists in application domain!"))
                    throw new UserAlreadyExistsException();

                if (ex.Message.StartsWith("A socket operation was attempted to an unreachable host"))
                    throw new AuthenticationServerUnreachableException();

                throw ex;
            }

            return user;
        }

        public static User LogInUser(string username, string password)
        {
            try
            {
                // The constructor loads devices before the initializer sets Password, so that load
                // doesn't need it.
                return new User(SP2PManager.Instance.VNIndexManager.AuthenticateUser(username, password)) { Password = password };
            }
            catch (Exception ex)
            {
                EventManager.Instance.Error("Login user", ex);

                if (ex.Message.StartsWith("A socket operation was attempted to an unreachable host"))
                    throw new AuthenticationServerUnreachableException();
                else if (ex.Message.StartsWith("Virtual user object not found"))
                    throw new UserNotFoundException();

                throw ex;
            }
        }

        public User Authenticate()
        {
            try
            {
                // Returns a fresh User built from the stored record. This instance is left
                // unchanged.
                return new User(SP2PManager.Instance.VNIndexManager.AuthenticateUser(Username, Password)) { Password = Password };
            }
            catch (Exception ex)
            {
                EventManager.Instance.Error("Reauthenticate user", ex);

                if (ex.Message.StartsWith("A socket operation was attempted to an unreachable host"))
                    throw new AuthenticationServerUnreachableException();
                else if (ex.Message.StartsWith("Virtual user object not found"))
                    throw new UserNotFoundException();

                throw ex;
            }
        }


        public void Logout()
        {
            // Devices are notified and their peers destroyed before the server log-off. A log-off
            // failure is only logged.
            Destroy();
            try { SP2PManager.Instance.VNIndexManager.LogOffUser(Username); }
            catch (Exception ex) { EventManager.Instance.Error("Logout user", ex); }
        }

        public void SendDeviceChanged( byte[] uid )
        {
            // Each device has its own try, so one failure is logged without stopping the rest.
            foreach (Device device in Devices)
                try
                {
                    device.SendDeviceChanged(uid);
                }
                catch (Exception ex) { EventManager.Instance.Error("Send Device Changed", ex); }
        }

        /// <summary>
        /// With sendLogout false, peers are still destroyed but no logout is sent. Any per-device
        /// exception is silently ignored.
        /// </summary>
        public void Destroy(bool sendLogout = true)
        {
            foreach (Device device in Devices)
                try
                {
                    if (sendLogout) device.SendUserLogout();
                    device.DestroyDevicePeer();
                }
                catch { }
        }

        public static User GetUserByUid( string user_uid )
        {
            // The id is escaped into the query. The first match is wrapped and its devices loaded,
            // or null is returned when none is found.
            var vusr = SP2PManager.Instance.VNIndexManager.QueryUsers("\"UID\":\"{0}\"".FormatWith(escapeQueryValue(user_uid)), 0, 0, null, null).FirstOrDefault();
            if (vusr == null)
                return null;

            return new User(vusr);
        }

        public static User GetUserByUsername(string username)
        {
            // Follows the same lookup steps as GetUserByUid, matching on Username instead.
            var vusr = SP2PManager.Instance.VNIndexManager.QueryUsers("\"Username\":\"{0}\"".FormatWith(escapeQueryValue(username)), 0, 0, null, null).FirstOrDefault();
            if (vusr == null)
                return null;

            return new User(vusr);
        }
        #endregion
    }
}
