namespace Branevan.Models
{
    /// <summary>
    /// Stored in the device object as its number.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// A phone that sends its photos.
        /// </summary>
        SENDER = 0,

        /// <summary>
        /// A PC that receives them.
        /// </summary>
        RECEIVER = 1
    }
}
