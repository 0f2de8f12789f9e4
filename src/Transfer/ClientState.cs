namespace Branevan.Transfer
{
    /// <summary>
    /// Connection state of a peer. ONLINE is the only state that allows connecting to others.
    /// </summary>
    public enum ClientState
    {
        /// <summary>
        /// Clients cannot receive transfer request.
        /// </summary>
        OFFLINE,

        /// <summary>
        /// Clients can receive transfer request or connect to others.
        /// </summary>
        ONLINE,

        /// <summary>
        /// Clients receiving files from other clients.
        /// </summary>
        RECEIVING,

        /// <summary>
        /// Clients cannot see file transfer options.
        /// </summary>
        NONE
    }
}
