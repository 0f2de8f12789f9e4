using System;

namespace Branevan.Models
{
    /// <summary>
    /// A tile of the gallery that can be selected. Tiles are compared by Path (ordinal), so a
    /// sorted set keeps one entry per path.
    /// </summary>
    public interface ISelectable : IComparable
    {
        string Path { get; }
        bool Selected { get; set; }

        /// <summary>
        /// Opens the folder or shows the picture.
        /// </summary>
        void MouseDoubleClicked();
    }
}
