/*
 * Plain settable integer counters; nothing here checks them against each other, and any left unset
 * reads zero.
 */
using System;

namespace Branevan.Managers
{
    /// <summary>
    /// The selection's counters after a change.
    /// </summary>
    public class SelectionManagerChangedArgs : EventArgs
    {
        /// <summary>
        /// Set on its own, not summed from the others.
        /// </summary>
        public int Count { get; set; }
        public int FilesSelected { get; set; }
        public int PicturesSelected { get; set; }
        public int VideosSelected { get; set; }
        public int MediaSelected { get; set; }
        public int FoldersSelected { get; set; }
        public int BranevanPrivatesSelected { get; set; }
    }
}
