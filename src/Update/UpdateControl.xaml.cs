/*
 * Checks a web server for a newer application version. When one is found, it downloads and
 * verifies a newer updater program if there is one, then an update package, into the install
 * folder, and starts the updater when the user clicks. A timer runs the first check after three
 * seconds and then every thirty minutes, or five minutes after an error. One WebClient carries
 * every request, and its completion handlers pick the next step from the State field, moving
 * through CHECKING, CHECKING_UPDATER, DOWNLOADING_UPDATER or DOWNLOADING_UPDATE and ending in
 * NEED_RESTART. Timer and download callbacks run off the UI thread, so every UI change goes
 * through the Dispatcher.
 */
using Branevan.Dialogs;
using Branevan.Extensions;
using Branevan.Localization;
using Branevan.Managers;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Timers;
using System.Windows.Threading;
using System.Management;

namespace Branevan.Update
{
    /// <summary>
    /// Interaction logic for UpdateControl.xaml
    /// </summary>
    public partial class UpdateControl : UserControl, IDisposable
    {
        public const string UpdateServer = "http://update-server.example/d/update";
        /// <summary>
        /// Base directory of the running application: the local version files are read from here
        /// and downloaded files are written here, so the process needs write access to it.
        /// </summary>
        public static string INSTALL_LOCATION = AppDomain.CurrentDomain.BaseDirectory;

        private Timer updateCheckTimer;
        private WebClient webClient;

        /// <summary>
        /// Tracks the step the shared WebClient is on. The completion handlers branch on it, so it
        /// must be set before each request starts.
        /// </summary>
        public UpdateState State = UpdateState.NONE;

        private string newVersion = "";

        public UpdateControl()
        {
            InitializeComponent();

            // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread.
            updateCheckTimer = new Timer(TimeSpan.FromSeconds(3).TotalMilliseconds);
            updateCheckTimer.Elapsed += checkForUpdate;

            webClient = new WebClient();
            webClient.DownloadStringCompleted += VersionDownloaded;
            webClient.DownloadDataCompleted += DownloadCompleted;
            webClient.DownloadProgressChanged += DownloadProgress;

            /* Check for update after x seconds */
            updateCheckTimer.Start();
        }

        private void checkForUpdate(object sender, ElapsedEventArgs eargs)
        {
            /* Should show no error container while checking */
            this.Dispatcher.Invoke(new Action(() =>
            {
                ErrorContainer.Visibility = Visibility.Collapsed;
            }));

            // After the first three-second tick, checks repeat every thirty minutes; setting
            // Interval on a running timer also restarts its countdown.
            updateCheckTimer.Interval = TimeSpan.FromMinutes(30).TotalMilliseconds;

            // Set before the download starts, which may complete before the next line.
            this.State = UpdateState.CHECKING;

            // On Windows, Path.Combine joins with a backslash, and Uri turns it into a forward
            // slash for http addresses, which gives the version file next to UpdateServer.
            webClient.DownloadStringAsync(new Uri(Path.Combine(UpdateServer, "Branevan.version")));
        }

        /* Update version number downloaded */
        private void VersionDownloaded(object sender, DownloadStringCompletedEventArgs e)
        {
            // A cancelled request stops the chain here and leaves State unchanged.
            if (e.Cancelled)
                return;

            if (e.Error != null) { ShowError(e.Error.Message); return; }

            var content = e.Result;

            try
            {
                switch (State)
                {
                    //CHECKING application update
                    case UpdateState.CHECKING:
                        // Compares the installed version file with the downloaded text. A
                        // non-numeric part makes NeedsUpdate throw a FormatException, which the
                        // catch below reports through ShowError.
                        var currentVersion = File.ReadAllText(Path.Combine(UpdateControl.INSTALL_LOCATION, "Branevan.version"));
                        if (NeedsUpdate(currentVersion, content))
                        {
                            DoUpdate();

                            // Kept for the UpdateDownloaded event, which is raised once the
                            // package is written.
                            this.newVersion = content;
                        }
                        else
                        {
                            State = UpdateState.NONE;
                        }
                        break;

                    //CHECKING updater version
                    case UpdateState.CHECKING_UPDATER:
                        currentVersion = File.ReadAllText(Path.Combine(UpdateControl.INSTALL_LOCATION, "BranevanUpdater.version"));

                        // If the updater is not newer, the current one is kept and the chain goes
                        // straight to the update package.
                        if (NeedsUpdate(currentVersion, content))
                        {
                            DownloadUpdater();
                        }
                        else { DownloadUpdate(); }
                        break;
                }
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Example: 1.2 against 1.2.0 pads the shorter one with 0 and returns false, and v2 against
        /// 1.9 returns false at the first part because 2 is greater than 1. int.Parse allows
        /// surrounding whitespace, so a trailing newline in a version file still parses.
        /// </summary>
        private bool NeedsUpdate(string currentVersion, string newVersion)
        {
            // Compared part by part as numbers, so v1.10 is newer than v1.9; a missing part is 0.
            var current = Array.ConvertAll(currentVersion.TrimStart('v').Split('.'), int.Parse);
            var offered = Array.ConvertAll(newVersion.TrimStart('v').Split('.'), int.Parse);
            for (int i = 0; i < current.Length || i < offered.Length; i++)
            {
                int c = i < current.Length ? current[i] : 0, o = i < offered.Length ? offered[i] : 0;
                if (c != o)
                    return c < o;
            }
            return false;
        }

        #region Download stuff

        private void DoUpdate()
        {
            // Shows the progress panel before the updater version check starts.
            this.UpdateInfoGrid.Dispatcher.Invoke(new Action(() =>
            {
                this.UpdateInfoGrid.Visibility = Visibility.Visible;
            }));
            CheckUpdater();
        }

        private void CheckUpdater()
        {
            this.State = UpdateState.CHECKING_UPDATER;
            this._updateText.Dispatcher.Invoke(new Action(() =>
            {
                this._updateText.Content = this.FindString(LocalMessages.CheckingUpdater);
            }));
            webClient.DownloadStringAsync(new Uri(Path.Combine(UpdateControl.UpdateServer, "BranevanUpdater.version")));
        }

        private void DownloadUpdater()
        {
            this.State = UpdateState.DOWNLOADING_UPDATER;
            this._updateText.Dispatcher.Invoke(new Action(() =>
            {
                this._updateText.Content = this.FindString(LocalMessages.DownloadingUpdater);
            }));
            webClient.DownloadDataAsync(new Uri(Path.Combine(UpdateControl.UpdateServer, "BranevanUpdater.exe")));
        }

        private void DownloadUpdate()
        {
            this.State = UpdateState.DOWNLOADING_UPDATE;
            this._updateText.Dispatcher.Invoke(new Action(() =>
            {
                this._updateText.Content = this.FindString(LocalMessages.DownloadingUpdate);
            }));
            webClient.DownloadDataAsync(new Uri(Path.Combine(UpdateControl.UpdateServer, "Branevan.update")));
        }

        /* Update download complete */
        private void DownloadCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            if (e.Cancelled)
                return;

            try
            {
                switch (State)
                {
                    // The package is checked with UpdateChecks.CheckSignature before it is
                    // written; a failed check writes nothing and reports UpdateIncorrect.
                    case UpdateState.DOWNLOADING_UPDATE:
                        State = UpdateState.VERIFYING_UPDATE_PACKAGE;

                        this._updateText.Dispatcher.Invoke(new Action(() =>
                        {
                            this._updateText.Content = this.FindString(LocalMessages.CheckingUpdate);
                        }));

                        if (UpdateChecks.CheckSignature(e.Result))
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                this.UpdateInfoGrid.Visibility = Visibility.Collapsed;
                                this.CompletedContainer.Visibility = Visibility.Visible;
                            }));

                            // Overwrites any earlier Branevan.update in the install folder with
                            // the verified bytes.
                            File.WriteAllBytes(Path.Combine(UpdateControl.INSTALL_LOCATION, "Branevan.update"), e.Result);

                            /* Update is done */
                            updateCheckTimer.Stop();

                            // With the timer stopped, no more checks run; NEED_RESTART is the
                            // state that makes a click on the grid launch the updater.
                            State = UpdateState.NEED_RESTART;

                            Branevan.Managers.EventManager.Instance.UpdateDownloaded(this.newVersion);
                        }
                        else
                        {
                            ShowError(this.FindString(LocalMessages.UpdateIncorrect));
                        }
                        break;

                    case UpdateState.DOWNLOADING_UPDATER:
                        State = UpdateState.VERIFYING_UPDATER;

                        this._updateText.Dispatcher.Invoke(new Action(() =>
                        {
                            this._updateText.Content = this.FindString(LocalMessages.CheckingUpdater);
                        }));

                        if (UpdateChecks.CheckSignature(e.Result))
                        {
                            // The verified updater replaces BranevanUpdater.exe, and the chain
                            // then goes on to the update package without a new version check.
                            File.WriteAllBytes(Path.Combine(UpdateControl.INSTALL_LOCATION, "BranevanUpdater.exe"), e.Result);

                            DownloadUpdate();
                        }
                        else
                        {
                            ShowError(this.FindString(LocalMessages.UpdaterIncorrect));
                        }
                        break;
                }
            }
            catch (Exception ex) { ShowError(ex.Message); }
        }

        private void DownloadProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            /* This function is desynced with UI Thread so need a invoker! */
            this.Progress.Dispatcher.Invoke(new Action(() =>
            {
                // DownloadStringAsync also raises progress events, so the switch limits the bar to
                // the two data downloads.
                switch (State)
                {
                    case UpdateState.DOWNLOADING_UPDATER:
                    case UpdateState.DOWNLOADING_UPDATE:
                        this.Progress.Value = e.ProgressPercentage;
                        break;
                }
            }));
        }
        #endregion

        #region Error

        /// <summary>
        /// Reports the error, hides the progress and completed panels, and shortens the next check
        /// to five minutes; the following tick sets thirty minutes again. State is left as it was.
        /// </summary>
        private void ShowError(string message)
        {
            Branevan.Managers.EventManager.Instance.Error(new Exception("Update: " + message));

            this.Dispatcher.Invoke(new Action(() =>
            {
                this.UpdateInfoGrid.Visibility = Visibility.Collapsed;
                this.CompletedContainer.Visibility = Visibility.Collapsed;

                this.ErrorDescription.Text = message;
                this.ErrorContainer.Visibility = Visibility.Visible;

                updateCheckTimer.Interval = TimeSpan.FromMinutes(5).TotalMilliseconds;
            }));
        }
        #endregion

        /* Perform mouse click */
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Acts only once the package is verified and written. StartUpdater catches its own
            // errors, so the main window closes even when the updater fails to start, after its
            // message dialog call returns.
            if (State == UpdateState.NEED_RESTART)
            {
                Branevan.Managers.EventManager.Instance.UpdateRestart();

                StartUpdater();

                /* disable warning dialogs! close instantly */
                Global.MainWindow.ForceClose = true;
                Global.MainWindow.Close();
            }
        }

        private void StartUpdater()
        {
            try
            {
                // Runs the updater directly from the install folder, with that folder as its
                // working directory and without the shell.
                var ps = new ProcessStartInfo(Path.Combine(UpdateControl.INSTALL_LOCATION, "BranevanUpdater.exe"));
                ps.WorkingDirectory = UpdateControl.INSTALL_LOCATION;
                ps.UseShellExecute = false;
                Process.Start(ps);
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    /* This message should be shown. */
                    MessageDialog.ShowInfo(this.FindString(LocalMessages.PleaseRestart), this.FindString(LocalMessages.PleaseRestartToUpdate));

                    /* Need start manually. */
                    Branevan.Managers.EventManager.Instance.Error(new Exception("Update: Could not start BranevanUpdater.exe" + ex.Message));
                }));
            }
        }

        public void Cancel()
        {
            // Cancelling makes the pending completion handler return early, so State keeps its
            // current value and the timer keeps running.
            webClient.CancelAsync();
        }

        protected virtual void Dispose(bool disposing)
        {
            // Stops further timer ticks and releases the WebClient.
            updateCheckTimer.Dispose();
            webClient.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
