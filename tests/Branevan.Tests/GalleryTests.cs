/*
 * Tests FileManager's folder browsing: asynchronous subfolder listing, picture and video listing
 * with an optional name filter, renaming and creating items under a free name, and picking media
 * out of a selection. MakeFolder builds each case in a fresh folder. Each file holds its own name
 * as text, so a later read shows which file ended up where. Name clashes are resolved by adding "
 * (n)" counting from 2.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Branevan.Managers;
using Branevan.Models;
using Xunit;

namespace Branevan.Tests
{
    public class GalleryTests
    {
        private static string MakeFolder(params string[] names)
        {
            string folder = TestEnvironment.NewFolder();
            foreach (string name in names)
            {
                // Path.HasExtension decides between file and folder, so a folder named like a
                // picture has to be created by the test itself.
                if (Path.HasExtension(name))
                    File.WriteAllText(Path.Combine(folder, name), name);
                else
                    Directory.CreateDirectory(Path.Combine(folder, name));
            }
            return folder;
        }

        [Fact]
        public async Task ListsFoldersAndMediaOfTheCurrentFolderWithTheCallersTransaction()
        {
            string folder = MakeFolder("Trips", "Family", "beach.jpg", "Beach party.mp4", "notes.txt", "city.png");
            // The asynchronous listing is given no folder, so Global.CurrentPath is set first for
            // it to read.
            Global.CurrentPath = folder;
            FileManager manager = FileManager.Instance;
            // Any object serves as the transaction ID; the completion args must hand back the same
            // instance, so a caller can match a result to its request.
            object directoriesId = new object();

            var directories = new TaskCompletionSource<GetDirectoryCompletedArgs>();
            FileManager.OnGetDirectoriesCompleted onDirectories = (s, e) => directories.TrySetResult(e);
            // The handler is removed in finally because FileManager.Instance is shared, and a
            // handler left behind would fire in later tests.
            manager.GetDirectoriesCompleted += onDirectories;
            try
            {
                manager.GetDirectoriesAsync(directoriesId);
                // WaitAsync bounds the wait, so a completion that never comes fails the test after
                // ten seconds instead of hanging it.
                GetDirectoryCompletedArgs d = await directories.Task.WaitAsync(TimeSpan.FromSeconds(10));

                Assert.Same(directoriesId, d.TransactionID);
                // The folders come back ordered by name: Family before Trips, although Trips was
                // created first.
                Assert.Equal(new[] { "Family", "Trips" }, d.Directories.Select(x => x.Name));
            }
            finally
            {
                manager.GetDirectoriesCompleted -= onDirectories;
            }

            var files = manager.GetMedia(folder, "");
            // notes.txt is left out. The files hold only text, so the type must come from the
            // extension: .mp4 is a video, .jpg and .png are pictures.
            Assert.Equal(new[] { "Beach party.mp4", "beach.jpg", "city.png" }, files.Select(x => x.Name));
            Assert.Equal(new[] { FileType.VIDEO, FileType.PICTURE, FileType.PICTURE }, files.Select(x => x.FileType));
        }

        [Fact]
        public void SearchPhraseKeepsTheMediaWhoseNameContainsItInAnyCase()
        {
            string folder = MakeFolder("beach.jpg", "Beach party.mp4", "beach notes.txt", "city.png");

            // BEACH matches in any case. "beach notes.txt" still drops out because it is not
            // media, so the filter applies only to media.
            Assert.Equal(new[] { "Beach party.mp4", "beach.jpg" }, FileManager.Instance.GetMedia(folder, "BEACH").Select(x => x.Name));
        }

        [Fact]
        public void AMissingFolderListsNothing()
        {
            string missing = Path.Combine(TestEnvironment.NewFolder(), "gone");

            // A folder that doesn't exist gives empty lists rather than an exception.
            Assert.Empty(FileManager.Instance.GetDirectories(missing));
            Assert.Empty(FileManager.Instance.GetMedia(missing, ""));
        }

        [Fact]
        public void RenameKeepsTheExtensionAndTakesAFreeName()
        {
            string folder = MakeFolder("a.jpg", "b.jpg", "sunset.jpg", "Old");

            // A new name without an extension keeps the old one, so a.jpg becomes beach.jpg.
            FileManager.Instance.RenameFile(Path.Combine(folder, "a.jpg"), "beach");
            // Given with its extension, sunset.jpg is already taken. b.jpg therefore goes to
            // sunset (2).jpg, and the existing sunset.jpg keeps its content.
            FileManager.Instance.RenameFile(Path.Combine(folder, "b.jpg"), "sunset.jpg");
            FileManager.Instance.RenameFolder(Path.Combine(folder, "Old"), "New");

            Assert.Equal("a.jpg", File.ReadAllText(Path.Combine(folder, "beach.jpg")));
            Assert.Equal("b.jpg", File.ReadAllText(Path.Combine(folder, "sunset (2).jpg")));
            Assert.Equal("sunset.jpg", File.ReadAllText(Path.Combine(folder, "sunset.jpg")));
            Assert.True(Directory.Exists(Path.Combine(folder, "New")));
            Assert.False(Directory.Exists(Path.Combine(folder, "Old")));
        }

        [Fact]
        public void NewFolderOfATakenNameGetsTheNextFreeOne()
        {
            string folder = MakeFolder("Trip");

            string created = FileManager.Instance.CreateFolder(folder, "Trip");

            Assert.Equal(Path.Combine(folder, "Trip (2)"), created);
            Assert.True(Directory.Exists(created));
        }

        [Fact]
        public void FindNextAvaiableFileNameCountsOnFromTwo()
        {
            string folder = MakeFolder("a.jpg", "a (2).jpg");

            // A free name comes back as a full path with no suffix. For a.jpg, the suffix (2) is
            // taken as well, so the count goes on to a (3).jpg.
            Assert.Equal(Path.Combine(folder, "b.jpg"), FileManager.Instance.FindNextAvaiableFileName("b.jpg", folder));
            Assert.Equal(Path.Combine(folder, "a (3).jpg"), FileManager.Instance.FindNextAvaiableFileName("a.jpg", folder));
        }

        /// <summary>
        /// Minimal ISelectable for building a selection: only Path is read here, and CompareTo
        /// orders items by path.
        /// </summary>
        private class Item : ISelectable
        {
            public string Path { get; set; }
            public bool Selected { get; set; }
            public void MouseDoubleClicked() { }
            public int CompareTo(object obj) => string.CompareOrdinal(Path, ((ISelectable)obj).Path);
        }

        [Fact]
        public void PhotosOfASelectionAreItsPicturesAndVideos()
        {
            string folder = MakeFolder("a.jpg", "b.mp4", "c.txt");
            // A folder named like a picture checks that selection items must be files, so the
            // extension alone is not enough.
            Directory.CreateDirectory(Path.Combine(folder, "Trip.jpg"));
            var selection = new[] { "Trip.jpg", "a.jpg", "b.mp4", "c.txt" }.Select(n => new Item { Path = Path.Combine(folder, n) });

            // Only a.jpg and b.mp4 remain: the folder Trip.jpg and the non-media c.txt are left
            // out.
            Assert.Equal(new[] { "a.jpg", "b.mp4" }, FileManager.Instance.GetPhotosFromSelection(selection).Select(f => f.Name));
        }
    }
}
