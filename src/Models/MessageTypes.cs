namespace Branevan.Models
{
    /// <summary>
    /// Instant messages between the user's devices, sent as their number.
    /// </summary>
    public enum MessageTypes
    {
        UserOnline = 1,
        UserSaved = 2,
        UserOffline = 3,
        UserBackground = 4,
        ResetTransfer = 5,
        UserRemoved = 6
    }
}
