using System;
using System.Collections.Generic;
using System.IO;
using Branevan.Models;

namespace Branevan.Managers
{
    /// <summary>
    /// Result of GetDrivesAsync; TransactionID is the object the caller passed.
    /// </summary>
    public class GetDrivesCompletedArgs : EventArgs
    {
        public object TransactionID { get; set; }
        public List<DriveInfo> Drives { get; set; }
    }

    /// <summary>
    /// Result of GetMediaAsync; TransactionID is the object the caller passed.
    /// </summary>
    public class GetFilesCompletedArgs : EventArgs
    {
        public object TransactionID { get; set; }
        public List<FileData> Files { get; set; }
    }

    /// <summary>
    /// Result of GetDirectoriesAsync; TransactionID is the object the caller passed.
    /// </summary>
    public class GetDirectoryCompletedArgs : EventArgs
    {
        public object TransactionID { get; set; }
        public List<DirectoryData> Directories { get; set; }
    }
}
