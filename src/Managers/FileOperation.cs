namespace Branevan.Managers
{
    /// <summary>
    /// NONE (the default) means there is nothing to do.
    /// </summary>
    public enum FileOperationMode
    {
        NONE,
        COPY,
        MOVE,
        DELETE
    }

    /// <summary>
    /// Copy or move of Paths into Destination, or delete of Paths.
    /// </summary>
    public class FileOperation
    {
        public FileOperationMode Mode { get; set; }
        public string[] Paths { get; set; }
        public string Destination { get; set; }
    }
}
