/*
 * A WPF control shows one file, either a picture or a video, and raises static events that report
 * password errors, video loading, playback position and the end of a video. Setting MediaFile
 * clears every error overlay and routes the file to a loader by its type. Pictures are decoded on
 * a background thread, with some files first decrypted. That thread then hands the image, or an
 * error overlay, back to the UI thread through the dispatcher. Videos are opened by the
 * MediaElement, and its events hide the spinner and pause on open. While Play is in effect, a
 * timer reports the position every 50 ms; Pause and Stop halt it and send one final report.
 */
namespace Branevan.Controls
{
    using Branevan.Managers;
    using Branevan.Models;
    using Branevan.Utils;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using System.IO;
    using System.Threading;
    using System.Windows.Interop;

    /// <summary>
    /// Interaction logic for MediaContainer.xaml
    /// </summary>
    public partial class MediaContainer : UserControl
    {
        /// <summary>
        /// Period in milliseconds of the position timer, which gives 20 VideoPositionChanged
        /// reports per second while playing.
        /// </summary>
        private const int TIMER_POSITION_PERIOD = 50;

        #region Events

        /// <summary>
        /// These events are static, so all instances share one set of handlers, and the sender
        /// argument tells them apart.
        /// </summary>
        public static event OnPasswordChangeClicked PasswordChangeClicked;
        public static event OnPasswordError PasswordError;
        public static event OnVideoLoaded VideoLoaded;
        public static event OnVideoEnded VideoEnded;
        public static event OnVideoPositionChanged VideoPositionChanged;

        #endregion Events

        #region Fields

        private FileData mediaFile;
        /// <summary>
        /// Holds the one picture-loading thread; each new picture load aborts the one before it.
        /// </summary>
        private Thread LoadingThread;
        public Storyboard LoadAnimationStory;
        /// <summary>
        /// The position timer is created with only a callback, so it does not fire until Play calls
        /// Change. Its callback runs on a pool thread.
        /// </summary>
        private Timer positionChangedTimer;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Loading is judged by whether the spinner is visible, so it is true only while a picture
        /// decode is pending.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return LoadingAnimation.Visibility == System.Windows.Visibility.Visible;
            }
        }

        public FileData MediaFile
        {
            get
            {
                return this.mediaFile;
            }
            set
            {
                // Assigning the file always starts a full reload, even when it is the same file,
                // and null shows the no-files message.
                this.mediaFile = value;
                LoadMedia(this.mediaFile);
            }
        }

        public bool IsVideo
        {
            get
            {
                // Picture loads clear the video source, so this is false for pictures, and the
                // playback methods then do nothing to the element.
                return this.Video.Source != null;
            }
        }
        #endregion Properties

        #region Constructors

        public MediaContainer()
        {
            InitializeComponent();
            positionChangedTimer = new Timer(positionChangedTimerEvent);
        }

        public MediaContainer(FileData file)
        {
            InitializeComponent();
            positionChangedTimer = new Timer(positionChangedTimerEvent);
            // Goes through the property setter so the file is loaded at once.
            this.MediaFile = file;
        }

        #endregion Constructors

        #region Methods

        private void LoadMedia(FileData file)
        {
            Picture.Source = null;
            Video.Source = null;
            ErrorNoFiles.Visibility = Visibility.Hidden;
            ErrorLoadingVideo.Visibility = Visibility.Hidden;
            ErrorLoadingImage.Visibility = Visibility.Hidden;
            ErrorPassword.Visibility = Visibility.Hidden;
            // A picture still loading would show over whatever is selected after it, so it is
            // stopped, and its spinner with it; LoadImage shows the spinner again.
            try { LoadingThread?.Abort(); } catch { }
            LoadingAnimation.Visibility = Visibility.Hidden;

            // A null file stops here with the no-files message, after every earlier source and
            // overlay has been cleared.
            if (file == null)
            {
                ErrorNoFiles.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            if (file.FileType == FileType.PICTURE)
            {
                LoadImage(file);
            }
            else if (file.FileType == FileType.VIDEO)
            {
                LoadVideo(file);
            }
            else
            {
                // Any file type other than picture or video is shown with the image error.
                ErrorLoadingImage.Visibility = Visibility.Visible;
            }
        }

        private void LoadImage(FileData file)
        {
            ErrorLoadingImage.Visibility = Visibility.Hidden;
            ErrorPassword.Visibility = Visibility.Hidden;
            LoadAnimationStory = this.FindResource("LoadingAnimationStoryboard") as Storyboard;
            LoadAnimationStory.Begin(this, true);
            LoadingAnimation.Visibility = System.Windows.Visibility.Visible;

            if (LoadingThread != null)
            {
                try
                {
                    LoadingThread.Abort();
                }
                catch { }
            }

            // The whole decode runs off the UI thread. Each UI change inside it goes through
            // Dispatcher.Invoke, which blocks this thread until the UI thread has run it.
            LoadingThread = new Thread(() =>
            {
                BitmapImage image = null;
                try
                {
                    // These files are read whole and decrypted before decoding; other pictures are
                    // decoded straight from their path.
                    if (ImageUtils.IsFjpg(file.Path))
                    {
                        try
                        {
                            byte[] loadedContent = File.ReadAllBytes(file.Path);
                            byte[] fileContent = AESManager.Instance.DecryptBranevanPrivate(loadedContent);
                            // Decrypted bytes that do not form a picture are reported as a
                            // password error, not as an image error.
                            if (ImageUtils.IsPicture(fileContent))
                            {
                                try
                                {
                                    image = ImageUtils.GetBitmapImage(fileContent);
                                }
                                catch (ThreadAbortException)
                                {
                                    // Returning skips the final dispatch, so an aborted load never
                                    // sets the picture or hides the spinner that the newer load
                                    // shows.
                                    return;
                                }
                                catch
                                {
                                    ErrorLoadingImage.Dispatcher.Invoke(new Action(() =>
                                    {
                                        ErrorLoadingImage.Visibility = Visibility.Visible;
                                    }));
                                }
                            }
                            else
                            {
                                ErrorPassword.Dispatcher.Invoke(new Action(() =>
                                {
                                    ErrorPassword.Visibility = Visibility.Visible;
                                    if (PasswordError != null)
                                        PasswordError(this, new EventArgs());
                                }));
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // A newer load replaced this one; its file is not this one.
                            return;
                        }
                        catch
                        {
                            // Any failure while reading or decrypting is also shown as a password
                            // error and raises PasswordError.
                            ErrorPassword.Dispatcher.Invoke(new Action(() =>
                            {
                                ErrorPassword.Visibility = Visibility.Visible;
                                if (PasswordError != null)
                                    PasswordError(this, new EventArgs());
                            }));

                        }
                    }
                    else
                    {
                        image = ImageUtils.GetBitmapImage(file.Path);
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception)
                {
                    ErrorLoadingImage.Dispatcher.Invoke(new Action(() =>
                    {
                        ErrorLoadingImage.Visibility = Visibility.Visible;
                    }));
                }
                // This runs after success and after a reported error alike. On an error, image is
                // still null, so the spinner goes and the picture stays empty.
                Picture.Dispatcher.Invoke(new Action(() => 
                {
                    HideLoading();
                    Picture.Source = image;
                }));
            });
            // As a background thread, a load still running does not keep the process alive at
            // exit.
            LoadingThread.IsBackground = true;
            LoadingThread.Start();
        }

        private void LoadVideo(FileData file)
        {
            LoadAnimationStory = this.FindResource("LoadingAnimationStoryboard") as Storyboard;
            LoadAnimationStory.Begin(this, true);
            // The path must be absolute, because the Uri is built with UriKind.Absolute. Opening
            // is then left to the MediaElement, whose MediaOpened or MediaFailed handler finishes
            // the load.
            Video.Source = new Uri(file.Path, UriKind.Absolute);
            
            Video.Stop();
        }

        internal void Reload()
        {
            // Runs the whole load again for the current file, clearing overlays and restarting any
            // picture decode.
            LoadMedia(MediaFile);
        }

        private void HideLoading()
        {
            if (LoadingAnimation == null)
                return;

            LoadingAnimation.Visibility = System.Windows.Visibility.Hidden;
            // Stop(this) acts only on a storyboard begun as controllable on this same object, so
            // it is begun that way first and then stopped.
            LoadAnimationStory.Begin(this, true);
            LoadAnimationStory.Stop(this);
        }

        private void ErrorPassword_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (PasswordChangeClicked != null)
            {
                PasswordChangeClicked(this, e);
            }
        }

        private void Video_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // A failure that arrives after the source was cleared for another file is ignored.
            if (this.Video.Source != null)
            {
                ErrorLoadingVideo.Visibility = Visibility.Visible;
            }
        }

        private void Video_MediaOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reading TimeSpan throws when the duration is not a fixed length, so this read
                // only tests for a known duration and shows the video error if there is none.
                double tmp = Video.NaturalDuration.TimeSpan.TotalMilliseconds;
            }
            catch
            {
                ErrorLoadingVideo.Visibility = Visibility.Visible;
            }
            HideLoading();
            // Playing and at once pausing leaves the opened video paused at its start rather than
            // stopped.
            Video.Play();
            Video.Pause();
            if (VideoLoaded != null)
            {
                VideoLoaded(this, new EventArgs());
            }
            if (VideoPositionChanged != null)
            {
                VideoPositionChanged(this, VideoPositionChangedArgs.FromTimeSpan(Video.Position));
            }
        }

        private void Video_MediaEnded(object sender, RoutedEventArgs e)
        {
            if (VideoEnded != null)
                VideoEnded(this, new EventArgs());
        }

        private void positionChangedTimerEvent(object state)
        {
            // Position is read on the UI thread, because the MediaElement belongs to it.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (VideoPositionChanged != null)
                    VideoPositionChanged(this, VideoPositionChangedArgs.FromTimeSpan(Video.Position));
            }));
        }


        public void Play()
        {
            // A due time of 0 starts reports at once, then repeats them every
            // TIMER_POSITION_PERIOD.
            positionChangedTimer.Change(0, TIMER_POSITION_PERIOD);
            if (!IsVideo)
                return;
            Video.Play();
        }

        public void Pause()
        {
            // An infinite due time halts the timer, so position reports stop while paused. Pause then
            // sends one last report itself.
            positionChangedTimer.Change(Timeout.Infinite, TIMER_POSITION_PERIOD);
            if (!IsVideo)
                return;
            Video.Pause();
            if (VideoPositionChanged != null)
            {
                VideoPositionChanged(this, VideoPositionChangedArgs.FromTimeSpan(Video.Position));
            }
        }

        public void Stop()
        {
            // Halts the reports as Pause does. After Video.Stop, the final report carries the
            // position the element has once stopped.
            positionChangedTimer.Change(Timeout.Infinite, TIMER_POSITION_PERIOD);
            if (!IsVideo)
                return;
            Video.Stop();
            if (VideoPositionChanged != null)
            {
                VideoPositionChanged(this, VideoPositionChangedArgs.FromTimeSpan(Video.Position));
            }
        }

        public void Seek(double milliseconds)
        {
            // Converts milliseconds to a TimeSpan; for example, 1500 becomes 1.5 seconds.
            Seek(TimeSpan.FromMilliseconds(milliseconds));
        }

        public void Seek(TimeSpan time)
        {
            if (!IsVideo)
                return;
            // The report that follows reads back Video.Position instead of echoing the requested
            // time.
            this.Video.Position = time;
            if (VideoPositionChanged != null)
            {
                VideoPositionChanged(this, VideoPositionChangedArgs.FromTimeSpan(Video.Position));
            }
        }
        #endregion Methods

        #region Delegates

        public delegate void OnPasswordChangeClicked(object sender, MouseButtonEventArgs e);
        public delegate void OnPasswordError(object sender, EventArgs e);
        public delegate void OnVideoLoaded(object sender, EventArgs e);
        public delegate void OnVideoEnded(object sender, EventArgs e);
        public delegate void OnVideoPositionChanged(object sender, VideoPositionChangedArgs e);

        #endregion Delegates
    }

    public class VideoPositionChangedArgs : EventArgs
    {
        public TimeSpan Time { get; set; }
        public double Milliseconds { get; set; }

        internal static VideoPositionChangedArgs FromTimeSpan(TimeSpan timeSpan)
        {
            // Both values come from the same TimeSpan; for example, 2.5 seconds gives a
            // Milliseconds value of 2500.
            return new VideoPositionChangedArgs() { Time = timeSpan, Milliseconds = timeSpan.TotalMilliseconds };
        }
    }
}
