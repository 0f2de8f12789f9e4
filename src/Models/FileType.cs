namespace Branevan.Models
{
    /// <summary>
    /// Kind of a file in the gallery. Private (.fjpg) files count as pictures.
    /// </summary>
    public enum FileType
    {
        PICTURE,
        VIDEO,
        OTHER
    }
}
