/*
 * Stores user settings as name and value attributes of parameter elements in one XML document in
 * the roaming application data folder. The document is held in a static field that is loaded once,
 * when the class is first used. Typed properties go through a private string indexer, and every
 * write saves the whole document at once. A setting that is missing or unreadable reads as an
 * empty string, and each getter maps that to its own default. The password is stored AES-encrypted
 * and Base64-encoded, with a key derived from the host's device identifier.
 */
using Branevan.Extensions;
using Branevan.Managers;
using Branevan.Models;
using Branevan.Utils;
using Microsoft.Win32;
using sP2PLib;
using System;
using System.Linq;
using System.Xml.XPath;
using System.Xml.Linq;
using System.IO;

namespace Branevan.Managers
{
    /// <summary>
    /// Manages all user settings
    /// </summary>
    public class UserSettingsManager
    {
        /// <summary>
        /// Created on first read; the setter can replace it, and setting null makes the next read
        /// create a new one. All values live in the static document, so every instance sees the
        /// same settings.
        /// </summary>
        public static UserSettingsManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new UserSettingsManager();

                return _instance;
            }
            set
            {
                _instance = value;
            }
        }

        private UserSettingsManager()
        {
        }



        /// <summary>
        /// Where settings files are saved
        /// </summary>
        public static string AppDataFolder
        {
            // Creates the Branevan folder on each read if it is missing, so callers can write into
            // the returned path without checking.
            get
            {
                var appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                appDataDir = Path.Combine(appDataDir, "Branevan");

                if (!Directory.Exists(appDataDir))
                {
                    Directory.CreateDirectory(appDataDir);
                }

                return appDataDir;
            }
        }

        public string Username
        {
            // Lowercased on both write and read with the current culture, so a value edited
            // directly in the file still comes back in lower case.
            get
            {
                return this["Username"].ToLower();
            }
            set
            {
                this["Username"] = value.ToLower();
            }
        }

        public string Password
        {
            get
            {
                return this.GetPassword();
            }
            set
            {
                this.SetPassword(value);
            }
        }

        public string StoreFolder
        {
            // When the stored folder is empty or no longer exists, falls back to a Branevan
            // Pictures folder inside My Pictures and writes that back, so a plain read can save
            // the file. The fallback folder itself is not created here.
            get
            {
                var folder = this["storeFolder"];
                if (folder == "" || !Directory.Exists(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Branevan Pictures");
                    this["storeFolder"] = folder;
                }

                return folder;
            }
            set
            {
                this["storeFolder"] = value;
            }
        }

        public string HomeFolder
        {
            // Same fallback as StoreFolder, but to My Pictures itself, which is also saved on
            // read.
            get
            {
                var folder = this["HomeFolder"];
                if (folder == "" || !Directory.Exists(folder))
                {
                    folder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                    this["HomeFolder"] = folder;
                }

                return folder;
            }
            set
            {
                this["HomeFolder"] = value;
            }
        }

        /// <summary>
        /// Remember the username and password locally for future.
        /// </summary>
        public bool RememberMe
        {
            get
            {
                var r = false;
                // bool.Parse accepts only true or false, ignoring case and surrounding spaces; any
                // other text, including an empty string, throws and leaves the result false.
                try
                {
                    r = bool.Parse(this["Autosignin"]);
                }
                catch
                {
                }

                return r;
            }
            set
            {
                // Stored as True or False by bool.ToString, which bool.Parse reads back.
                this["Autosignin"] = value.ToString();
            }
        }

        public bool TutorialCompleted
        {
            get
            {
                var r = false;
                try
                {
                    r = bool.Parse(this["TutorialCompleted"]);
                }
                catch
                {
                }

                return r;
            }
            set
            {
                this["TutorialCompleted"] = value.ToString();
            }
        }

        public string DeviceName
        {
            get
            {
                return this["DeviceName"];
            }
            set
            {
                this["DeviceName"] = value;
            }
        }

        private static UserSettingsManager _instance;

        #region XMLFILE

        /// <summary>
        /// Reads and saves user settings.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string this[string key]
        {
            get
            {
                // Any failure reads as an empty string, for example a root element not named
                // parameters or a parameter before the match that lacks a name attribute.
                try
                {
                    if (_configDoc == null) return "";

                    // Names match exactly and case-sensitively; the first matching parameter wins
                    // and later duplicates are ignored.
                    var result = _configDoc.Element("parameters").Elements("parameter").
                        Where(e => e.Attribute("name").Value == key).
                        Select(p => p.Attribute("value").Value).
                        FirstOrDefault();

                    return result.EmptyIfNull();
                }
                catch { return ""; }
            }
            set
            {
                // Updates the first parameter with this name or appends a new one, then saves; any
                // exception here is swallowed.
                try
                {
                    var element = _configDoc.Element("parameters").Elements("parameter").
                        Where(e => e.Attribute("name").Value == key).
                        FirstOrDefault();

                    if (element == null)
                    {
                        _configDoc.Element("parameters").Add(new XElement("parameter", new XAttribute("name", key ?? ""), new XAttribute("value", value ?? "")));
                        saveConfig();
                    }
                    else
                    {
                        //Change
                        element.SetAttributeValue("value", value);
                        saveConfig();
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs once during type initialization, before any setting is read or written, and builds
        /// its path through AppDataFolder.
        /// </summary>
        private static XDocument _configDoc = UserSettingsManager.UserXMLFile;

        private static string XMLUserSettingsFile
        {
            get
            {
                return Path.Combine(UserSettingsManager.AppDataFolder, "branevan.xml");
            }
        }

        private static XDocument UserXMLFile
        {
            get
            {
                var file = XMLUserSettingsFile;
                try
                {
                    // A missing file is replaced by an empty parameters document that is written
                    // out at once.
                    if (!File.Exists(file))
                    {
                        var doc = XDocument.Parse("<parameters></parameters>");
                        doc.Save(file);

                        return doc;
                    }
                    else
                    {
                        return XDocument.Load(file);
                    }
                }
                catch
                {
                    // If loading fails, for example on malformed XML, an empty document is used
                    // and saved over the existing file, so the earlier settings are discarded.
                    var doc = XDocument.Parse("<parameters></parameters>");
                    try
                    {
                        doc.Save(file);
                    }
                    catch { }

                    return doc;
                }
            }
        }

        private static void saveConfig()
        {
            // Writes the whole document each time; save errors are ignored and the change stays
            // only in memory.
            if (_configDoc != null) 
            {
                try
                {
                    _configDoc.Save(XMLUserSettingsFile);
                }
                catch { }
            }
        }
        #endregion



        /// <summary>
        /// Gets encrypted password and decypt it by device uid. Then AES
        /// </summary>
        /// <returns></returns>
        private string GetPassword()
        {
            try
            {
                // Reverses SetPassword: Base64 decode, AES decrypt with the same key and IV, then
                // map each byte to one char. A stored value that is not valid Base64, or any
                // failure in decryption, yields an empty string.
                var encPassword = Convert.FromBase64String(this["Password"]);
                var key = Device.HostUID.GetSHA256();
				var IV = new byte[16];
				// The IV copies the first 16 bytes of the key, and both come only from
				// Device.HostUID, so a stored password decrypts only on a host that reports the
				// same identifier.
				Array.Copy(key, IV, IV.Length);
				var decrPass = AESManager.Instance.Decrypt(encPassword, key, IV);
				return new String(decrPass.Select(r => (char)r).ToArray());
            }
            catch { return ""; }
        }

        /// <summary>
        /// Encrypts password by device uid. Then save to file.
        /// </summary>
        /// <param name="password"></param>
		private void SetPassword(string password)
        {
            try
            {
                // Each char is cast to one byte, matching the byte-to-char mapping in GetPassword.
                var passwordBytes = password.Select(r => (byte)r).ToArray();
                var key = Device.HostUID.GetSHA256();
				var IV  = new byte[16];
				Array.Copy(key, IV, IV.Length);
				var enc = AESManager.Instance.Encrypt(passwordBytes, key, IV);
                this["Password"] = Convert.ToBase64String(enc);
            }
            catch 
            {
                // On any failure the stored password is cleared, not left at its previous value.
                this["Password"] = "";
            }
        }
    }
}
