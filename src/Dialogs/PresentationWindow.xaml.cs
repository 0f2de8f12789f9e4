using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Branevan.Controls;
using Branevan.Extensions;
using Branevan.Localization;
using Branevan.Managers;
using Branevan.Models;
using Branevan.Utils;
using EventManager = Branevan.Managers.EventManager;

namespace Branevan.Dialogs
{
    /// <summary>
    /// Shows one picture or video at a time, with next/previous, rotation, copy and cut of the
    /// current file, and a slideshow while IsPresenting: pictures change every few seconds and
    /// videos play to their end. Closing gives the main window its taskbar entry back.
    /// </summary>
    public partial class PresentationWindow : Window
    {
        private static readonly TimeSpan SLIDE_TIME = TimeSpan.FromSeconds(4);

        private readonly List<FileData> files;
        private readonly DispatcherTimer slideTimer = new DispatcherTimer() { Interval = SLIDE_TIME };
        private int index;
        private bool isPresenting;
        private bool videoPlaying;

        /// <summary>
        /// Shows the file among the others; a file not in the list is shown first.
        /// </summary>
        public PresentationWindow(FileData file, List<FileData> files)
        {
            InitializeComponent();
            EventManager.Instance.PictureClicked();

            this.files = files == null ? new List<FileData>() : new List<FileData>(files);
            index = this.files.FindIndex(f => f.Path == file.Path);
            if (index < 0)
            {
                this.files.Insert(0, file);
                index = 0;
            }

            start();
        }

        /// <summary>
        /// Shows the files from the first.
        /// </summary>
        public PresentationWindow(List<FileData> files)
        {
            InitializeComponent();
            EventManager.Instance.ShowPictures(files.Count);

            this.files = new List<FileData>(files);
            start();
        }

        public bool IsPresenting
        {
            get { return isPresenting; }
            set
            {
                if (value && !isPresenting)
                    EventManager.Instance.StartPresentation();
                else if (!value && isPresenting)
                    EventManager.Instance.PausePresentation();

                isPresenting = value;
                _slideshow.Text = this.FindString(value ? LocalMessages.Pause : LocalMessages.Slideshow);
                playVideo(value);
                slideTimer.IsEnabled = value && !_media.IsVideo;
            }
        }

        private FileData current
        {
            get { return files[index]; }
        }

        private void start()
        {
            // The container's events are static, so each handler checks that it is this
            // window's container; they are removed on close.
            MediaContainer.PasswordChangeClicked += media_PasswordChangeClicked;
            MediaContainer.VideoLoaded += media_VideoLoaded;
            MediaContainer.VideoEnded += media_VideoEnded;
            slideTimer.Tick += (sender, e) => show(index + 1);

            show(index);
        }

        /// <summary>
        /// Shows the file at i; past either end it wraps around.
        /// </summary>
        private void show(int i)
        {
            index = (i % files.Count + files.Count) % files.Count;
            _rotation.Angle = 0;
            videoPlaying = false;
            _media.MediaFile = current;

            // A slide's time starts again with each file; a video moves on when it ends.
            slideTimer.Stop();
            slideTimer.IsEnabled = isPresenting && !_media.IsVideo;
        }

        private void playVideo(bool play)
        {
            if (!_media.IsVideo)
                return;

            if (play)
                _media.Play();
            else
                _media.Pause();
            videoPlaying = play;
        }

        private void rotate(ImageRotate direction)
        {
            _rotation.Angle = (_rotation.Angle + (direction == ImageRotate.LEFT ? 270 : 90)) % 360;
            EventManager.Instance.Rotate((int)direction);
        }

        private void next()
        {
            EventManager.Instance.NextPicture();
            show(index + 1);
        }

        private void previous()
        {
            EventManager.Instance.PrevPicture();
            show(index - 1);
        }

        #region Container events
        private void media_VideoLoaded(object sender, EventArgs e)
        {
            if (sender == _media && isPresenting)
                playVideo(true);
        }

        private void media_VideoEnded(object sender, EventArgs e)
        {
            if (sender != _media)
                return;

            videoPlaying = false;
            if (isPresenting)
                show(index + 1);
        }

        /// <summary>
        /// The password asked is set as the global one, and the file is shown again with it.
        /// </summary>
        private void media_PasswordChangeClicked(object sender, MouseButtonEventArgs e)
        {
            if (sender != _media)
                return;

            string password = PasswordDialog.Show();
            if (password == null)
                return;

            Global.SetPassword(password);
            _media.Reload();
        }
        #endregion

        #region Window events
        [Obfuscation(Feature = "renaming")]
        private void window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Right:
                    next();
                    break;
                case Key.Left:
                    previous();
                    break;
                case Key.Space:
                    IsPresenting = !IsPresenting;
                    break;
                case Key.Escape:
                    Close();
                    break;
            }
        }

        [Obfuscation(Feature = "renaming")]
        private void window_Closed(object sender, EventArgs e)
        {
            slideTimer.Stop();
            MediaContainer.PasswordChangeClicked -= media_PasswordChangeClicked;
            MediaContainer.VideoLoaded -= media_VideoLoaded;
            MediaContainer.VideoEnded -= media_VideoEnded;

            // Releases the video file.
            _media.Stop();
            _media.MediaFile = null;

            Global.MainWindow.ShowInTaskbar = true;
        }

        /// <summary>
        /// A click on a video plays or pauses it.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        private void media_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            playVideo(!videoPlaying);
        }

        [Obfuscation(Feature = "renaming")]
        private void Previous_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            previous();
        }

        [Obfuscation(Feature = "renaming")]
        private void Next_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            next();
        }

        [Obfuscation(Feature = "renaming")]
        private void Slideshow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IsPresenting = !IsPresenting;
        }

        [Obfuscation(Feature = "renaming")]
        private void RotateLeft_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            rotate(ImageRotate.LEFT);
        }

        [Obfuscation(Feature = "renaming")]
        private void RotateRight_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            rotate(ImageRotate.RIGHT);
        }

        [Obfuscation(Feature = "renaming")]
        private void Copy_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ClipboardManager.Instance.CopyIn(current);
        }

        [Obfuscation(Feature = "renaming")]
        private void Cut_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ClipboardManager.Instance.CutIn(current);
        }

        [Obfuscation(Feature = "renaming")]
        private void Close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        #endregion
    }
}
