using Branevan.Managers;
using Branevan.Models;

namespace Branevan.Transfer
{
    /// <summary>
    /// Tile of a folder in the photo grid.
    /// </summary>
    public partial class Folder : Tile
    {
        public Folder(DirectoryData directory)
        {
            InitializeComponent();
            Path = directory.Path;
            _name.Text = directory.Name;
            ToolTip = directory.Name;
        }

        /// <summary>
        /// Opens the folder in the gallery.
        /// </summary>
        public override void MouseDoubleClicked()
        {
            Global.CurrentPath = Path;
            Global.MainWindow.RedrawPhotosGrid();
            EventManager.Instance.FolderClicked();
        }
    }
}
