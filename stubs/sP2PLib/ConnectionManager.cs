// Stand-in for the sP2PLib peer-to-peer library and its server (the real ones cannot be had):
// a connection to the in-process network, with a loopback TCP listener for transactions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace sP2PLib
{
    public class ConnectionManager
    {
        #region Types

        public enum ConnectionManagerStatus { Disconnected, Connecting, Connected }
        public enum SessionFailReason { ServerUnreachable, Refused }

        public delegate void SessionOpenSuccess(ConnectionManager connectionManager);
        public delegate void SessionOpenFailure(ConnectionManager connectionManager, SessionFailReason reason);
        public delegate void StatusChange(object sender, ConnectionManagerStatus status);
        public delegate void ReceiveInstantMessage(Guid FromPeer, Guid FromPeerCheckpoint, Guid MessageGUID, int MessageType, byte[] Data);
        public delegate void PeerQueryResponse(List<Peer> FoundPeers, bool Completed, Guid QueryTransactionID, int Page, int PageLimit, int TotalPeers);
        public delegate void PeerStateChanged(Peer peer, uint state);
        public delegate void PeerAccepted(Peer peer, Guid TransactionUID);

        #endregion

        #region Events

        public event SessionOpenSuccess onSessionOpenSuccess;
        public event SessionOpenFailure onSessionOpenFailure;
        public event StatusChange onStatusChange;
        public event ReceiveInstantMessage onReceiveInstantMessage;
        public event PeerQueryResponse onPeerQueryResponse;
        public event PeerStateChanged onPeerStateChanged;
        public event PeerAccepted onPeerAccepted;

        #endregion

        private readonly object sync = new object();
        private readonly HashSet<Guid> tracked = new HashSet<Guid>();
        private readonly Dictionary<Guid, Socket> transactions = new Dictionary<Guid, Socket>();
        private TcpListener listener;

        public ConnectionManager()
        {
            LocalPeer = new Peer();
            VNIndexManager = new VNIndexManager(this);
        }

        public ConnectionManagerStatus Status { get; private set; }
        public Peer LocalPeer { get; }
        public VNIndexManager VNIndexManager { get; }

        #region Session

        /// <summary>
        /// Starts connecting and returns, as a network connection does: the listener is started
        /// and the network joined on a background thread, which raises the session events.
        /// Does nothing unless disconnected.
        /// </summary>
        public void Open()
        {
            lock (sync)
            {
                if (Status != ConnectionManagerStatus.Disconnected)
                    return;
                Status = ConnectionManagerStatus.Connecting;
            }
            onStatusChange?.Invoke(this, Status);
            new Thread(Connect) { IsBackground = true }.Start();
        }

        private void Connect()
        {
            try
            {
                listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
            }
            catch (SocketException)
            {
                Status = ConnectionManagerStatus.Disconnected;
                onSessionOpenFailure?.Invoke(this, SessionFailReason.ServerUnreachable);
                onStatusChange?.Invoke(this, Status);
                return;
            }
            lock (sync)
            {
                // Closed while connecting.
                if (Status != ConnectionManagerStatus.Connecting)
                {
                    listener.Stop();
                    return;
                }
            }
            LocalPeer.PublicEP = (IPEndPoint)listener.LocalEndpoint;
            var accepting = listener;
            new Thread(() => AcceptLoop(accepting)) { IsBackground = true }.Start();
            Hub.SetOnline(this, true);
            Status = ConnectionManagerStatus.Connected;
            onSessionOpenSuccess?.Invoke(this);
            onStatusChange?.Invoke(this, Status);
        }

        /// <summary>
        /// Leaves the network and stops the listener; the manager can be opened again.
        /// </summary>
        public void Close()
        {
            lock (sync)
            {
                if (Status == ConnectionManagerStatus.Disconnected)
                    return;
                Status = ConnectionManagerStatus.Disconnected;
                listener?.Stop();
                foreach (var socket in transactions.Values)
                    socket.Close();
                transactions.Clear();
            }
            Hub.SetOnline(this, false);
            onStatusChange?.Invoke(this, Status);
        }

        #endregion

        #region Peers

        /// <summary>
        /// Answers at once in onPeerQueryResponse with the open peers matching the query.
        /// </summary>
        public void Query(string query)
        {
            CheckConnected();
            var q = sP2PLib.Query.Parse(query);
            var found = Hub.Peers().Where(p => q.Matches(p.UID, k => p[k]?.ToString())).ToList();
            onPeerQueryResponse?.Invoke(found, true, Guid.NewGuid(), 0, 0, found.Count);
        }

        /// <summary>
        /// These peers going on or offline are reported in onPeerStateChanged.
        /// </summary>
        public void RegisterStateTracking(List<Guid> peerUIDs)
        {
            lock (tracked)
                tracked.UnionWith(peerUIDs);
        }

        internal void PeerStateChangedFrom(Peer peer, uint state)
        {
            bool isTracked;
            lock (tracked)
                isTracked = tracked.Contains(peer.UID);
            if (isTracked)
                onPeerStateChanged?.Invoke(peer, state);
        }

        /// <summary>
        /// Delivers the message to the open peer toPeer, on the caller's thread.
        /// </summary>
        public void SendInstantMessage(Guid toPeer, int messageType, byte[] data)
        {
            CheckConnected();
            var target = Hub.Find(toPeer) ?? throw new sP2PException("Peer " + toPeer + " is not online");
            target.onReceiveInstantMessage?.Invoke(LocalPeer.UID, Guid.Empty, Guid.NewGuid(), messageType, data);
        }

        internal void CheckConnected()
        {
            if (Status != ConnectionManagerStatus.Connected)
                throw new sP2PException(sP2PException.Unreachable);
        }

        #endregion

        #region Transactions

        /// <summary>
        /// Takes the socket accepted for that transaction; null when there is none.
        /// </summary>
        public Socket AcceptTransaction(Guid transactionUID)
        {
            lock (sync)
            {
                transactions.TryGetValue(transactionUID, out var socket);
                transactions.Remove(transactionUID);
                return socket;
            }
        }

        /// <summary>
        /// Each connection opens with 16 bytes of the sender's peer UID and 16 of a transaction
        /// UID; its socket is kept for AcceptTransaction and onPeerAccepted is raised.
        /// </summary>
        private void AcceptLoop(TcpListener accepting)
        {
            while (true)
            {
                Socket socket;
                try { socket = accepting.AcceptSocket(); }
                catch (Exception) { return; }
                var head = new byte[32];
                var read = 0;
                try
                {
                    int n;
                    while (read < 32 && (n = socket.Receive(head, read, 32 - read, SocketFlags.None)) > 0)
                        read += n;
                }
                catch (SocketException) { }
                if (read < 32)
                {
                    socket.Close();
                    continue;
                }
                var peerUID = new Guid(head.Take(16).ToArray());
                var transactionUID = new Guid(head.Skip(16).ToArray());
                lock (sync)
                    transactions[transactionUID] = socket;
                var peer = Hub.Find(peerUID)?.LocalPeer ?? new Peer { UID = peerUID };
                onPeerAccepted?.Invoke(peer, transactionUID);
            }
        }

        #endregion
    }
}
