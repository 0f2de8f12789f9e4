namespace Branevan.Models
{
    /// <summary>
    /// A folder of the gallery.
    /// </summary>
    public class DirectoryData
    {
        public string Path { get; private set; }
        public string Name { get; private set; }

        public DirectoryData(string path)
        {
            Path = path;
            Name = System.IO.Path.GetFileName(path);
        }
    }
}
