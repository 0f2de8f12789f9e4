// Stand-in for the sP2PLib peer-to-peer library and its server (the real ones cannot be had):
// the "network": every open ConnectionManager of this process meets here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace sP2PLib
{
    internal static class Hub
    {
        private static readonly List<ConnectionManager> open = new List<ConnectionManager>();

        /// <summary>
        /// Adds (online) or removes the manager, then tells the managers that track its peer.
        /// </summary>
        internal static void SetOnline(ConnectionManager manager, bool online)
        {
            List<ConnectionManager> others;
            lock (open)
            {
                open.Remove(manager);
                if (online)
                    open.Add(manager);
                others = open.Where(m => m != manager).ToList();
            }
            foreach (var other in others)
                other.PeerStateChangedFrom(manager.LocalPeer, online ? 1u : 0u);
        }

        /// <summary>
        /// The local peers of all open managers.
        /// </summary>
        internal static List<Peer> Peers()
        {
            lock (open)
                return open.Select(m => m.LocalPeer).ToList();
        }

        /// <summary>
        /// The open manager whose local peer has that UID, or null.
        /// </summary>
        internal static ConnectionManager Find(Guid peerUID)
        {
            lock (open)
                return open.FirstOrDefault(m => m.LocalPeer.UID == peerUID);
        }
    }
}
