/*
 * Tracks four completion flags for one transition, along with the transaction ids of three of its
 * steps.
 */
namespace Branevan.Models
{
    public class TransitionData
    {
        public void SetCompleted()
        {
            HideCompleted = true;
            FilesCompleted = true;
            DirectoriesCompleted = true;
            DrivesCompleted = true;
        }

        /// <summary>
        /// True only when all four flags are set. For example, with files, directories and drives
        /// done but hiding not yet done, it stays false.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return HideCompleted && FilesCompleted && DirectoriesCompleted && DrivesCompleted;
            }
        }

        public bool HideCompleted { get; set; }
        public bool FilesCompleted { get; set; }
        public bool DirectoriesCompleted { get; set; }
        public bool DrivesCompleted { get; set; }

        public object FilesTransactionID { get; set; }
        public object DirectoryTransactionID { get; set; }
        public object DrivesTransactionID { get; set; }
    }
}
