using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Branevan.Models;
using Branevan.Transfer;

namespace Branevan.Managers
{
    /// <summary>
    /// Fills the photo grid with tiles: the drives, or the folders then the files. Tiles go in
    /// one at a time at background priority, down the rows and then to the next column, until
    /// all are in or Stop is called.
    /// </summary>
    public class LoadDirectoryData
    {
        private const int DEFAULT_SIZE = 150;

        private readonly List<Func<UIElement>> tiles = new List<Func<UIElement>>();
        private readonly Grid grid;
        private int size = DEFAULT_SIZE;
        private bool stopped;

        /// <summary>
        /// Either list may be null.
        /// </summary>
        public LoadDirectoryData(List<DirectoryData> directories, List<FileData> files, Grid grid)
        {
            this.grid = grid;

            if (directories != null)
                tiles.AddRange(directories.Select(d => (Func<UIElement>)(() => new Folder(d))));
            if (files != null)
                tiles.AddRange(files.Select(f => (Func<UIElement>)(() => new ThumbControl(f, size))));
        }

        public LoadDirectoryData(List<FileData> files, Grid grid)
            : this(null, files, grid)
        {
        }

        public LoadDirectoryData(List<DriveInfo> drives, Grid grid)
            : this(null, null, grid)
        {
            if (drives != null)
                tiles.AddRange(drives.Select(d => (Func<UIElement>)(() => driveTile(d))));
        }

        /// <summary>
        /// Starts filling the grid; call on the grid's thread.
        /// </summary>
        public void LoadData()
        {
            if (grid.RowDefinitions.Count > 0)
                size = (int)grid.RowDefinitions[0].Height.Value;

            add(0);
        }

        /// <summary>
        /// No more tiles are added after this.
        /// </summary>
        public void Stop()
        {
            stopped = true;
        }

        private void add(int index)
        {
            if (stopped || index >= tiles.Count)
                return;

            int rows = Math.Max(1, grid.RowDefinitions.Count);
            if (index / rows >= grid.ColumnDefinitions.Count)
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(size) });

            UIElement tile = tiles[index]();
            Grid.SetRow(tile, index % rows);
            Grid.SetColumn(tile, index / rows);
            grid.Children.Add(tile);

            grid.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => add(index + 1)));
        }

        /// <summary>
        /// A drive is opened by a double-click but never selected, so no file operation reaches it.
        /// </summary>
        private static UIElement driveTile(DriveInfo drive)
        {
            TextBlock tile = new TextBlock()
            {
                Text = drive.Name,
                FontSize = 24,
                Margin = new Thickness(4),
                TextAlignment = TextAlignment.Center,
                Padding = new Thickness(0, 50, 0, 0),
                Background = Brushes.Transparent
            };

            tile.MouseLeftButtonDown += (sender, e) =>
            {
                if (e.ClickCount == 2)
                {
                    Global.CurrentPath = drive.RootDirectory.FullName;
                    Global.MainWindow.RedrawPhotosGrid();
                    EventManager.Instance.FolderClicked(drive.Name[0]);
                }
                e.Handled = true;
            };
            tile.MouseLeftButtonUp += (sender, e) => e.Handled = true;

            return tile;
        }
    }
}
