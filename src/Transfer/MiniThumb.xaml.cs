/*
 * Shows a small thumbnail for a file path that fades and slides in once its image is ready, stays
 * 60 s, then fades out, shrinks to zero width and raises onCompleted. The constructor wires three
 * storyboards and starts a background thread that builds a frozen bitmap, then hands it to the UI
 * thread, which sets it and begins the slide-in. When the slide-in ends, a one-shot timer is
 * armed. The timer or Hide starts the fade-out, whose end starts the collapse, whose end disposes
 * the timer and raises the event. IsFadingOut is shared so the hide sequence starts once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Threading;
using Branevan.Utils;
using Branevan.Extensions;

namespace Branevan.Transfer
{
    /// <summary>
    /// Logica di interazione per MiniThumb.xaml
    /// </summary>
    public partial class MiniThumb : UserControl, IDisposable
    {
        /// <summary>
        /// Times are in milliseconds. The fade-in time also sets how long the slide to zero margin
        /// takes, and the fade-out timeout is how long the thumb stays fully shown.
        /// </summary>
        private const int FADE_IN_TIME = 2000;
        private const int FADE_OUT_TIMEOUT = 60000;
        private const int FADE_OUT_TIME = 1000;
        private const int COLLAPSE_TIME = 300;

        /// <summary>
        /// Set on the UI thread when the fade-out begins. Hide uses it to ignore repeat calls, and
        /// the slide-in completion uses it to skip arming the timer.
        /// </summary>
        public bool IsFadingOut;

        DoubleAnimation fadeIn = new DoubleAnimation(1.0, TimeSpan.FromMilliseconds(FADE_IN_TIME));
        DoubleAnimation fadeOut = new DoubleAnimation(0.0, TimeSpan.FromMilliseconds(FADE_OUT_TIME));
        /// <summary>
        /// Animates Margin from its current value to zero, so the slide direction depends on the
        /// margin the control starts with.
        /// </summary>
        ThicknessAnimation moveLeft = new ThicknessAnimation(
            new Thickness(0, 0, 0, 0),
            TimeSpan.FromMilliseconds(FADE_IN_TIME));
        /// <summary>
        /// Width goes to 0 after the fade so the invisible thumb gives its space back to the
        /// layout.
        /// </summary>
        DoubleAnimation collapse = new DoubleAnimation(0, TimeSpan.FromMilliseconds(COLLAPSE_TIME));

        private Storyboard inStory = new Storyboard();
        private Storyboard outStory = new Storyboard();
        private Storyboard collapseStory = new Storyboard();

        private string imageUrl;

        /// <summary>
        /// Raised at the end of the collapse, after the fade-out and the width animation have both
        /// run.
        /// </summary>
        public event OnCompleted onCompleted;
        public delegate void OnCompleted(object sender, EventArgs e);

        public MiniThumb(string imagePath)
        {
            InitializeComponent();

            imageUrl = imagePath;

            // The storyboards must be built before loadImage, because its thread may call
            // StartAnimation at any time after starting.
            initAnimation();
            loadImage();
        }

        private void initAnimation()
        {
            
            Storyboard.SetTarget(fadeIn, this);
            Storyboard.SetTargetProperty(fadeIn, new PropertyPath(UserControl.OpacityProperty));
            inStory.Children.Add(fadeIn);
            Storyboard.SetTarget(moveLeft, this);
            Storyboard.SetTargetProperty(moveLeft, new PropertyPath(UserControl.MarginProperty));
            inStory.Children.Add(moveLeft);

            Storyboard.SetTarget(fadeOut, this);
            Storyboard.SetTargetProperty(fadeOut, new PropertyPath(UserControl.OpacityProperty));
            outStory.Children.Add(fadeOut); 

            Storyboard.SetTarget(collapse, this);
            Storyboard.SetTargetProperty(collapse, new PropertyPath(UserControl.WidthProperty));
            collapseStory.Children.Add(collapse);            

            inStory.Completed += inStory_Completed;
            outStory.Completed += outStory_Completed;
            collapseStory.Completed += collapseStory_Completed;
        }

        public void StartAnimation()
        {
            // Invoke lets callers on any thread begin the storyboard, which belongs to the UI
            // thread.
            this.Dispatcher.Invoke((Action)delegate () {
                inStory.Begin();
            }, null);
            
        }

        void inStory_Completed(object sender, EventArgs e)
        {
            // An infinite period makes the timer fire once, 60000 ms after the slide-in ends. Its callback
            // runs on a pool thread, hence the Dispatcher call in nowHide. A Hide during the
            // slide-in has already faded it out.
            if (!IsFadingOut)
                hideTimer = new Timer(nowHide, this, FADE_OUT_TIMEOUT, Timeout.Infinite);
        }

        public void Hide()
        {
            if (IsFadingOut)
                return;

            // Cancels a pending timer so nowHide is not started a second time from the pool
            // thread.
            if (hideTimer != null)
                hideTimer.Change(Timeout.Infinite, Timeout.Infinite);

            nowHide(this);
        }

        /// <summary>
        /// The state argument is unused; the signature matches TimerCallback.
        /// </summary>
        private void nowHide(object state)
        {
            this.Dispatcher.Invoke((Action)delegate () {
                IsFadingOut = true;
                outStory.Begin();
            }, null);
        }

        void outStory_Completed(object sender, EventArgs e)
        {
            // Chained so the width only collapses once opacity has reached 0.
            collapseStory.Begin();
        }

        void collapseStory_Completed(object sender, EventArgs e)
        {
            if (hideTimer != null)
                hideTimer.Dispose();

            onCompleted.RaiseEvent(this, EventArgs.Empty);
        }

        private void loadImage()
        {
            // Decoding runs off the UI thread. Each branch freezes its bitmap so it can be used by
            // the UI thread that sets ThumbImage.Source.
            Thread thread = new Thread(delegate ()
            {
                BitmapImage image = null;
                if (ImageUtils.IsFjpg(imageUrl))
                {
                    image = new BitmapImage(
                          new Uri("pack://application:,,,/Branevan;component/Media/lock.png"));
                    image.Freeze();
                }
                else if (VideoUtils.IsVideo(imageUrl))
                {
                    image = new BitmapImage(
                        new Uri("pack://application:,,,/Branevan;component/Media/file.video.png"));
                    image.Freeze();
                }
                else
                {
                    try
                    {
                        image = new BitmapImage();
                        image.BeginInit();
                        // A path that cannot form an absolute Uri throws here, as does a failed
                        // decode in EndInit, and both fall to the generic icon below.
                        image.UriSource = new Uri(imageUrl);
                        // Decodes to 30 pixels high, and the width scales to keep the aspect
                        // ratio. OnLoad reads the whole file during EndInit, so the bitmap does
                        // not depend on the file afterwards.
                        image.DecodePixelHeight = 30;
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.EndInit();
                        image.Freeze();
                    }
                    catch
                    {
                        image = new BitmapImage(
                            new Uri("pack://application:,,,/Branevan;component/Media/file.unknown.png"));
                        image.Freeze();
                    }
                }

                // Sets the image and starts the slide-in in one UI-thread call, so the thumb never
                // animates in empty.
                ThumbImage.Dispatcher.Invoke((Action)delegate () {
                    ThumbImage.Source = image;
                    StartAnimation();
                }, null);
                
            });
            thread.Start();
        }

        Timer hideTimer;

        /// <summary>
        /// Only the hide timer is released, if one was armed. The disposing flag does not change
        /// what is done.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (hideTimer != null)
                hideTimer.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
