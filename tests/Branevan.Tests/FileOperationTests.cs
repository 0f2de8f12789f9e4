/*
 * Tests FileManager.Execute on COPY, MOVE and DELETE operations over a fresh source and
 * destination folder. The constructor runs before every test and puts two files and an Album
 * subfolder in the source. It also puts an older x.jpg in the destination, which forces a name
 * clash. Execute returns the errors it caught, one per failing item, and can report progress
 * through a callback. The tests then check the folder contents.
 */
using System.IO;
using System.Linq;
using Branevan.Managers;
using Xunit;

namespace Branevan.Tests
{
    public class FileOperationTests
    {
        private readonly string source = TestEnvironment.NewFolder();
        private readonly string destination = TestEnvironment.NewFolder();

        public FileOperationTests()
        {
            File.WriteAllText(Path.Combine(source, "x.jpg"), "new x");
            File.WriteAllText(Path.Combine(source, "y.jpg"), "y");
            Directory.CreateDirectory(Path.Combine(source, "Album"));
            File.WriteAllText(Path.Combine(source, "Album", "z.jpg"), "z");
            // This existing x.jpg is what makes the copied or moved x.jpg land as x (2).jpg.
            File.WriteAllText(Path.Combine(destination, "x.jpg"), "old x");
        }

        private FileOperation Operation(FileOperationMode mode, string destination, params string[] names)
        {
            // Item names are joined to the source folder, while the destination is used as given.
            return new FileOperation { Mode = mode, Destination = destination, Paths = names.Select(n => Path.Combine(source, n)).ToArray() };
        }

        private string Read(params string[] parts)
        {
            // Joins the destination folder with the given parts, so Read("Album", "z.jpg") reads
            // the file inside the copied subfolder.
            return File.ReadAllText(Path.Combine(new[] { destination }.Concat(parts).ToArray()));
        }

        [Fact]
        public void CopyPutsTheItemsBesideTheTakenNamesAndKeepsTheSources()
        {
            int reported = 0;
            // The callback is handed a count of finished items; the last value it received must be
            // 3, one for each of the two files and the folder.
            var errors = FileManager.Instance.Execute(Operation(FileOperationMode.COPY, destination, "x.jpg", "y.jpg", "Album"), done => reported = done);

            Assert.Empty(errors);
            Assert.Equal(3, reported);
            // The clash is settled on the incoming copy, not on the existing file: the old content
            // stays under x.jpg.
            Assert.Equal("old x", Read("x.jpg"));
            Assert.Equal("new x", Read("x (2).jpg"));
            Assert.Equal("y", Read("y.jpg"));
            Assert.Equal("z", Read("Album", "z.jpg"));
            Assert.True(File.Exists(Path.Combine(source, "x.jpg")));
            Assert.True(File.Exists(Path.Combine(source, "Album", "z.jpg")));
        }

        [Fact]
        public void MoveTakesTheItemsAwayFromTheSource()
        {
            var errors = FileManager.Instance.Execute(Operation(FileOperationMode.MOVE, destination, "x.jpg", "y.jpg", "Album"), null);

            Assert.Empty(errors);
            Assert.Equal("old x", Read("x.jpg"));
            Assert.Equal("new x", Read("x (2).jpg"));
            Assert.Equal("z", Read("Album", "z.jpg"));
            // Move leaves the source empty, including the Album folder itself.
            Assert.Empty(Directory.GetFileSystemEntries(source));
        }

        [Fact]
        public void MoveIntoTheItemsOwnFolderLeavesItAsItIs()
        {
            // The destination is the item's own folder, so its target path is the path it already
            // has.
            var errors = FileManager.Instance.Execute(Operation(FileOperationMode.MOVE, source, "x.jpg"), null);

            Assert.Empty(errors);
            // Only x.jpg and y.jpg remain, so no x (2).jpg was made and the original was not lost.
            Assert.Equal(new[] { "x.jpg", "y.jpg" }, Directory.GetFiles(source).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void DeleteRemovesFilesAndFolders()
        {
            // Delete needs no destination; an empty one is passed and the test still expects no
            // errors.
            var errors = FileManager.Instance.Execute(Operation(FileOperationMode.DELETE, "", "x.jpg", "Album"), null);

            Assert.Empty(errors);
            Assert.Equal(new[] { Path.Combine(source, "y.jpg") }, Directory.GetFileSystemEntries(source));
        }

        [Fact]
        public void AFailingItemIsReportedAndTheOthersStillRun()
        {
            // gone.jpg does not exist, so its copy fails and is the single error, while y.jpg
            // after it is still copied.
            var errors = FileManager.Instance.Execute(Operation(FileOperationMode.COPY, destination, "gone.jpg", "y.jpg"), null);

            Assert.Single(errors);
            Assert.Equal("y", Read("y.jpg"));
        }

        [Fact]
        public void PastingOnTheDriveListCopiesNothing()
        {
            var errors = FileManager.Instance.Execute(Operation(FileOperationMode.COPY, "", "y.jpg"), null);

            // The test expects this destination to give a DirectoryNotFoundException and to leave
            // no y.jpg in the working directory, where a relative path would resolve.
            Assert.IsType<DirectoryNotFoundException>(Assert.Single(errors));
            Assert.False(File.Exists("y.jpg"));
        }
    }
}
