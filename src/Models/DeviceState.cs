namespace Branevan.Models
{
    /// <summary>
    /// State of a device as its tile shows it.
    /// </summary>
    public enum DeviceState
    {
        ONLINE,
        OFFLINE,
        TRANSFERRING
    }
}
