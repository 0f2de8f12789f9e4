using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Branevan.Managers
{
    /// <summary>
    /// Works out how many thumbnail rows fit the screen and how high each is.
    /// </summary>
    public class PhotoLineManager
    {
        /// <summary>
        /// Smallest row height in pixels; the rows share the rest of the height.
        /// </summary>
        private const int MIN_ROW_HEIGHT = 150;

        /// <summary>
        /// Height kept for the bars above and below the photos while their own height is unknown.
        /// </summary>
        private const int BARS_HEIGHT = 200;

        private static PhotoLineManager _instance;

        public static PhotoLineManager GetPhotoLineManager()
        {
            return _instance = _instance ?? new PhotoLineManager();
        }

        private PhotoLineManager() { }

        /// <summary>
        /// The work area's height less the bars and the rows of fixed height.
        /// </summary>
        public double GetAvaiableHeight(RowDefinitionCollection rows)
        {
            return SystemParameters.WorkArea.Height - BARS_HEIGHT - rows.Where(r => r.Height.IsAbsolute).Sum(r => r.Height.Value);
        }

        public int GetNumberOfRows(double height)
        {
            return Math.Max(1, (int)(height / MIN_ROW_HEIGHT));
        }

        public int GetRowHeight(double height)
        {
            return Math.Max(MIN_ROW_HEIGHT, (int)(height / GetNumberOfRows(height)));
        }
    }
}
