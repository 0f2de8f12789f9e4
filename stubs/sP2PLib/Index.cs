// Stand-in for the sP2PLib peer-to-peer library and its server (the real ones cannot be had):
// the server's index of users and objects, kept in one file in SP2P_INDEX_DIR (default: a
// sP2PLib folder in the local application data), so accounts outlive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;

namespace sP2PLib
{
    /// <summary>
    /// The index calls of one ConnectionManager; each throws while the manager is not connected.
    /// </summary>
    public class VNIndexManager
    {
        private readonly ConnectionManager manager;

        internal VNIndexManager(ConnectionManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Signs this manager's peer in as the user with that name (any case) and password hash.
        /// </summary>
        public VUser AuthenticateUser(string username, string passwordHash)
        {
            return Use(true, index =>
            {
                var user = FindByName(index, username);
                if (user == null || !index.Hashes.TryGetValue(user.UID, out var hash) || hash != passwordHash)
                    throw new sP2PException("Virtual user object not found");
                if (!user.PeerUIDS.Contains(manager.LocalPeer.UID))
                    user.PeerUIDS.Add(manager.LocalPeer.UID);
                return user.Copy();
            });
        }

        /// <summary>
        /// Inserts or updates the user by UID; a new user may not take an existing Username.
        /// The stored hash is replaced only by a non-empty passwordHash.
        /// </summary>
        public void SaveUser(VUser user, string passwordHash)
        {
            Use(true, index =>
            {
                var i = index.Users.FindIndex(u => u.UID == user.UID);
                var stored = user.CopyInto(new VUser());
                if (i < 0)
                {
                    if (FindByName(index, user["Username"]) != null)
                        throw new sP2PException("User " + user["Username"] + " already exists in application domain!");
                    index.Users.Add(stored);
                }
                else
                {
                    stored.PeerUIDS.AddRange(index.Users[i].PeerUIDS);
                    index.Users[i] = stored;
                }
                if (!string.IsNullOrEmpty(passwordHash))
                    index.Hashes[user.UID] = passwordHash;
                return 0;
            });
        }

        /// <summary>
        /// Removes this manager's peer from the user's PeerUIDS.
        /// </summary>
        public void LogOffUser(string username)
        {
            Use(true, index => FindByName(index, username)?.PeerUIDS.Remove(manager.LocalPeer.UID));
        }

        /// <summary>
        /// Inserts or replaces the object by UID.
        /// </summary>
        public void SaveObject(VObject obj)
        {
            Use(true, index =>
            {
                index.Objects.RemoveAll(o => o.UID == obj.UID);
                index.Objects.Add(obj.CopyInto(new VObject()));
                return 0;
            });
        }

        /// <summary>
        /// Copies of the users matching the query (see Query.Parse); paging and sorting are not used.
        /// </summary>
        public List<VUser> QueryUsers(string query, int page = 0, int pageLimit = 0, string sortBy = null, string sortOrder = null)
        {
            var q = Query.Parse(query);
            return Use(false, index => index.Users.Where(u => q.Matches(u.UID, k => u[k])).Select(u => u.Copy()).ToList());
        }

        /// <summary>
        /// Copies of the objects matching the query (see Query.Parse); paging and sorting are not used.
        /// </summary>
        public List<VObject> QueryObjects(string query, int page = 0, int pageLimit = 0, string sortBy = null, string sortOrder = null)
        {
            var q = Query.Parse(query);
            return Use(false, index => index.Objects.Where(o => q.Matches(o.UID, k => o[k])).Select(o => o.CopyInto(new VObject())).ToList());
        }

        private static VUser FindByName(IndexData index, string username)
        {
            return index.Users.FirstOrDefault(u => string.Equals(u["Username"], username, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Runs action on the index file's data under a lock; writes the data back when save is
        /// set and action did not throw.
        /// </summary>
        private T Use<T>(bool save, Func<IndexData, T> action)
        {
            manager.CheckConnected();
            return IndexData.Use(save, action);
        }
    }

    /// <summary>
    /// Contents of the index file.
    /// </summary>
    [DataContract]
    internal class IndexData
    {
        private static readonly object fileLock = new object();
        private static readonly DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(IndexData));

        [DataMember] public List<VUser> Users = new List<VUser>();
        [DataMember] public List<VObject> Objects = new List<VObject>();
        [DataMember] public Dictionary<Guid, string> Hashes = new Dictionary<Guid, string>();

        internal static T Use<T>(bool save, Func<IndexData, T> action)
        {
            var folder = Environment.GetEnvironmentVariable("SP2P_INDEX_DIR");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "sP2PLib");
            var path = Path.Combine(folder, "index.json");
            lock (fileLock)
            {
                IndexData index;
                if (File.Exists(path))
                    using (var stream = File.OpenRead(path))
                        index = (IndexData)serializer.ReadObject(stream);
                else
                    index = new IndexData();
                var result = action(index);
                if (save)
                {
                    Directory.CreateDirectory(folder);
                    using (var stream = File.Create(path))
                        serializer.WriteObject(stream, index);
                }
                return result;
            }
        }
    }

    /// <summary>
    /// One condition of the forms key:"value" and key:{$in:["a","b"]}, key quoted or bare;
    /// the key is UID, Properties.name or a plain property name. Values match in any case.
    /// </summary>
    internal class Query
    {
        private static readonly Regex form = new Regex(@"^\s*""?([^"":]+)""?\s*:\s*(?:(""(?:[^""\\]|\\.)*"")|\{\s*""?\$in""?\s*:\s*\[(.*)\]\s*\})\s*$", RegexOptions.Singleline);
        private static readonly Regex quoted = new Regex(@"""((?:[^""\\]|\\.)*)""");

        private string key;
        private HashSet<string> values;

        internal static Query Parse(string query)
        {
            var m = form.Match(query ?? "");
            if (!m.Success)
                throw new sP2PException("Invalid query: " + query);
            var key = m.Groups[1].Value.Trim();
            if (key.StartsWith("Properties."))
                key = key.Substring("Properties.".Length);
            var list = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
            var values = quoted.Matches(list).Cast<Match>().Select(v => Regex.Replace(v.Groups[1].Value, @"\\(.)", "$1"));
            return new Query { key = key, values = new HashSet<string>(values, StringComparer.OrdinalIgnoreCase) };
        }

        /// <summary>
        /// Whether the item with that UID and property getter matches.
        /// </summary>
        internal bool Matches(Guid uid, Func<string, string> property)
        {
            var value = key == "UID" ? uid.ToString() : property(key);
            return value != null && values.Contains(value);
        }
    }
}
