// Stand-in for the sP2PLib peer-to-peer library and its server (the real ones cannot be had):
// the objects and users of the index.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace sP2PLib
{
    /// <summary>
    /// An object of the index: a UID and string properties.
    /// </summary>
    [DataContract]
    public class VObject
    {
        [DataMember(Name = "Properties")]
        private Dictionary<string, string> properties = new Dictionary<string, string>();

        public VObject()
        {
            UID = Guid.NewGuid();
        }

        [DataMember]
        public Guid UID { get; set; }

        /// <summary>
        /// A property; null when the key is missing.
        /// </summary>
        public string this[string key]
        {
            get { return properties.TryGetValue(key, out var value) ? value : null; }
            set { properties[key] = value; }
        }

        public void RemoveProperty(string key)
        {
            properties.Remove(key);
        }

        /// <summary>
        /// Copies UID and properties into target and returns it.
        /// </summary>
        internal T CopyInto<T>(T target) where T : VObject
        {
            target.UID = UID;
            target.properties = new Dictionary<string, string>(properties);
            return target;
        }
    }

    /// <summary>
    /// A user of the index; PeerUIDS are the peers signed in as this user.
    /// </summary>
    [DataContract]
    public class VUser : VObject
    {
        [DataMember(Name = "PeerUIDS")]
        private List<Guid> peerUIDS = new List<Guid>();

        public List<Guid> PeerUIDS { get { return peerUIDS; } }

        internal VUser Copy()
        {
            var copy = CopyInto(new VUser());
            copy.peerUIDS.AddRange(peerUIDS);
            return copy;
        }
    }
}
