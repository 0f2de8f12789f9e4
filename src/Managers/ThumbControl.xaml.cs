using System;
using System.IO;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Branevan.Models;
using Branevan.Utils;

namespace Branevan.Managers
{
    /// <summary>
    /// A selectable tile of the photo grid, compared by Path. A click goes to the selection, a
    /// double-click opens the tile. Both mouse events are marked handled, so the main grid does
    /// not clear the selection.
    /// </summary>
    public abstract class Tile : UserControl, ISelectable
    {
        private static readonly Brush SelectedBrush = new SolidColorBrush(Color.FromArgb(0x66, 0x33, 0x99, 0xFF));

        private bool selected;

        public string Path { get; protected set; }

        public bool Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                Background = value ? SelectedBrush : Brushes.Transparent;
            }
        }

        protected Tile()
        {
            Background = Brushes.Transparent;
            MouseLeftButtonDown += tile_MouseLeftButtonDown;
            MouseLeftButtonUp += (sender, e) => e.Handled = true;
        }

        public abstract void MouseDoubleClicked();

        public int CompareTo(object obj)
        {
            return string.CompareOrdinal(Path, ((ISelectable)obj).Path);
        }

        private void tile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
                MouseDoubleClicked();
            else
                SelectionManager.Instance.HandleMouseLeftClick(this, e, ((Panel)Parent).Children);

            e.Handled = true;
        }
    }

    /// <summary>
    /// Tile of a picture or video: its thumbnail, or an icon for videos and for private files
    /// that the global password does not open.
    /// </summary>
    public partial class ThumbControl : Tile
    {
        public FileData MediaData { get; private set; }

        /// <summary>
        /// True for a private (.fjpg) file.
        /// </summary>
        public bool IsPasswordProtected { get; private set; }

        /// <summary>
        /// size is the tile's height in pixels; the thumbnail is decoded at that height.
        /// </summary>
        public ThumbControl(FileData data, int size)
        {
            InitializeComponent();
            MediaData = data;
            Path = data.Path;
            IsPasswordProtected = ImageUtils.IsFjpg(data.Path);
            _name.Text = data.Name;
            ToolTip = data.Name;

            ThreadPool.QueueUserWorkItem(s =>
            {
                ImageSource image;
                try
                {
                    image = thumbnail(size);
                }
                catch
                {
                    image = icon("file.unknown.png");
                }
                Dispatcher.BeginInvoke(new Action(() => _image.Source = image));
            });
        }

        /// <summary>
        /// Shows the picture (or video) in the viewer.
        /// </summary>
        public override void MouseDoubleClicked()
        {
            Global.MainWindow.ShowPicture(MediaData);
        }

        private ImageSource thumbnail(int size)
        {
            if (MediaData.FileType == FileType.VIDEO)
                return icon("file.video.png");

            if (!IsPasswordProtected)
                return ImageUtils.GetBitmapImage(Path, 0, size);

            if (Global.Password == null)
                return icon("lock.png");

            byte[] data = AESManager.Instance.DecryptBranevanPrivate(File.ReadAllBytes(Path));
            return ImageUtils.IsPicture(data) ? ImageUtils.GetBitmapImage(data, 0, size) : icon("lock.png");
        }

        private static ImageSource icon(string name)
        {
            BitmapImage image = new BitmapImage(new Uri("pack://application:,,,/Branevan;component/Media/" + name));
            image.Freeze();
            return image;
        }
    }
}
