using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Branevan.Dialogs;
using Branevan.Extensions;
using Branevan.Localization;
using Branevan.Managers;
using Branevan.Models;
using EventManager = Branevan.Managers.EventManager;

namespace Branevan.ActionBar
{
    /// <summary>
    /// The action bar under the gallery. MainWindow shows and hides CreateFolder, Paste and
    /// Presentation by the place shown; Delete, Encrypt and Decrypt follow the selection.
    /// </summary>
    public partial class BottomBar : UserControl
    {
        /// <summary>
        /// Shown widths of a BigBottomButton and of a BottomButton.
        /// </summary>
        private const double BIG_WIDTH = 100;
        private const double WIDTH = 80;

        public BottomBar()
        {
            InitializeComponent();

            // A click on the bar keeps the selection: the main grid never sees it.
            MouseLeftButtonUp += (sender, e) => e.Handled = true;

            // The selection may change on a loading thread.
            SelectionManager.Instance.onChanged += (sender, e) => Dispatcher.BeginInvoke(new Action(SelectionChanged));
        }

        /// <summary>
        /// Shows Paste while the clipboard holds files and a folder of the gallery is shown.
        /// </summary>
        public void ClipboardChanged()
        {
            MainWindow window = Global.MainWindow;
            bool folder = Global.CurrentPath != "" && !window.ShowLatest && !window.ShowDevicesList;
            showIf(folder && Clipboard.ContainsFileDropList(), Paste.Width, BIG_WIDTH, Paste.Show, Paste.Hide);
        }

        /// <summary>
        /// Shows Delete, Encrypt and Decrypt by the selection, in a folder of the gallery only.
        /// </summary>
        public void SelectionChanged()
        {
            SelectionManager selection = SelectionManager.Instance;
            bool gallery = !Global.MainWindow.ShowLatest && !Global.MainWindow.ShowDevicesList;

            showIf(gallery && (selection.HasFileSelected() || selection.HasFolderSelected()), Delete.Width, WIDTH, Delete.Show, Delete.Hide);
            showIf(gallery && selection.OnlyPicturesSelected(), Encrypt.Width, WIDTH, Encrypt.Show, Encrypt.Hide);
            showIf(gallery && selection.OnlyProtectedSelected(), Decrypt.Width, WIDTH, Decrypt.Show, Decrypt.Hide);
        }

        /// <summary>
        /// Starts the show or hide animation unless the button is already in that state.
        /// </summary>
        private static void showIf(bool visible, double width, double shownWidth, Storyboard show, Storyboard hide)
        {
            if (visible && width < shownWidth)
                show.Begin();
            else if (!visible && width > 0)
                hide.Begin();
        }

        private static List<FileData> selectedFiles()
        {
            return SelectionManager.Instance.GetAll().OfType<ThumbControl>().Select(t => t.MediaData).ToList();
        }

        private static void redraw()
        {
            Global.MainWindow.ForceRedraw = true;
            Global.MainWindow.RedrawPhotosGrid();
        }

        [Obfuscation(Feature = "renaming")]
        private void CreateFolder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string name = InputDialog.Show(this.FindString(LocalMessages.NewFolder), this.FindString(LocalMessages.NewFolderName));
            if (string.IsNullOrWhiteSpace(name))
                return;

            try
            {
                FileManager.Instance.CreateFolder(Global.CurrentPath, name);
                EventManager.Instance.NewFolder();
                redraw();
            }
            catch (Exception ex)
            {
                MessageDialog.ShowError(this.FindString(LocalMessages.Error), ex.Message);
            }
        }

        [Obfuscation(Feature = "renaming")]
        private void Paste_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Global.MainWindow.handleFileOperation(ClipboardManager.Instance.GetFileOperation());
        }

        [Obfuscation(Feature = "renaming")]
        private void Presentation_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Global.MainWindow.ShowSelectedPhotos(true);
        }

        [Obfuscation(Feature = "renaming")]
        private void Delete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Global.MainWindow.HandleDeleteOperation();
        }

        [Obfuscation(Feature = "renaming")]
        private void Encrypt_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EncryptionDialog.EncryptFiles(selectedFiles());
        }

        [Obfuscation(Feature = "renaming")]
        private void Decrypt_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DecryptionDialog.DecryptFiles(selectedFiles());
        }
    }
}
