// Stand-in for the sP2PLib peer-to-peer library and its server (the real ones cannot be had):
// a peer of the in-process network.
using System;
using System.Collections.Generic;
using System.Net;

namespace sP2PLib
{
    /// <summary>
    /// A peer: a UID, properties such as "uuid" and "name", and its loopback endpoint while open.
    /// </summary>
    public class Peer
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Peer()
        {
            UID = Guid.NewGuid();
        }

        public Guid UID { get; set; }

        /// <summary>
        /// A property; null when the key is missing.
        /// </summary>
        public object this[string key]
        {
            get { lock (properties) return properties.TryGetValue(key, out var value) ? value : null; }
            set { lock (properties) properties[key] = value; }
        }

        public IPEndPoint PublicEP { get; set; }
    }
}
