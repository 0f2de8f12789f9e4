/*
 * Tests receiving files from a phone into the store folder set in UserSettingsManager. TestPhone
 * signs up a user with a phone peer, opens a TCP connection to this PC's peer and joins the
 * accepted transaction to its device. A test offers each file with a header, sends its bytes and
 * reads a one-line reply after each step. Finish closes the connection and waits for the device's
 * ReceivingStopped event, so files, times and the latest batch are checked only after the PC has
 * ended the transfer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Branevan.Managers;
using Branevan.Models;
using sP2PLib;
using Xunit;

namespace Branevan.Tests
{
    public class TransferTests
    {
        /// <summary>
        /// First is 1000 bytes counting up and wrapping at 256. Second is 150000 bytes of i * 7 cut
        /// to a byte, and the resume test splits it at 70000.
        /// </summary>
        private static readonly byte[] First = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
        private static readonly byte[] Second = Enumerable.Range(0, 150000).Select(i => (byte)(i * 7)).ToArray();
        /// <summary>
        /// Creation time sent in each header. The first test expects the stored files to carry it,
        /// milliseconds included.
        /// </summary>
        private const string Created = "2021-05-06 07:08:09.123";

        private readonly string store = TestEnvironment.NewFolder();

        public TransferTests()
        {
            // Each test gets its own store folder, set on the shared settings singleton in the
            // constructor, which xUnit runs before every test.
            UserSettingsManager.Instance.StoreFolder = store;
        }

        [Fact]
        public void TwoFilesAreStoredWithTheirBytesAndTimesAndAddedToTheLatestBatch()
        {
            int transferred;
            using (var phone = new TestPhone())
            {
                // OK to the offer means the PC will receive the file. COMPLETED after the bytes
                // means it was taken whole, since a mismatched CRC gets ERROR instead.
                Assert.Equal(ResponseMessages.OK, phone.Offer("a.jpg", First, Created).response);
                Assert.Equal(ResponseMessages.COMPLETED, phone.Send(First).response);
                Assert.Equal(ResponseMessages.OK, phone.Offer("b.jpg", Second, Created).response);
                Assert.Equal(ResponseMessages.COMPLETED, phone.Send(Second).response);
                phone.Finish();
                // TransferredImages counts the files the device received: two here, none in the
                // wrong-CRC test.
                transferred = phone.Device.TransferredImages;
                // The device goes to TRANSFERRING once for both files and back to ONLINE when the
                // transfer stops.
                Assert.Equal(new[] { DeviceState.ONLINE, DeviceState.TRANSFERRING, DeviceState.ONLINE }, phone.States);
            }

            string a = Path.Combine(store, "a.jpg"), b = Path.Combine(store, "b.jpg");
            Assert.Equal(First, File.ReadAllBytes(a));
            Assert.Equal(Second, File.ReadAllBytes(b));
            // The store keeps the creation time from the header, not the time the file was
            // written.
            Assert.Equal(new DateTime(2021, 5, 6, 7, 8, 9, 123), File.GetCreationTime(a));
            Assert.Equal(new DateTime(2021, 5, 6, 7, 8, 9, 123), File.GetCreationTime(b));
            Assert.Equal(2, transferred);
            // Both received files must appear among the latest transferred ones.
            var latest = LatestTransferredManager.Instance.GetLastTransferred().Select(f => f.Path).ToList();
            Assert.Contains(a, latest);
            Assert.Contains(b, latest);
        }

        [Fact]
        public void AFileAlreadyStoredIsSkipped()
        {
            // A file of the same name and bytes already sits in the store, so the offer is
            // answered SKIP and no a (2).jpg is made.
            File.WriteAllBytes(Path.Combine(store, "a.jpg"), First);
            using (var phone = new TestPhone())
            {
                Assert.Equal(ResponseMessages.SKIP, phone.Offer("a.jpg", First, Created).response);
                phone.Finish();
            }

            Assert.Equal(new[] { "a.jpg" }, Directory.GetFiles(store).Select(Path.GetFileName));
        }

        [Fact]
        public void ABrokenTransferIsResumedFromItsOffset()
        {
            // A .part file holding the first 70000 bytes stands for an interrupted transfer. The
            // reply gives its length as the offset, and the phone then sends only the rest.
            File.WriteAllBytes(Path.Combine(store, "b.jpg.part"), Second.Take(70000).ToArray());
            using (var phone = new TestPhone())
            {
                ResponseHeader offer = phone.Offer("b.jpg", Second, Created);
                Assert.Equal(ResponseMessages.OK, offer.response);
                Assert.Equal(70000, offer.offset);
                Assert.Equal(ResponseMessages.COMPLETED, phone.Send(Second.Skip(70000).ToArray()).response);
                phone.Finish();
            }

            Assert.Equal(Second, File.ReadAllBytes(Path.Combine(store, "b.jpg")));
            // On completion the part file is gone and the whole content sits under b.jpg.
            Assert.False(File.Exists(Path.Combine(store, "b.jpg.part")));
        }

        [Fact]
        public void AWrongCrcIsAnsweredWithAnErrorAndNothingIsKept()
        {
            using (var phone = new TestPhone())
            {
                // A CRC is passed in place of the one computed from the bytes. The reply to the
                // body is then ERROR with a nonzero code, and nothing stays in the store, not even
                // a .part file.
                Assert.Equal(ResponseMessages.OK, phone.Offer("a.jpg", First, Created, "00000000").response);
                ResponseHeader reply = phone.Send(First);
                phone.Finish();

                Assert.Equal(ResponseMessages.ERROR, reply.response);
                Assert.NotEqual(0, reply.error_code);
                Assert.Equal(0, phone.Device.TransferredImages);
            }

            Assert.Empty(Directory.GetFiles(store));
        }
    }

    /// <summary>
    /// The test acting as the phone: a signed-in peer of the user with its SENDER device, and one
    /// transfer connection to this PC's peer. The program joins the accepted transaction to the
    /// device in TransferControl.onPeerAccepted; this class makes that join itself.
    /// </summary>
    internal sealed class TestPhone : IDisposable
    {
        private readonly User user;
        private readonly ConnectionManager peer;
        /// <summary>
        /// Set by the device's ReceivingStopped handler; Finish waits on it.
        /// </summary>
        private readonly ManualResetEventSlim stopped = new ManualResetEventSlim();
        private readonly TcpClient client = new TcpClient();
        private readonly NetworkStream stream;

        public Device Device { get; }

        /// <summary>
        /// The states the device reported, in order.
        /// </summary>
        public List<DeviceState> States { get; } = new List<DeviceState>();

        public TestPhone()
        {
            user = Session.SignUpWithPhone(out peer);
            // The phone's device is found by the uuid its peer publishes, the same key accepted
            // uses.
            Device = user.Devices.Single(d => d.UUID == (string)peer.LocalPeer["uuid"]);
            Device.ReceivingStopped += (s, e) => stopped.Set();
            Device.StateChanged += (s, e) => States.Add(e.DeviceState);
            SP2PManager.Instance.onPeerAccepted += accepted;

            client.Connect(SP2PManager.Instance.LocalPeer.PublicEP);
            stream = client.GetStream();
            // The connection opens with the phone peer's UID followed by a new transaction UID, 16
            // bytes each.
            stream.Write(peer.LocalPeer.UID.ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray());
        }

        private void accepted(Peer from, Guid transactionUID)
        {
            // The device is looked up by the accepting peer's uuid among the user's devices, then
            // given that peer and the transaction.
            Device device = user.Devices.First(d => d.UUID == from["uuid"].ToString());
            device.Peer = from;
            device.StartTransfer(from, transactionUID);
        }

        /// <summary>
        /// Sends the file's header and reads the PC's answer.
        /// </summary>
        public ResponseHeader Offer(string name, byte[] bytes, string created, string crc = null)
        {
            // Without a given CRC, the header carries the CRC-32 of the whole file as eight
            // lowercase hex digits, even when a resume sends only part of it.
            var header = new FileTransferHeader { filename = name, filesize = bytes.Length, created = created, crc = crc ?? Crc32.HashToUInt32(bytes).ToString("x8") };
            stream.Write(header.getBytes(true));
            return readReply();
        }

        public ResponseHeader Send(byte[] bytes)
        {
            stream.Write(bytes);
            return readReply();
        }

        /// <summary>
        /// Closes the connection and waits until the PC has ended the transfer.
        /// </summary>
        public void Finish()
        {
            client.Close();
            // Waits at most ten seconds for ReceivingStopped, so a transfer that never ends fails
            // the test instead of hanging.
            Assert.True(stopped.Wait(TimeSpan.FromSeconds(10)));
        }

        private ResponseHeader readReply()
        {
            var line = new MemoryStream();
            // Reads one reply byte by byte up to the newline, which is not kept; end of stream
            // also ends the line, so a closed connection parses whatever was read.
            for (int b = stream.ReadByte(); b != '\n' && b != -1; b = stream.ReadByte())
                line.WriteByte((byte)b);
            return ResponseHeader.Parse(line.ToArray());
        }

        public void Dispose()
        {
            // Unhooks the handler from the shared SP2PManager, so a later test's transfer is not
            // joined by this instance as well, then closes the socket and the phone peer.
            SP2PManager.Instance.onPeerAccepted -= accepted;
            client.Close();
            peer.Close();
        }
    }
}
