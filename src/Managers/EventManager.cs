/*
 * Queues usage events, each a single-character key with an optional text value, and posts them one
 * at a time to a remote endpoint from a background worker thread. Every public event method
 * funnels into AddEvent, which appends to ToBeSent under ListLock and signals the wait handle to
 * wake the worker. Once Start runs it, the worker first obtains a session id (SID), retrying until
 * the server replies with at least four characters or "-2". It then sends the oldest queued event
 * and removes it only on a "0" reply. After sign-in style events it starts a second thread that
 * attaches the local username to the session.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Branevan.Models;
using Branevan.Extensions;

namespace Branevan.Managers
{
    public class EventManager
    {

        #region Static
        private static EventManager _instance;

        /// <summary>
        /// Created on first read. Assigning through the setter swaps in another instance, whose
        /// worker runs only after Start is called on that instance.
        /// </summary>
        public static EventManager Instance
        {
            get {
                if(_instance == null) {
                    _instance = new EventManager();
                }
                return _instance;
            }
            set { _instance = value; }
        }

        #endregion








        #region Server Const
        private const string APP_ID = "";

        private const string SERVER_SESSION = "https://telemetry.example/event/s.php";
        private const string SERVER_INSERT = "https://telemetry.example/event/i.php";
        private const string SERVER_CHANGE_USERNAME = "https://telemetry.example/event/csu.php";
        private const string SERVER_LOCATION = "http://www.geobytes.com/IpLocator.htm?GetLocation&template=valuepairs.txt&IpAddress={0}";
        #endregion






        #region Thread Management
        /// <summary>
        /// Pause in milliseconds after the server answers "-1" to an event post.
        /// </summary>
        const int THREAD_SLEEP = 250;

        /// <summary>
        /// Only a "-2" reply sets this, and once it is true both loops in run exit and the worker
        /// ends for good.
        /// </summary>
        private bool Close = false;
        Thread WorkerThread;
        /// <summary>
        /// Together with locationAdded, this lets DeviceInfo and AddLocation skip repeat calls on
        /// the same instance.
        /// </summary>
        private bool deviceInfoAdded = false;
        private bool locationAdded = false;

        /// <summary>
        /// The thread is created but not started; Start must be called exactly once, because
        /// starting a Thread twice throws ThreadStateException.
        /// </summary>
        EventManager() {
            WorkerThread = new Thread(run);
        }

        public void Start()
        {
            // As a background thread it does not keep the process alive, so events still queued at
            // exit are never sent.
            WorkerThread.IsBackground = true;
            WorkerThread.Start();
        }
        #endregion

        #region SID
        /// <summary>
        /// Written by the worker thread with the server's reply; run treats any value shorter than
        /// four characters as having no session yet.
        /// </summary>
        public string SID = "";
        #endregion

        #region Events
        private List<Event> ToBeSent = new List<Event>();
        private Object ListLock = new Object();
        /// <summary>
        /// Starts signaled, so the worker's first WaitOne returns at once. Several Set calls before
        /// a wait collapse into one signal, but the worker rechecks the queue on every pass, so no
        /// event is skipped.
        /// </summary>
        private EventWaitHandle wh = new AutoResetEvent(true);

        public void DeviceInfo()
        {
            if(deviceInfoAdded) {
                return;
            }
            // The value is "PC,", then the platform name run straight into its bitness, then the
            // OS version number.
            AddEvent('e', "PC," + SystemManager.Instance.GetOSName() + "," + SystemManager.Instance.GetOSVersionNumber());
            deviceInfoAdded = true;
        }

        public void DeviceOnline(string UUID)
        {
            AddEvent('m', UUID);
        }

        public void DeviceOffline(string UUID)
        {
            AddEvent('n', UUID);
        }

        public void PhotoReceived()
        {
            AddEvent('o');
        }

        public void PhotosReceived(int count)
        {
            AddEvent('N', count.ToString());
        }

        public void SignIn()
        {
            AddEvent('#');
        }
        public void LogOut() {
            AddEvent('l');
        }

        public void SignUp()
        {
            AddEvent('$');
        }

        public void SignInAuto()
        {
            AddEvent('"');
        }

        public void DevicesShown()
        {
            AddEvent('p');
        }

        public void ShowGallery()
        {
            AddEvent('*');
        }

        public void LastTransferredPhotosShown()
        {
            AddEvent('r');
        }

        public void AboutShown()
        {
            AddEvent('s');
        }

        public void SettingsShown()
        {
            AddEvent('+');
        }

        public void Encrypt(int count)
        {
            AddEvent('u', count.ToString());
        }

        public void Decrypt(int count)
        {
            AddEvent('v', count.ToString());
        }

        public void PasswordSet()
        {
            AddEvent('z');
        }

        public void PasswordReset()
        {
            AddEvent('w');
        }

        public void UpClicked()
        {
            AddEvent('y');
        }

        public void HomeClicked()
        {
            AddEvent('A');
        }

        public void FolderClicked()
        {
            AddEvent('x');
        }

        /// <summary>
        /// Uses the same key as the overload without arguments and adds the character as the value.
        /// </summary>
        public void FolderClicked(char c)
        {
            AddEvent('x', c.ToString());
        }

        public void PictureClicked()
        {
            AddEvent('q');
        }

        public void ShowPictures(int count)
        {
            AddEvent('C', count.ToString());
        }

        public void Copy(int count)
        {
            AddEvent('D', count.ToString());
        }

        public void Cut(int count)
        {
            AddEvent('E', count.ToString());
        }

        public void Delete(int count){
            AddEvent('F', count.ToString());
        }

        public void Paste(int count)
        {
            AddEvent('M', count.ToString());
        }

        public void Rename()
        {
            AddEvent('G');
        }

        public void NewFolder()
        {
            AddEvent('H');
        }

        public void NextPicture()
        {
            AddEvent('I');
        }

        public void PrevPicture()
        {
            AddEvent('J');
        }

        public void Exit()
        {
            AddEvent('%');
        }

        public void Hide()
        {
            AddEvent('K');
        }

        public void Show()
        {
            AddEvent('L');
        }

        public void UnhandledException(Exception e)
        {
            // Message, exception type and stack trace are joined with commas. A null StackTrace
            // just becomes empty in the concatenation.
            AddEvent('R', e.Message + "," + e.GetType().ToString() + "," + e.StackTrace);
        }
        
        public void Error(Exception e)
        {
            AddEvent('S', e.Message + "," + e.GetType().ToString() + "," + e.StackTrace);
        }

        public void Error(string location, Exception e)
        {
            AddEvent('S', location + ": " + e.Message + "," + e.GetType().ToString() + "," + e.StackTrace);
        }

        public void UpdateDownloaded(string version)
        {
            AddEvent('O', version);
        }

        public void UpdateRestart()
        {
            AddEvent('P');
        }

        public void Rotate(int direction)
        {
            AddEvent('T', direction.ToString());
        }

        public void StartPresentation()
        {
            AddEvent('U');
        }

        public void PausePresentation()
        {
            AddEvent('V');
        }

        public void Tutorial1()
        {
            AddEvent(',');
        }

        public void Tutorial2()
        {
            AddEvent('-');
        }

        public void Tutorial3()
        {
            AddEvent('.');
        }

        public void Tutorial4()
        {
            AddEvent('/');
        }

        public void OnlyOneDevice()
        {
            AddEvent('Z');
        }

        /// <summary>
        /// Runs a blocking web request on the caller's thread. The public address comes from
        /// SP2PManager and is passed to an IP location service, whose reply is read as "name=value"
        /// lines. Lines beginning with "country", "iso3" or "city" overwrite the defaults, and the
        /// last matching line wins.
        /// </summary>
        public void AddLocation()
        {
            if (locationAdded) {
                return;
            }

            string Country = "Unknown";
            string CountryCode = "UNK";
            string City = "Unknown";
            try {
                using (WebClient wc = new WebClient()) {
                    string IP = SP2PManager.Instance.LocalPeer.PublicEP.Address.ToString();
                    var reply = wc.DownloadString(SERVER_LOCATION.FormatWith(IP));
                    string[] valuePairs = reply.Split('\n');
                    foreach (string s in valuePairs) {
                        if(s.StartsWith("country")) {
                            Country = s.Split('=')[1].Trim();
                        }
                        if(s.StartsWith("iso3")) {
                            CountryCode = s.Split('=')[1].Trim();
                        }
                        if(s.StartsWith("city")) {
                            City = s.Split('=')[1].Trim();
                        }
                                                
                    }
                }


                // Reached only when the download and parsing throw nothing, so a failed lookup
                // leaves the flag false and a later call tries again.
                locationAdded = true;
            } catch(Exception) { }
            
            
            
            
            
            // Queued even after a failure; in that case the value is "UNK,Unknown,Unknown".
            AddEvent('f', "{0},{1},{2}".FormatWith(CountryCode, Country, City));
        }

        public void AddEvent(char key)
        {
            AddEvent(key, "");
        }

        public void AddEvent(char key, string val)
        {
            lock (ListLock) {
                ToBeSent.Add(new Event(key, val));
            }
            // Signaled outside the lock so the worker can take ListLock as soon as it wakes.
            wh.Set();
        }

        private void run()
        {
            // Queued before the session loop, so it normally sits first and is the first event
            // sent once SID is set.
            AddEvent('!');
            while (SID.Length < 4 && !Close) {
                using (var webClient = new WebClient()) {
                    try {
                        webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                        // The value sent as d is the app's "Version" string with every 'v'
                        // removed, so "v2.1" becomes "2.1".
                        var pars = "a={0}&b={1}&c={2}&d={3}&e={4}".FormatWith(
                            APP_ID,
                            "WINDOWS",
                            Device.HostUID,
                            App.Instance.FindString("Version").Replace("v", ""),
                            "Windows");
                        // If UploadString throws, SID keeps its previous value and the loop
                        // retries after two seconds.
                        SID = webClient.UploadString(SERVER_SESSION, "POST", pars);
                        
                    } catch {
                    }
                }
                // "-2" has only two characters, so setting Close here is what ends both loops and
                // stops any event from being sent.
                if(SID == "-2") {
                    Close = true;
                }
                if (SID.Length < 4)
                    Thread.Sleep(2000);
            }

            while (!Close) {
                bool empty;
                lock(ListLock) {
                    empty = ToBeSent.Count == 0;
                }
                // After WaitOne returns, continue goes back to recheck both Close and the queue
                // instead of assuming an event arrived.
                if(empty) {
                    wh.WaitOne();
                    continue;
                }

                string response = "";
                Event e;
                lock(ListLock) {
                    // The event is only read here and stays in the queue while it is sent, so a
                    // failed post resends the same event on the next pass.
                    e = ToBeSent.First();
                }
                
                using (var webClient = new WebClient()) {
                    try {
                        webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                        // The key and the value are URL-escaped, so keys such as '+' and '%' arrive
                        // as themselves.
                        var pars = "a={0}&b={1}&c={2}&d={3}".FormatWith(APP_ID, SID, Uri.EscapeDataString(e.Key.ToString()), Uri.EscapeDataString(e.Value));
                        response = webClient.UploadString(SERVER_INSERT, "POST", pars);
                    } catch {
                        // On failure response stays "", which matches no case below, and the same
                        // event is retried.
                        Thread.Sleep(2000);
                    }
                }
                // A reply other than "0", "-1" or "-2" changes nothing and leads to an immediate
                // resend of the same event.
                switch(response) {
                    case "0":
                        lock(ListLock) {
                            ToBeSent.Remove(e);
                        }
                        // These are the keys queued by SignIn, SignInAuto and SignUp; the username
                        // is linked only after the server confirms one of them.
                        if(e.Key == '#' || e.Key == '"' || e.Key == '$') {
                            ChangeSidUsername();
                        }
                        break;
                    case "-1":
                        Thread.Sleep(THREAD_SLEEP);
                        break;
                    case "-2":
                        Close = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Runs on its own background thread so the event queue keeps draining. It retries until
        /// the server replies "0" or "-2". After "-1" or an exception it waits two seconds; any
        /// other reply repeats at once.
        /// </summary>
        private void ChangeSidUsername()
        {
            new Thread(() => {
                bool done = false;
                while(!done) {
                    using(var webClient = new WebClient()) {
                        try {
                            webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                            // A null username is sent as an empty string.
                            var pars = "a={0}&b={1}&c={2}".FormatWith(APP_ID, SID, Uri.EscapeDataString(User.LocalUser.Username ?? ""));
                            string response = webClient.UploadString(SERVER_CHANGE_USERNAME, "POST", pars);
                            switch(response) {
                                case "0":
                                case "-2":
                                    done = true;
                                    break;
                                case "-1":
                                    Thread.Sleep(2000);
                                    break;
                            }

                        } catch(Exception) {
                            Thread.Sleep(2000);
                        }
                    }
                }
            }) { IsBackground = true }.Start();
        }
        #endregion
    }
}
