/*
 * A modal window collects a destination folder, a password with its confirmation and the overwrite
 * and delete options, then encrypts the given files on a background thread. EncryptFiles builds
 * the dialog, whose constructor creates the worker thread, and shows it. The OK handler checks the
 * inputs, packs them into EncryptThreadArguments and starts that thread once. The worker encrypts
 * each file, writes a ".fjpg" copy, updates the progress bar through the dispatcher and closes the
 * window with an OK result. Cancel sets CANCEL and stops the thread. After the window closes, the
 * caller redraws the photo grid unless the result is CANCEL.
 */
using Branevan.Dialogs;
using Branevan.Extensions;
using Branevan.Localization;
using Branevan.Managers;
using Branevan.Models;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using EventManager = Branevan.Managers.EventManager;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Branevan.Dialogs
{
    /// <summary>
    /// Interaction logic for EncryptionDialog.xaml
    /// </summary>
    public partial class EncryptionDialog : Window, IDisposable
    {
        /// <summary>
        /// Snapshot of the inputs, taken on the UI thread when OK is pressed, so the worker never
        /// reads the password box or the check boxes.
        /// </summary>
        protected class EncryptThreadArguments
        {
            public List<FileData> Files { get; set; }
            public string Destination { get; set; }
            public string Password { get; set; }
            public bool Overwrite { get; set; }
            public bool Delete { get; set; }
        }

        private ResultType _result;
        /// <summary>
        /// Created in the constructor and started at most once, because a Thread cannot be started
        /// twice; the OK and Cancel handlers both check its ThreadState.
        /// </summary>
        protected Thread operationThread;

        private FolderBrowserDialog folderBrowser;
        protected List<FileData> files;

        /// <summary>
        /// CANCEL after a cancel, OK once the worker has finished every file; otherwise it keeps
        /// the enum's default value.
        /// </summary>
        public ResultType Result
        {
            get
            {
                return _result;
            }

            protected set
            {
                _result = value;
            }
        }

        /// <summary>
        /// Protected, so callers go through EncryptFiles or a subclass.
        /// </summary>
        protected EncryptionDialog(IEnumerable<FileData> files)
        {
            // Load the xaml file and all the children
            InitializeComponent();

            folderBrowser = new FolderBrowserDialog();

            // Counts one to four get their own localized titles; zero or five and more use the
            // formatted title, so 7 files fill in "7".
            if ( files.Count()==1 )
                _title.Text = this.FindString(LocalMessages.EncryptTitleOne);
            else if (files.Count() == 2)
                _title.Text = this.FindString(LocalMessages.EncryptTitleTwo);
            else if (files.Count() == 3)
                _title.Text = this.FindString(LocalMessages.EncryptTitleThree);
            else if (files.Count() == 4)
                _title.Text = this.FindString(LocalMessages.EncryptTitleFour);
            else
                _title.Text = String.Format(this.FindString(LocalMessages.EncryptTitle), files.Count());
            Message.Text = this.FindString(LocalMessages.SelectDestinationFolderForEncryption);
            _selectedFolder.Content = Global.CurrentPath;
            _password.Focus();

            // The delete option's label is filled from a template with the lowercased word for
            // encryption.
            _delete.Content = StringExtensions.FormatWith(this.FindString(LocalMessages.DeleteAfter), this.FindString(LocalMessages.Encryption).ToLower());

            // Copied into a list so the worker and the progress math use one fixed collection.
            this.files = new List<FileData>(files);
            operationThread = new Thread(new ParameterizedThreadStart(this.encryptFiles));
        }

        private void encryptFiles(object args)
        {
            // args is always the EncryptThreadArguments passed to Start by the OK handler.
            var arguments = args as EncryptThreadArguments;

            var aes = AESManager.Instance;
            // The password is set before the loop, so every file in the batch is encrypted with
            // the same key.
            aes.SetPassword(arguments.Password);

            int count = 0;
            try
            {
                foreach (var file in arguments.Files)
                {

                    // Each file is read whole into memory and encrypted in one call.
                    byte[] data = aes.EncryptBranevanPrivate(File.ReadAllBytes(file.Path));
                    // Swaps the last extension for ".fjpg": "a.b.png" becomes "a.b.fjpg", and a name
                    // with no dot gets it added.
                    var name = Path.GetFileNameWithoutExtension(file.Name) + ".fjpg";

                    string destination = Path.Combine(arguments.Destination, name);

                    // Without overwrite, FileManager is asked for a free name in the destination
                    // folder and the combined path above is dropped.
                    if ( !arguments.Overwrite )
                    {
                        destination = FileManager.Instance.FindNextAvaiableFileName(name, arguments.Destination);
                    }

                    // The source is deleted only after this write returns, so a failed write
                    // leaves the original in place.
                    File.WriteAllBytes(destination, data);
                    if (arguments.Delete)
                    {
                        File.Delete(file.Path);
                    }

                    count++;
                    // Progress is a percentage of files done: with 3 files it reads about 33.3,
                    // 66.7 and then 100.
                    if (files.Count > 0)
                        Progress.Dispatcher.Invoke(new Action(()=>Progress.Value = (double)count / files.Count * 100));
                }
            }
            finally
            {
                // AESManager is a shared instance, so it is switched back to the application
                // password once this batch ends, done, failed or cancelled.
                aes.SetPassword(Global.Password);
            }

            // Reached only when every file went through without an exception; a failure skips the
            // event, the OK result and the close.
            EventManager.Instance.Encrypt(arguments.Files.Count);

            // Result, the message box and Close all touch the window, so they run on its
            // dispatcher thread.
            this.Dispatcher.Invoke(new Action(()=>
            {
                Result = ResultType.OK;
                MessageDialog.ShowInfo(this.FindString(LocalMessages.Done), this.FindString(LocalMessages.YourFilesWereEncrypted));
                this.Close();
            }));
        }

        #region | Events Handling |

        [Obfuscation(Feature = "renaming")]
        private void window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return and Space both act on the focused button; Escape cancels whatever has focus.
            // The handlers get null event args because they never read them.
            switch (e.Key)
            {
                case Key.Return:
                    if (_okButton.IsFocused)
                        this._okButton_MouseUp(sender, null);

                    if (_cancelButton.IsFocused)
                        this.CancelButton_Clicked(sender, null);

                    if (_browseButton.IsFocused)
                        this._browseButton_MouseUp(sender, null);

                    break;

                case Key.Space:
                    if (_okButton.IsFocused)
                        this._okButton_MouseUp(sender, null);

                    if (_cancelButton.IsFocused)
                        this.CancelButton_Clicked(sender, null);

                    if (_browseButton.IsFocused)
                        this._browseButton_MouseUp(sender, null);

                    break;

                case Key.Escape:
                    this.CancelButton_Clicked(sender, null);
                    break;
            }
        }

        [Obfuscation(Feature = "renaming")]
        private void CancelButton_Clicked(object sender, MouseButtonEventArgs e)
        {
            Result = ResultType.CANCEL;
            // The worker is stopped only when it is running or not yet started; a stopped thread
            // is left alone.
            if (operationThread != null && operationThread.ThreadState != ThreadState.Stopped)
                operationThread.Abort();
            this.Close();
        }

        [Obfuscation(Feature = "renaming")]
        private void _browseButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // An empty selection opens the browser at the current path; the label changes only
            // when the user confirms with OK.
            if (folderBrowser.SelectedPath == "")
                folderBrowser.SelectedPath = Global.CurrentPath;

            var result = folderBrowser.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // retrieve path from selected directory
                _selectedFolder.Content = folderBrowser.SelectedPath;
            }
        }

        [Obfuscation(Feature = "renaming")]
        protected virtual void _okButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A second press while the worker runs (a double-click on OK) would start it again.
            if (operationThread.ThreadState != ThreadState.Unstarted)
                return;

            // Checks run in this order: the folder must exist, the password must not be empty, and
            // it must match the confirmation. The first one that fails shows its error and stops.
            if (!Directory.Exists((string)_selectedFolder.Content))
            {
                MessageDialog.ShowError(this.FindString(LocalMessages.DirectoryNotFoundTitle), this.FindString(LocalMessages.DirectoryNotFound));
                return;
            }

            if (_password.Password == "")
            {
                MessageDialog.ShowError(this.FindString(LocalMessages.PasswordIsEmptyTitle), this.FindString(LocalMessages.PasswordIsEmpty));
                return;
            }

            if (_password.Password != _confirmPassword.Password)
            {
                MessageDialog.ShowError(this.FindString(LocalMessages.PasswordsDoNotMatchTitle), this.FindString(LocalMessages.PasswordsDoNotMatch));
                return;
            }

            // The worker gets the dialog's own files list, so the progress math in encryptFiles
            // divides by the count of the same list it walks.
            var args = new EncryptThreadArguments()
            {
                Files = files,
                Destination = (string)_selectedFolder.Content,
                Overwrite = _overwrite.IsChecked ?? false,
                Password = _password.Password,
                Delete = _delete.IsChecked ?? false
            };

            this.operationThread.Start(args);
        }

        #endregion

        #region | Static Methods |

        /// <summary>
        /// Blocks until the dialog closes, then returns its Result.
        /// </summary>
        public static ResultType EncryptFiles(IEnumerable<FileData> files)
        {
            var dialog = new EncryptionDialog(files);

            dialog.ShowDialog();
            dialog.Dispose();
            // The grid is redrawn for any result except CANCEL, since files may have been written
            // or deleted.
            if (dialog.Result != ResultType.CANCEL)
            {
                Global.MainWindow.ForceRedraw = true;
                Global.MainWindow.RedrawPhotosGrid();
            }

            return dialog.Result;
        }

        #endregion

        #region IDisposable Support
        /// <summary>
        /// Only the folder browser is released; the disposing flag is not consulted.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            folderBrowser.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
