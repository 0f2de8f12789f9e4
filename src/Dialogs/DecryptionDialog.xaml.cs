/*
 * Decrypts a batch of files on a background thread from a modal dialog that reuses the encryption
 * dialog's layout. The constructor rewrites the inherited texts and icon, adds a hidden error
 * label and creates the worker thread without starting it. The OK handler checks the folder and
 * password, packs the options into an EncryptThreadArguments and starts that thread once. The
 * worker decrypts each file with the shared AES manager, names the output by the type detected in
 * the decrypted bytes, and pushes progress and failure counts to the UI through the dispatcher.
 * DecryptFiles shows the dialog and refreshes the photo grid unless the result is CANCEL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.Threading;
using Branevan.Managers;
using Branevan.Extensions;
using Branevan.Models;
using Branevan.Utils;
using System.Windows.Media.Imaging;
using Branevan.Localization;

namespace Branevan.Dialogs
{
    public class DecryptionDialog : EncryptionDialog
    {
        Label errorLabel;

        public DecryptionDialog(IEnumerable<FileData> files)
            : base(files)
        {
            _confirmPanel.Visibility = Visibility.Collapsed;

            // Counts one to four have their own strings; any other count, zero included, is
            // formatted into DecryptTitle, so 7 files gives that text with "7".
            if (files.Count() == 1)
                _title.Text = this.FindString(LocalMessages.DecryptTitleOne);
            else if (files.Count() == 2)
                _title.Text = this.FindString(LocalMessages.DecryptTitleTwo);
            else if (files.Count() == 3)
                _title.Text = this.FindString(LocalMessages.DecryptTitleThree);
            else if (files.Count() == 4)
                _title.Text = this.FindString(LocalMessages.DecryptTitleFour);
            else
                _title.Text = string.Format(this.FindString(LocalMessages.DecryptTitle), files.Count());

            _delete.Content = this.FindString(LocalMessages.DeleteAfter).FormatWith(this.FindString(LocalMessages.Decryption).ToLower());
            Message.Text = this.FindString(LocalMessages.SelectDestinationFolderForDecryption);
            _icon.Source = new BitmapImage(new Uri("pack://application:,,,/Branevan;component/Media/ModernUI/unlock.png"));

            // Created here but started only in the OK handler, and a Thread can be started just
            // once.
            operationThread = new Thread(new ParameterizedThreadStart(decryptFiles));

            // Stays hidden until the worker records at least one failed file.
            errorLabel = new Label();
            errorLabel.Content = "";
            errorLabel.Visibility = Visibility.Hidden;
            _container.Children.Add(errorLabel);
        }

        private void decryptFiles(object args)
        {
            EncryptThreadArguments arguments = args as EncryptThreadArguments;
            AESManager aes = AESManager.Instance;
            // The password goes onto the shared instance, so it must be set before any file is
            // decrypted.
            aes.SetPassword(arguments.Password);
            byte[] plainData;
            string extension, 
                destinationFilename,
                destinationPath;
            int i = 0,
                error = 0;

            try
            {
                foreach (FileData file in arguments.Files)
                {
                    plainData = aes.DecryptBranevanPrivate(System.IO.File.ReadAllBytes(file.Path));
                    // An empty extension means the decrypted bytes match no known type, and the
                    // file is counted as not decrypted.
                    extension = getExtension(plainData);
                    if (extension == "")
                    {
                        // A failed file still advances i, so the bar reaches 100 percent; nothing
                        // is written and the source is kept.
                        ++error;
                        ++i;
                        // Invoke runs the delegate on the UI thread and waits for it, so the label
                        // shows the current error count.
                        _container.Dispatcher.Invoke(new Action(delegate
                        {
                            if (error == 1)
                                errorLabel.Content = this.FindString(LocalMessages.CouldNotDecryptOne);
                            else if (error == 2)
                                errorLabel.Content = this.FindString(LocalMessages.CouldNotDecryptTwo);
                            else if (error == 3)
                                errorLabel.Content = this.FindString(LocalMessages.CouldNotDecryptThree);
                            else if (error == 4)
                                errorLabel.Content = this.FindString(LocalMessages.CouldNotDecryptFour);
                            else
                                errorLabel.Content = string.Format(this.FindString(LocalMessages.CouldNotDecrypt), error);
                            errorLabel.Visibility = Visibility.Visible;
                        }));

                        if (files.Count > 0)
                            Progress.Dispatcher.Invoke(new Action(delegate
                            {
                                // The Count check keeps this from dividing by zero; with 3 of 8
                                // files handled the bar shows 37.5.
                                Progress.Value = (double)i / files.Count * 100;
                            }));
                        continue;
                    }

                    // Keeps the source name up to its last dot and appends the detected type. If "jpg"
                    // is detected, "a.b.enc" becomes "a.b.jpg", and "a" becomes "a.jpg".
                    destinationFilename = Path.GetFileNameWithoutExtension(file.Name) + "." + extension;
                    destinationPath = Path.Combine(arguments.Destination, destinationFilename);

                    // Without overwrite the file manager picks the name in the destination folder;
                    // with it, WriteAllBytes replaces any file at destinationPath.
                    if (!arguments.Overwrite)
                        destinationPath = FileManager.Instance.FindNextAvaiableFileName(destinationFilename, arguments.Destination);

                    System.IO.File.WriteAllBytes(destinationPath, plainData);

                    // The source is deleted only after its plain data has been written.
                    if (arguments.Delete)
                        System.IO.File.Delete(file.Path);
                    ++i;
                    if (files.Count > 0)
                        Progress.Dispatcher.Invoke(new Action(delegate
                        {
                            Progress.Value = (double)i / files.Count * 100;
                        }));
                    continue;
                }
            }
            finally
            {
                // The AES manager is a shared instance, so the dialog's password is swapped back
                // to the global one once the files are processed, or the run fails or is cancelled.
                aes.SetPassword(Global.Password);
            }
            // Reached only when the loop ends without an exception, and it reports every input
            // file, failed ones included.
            Managers.EventManager.Instance.Decrypt(arguments.Files.Count);
            this.Dispatcher.Invoke(new Action(delegate
                {
                    // Result is OK even when some files failed; only the message differs, with the
                    // failure count formatted into it.
                    Result = ResultType.OK;
                    if (error > 0)
                        MessageDialog.ShowWarning(this.FindString(LocalMessages.DoneBut), this.FindString(LocalMessages.SomeOfTheFilesWereNotDecrypted).FormatWith(error));
                    else
                        MessageDialog.ShowInfo(this.FindString(LocalMessages.Done), this.FindString(LocalMessages.YourFilesWereDecrypted));
                    this.Close();
                }));
        }

        private string getExtension(byte[] data)
        {
            // Detection is left to ImageUtils; an empty string is how the worker recognises
            // failure.
            return ImageUtils.GetExtension(data);
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        protected override void _okButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A second press while the worker runs (a double-click on OK) would start it again.
            if (operationThread.ThreadState != ThreadState.Unstarted)
                return;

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
            // Both check boxes treat an indeterminate state as unchecked.
            EncryptionDialog.EncryptThreadArguments args = new EncryptionDialog.EncryptThreadArguments()
            {
                Files = files,
                Destination = (string)_selectedFolder.Content,
                Overwrite = _overwrite.IsChecked ?? false,
                Password = _password.Password,
                Delete = _delete.IsChecked ?? false
            };
            // The arguments reach decryptFiles as its object parameter on the worker thread.
            operationThread.Start(args);
        }

        public static ResultType DecryptFiles(IEnumerable<FileData> files)
        {
            DecryptionDialog dialog = new DecryptionDialog(files);
            // ShowDialog blocks until the worker or the user closes the dialog.
            dialog.ShowDialog();
            dialog.Dispose();
            // Result is read after Dispose; a non-CANCEL result forces the main window to redraw
            // the photo grid.
            if (dialog.Result != ResultType.CANCEL)
            {
                Global.MainWindow.ForceRedraw = true;
                Global.MainWindow.RedrawPhotosGrid();
            }
            return dialog.Result;
        }
    }
}
