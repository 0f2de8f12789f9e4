/*
 * Main window of a photo browser that shows drives, folders and media thumbnails in a horizontally
 * scrolling grid, with alternate views for the user's devices and the latest transferred photos.
 * RedrawPhotosGrid decides whether the view must reload. If it must, it replaces CurrentOperation,
 * starts FileManager requests tagged with fresh transaction objects, and starts a fade-out. The
 * fade-out handler and each completion handler set their own flag under GalleryLock, and whichever
 * finds the operation complete calls loadPictures to build a new LoadDirectoryData. The window
 * also handles keyboard and mouse shortcuts, a tray icon, a Win32 clipboard viewer hook and the
 * confirm-then-shutdown sequence across Window_Closing and Window_Closed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Branevan.Models;
using Branevan.Managers;
using sP2PLib;
using System.Windows.Threading;
using Branevan.Notifications;
using Branevan.Dialogs;
using Microsoft.Win32;
using Branevan.Transfer;
using Branevan.Localization;
using System.IO;
using Branevan.Utils;
using System.Windows.Resources;
using Branevan.Extensions;
using Branevan.Update;
using Microsoft.Shell;
using System.Diagnostics;
using Branevan.Sidebar;
using Branevan.ActionBar;
using Branevan.WelcomeTour;
using EventManager = Branevan.Managers.EventManager;

namespace Branevan
{
    public partial class MainWindow : Window, IDisposable
    {
        #region Managers
        /// <summary>
        /// Shared managers fetched when the window is constructed; the constructor subscribes to
        /// fileManager's completion events.
        /// </summary>
        private FileManager fileManager = FileManager.GetFileManager();
        private PhotoLineManager photoLineManager = PhotoLineManager.GetPhotoLineManager();
        #endregion

        /// <summary>
        /// Thumbnail loader for the current view; it is stopped before each reload and replaced in
        /// loadPictures.
        /// </summary>
        private LoadDirectoryData loader;
        /// <summary>
        /// Results of the last accepted FileManager requests. files also feeds the presentation
        /// window and the Enter key.
        /// </summary>
        private List<FileData> files;
        private List<DirectoryData> directories;
        private List<DriveInfo> drives;
        /// <summary>
        /// Path currently displayed. RedrawPhotosGrid compares it with Global.CurrentPath to detect
        /// navigation.
        /// </summary>
        private String _currentPath;
        /// <summary>
        /// Search phrase at the last reload; when SearchPhrase differs from it, RedrawPhotosGrid
        /// reloads.
        /// </summary>
        private String _prevSearch = "";
        /// <summary>
        /// Placeholder text shown in an empty search box. The constructor replaces it with the
        /// localized string.
        /// </summary>
        private String _searchText = "Search ...";
        /// <summary>
        /// Makes the next RedrawPhotosGrid reload even when path and search are unchanged;
        /// RedrawPhotosGrid resets it at its end.
        /// </summary>
        public bool ForceRedraw;
        /// <summary>
        /// When set, Window_Closing skips the exit confirmation.
        /// </summary>
        public bool ForceClose;
        /// <summary>
        /// True while the latest transferred photos are shown; most keyboard shortcuts are ignored
        /// then.
        /// </summary>
        public bool ShowLatest;
        /// <summary>
        /// True while the devices panel is shown; the mouse wheel then scrolls that panel and most
        /// shortcuts are ignored.
        /// </summary>
        public bool ShowDevicesList;
        GridLength _columnWidth = new GridLength(150);

        /// <summary>
        /// State of the load in progress. It is replaced on every reload, so completion events
        /// carrying an older transaction object no longer match and are dropped.
        /// </summary>
        private TransitionData _currentOperation = new TransitionData();
        /// <summary>
        /// The lock guards only swapping the reference; the flags inside the TransitionData are set
        /// under GalleryLock or on the UI thread.
        /// </summary>
        public TransitionData CurrentOperation
        {
            get
            {
                lock (operationLock)
                {
                    return _currentOperation;
                }
            }
            set
            {
                lock (operationLock)
                {
                    _currentOperation = value;
                }
            }
        }
        private object operationLock = new object();
        /// <summary>
        /// Serializes the three FileManager completion handlers with shrinkPhotoGrid_Completed. All
        /// of them set completion flags, swap the result lists and may call loadPictures.
        /// </summary>
        private object GalleryLock = new object();

        /// <summary>
        /// WinForms tray icon. Window_Closing disposes it only when the close goes ahead.
        /// </summary>
        public System.Windows.Forms.NotifyIcon TrayBarIcon = new System.Windows.Forms.NotifyIcon();

        /// <summary>
        /// All of these are 500 ms opacity tweens; the targets are set in InitializeAnimations.
        /// </summary>
        DoubleAnimation showDevicesAnimation;
        DoubleAnimation showPhotosAnimation;
        DoubleAnimation hideDevicesAnimation;
        DoubleAnimation hidePhotosAnimation;
        DoubleAnimation shrinkPhotosAnimation;

        /// <summary>
        /// showDevices fades photos out and devices in, hideDevices does the reverse, and
        /// shrinkPhotoGrid only fades photos out before a reload.
        /// </summary>
        Storyboard showDevices = new Storyboard();
        Storyboard hideDevices = new Storyboard();
        Storyboard shrinkPhotoGrid = new Storyboard();

        /// <summary>
        /// Next window in the Win32 clipboard viewer chain; WinProc forwards clipboard messages to
        /// it.
        /// </summary>
        private IntPtr hWndNextViewer;
        /// <summary>
        /// Native source of this window, hooked to WinProc while the window is in the clipboard
        /// chain.
        /// </summary>
        private HwndSource hWndSource;

        /// <summary>
        /// The getter returns "" while the box shows the placeholder, so the placeholder is never
        /// treated as a query.
        /// </summary>
        public string SearchPhrase
        {
            get
            {
                return _searchBox.Text == _searchText ? "" : _searchBox.Text;
            }
            // The setter first stores the text being replaced in _prevSearch, then writes the new
            // text.
            private set
            {
                _prevSearch = _searchBox.Text;
                _searchBox.Text = value;
            }
        }

        /// <summary>
        /// The setter also shows the path in the _path label, so field and label stay in step.
        /// </summary>
        private String CurrentPath
        {
            get
            {
                return _currentPath;
            }
            set
            {
                _currentPath = value;
                _path.Content = value;
            }
        }

        /// <summary>
        /// Registers itself in Global before anything else runs. The FileManager events are
        /// subscribed before the first RedrawPhotosGrid so the results of the requests it starts
        /// reach the handlers.
        /// </summary>
        public MainWindow()
        {
            Global.MainWindow = this;
            
            InitializeComponent();
            // The placeholder is the localized one that LostFocus puts back.
            _searchText = this.FindString(LocalMessages.SearchPlaceholder);
            _searchBox.Text = _searchText;
            InitializeAnimations();
            InitializeTrayIcon();

            User.LocalUserChanged += new Models.User.OnLocalUserChanged(User_LocalUserChanged);

            fileManager.GetDrivesCompleted += new FileManager.OnGetDrivesCompleted(fileManager_GetDrivesCompleted);
            fileManager.GetFilesCompleted += new FileManager.OnGetFilesCompleted(fileManager_GetFilesCompleted);
            fileManager.GetDirectoriesCompleted += new FileManager.OnGetDirectoriesCompleted(fileManager_GetDirectoriesCompleted);
            // First load: _currentPath starts unset, so it differs from any non-null
            // Global.CurrentPath and a reload runs.
            RedrawPhotosGrid();
        }

        /// <summary>
        /// In each pair, the fade-in has a 500 ms BeginTime, so it starts only after the 500 ms
        /// fade-out ends; a view switch takes one second in total.
        /// </summary>
        private void InitializeAnimations()
        {
            this.showDevicesAnimation = new DoubleAnimation(1, TimeSpan.FromMilliseconds(500));
            this.hideDevicesAnimation = new DoubleAnimation(0, TimeSpan.FromMilliseconds(500));
            this.showPhotosAnimation = new DoubleAnimation(1, TimeSpan.FromMilliseconds(500));
            this.hidePhotosAnimation = new DoubleAnimation(0, TimeSpan.FromMilliseconds(500));
            this.shrinkPhotosAnimation = new DoubleAnimation(0, TimeSpan.FromMilliseconds(500));

            this.showDevicesAnimation.BeginTime = TimeSpan.FromMilliseconds(500);
            this.showPhotosAnimation.BeginTime = TimeSpan.FromMilliseconds(500);
            this.shrinkPhotosAnimation.FillBehavior = FillBehavior.Stop;

            // Device animations target DevicesPanel and photo animations target PhotosScroller,
            // always on Opacity.
            Storyboard.SetTarget(this.showDevicesAnimation, DevicesPanel);
            Storyboard.SetTargetProperty(this.showDevicesAnimation, new PropertyPath(Control.OpacityProperty));

            Storyboard.SetTarget(this.showPhotosAnimation, PhotosScroller);
            Storyboard.SetTargetProperty(this.showPhotosAnimation, new PropertyPath(Control.OpacityProperty));

            Storyboard.SetTarget(this.hideDevicesAnimation, DevicesPanel);
            Storyboard.SetTargetProperty(this.hideDevicesAnimation, new PropertyPath(Control.OpacityProperty));

            Storyboard.SetTarget(this.hidePhotosAnimation, PhotosScroller);
            Storyboard.SetTargetProperty(this.hidePhotosAnimation, new PropertyPath(Control.OpacityProperty));

            // hidePhotosAnimation is added to both showDevices and shrinkPhotoGrid.
            showDevices.Children.Add(this.hidePhotosAnimation);
            showDevices.Children.Add(this.showDevicesAnimation);

            hideDevices.Children.Add(this.hideDevicesAnimation);
            hideDevices.Children.Add(this.showPhotosAnimation);

            shrinkPhotoGrid.Children.Add(this.hidePhotosAnimation);
            // With FillBehavior.Stop, the scroller's opacity returns to its base value when the
            // fade ends instead of staying at 0. The completion handler then fills the grid.
            shrinkPhotoGrid.FillBehavior = FillBehavior.Stop;

            // hideDevices_Completed collapses the panel after its fade, and
            // shrinkPhotoGrid_Completed clears the grid and may load the new content.
            this.hideDevices.Completed += new EventHandler(hideDevices_Completed);
            this.shrinkPhotoGrid.Completed += new EventHandler(shrinkPhotoGrid_Completed);
        }

        /// <summary>
        /// Loads the icon from the application's pack resources. A double-click restores the window
        /// maximized. A right-click opens the tray menu on the menu's own dispatcher.
        /// </summary>
        private void InitializeTrayIcon()
        {
            TrayBarIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("pack://application:,,,/Branevan;component/Media/Icons/branevan_ico256.ico")).Stream);
            TrayBarIcon.Visible = true;
            TrayBarIcon.DoubleClick += delegate(object sender, EventArgs args)
            {
                EventManager.Instance.Show();
                WindowState = WindowState.Maximized;
                Show();
                Activate();
            };


            TrayBarIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(
                delegate(object sender, System.Windows.Forms.MouseEventArgs e)
                {
                    if (e.Button == System.Windows.Forms.MouseButtons.Right)
                        Global.TrayContextMenu.Dispatcher.Invoke(new Action(() =>
                            {
                                Global.TrayContextMenu.ShowContextMenu();
                            }));
                });
        }

        /// <summary>
        /// When the local user becomes null (logged out), a visible device list is hidden on the UI
        /// thread. About 300 ms later, via Helper.Delay, the device panel is cleared on the
        /// dispatcher.
        /// </summary>
        void User_LocalUserChanged(object sender, EventArgs e)
        {
            if (ShowDevicesList && User.LocalUser == null)
            {
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        HideDevices();
                    }));
            }

            if (User.LocalUser == null)
            {
                Helper.Delay(300, new sP2PLib.Helper.noArgCallbackFunction(() =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        _devices.Clear();
                    }));
                }));
            }
        }

        #region Dialog stuff
        /// <summary>
        /// Opens the presentation for the given file first; this window is shown modally only after
        /// that dialog returns.
        /// </summary>
        public bool? ShowDialog(String path)
        {
            ShowPicture(new FileData(path));
            return base.ShowDialog();
        }
        #endregion

        #region Close button click
        private void CloseButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        #endregion

        #region Minimize button click
        private void MinimizeButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        #endregion

        #region KeyDown event handler
        /// <summary>
        /// Except Escape and the Ctrl-only checks, each shortcut acts only in the folder view,
        /// meaning neither the device list nor the latest photos are shown.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                #region A - Select all pictures
                case Key.A:
                    if (!ShowDevicesList && !ShowLatest && (KeyboardUtils.IsCtrlDown()))
                    {
                        // Selects every child of the Photos grid, folders and thumbnails alike.
                        SelectionManager.Instance.AddAll(Photos.Children);
                    }
                    break;
                #endregion

                #region X - Cut
                case Key.X:
                    // Cut and copy need Ctrl and at least one selected item. The clipboard keeps
                    // the selection and pastes it later.
                    if (!ShowDevicesList && !ShowLatest && (KeyboardUtils.IsCtrlDown()) && SelectionManager.Instance.Count() > 0)
                    {
                        ClipboardManager.Instance.CutIn(SelectionManager.Instance.GetAll());
                    }
                    break;
                #endregion

                #region C - Copy
                case Key.C:
                    if (!ShowDevicesList && !ShowLatest && (KeyboardUtils.IsCtrlDown()) && SelectionManager.Instance.Count() > 0)
                    {
                        ClipboardManager.Instance.CopyIn(SelectionManager.Instance.GetAll());
                    }
                    break;
                #endregion

                #region V - Paste
                case Key.V:
                    if (!ShowDevicesList && !ShowLatest && (KeyboardUtils.IsCtrlDown()))
                    {
                        // ClipboardManager turns the clipboard into an operation.
                        // handleFileOperation ignores mode NONE and targets the current folder.
                        handleFileOperation(ClipboardManager.Instance.GetFileOperation());
                    }
                    break;
                #endregion

                #region Delete
                case Key.Delete:

                    if (!ShowDevicesList && !ShowLatest)
                    {
                        // Asks for confirmation and does nothing when neither a file nor a folder
                        // is selected.
                        HandleDeleteOperation();
                    }

                    break;
                #endregion

                #region F2 - Rename
                case Key.F2:
                    // Rename needs Shift+F2 and exactly one selected item; the item's type picks
                    // the folder or the file dialog.
                    if (!ShowDevicesList && !ShowLatest && SelectionManager.Instance.Count() == 1 && KeyboardUtils.IsShiftDown())
                    {
                        ISelectable selectable = SelectionManager.Instance.Get(0);

                        if (selectable is Branevan.Transfer.Folder)
                        {
                            string result = InputDialog.Show(this.FindString(LocalMessages.RenameFolder),
                                                             this.FindString(LocalMessages.NewFolderName));

                            // A null result means the dialog was cancelled. ForceRedraw is needed
                            // because the path has not changed, so without it the grid would not
                            // reload.
                            if (result != null)
                            {
                                Managers.FileManager.Instance.RenameFolder(selectable.Path, result);
                                ForceRedraw = true;
                                RedrawPhotosGrid();
                            }
                        }
                        else if (selectable is ThumbControl)
                        {
                            string result = InputDialog.Show(this.FindString(LocalMessages.RenameFile),
                                                             this.FindString(LocalMessages.NewFileName));

                            if (result != null)
                            {
                                Managers.FileManager.Instance.RenameFile(selectable.Path, result);
                                ForceRedraw = true;
                                RedrawPhotosGrid();
                            }
                        }
                    }
                    break;
                #endregion

                #region Home
                case Key.Home:
                    if (!ShowDevicesList && !ShowLatest)
                    {
                        // An empty path means the drive list.
                        Global.CurrentPath = String.Empty;
                        RedrawPhotosGrid();
                    }
                    break;
                #endregion

                #region Backspace
                case Key.Back:
                    if (!ShowDevicesList && !ShowLatest)
                    {
                        // Reuses the Up handler; it does not read its arguments, so passing null
                        // is fine.
                        UpButton_MouseUp(sender, null);
                    }
                    break;
                #endregion

                #region Enter
                case Key.Return:
                    // Enter in the search box searches (its KeyUp), so it opens nothing here.
                    if (!ShowDevicesList && !ShowLatest && !_searchBox.IsFocused)
                    {
                        // One selected item runs its own double-click action. Several open a
                        // presentation of the selection. With none, ShowPicture opens the first
                        // file and ignores a null (an empty list).
                        if (SelectionManager.Instance.Count() == 1)
                        {
                            SelectionManager.Instance.LastSelected.MouseDoubleClicked();
                        }
                        else if (SelectionManager.Instance.Count() > 1)
                        {
                            ShowSelectedPhotos();
                        }
                        else
                        {
                            ShowPicture(files.FirstOrDefault());
                        }
                    }
                    break;
                #endregion

                #region Esc
                case Key.Escape:
                    // Escape first moves focus out of the search box. Only when the box is not
                    // focused does it close the window, which goes through the exit confirmation.
                    if (_searchBox.IsFocused)
                    {
                        _searchBox.MoveFocus(new
                                             System.Windows.Input.TraversalRequest(FocusNavigationDirection.Right));
                    }
                    else
                    {
                        Close();
                    }
                    break;
                #endregion

            }
        }
        #endregion

        #region Window closing event handler
        /// <summary>
        /// Unless ForceClose is set, asks Yes/No/Hide. NO and HIDE cancel the close, and HIDE also
        /// hides the window so it lives on in the tray. Cleanup runs only if the close was not
        /// cancelled. Exceptions are reported through EventManager and not rethrown.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (!ForceClose)
                {
                    ResultType result = YesNoHideDialog.Show(this.FindString(LocalMessages.ExitTitle), this.FindString(LocalMessages.ExitConfirm));

                    if (result == ResultType.NO || result == ResultType.HIDE)
                    {
                        e.Cancel = true;
                    }

                    if (result == ResultType.HIDE)
                    {
                        EventManager.Instance.Hide();
                        Hide();
                    }
                }

                if (!e.Cancel)
                {
                    if (loader != null)
                    {
                        loader.Stop();
                    }

                    if (Global.NotificationWindow != null)
                    {
                        Global.NotificationWindow.Close();
                    }

                    // Cancels update work and removes the tray icon, so it does not stay in the
                    // notification area after exit.
                    UpdateController.Cancel();
                    TrayBarIcon.Dispose();
                }
            }
            catch (Exception ex)
            {
               
                EventManager.Instance.Error(new Exception("On Close: " + ex.Message + "," + ex.GetType().ToString() + "," + ex.StackTrace));
            }
        } 
        #endregion

        #region Window Preview Mouse Down Event
        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The mouse back button (XButton1) acts like the Up button.
            if (e.XButton1 == MouseButtonState.Pressed)
            {
                UpButton_MouseUp(sender, e);
            }
        }
        #endregion

        #region Window loaded
        /// <summary>
        /// Shows the notification window without activating it, so this window keeps focus. Joins
        /// the clipboard chain here because the window handle exists once it has loaded. Runs the
        /// welcome tour modally until it has been completed.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Global.NotificationWindow = new NotificationWindow();
            Global.NotificationWindow.ShowActivated = false;
            Global.NotificationWindow.Show();

            InitCBViewer();

            if (!UserSettingsManager.Instance.TutorialCompleted)
            {
                WelcomeTour.WelcomeTour tutorial = new WelcomeTour.WelcomeTour();
                tutorial.ShowDialog();
            }
        } 
        #endregion

        #region Window Closed
        /// <summary>
        /// Shutdown order: save the local device, log out, close the P2P layer, leave the clipboard
        /// chain, report exit, then shut the app down. On any exception it logs the error and still
        /// shuts down.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                if (Device.LocalDevice != null)
                {
                    Branevan.Models.Device.LocalDevice.SaveChanges();
                }

                if (User.LocalUser != null)
                {
                    User.LocalUser.Logout();
                }

                Managers.SP2PManager.Close();

                CloseCBViewer();
                EventManager.Instance.Exit();
                App.Instance.Shutdown();
            }
            catch (Exception ex)
            {
                EventManager.Instance.Error("On close", ex);
                App.Instance.Shutdown();
            }
        } 
        #endregion

        #region Left Click Event
        private void MainGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {

            // A click that reaches the grid background clears the selection.
            SelectionManager.Instance.Clear();
        } 
        #endregion

        #region This function redraws the grid after a layout modification
        /// <summary>
        /// Builds as many fixed-height rows as fit the available height. Creating a loader here
        /// gives loadPictures, which calls Stop without a null check, an instance to stop.
        /// </summary>
        private void Photos_Initialized(object sender, EventArgs e)
        {
            SelectionManager.Instance.Clear();

            int rowHeight = photoLineManager.GetRowHeight(photoLineManager.GetAvaiableHeight(MainGrid.RowDefinitions));
            int rows = photoLineManager.GetNumberOfRows(photoLineManager.GetAvaiableHeight(MainGrid.RowDefinitions));

            Photos.RowDefinitions.Clear();
            for (int i = 0; i < rows; i++)
            {
                Photos.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(rowHeight) });
            }
            loader = new LoadDirectoryData(directories, files, Photos);
        }
        #endregion

        #region This functions draws the thumbs in the view
        /// <summary>
        /// First updates the action bar, then reloads only when needed. The thresholds (Width &gt;
        /// 0 to hide, Width &lt; 100 to show) skip starting an animation that would not change the
        /// button's state.
        /// </summary>
        public void RedrawPhotosGrid()
        {
            SelectionManager.Instance.Clear();

            // CreateFolder and Paste make sense only inside a folder. Paste is also shown only if
            // the clipboard holds a file drop list.
            if (Global.CurrentPath == "" || ShowLatest)
            {
                if(ActionBar.CreateFolder.Width > 0)
                    ActionBar.CreateFolder.Hide.Begin();

                if (ActionBar.Paste.Width > 0)
                    ActionBar.Paste.Hide.Begin();
            }
            else
            {
                if (ActionBar.CreateFolder.Width < 100)
                    ActionBar.CreateFolder.Show.Begin();
                
                if(Clipboard.ContainsFileDropList() && ActionBar.Paste.Width < 100)
                    ActionBar.Paste.Show.Begin();
            }

            // Presentation is hidden only on the drive list; the latest view keeps it.
            if (Global.CurrentPath == "")
            {
                if(ActionBar.Presentation.Width > 0)
                    ActionBar.Presentation.Hide.Begin();
            }
            else
            {
                if (ActionBar.Presentation.Width < 100)
                    ActionBar.Presentation.Show.Begin();
            }

            // Example: moving from C:\a to C:\a\b makes CurrentPath differ and reloads. Pressing
            // Enter again with the same phrase does nothing unless ForceRedraw is set.
            if (ForceRedraw || CurrentPath != Global.CurrentPath || SearchPhrase != _prevSearch)
            {
                // A fresh TransitionData makes completion events from earlier requests fail the
                // transaction check.
                CurrentOperation = new TransitionData();
                if (loader != null)
                {
                    loader.Stop();
                }

                // CurrentPath is updated before the requests start because getDirectories and
                // getPhotos read it.
                _prevSearch = SearchPhrase;
                CurrentPath = Global.CurrentPath;
                if (ShowLatest)
                {
                    // The latest list is available at once, so the operation is marked complete;
                    // the fade-out handler then loads it.
                    files = LatestTransferredManager.Instance.GetLastTransferred();
                    CurrentOperation.SetCompleted();
                }
                else
                {
                    if (CurrentPath == "")
                    {
                        // On the drive list only drives are requested, so the directory and file
                        // flags start true and the lists are emptied.
                        CurrentOperation.DirectoriesCompleted = true;
                        CurrentOperation.FilesCompleted = true;

                        CurrentOperation.DrivesTransactionID = new Object();
                        fileManager.GetDrivesAsync(CurrentOperation.DrivesTransactionID);

                        directories = new List<DirectoryData>();
                        files = new List<FileData>();
                    }
                    else
                    {
                        // Inside a folder no drives are requested; directories and media are
                        // fetched in two separate requests.
                        CurrentOperation.DrivesCompleted = true;
                        getDirectories();
                        getPhotos();
                    }
                }
                // Every reload fades the grid out; shrinkPhotoGrid_Completed clears it afterwards.
                this.shrinkPhotoGrid.Begin();
            }
            ForceRedraw = false;
        }

        /// <summary>
        /// Runs on the dispatcher under GalleryLock. Marks the fade done, clears and rewinds the
        /// grid, and restores the Photos opacity. If all results have arrived it loads now.
        /// Otherwise it shows the loading panel, and the last completion handler loads later.
        /// </summary>
        private void shrinkPhotoGrid_Completed(object sender, EventArgs e)
        {
            // Window dispatcher
            this.Dispatcher.Invoke(new Action(() =>
            {
                lock (GalleryLock)
                {
                    CurrentOperation.HideCompleted = true;

                    PhotosScroller.ScrollToHome();
                    Photos.ColumnDefinitions.Clear();
                    Photos.Children.Clear();
                    Photos.Opacity = 1;

                    if (CurrentOperation.IsCompleted)
                    {
                        loadPictures();
                    }
                    else
                    {
                        LoadingPanel.Visibility = Visibility.Visible;
                    }
                }
            }));
        } 
        #endregion

        #region This function is called on FileManager get directories operation complete
        /// <summary>
        /// Only the current request's result is accepted, and the transaction objects are compared
        /// by reference. The data is stored, and pictures load only if this was the last missing
        /// part.
        /// </summary>
        void fileManager_GetDirectoriesCompleted(object sender, GetDirectoryCompletedArgs e)
        {
            if (e.TransactionID == CurrentOperation.DirectoryTransactionID)
            {
                lock (GalleryLock)
                {
                    CurrentOperation.DirectoriesCompleted = true;
                    directories = e.Directories;
                    if (CurrentOperation.IsCompleted)
                    {
                        loadPictures();
                    }
                }
            }
        }
        #endregion

        #region This function is called on FileManager get files operation complete
        /// <summary>
        /// Same pattern as the directory handler, for the media files of the current folder.
        /// </summary>
        void fileManager_GetFilesCompleted(object sender, GetFilesCompletedArgs e)
        {
            if (e.TransactionID == CurrentOperation.FilesTransactionID)
            {
                lock (GalleryLock)
                {
                    CurrentOperation.FilesCompleted = true;
                    files = e.Files;
                    if (CurrentOperation.IsCompleted)
                    {
                        loadPictures();
                    }
                }
            }
        }
        #endregion

        #region This function is called on FileManager get drives operation complete
        /// <summary>
        /// Same pattern, for the drive list shown when the path is empty.
        /// </summary>
        void fileManager_GetDrivesCompleted(object sender, GetDrivesCompletedArgs e)
        {
            if (e.TransactionID == CurrentOperation.DrivesTransactionID)
            {
                lock (GalleryLock)
                {
                    CurrentOperation.DrivesCompleted = true;
                    drives = e.Drives;
                    if (CurrentOperation.IsCompleted)
                    {
                        loadPictures();
                    }
                }
            }
        }
        #endregion

        #region This function loads a new photos
        /// <summary>
        /// Hides the loading panel and replaces the loader on the grid's dispatcher, so callers may
        /// be on any thread. The constructor matches the view: files only for the latest view,
        /// drives for the empty path, folders plus files otherwise.
        /// </summary>
        private void loadPictures()
        {
            SelectionManager.Instance.Clear();

            LoadingPanel.Dispatcher.Invoke(new Action(() =>
            {
                LoadingPanel.Visibility = Visibility.Hidden;
            }));

            this.Photos.Dispatcher.Invoke(new Action(() =>
                {
                    loader.Stop();
                    if (ShowLatest)
                    {
                        loader = new LoadDirectoryData(files, this.Photos);
                    }
                    else if (CurrentPath == "")
                    {
                        loader = new LoadDirectoryData(drives, this.Photos);
                    }
                    else
                    {
                        loader = new LoadDirectoryData(directories, files, this.Photos);
                    }

                    loader.LoadData();
                }));
        }
        #endregion
        
        #region This function requests the file managers to do a directory search
        /// <summary>
        /// Skipped on the drive list. The new transaction object is stored before the request
        /// starts, so even a very fast completion matches it.
        /// </summary>
        private void getDirectories()
        {
            if (this.CurrentPath == "")
            {
                return;
            }
            CurrentOperation.DirectoryTransactionID = new Object();
            fileManager.GetDirectoriesAsync(CurrentOperation.DirectoryTransactionID);
        }
        #endregion

        #region This function requests the file manage to do a picture search
        /// <summary>
        /// Same as getDirectories, but it requests the media files of the current folder.
        /// </summary>
        private void getPhotos()
        {
            if (this.CurrentPath == "")
            {
                return;
            }
            CurrentOperation.FilesTransactionID = new Object();
            fileManager.GetMediaAsync(CurrentOperation.FilesTransactionID);
        }
        #endregion

        #region Photos scroller event handler for mouse wheel
        /// <summary>
        /// The grid scrolls horizontally, so a wheel turned up (positive Delta) scrolls left and
        /// down scrolls right. The wheel acts on whichever panel is visible.
        /// </summary>
        private void PhotosScroller_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {

            if (ShowDevicesList)
            {
                if (e.Delta > 0)
                {
                    DevicesPanel.LineLeft();
                }
                else
                {
                    DevicesPanel.LineRight();
                }
            }
            else
            {
                if (e.Delta > 0)
                {
                    PhotosScroller.LineLeft();
                }
                else
                {
                    PhotosScroller.LineRight();
                }
            }
        } 
        #endregion

       #region Scroller event
        private void PhotosScroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Keeps the sidebar in step with the horizontal scroll offset of the photos.
            Sidebar.ScrollElements(e.HorizontalOffset);
        }
       #endregion

        #region This function loads the home directory
        /// <summary>
        /// Leaves the devices or latest view, then opens the configured home folder. ForceRedraw
        /// makes it reload even when home is already the current path.
        /// </summary>
        internal void ShowHome()
        {
            EventManager.Instance.HomeClicked();
            if (ShowDevicesList)
            {
                HideDevices();
            }
            if (ShowLatest)
            {
                HideLatestTransferredPhotos();
            }
            Global.CurrentPath = UserSettingsManager.Instance.HomeFolder;
            ForceRedraw = true;
            RedrawPhotosGrid();
        } 
        #endregion

        #region This function updates the current position to the top directory
        /// <summary>
        /// Priority order: an active search is cleared first, then the devices or latest view is
        /// left, and only then does it go up one folder.
        /// </summary>
        private void UpButton_MouseUp(Object sender, MouseButtonEventArgs e)
        {
            EventManager.Instance.UpClicked();

            if (SearchPhrase != "")
            {
                // Writing Text directly leaves _prevSearch at the old phrase, so the now-empty
                // SearchPhrase differs from it and the redraw reloads.
                _searchBox.Text = _searchText;
                RedrawPhotosGrid();
            }
            else if (ShowDevicesList)
            {
                HideDevices();
            }
            else if (ShowLatest)
            {
                HideLatestTransferredPhotos();
            }
            else
            {
                // A drive root such as "C:\" is 3 characters, so from it the path becomes "" (the
                // drive list). From "C:\Photos", GetParent gives "C:\".
                if (Global.CurrentPath != null && Global.CurrentPath.Length > 3)
                {
                    Global.CurrentPath = System.IO.Directory.GetParent(Global.CurrentPath).FullName;
                }
                else
                {
                    Global.CurrentPath = "";
                }
                RedrawPhotosGrid();
            }
        }
        #endregion

        private void HomeButton_MouseUp(Object sender, MouseButtonEventArgs e)
        {
            ShowHome();
        }

        #region This function handles events on search box
        private void _searchBox_KeyUp(Object sender, KeyEventArgs e)
        {
            // Enter in the box runs a redraw. It reloads only if the phrase or the path changed.
            if (e.Key == Key.Return)
            {
                RedrawPhotosGrid();
            }
        }

        private void _searchBox_GotFocus(Object sender, RoutedEventArgs e)
        {
            // Clearing through the setter stores the placeholder in _prevSearch, so the next
            // redraw sees a changed phrase.
            if (_searchBox.Text == _searchText)
            {
                SearchPhrase = "";
            }
        }

        private void _searchBox_LostFocus(Object sender, RoutedEventArgs e)
        {
            // Restores the placeholder when the box is left empty. The direct Text write leaves
            // _prevSearch as it was.
            if (SearchPhrase == "")
            {
                _searchBox.Text = this.FindString(LocalMessages.SearchPlaceholder);
            }
        }
        #endregion

        #region This function handles events on search icon
        private void Search_MouseUp(Object sender, MouseButtonEventArgs e)
        {
            // The search icon does nothing while the box is empty or shows the placeholder.
            if (SearchPhrase != "")
            {
                RedrawPhotosGrid();
            }
        }
        #endregion

        #region Show Picture
        /// <summary>
        /// Null is ignored. In the latest view it goes through ShowSelectedPhotos, so the selection
        /// or the latest list is used. Otherwise it presents the current folder's files starting at
        /// the given file. The dialog is modal.
        /// </summary>
        public void ShowPicture(FileData file)
        {
            if (file != null)
            {
                if (ShowLatest)
                {
                    ShowSelectedPhotos(file);
                }
                else
                {
                    PresentationWindow pw = new PresentationWindow(file, files);
                    ShowInTaskbar = false;
                    pw.ShowDialog();
                }
            }
        } 
        #endregion

        #region Show Selected Photos
        public void ShowSelectedPhotos()
        {
            this.ShowSelectedPhotos(false, null);
        }

        public void ShowSelectedPhotos(FileData firstPic)
        {
            this.ShowSelectedPhotos(false, firstPic);
        }

        /// <summary>
        /// With nothing selected, it presents every file in the current list, starting at firstPic
        /// or the first file. With a selection, FileManager keeps only its photos. An empty result
        /// shows a message and opens nothing.
        /// </summary>
        public void ShowSelectedPhotos(bool presentation, FileData firstPic = null)
        {
            PresentationWindow pw = null;
            //Show all photos in current dir
            if (SelectionManager.Instance.Count() == 0)
            {
                if (files.Count == 0)
                {
                    MessageDialog.ShowInfo(this.FindString(LocalMessages.NoPhotos), this.FindString(LocalMessages.NoPhotosInDirectory));
                    return;
                }
                else if(firstPic != null)
                {
                    pw = new PresentationWindow(firstPic, files);
                }
                else
                {
                    pw = new PresentationWindow(files.First(), files);
                }
            }
            else //Only show selected
            {
                List<FileData> photos = FileManager.Instance.GetPhotosFromSelection(SelectionManager.Instance.GetAll());

                if (photos.Count == 0)
                {
                    MessageDialog.ShowInfo(this.FindString(LocalMessages.NoPhotos), this.FindString(LocalMessages.NoPhotosInSelection));
                    return;
                }

                pw = new PresentationWindow(photos);
            }
            ShowInTaskbar = false;

            if (pw != null)
            {
                // presentation sets IsPresenting on the window; the overloads without that
                // argument pass false.
                pw.IsPresenting = presentation;
                pw.ShowDialog();
            }
        } 
        #endregion

        #region Show/Hide latest transferred
        /// <summary>
        /// Leaves the devices view without sending a gallery event, then swaps the path label for a
        /// title. A forced redraw loads the latest transferred list.
        /// </summary>
        internal void ShowLatestTransferredPhotos()
        {
            if (ShowDevicesList)
            {
                HideDevices(false);
            }

            _path.Visibility = Visibility.Hidden;
            _placeName.Content = "Your latest transferred photos";
            _placeName.Visibility = Visibility.Visible;
            ShowLatest = true;

            EventManager.Instance.LastTransferredPhotosShown();
            ForceRedraw = true;
            RedrawPhotosGrid();

            ActionBar.CreateFolder.Hide.Begin();
        }

        /// <summary>
        /// Going back reloads the current folder. The gallery event is optional, so ShowDevices can
        /// switch views without reporting a return to the gallery.
        /// </summary>
        void HideLatestTransferredPhotos(bool sendGalleryEvent = true)
        {
            ShowLatest = false;
            ForceRedraw = true;
            _path.Visibility = Visibility.Visible;
            _placeName.Visibility = Visibility.Hidden;
            RedrawPhotosGrid();

            if (sendGalleryEvent)
            {
                EventManager.Instance.ShowGallery();
            }
        } 
        #endregion

        #region Show/Hide Devices
        /// <summary>
        /// Does nothing without a logged-in user with a device list. The panel is made visible
        /// before its fade-in starts, and folder actions are hidden.
        /// </summary>
        public void ShowDevices()
        {
            if (User.LocalUser == null || User.LocalUser.Devices == null)
            {
                return;
            }

            if (ShowLatest)
            {
                HideLatestTransferredPhotos(false);
            }

            DevicesPanel.Visibility = Visibility.Visible;
            this._placeName.Content = this.FindString(LocalMessages.YourDevices);
            this._placeName.Visibility = Visibility.Visible;
            this._path.Visibility = Visibility.Hidden;
            this.showDevices.Begin();
            ShowDevicesList = true;
            EventManager.Instance.DevicesShown();

            ActionBar.Presentation.Hide.Begin();
            ActionBar.CreateFolder.Hide.Begin();
            ActionBar.Paste.Hide.Begin();
            ActionBar.SelectionChanged();
        }

        /// <summary>
        /// Starts the fade back to the photos; the panel itself is collapsed in
        /// hideDevices_Completed. The Paste state is re-read from the clipboard and the
        /// selection-based actions are refreshed.
        /// </summary>
        void HideDevices(bool sendGalleryEvent = true)
        {
            this.hideDevices.Begin();
            this._path.Visibility = Visibility.Visible;
            this._placeName.Visibility = Visibility.Hidden;
            ShowDevicesList = false;
            if (sendGalleryEvent)
            {
                EventManager.Instance.ShowGallery();
            }

            // Like RedrawPhotosGrid, both stay hidden on the drive list.
            if (Global.CurrentPath != "")
            {
                ActionBar.Presentation.Show.Begin();
                ActionBar.CreateFolder.Show.Begin();
            }
            ActionBar.ClipboardChanged();
            ActionBar.SelectionChanged();
        }

        private void hideDevices_Completed(object sender, EventArgs e)
        {
            // Collapsing after the fade takes the panel out of layout and input. Scrolling home
            // means it opens at the start next time.
            DevicesPanel.Visibility = Visibility.Collapsed;
            DevicesPanel.ScrollToHome();
        }

        internal void RefreshDevices()
        {
            // Passes the panel a list copied from the user's devices, and only when a user and
            // devices exist.
            if (User.LocalUser != null && User.LocalUser.Devices != null)
            {
                _devices.SetDevices(Models.User.LocalUser.Devices.ToList());
            }
        }
        #endregion

        #region Delete Selection
        /// <summary>
        /// Needs at least one selected file or folder and a YES answer. It collects the paths of
        /// every selected item, reports their count, then hands the operation to the shared
        /// handler.
        /// </summary>
        public void HandleDeleteOperation()
        {
            if (!SelectionManager.Instance.HasFileSelected() && !SelectionManager.Instance.HasFolderSelected())
            {
                return;
            }

            ResultType res = YesNoDialog.Show(this.FindString(LocalMessages.DeleteFilesTitle), this.FindString(LocalMessages.DeleteFilesConfirm));

            if (res == ResultType.YES)
            {
                FileOperation fileOperation = new FileOperation();
                fileOperation.Mode = FileOperationMode.DELETE;
                fileOperation.Paths = SelectionManager.Instance.GetAll().Select(r => r.Path).ToArray();

                EventManager.Instance.Delete(fileOperation.Paths.Count());

                handleFileOperation(fileOperation);
            }
        }
        #endregion

        #region Handling
        /// <summary>
        /// Mode NONE (for example nothing to paste) is ignored. Every other operation gets the
        /// current path as destination before FileOperationDialog runs it.
        /// </summary>
        internal void handleFileOperation(FileOperation fileOperation)
        {
            if (fileOperation.Mode == FileOperationMode.NONE)
            {
                return;
            }

            fileOperation.Destination = Global.CurrentPath;

            FileOperationDialog.HandleOperation(fileOperation);
        }
        #endregion

        #region Clipboard viewer
        /// <summary>
        /// Hooks WinProc into the window's message loop and joins the clipboard viewer chain.
        /// SetClipboardViewer returns the previous first viewer, which becomes the window that
        /// messages are passed on to.
        /// </summary>
        private void InitCBViewer()
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            hWndSource = HwndSource.FromHwnd(helper.Handle);
            hWndSource.AddHook(this.WinProc);
            hWndNextViewer = NativeMethods.SetClipboardViewer(hWndSource.Handle);
        }

        /// <summary>
        /// Removes this window from the chain, linking its successor in its place, and unhooks
        /// WinProc. Failures are ignored so shutdown continues.
        /// </summary>
        private void CloseCBViewer()
        {
            try
            {
                NativeMethods.ChangeClipboardChain(hWndSource.Handle, hWndNextViewer);
                hWndNextViewer = IntPtr.Zero;
                hWndSource.RemoveHook(this.WinProc);
            }
            catch { }
        }

        /// <summary>
        /// Implements the Win32 clipboard chain protocol. A content change refreshes the action bar
        /// and is passed on. When a window leaves the chain and it is the next one, its successor
        /// (lParam) is adopted; otherwise the notice is passed on. handled is never set, so WPF
        /// still processes these messages.
        /// </summary>
        private IntPtr WinProc(IntPtr hwnd, Int32 msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            switch (msg)
            {
                case NativeMethods.WM_DRAWCLIPBOARD: //Clipboard content changed

                    //Notify action bar
                    ActionBar.ClipboardChanged();

                    NativeMethods.SendMessage(hWndNextViewer, msg, wParam, lParam);
                    break;

                case NativeMethods.WM_CHANGECBCHAIN: //Chain changed

                    if (wParam == hWndNextViewer)
                    {
                        hWndNextViewer = lParam;
                    }
                    else if (hWndNextViewer != IntPtr.Zero)
                    {
                        NativeMethods.SendMessage(hWndNextViewer, msg, wParam, lParam);
                    }
                    break;
            }

            return IntPtr.Zero;
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// The disposing flag is not read, so both Dispose and the finalizer dispose hWndSource.
        /// Errors, such as the source never having been created, are ignored.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                hWndSource.Dispose();
            }
            catch { }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~MainWindow() {
            Dispose(false);
        }
        #endregion

        #region Show Gallery
        /// <summary>
        /// Returns to the folder view from either alternate view. Each hide method sends its
        /// gallery event.
        /// </summary>
        internal void ShowGallery()
        {
            if (ShowDevicesList)
            {
                HideDevices();
            }
            if (ShowLatest)
            {
                HideLatestTransferredPhotos();
            }
        }
        #endregion
    }
}
