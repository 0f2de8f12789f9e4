using Branevan.Models;
using sP2PLib;

namespace Branevan.Managers
{
    /// <summary>
    /// Holds the program's one P2P connection. Its local peer carries this PC's HostUID as "uuid"
    /// and the device alias as "name"; until sign-in sets the alias, the name is the host name
    /// that a new device gets as its alias.
    /// </summary>
    public static class SP2PManager
    {
        public static ConnectionManager Instance { get; } = createConnectionManager();

        public static void ChangeName(string name)
        {
            Instance.LocalPeer["name"] = name;
        }

        public static void Close()
        {
            Instance.Close();
        }

        private static ConnectionManager createConnectionManager()
        {
            var manager = new ConnectionManager();
            manager.LocalPeer["uuid"] = Device.HostUID;
            manager.LocalPeer["name"] = System.Net.Dns.GetHostName();
            return manager;
        }
    }
}
