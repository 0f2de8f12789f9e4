using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Branevan.Extensions;
using Branevan.Models;

namespace Branevan.Managers
{
    /// <summary>
    /// Lists drives, folders and media on worker threads and carries out the file operations.
    /// </summary>
    public class FileManager
    {
        public delegate void OnGetDrivesCompleted(object sender, GetDrivesCompletedArgs e);
        public delegate void OnGetFilesCompleted(object sender, GetFilesCompletedArgs e);
        public delegate void OnGetDirectoriesCompleted(object sender, GetDirectoryCompletedArgs e);

        public event OnGetDrivesCompleted GetDrivesCompleted;
        public event OnGetFilesCompleted GetFilesCompleted;
        public event OnGetDirectoriesCompleted GetDirectoriesCompleted;

        private static FileManager _instance;
        public static FileManager Instance
        {
            get { return _instance = _instance ?? new FileManager(); }
        }

        private FileManager() { }

        public static FileManager GetFileManager()
        {
            return Instance;
        }

        #region Listing
        /// <summary>
        /// Raises GetDrivesCompleted from a worker thread with the ready drives.
        /// </summary>
        public void GetDrivesAsync(object transactionID)
        {
            ThreadPool.QueueUserWorkItem(s => GetDrivesCompleted.RaiseEvent(this,
                new GetDrivesCompletedArgs { TransactionID = transactionID, Drives = DriveInfo.GetDrives().Where(d => d.IsReady).ToList() }));
        }

        /// <summary>
        /// Raises GetDirectoriesCompleted from a worker thread with the folders of Global.CurrentPath.
        /// </summary>
        public void GetDirectoriesAsync(object transactionID)
        {
            string path = Global.CurrentPath;
            ThreadPool.QueueUserWorkItem(s => GetDirectoriesCompleted.RaiseEvent(this,
                new GetDirectoryCompletedArgs { TransactionID = transactionID, Directories = GetDirectories(path) }));
        }

        /// <summary>
        /// Raises GetFilesCompleted from a worker thread with the media of Global.CurrentPath that
        /// match the main window's search phrase.
        /// </summary>
        public void GetMediaAsync(object transactionID)
        {
            string path = Global.CurrentPath, searchPhrase = Global.MainWindow.SearchPhrase;
            ThreadPool.QueueUserWorkItem(s => GetFilesCompleted.RaiseEvent(this,
                new GetFilesCompletedArgs { TransactionID = transactionID, Files = GetMedia(path, searchPhrase) }));
        }

        public List<DirectoryData> GetDirectories(string path)
        {
            return list(() => new DirectoryInfo(path).GetDirectories(), d => new DirectoryData(d.FullName));
        }

        /// <summary>
        /// The pictures and videos of the folder whose name contains the phrase (any case); an
        /// empty phrase keeps them all.
        /// </summary>
        public List<FileData> GetMedia(string path, string searchPhrase)
        {
            return list(() => new DirectoryInfo(path).GetFiles(), f => new FileData(f.FullName))
                .Where(f => f.FileType != FileType.OTHER && f.Name.IndexOf(searchPhrase, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();
        }

        /// <summary>
        /// The entries that are not hidden, by name. A folder that cannot be read gives an empty
        /// list, so the gallery still completes its load.
        /// </summary>
        private static List<T> list<T>(Func<FileSystemInfo[]> read, Func<FileSystemInfo, T> make)
        {
            try
            {
                return read().Where(i => (i.Attributes & FileAttributes.Hidden) == 0)
                    .OrderBy(i => i.Name, StringComparer.OrdinalIgnoreCase).Select(make).ToList();
            }
            catch (Exception ex)
            {
                EventManager.Instance.Error("Listing", ex);
                return new List<T>();
            }
        }

        /// <summary>
        /// The pictures and videos among the selected items.
        /// </summary>
        public List<FileData> GetPhotosFromSelection(IEnumerable<ISelectable> selection)
        {
            return selection.Where(s => File.Exists(s.Path)).Select(s => new FileData(s.Path))
                .Where(f => f.FileType != FileType.OTHER).ToList();
        }
        #endregion

        #region Names
        /// <summary>
        /// The path of name in the folder, or, when that is taken, of the first free
        /// "name (n).ext" from n = 2.
        /// </summary>
        public string FindNextAvaiableFileName(string name, string folder)
        {
            string path = Path.Combine(folder, name);
            for (int i = 2; File.Exists(path) || Directory.Exists(path); i++)
                path = Path.Combine(folder, "{0} ({1}){2}".FormatWith(Path.GetFileNameWithoutExtension(name), i, Path.GetExtension(name)));
            return path;
        }

        public void RenameFolder(string path, string newName)
        {
            rename(path, newName, Directory.Move);
        }

        /// <summary>
        /// A name typed without an extension keeps the file's own, so the file stays in the gallery.
        /// </summary>
        public void RenameFile(string path, string newName)
        {
            if (!Path.HasExtension(newName))
                newName += Path.GetExtension(path);

            rename(path, newName, File.Move);
        }

        /// <summary>
        /// The item stays in its folder; a taken name gives a free one, the same name does nothing.
        /// A change of letter case only goes through a temporary name, since Windows sees the new
        /// name as taken by the item itself.
        /// </summary>
        private void rename(string path, string newName, Action<string, string> move)
        {
            string folder = Path.GetDirectoryName(path);
            string target = Path.Combine(folder, newName);
            if (target != path)
            {
                if (string.Equals(target, path, StringComparison.OrdinalIgnoreCase))
                {
                    string temporary = Path.Combine(folder, Guid.NewGuid().ToString());
                    move(path, temporary);
                    path = temporary;
                }
                move(path, FindNextAvaiableFileName(newName, folder));
            }

            EventManager.Instance.Rename();
        }

        /// <summary>
        /// Creates the folder (under a free name if taken) and returns its path.
        /// </summary>
        public string CreateFolder(string parent, string name)
        {
            string path = FindNextAvaiableFileName(name, parent);
            Directory.CreateDirectory(path);
            return path;
        }
        #endregion

        #region Copy, move, delete
        /// <summary>
        /// Runs the operation path by path and reports the count done after each. A path that
        /// fails is left and its error returned; the others still run.
        /// </summary>
        public List<Exception> Execute(FileOperation operation, Action<int> progress)
        {
            List<Exception> errors = new List<Exception>();
            int done = 0;

            foreach (string path in operation.Paths)
            {
                try
                {
                    if (operation.Mode == FileOperationMode.COPY)
                        Copy(path, operation.Destination);
                    else if (operation.Mode == FileOperationMode.MOVE)
                        Move(path, operation.Destination);
                    else if (operation.Mode == FileOperationMode.DELETE)
                        Delete(path);
                }
                catch (Exception ex)
                {
                    errors.Add(ex);
                }

                if (progress != null)
                    progress(++done);
            }

            return errors;
        }

        /// <summary>
        /// Copies a file, or a folder with its content, into the destination under a free name.
        /// </summary>
        public string Copy(string path, string destination)
        {
            string target = freeTarget(path, destination);

            if (Directory.Exists(path))
                copyFolder(path, target);
            else
                File.Copy(path, target);

            return target;
        }

        /// <summary>
        /// Moves a file or folder into the destination under a free name; an item already in the
        /// destination stays as it is.
        /// </summary>
        public string Move(string path, string destination)
        {
            if (string.Equals(Path.Combine(destination, Path.GetFileName(path)), path, StringComparison.OrdinalIgnoreCase))
                return path;

            string target = freeTarget(path, destination);

            if (!Directory.Exists(path))
                File.Move(path, target);
            else if (Path.GetPathRoot(path) == Path.GetPathRoot(target))
                Directory.Move(path, target);
            else
            {
                // A folder cannot be moved to another drive in one step.
                copyFolder(path, target);
                Directory.Delete(path, true);
            }

            return target;
        }

        public void Delete(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            else
                File.Delete(path);
        }

        private string freeTarget(string path, string destination)
        {
            if (!Directory.Exists(destination))
                throw new DirectoryNotFoundException(destination);

            return FindNextAvaiableFileName(Path.GetFileName(path), destination);
        }

        private static void copyFolder(string path, string target)
        {
            // Listed before the target exists, so a folder copied into itself is not copied again.
            string[] files = Directory.GetFiles(path);
            string[] folders = Directory.GetDirectories(path);
            Directory.CreateDirectory(target);

            foreach (string file in files)
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            foreach (string folder in folders)
                copyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
        }
        #endregion
    }
}
