using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Branevan.Exceptions;
using Branevan.Extensions;
using Branevan.Managers;
using Branevan.Models;
using sP2PLib;
using Xunit;

namespace Branevan.Tests
{
    public class AccountTests
    {
        [Fact]
        public void SignUpThenSignInLoadsThisPCsDeviceFromTheIndex()
        {
            User created = Session.SignUp(out string username, out string hash);

            User signedIn = User.LogInUser(username, hash);

            Assert.Equal(created.UID, signedIn.UID);
            Device device = Assert.Single(signedIn.Devices);
            Assert.Equal(Device.HostUID, device.UUID);
            Assert.Equal(DeviceType.RECEIVER, device.Type);
            Assert.Equal(username, device.Username);
        }

        [Fact]
        public void SignInWithAWrongPasswordFindsNoUser()
        {
            Session.SignUp(out string username, out _);

            Assert.Throws<UserNotFoundException>(() => User.LogInUser(username, (username + "wrong").ToSHA256()));
        }

        [Fact]
        public void SignUpOfAnExistingUserIsRefused()
        {
            Session.SignUp(out string username, out string hash);

            Assert.Throws<UserAlreadyExistsException>(() => User.CreateUser(username, hash));
        }

        [Fact]
        public void IndexCallsWithoutAnOpenSessionReportTheServerUnreachable()
        {
            SP2PManager.Close();
            try
            {
                Assert.Throws<AuthenticationServerUnreachableException>(() => User.LogInUser("nobody@test.example", "x"));
            }
            finally
            {
                Session.Open(SP2PManager.Instance);
            }
        }

        [Fact]
        public void TheRememberedPasswordIsReadBack()
        {
            string hash = "someone@test.example secret".ToSHA256();

            UserSettingsManager.Instance.Password = hash;

            Assert.Equal(hash, UserSettingsManager.Instance.Password);
        }
    }

    /// <summary>
    /// Accounts and a second device of the user, made as the program and the phone make them.
    /// </summary>
    internal static class Session
    {
        /// <summary>
        /// Opens the connection and waits until it is up; the program waits for onStatusChange.
        /// </summary>
        public static void Open(ConnectionManager manager)
        {
            manager.Open();
            Assert.True(SpinWait.SpinUntil(() => manager.Status == ConnectionManager.ConnectionManagerStatus.Connected, TimeSpan.FromSeconds(10)));
        }

        public static User SignUp(out string username, out string hash)
        {
            Open(SP2PManager.Instance);
            username = Guid.NewGuid().ToString("N") + "@test.example";
            hash = (username + "secret").ToSHA256();
            return User.CreateUser(username, hash);
        }

        /// <summary>
        /// Signs up a user, then opens a second peer (the phone) that records its SENDER device in
        /// the user and signs in; returns the user as this PC signs in afterwards.
        /// </summary>
        public static User SignUpWithPhone(out ConnectionManager phone)
        {
            User user = SignUp(out string username, out string hash);
            phone = new ConnectionManager();
            phone.LocalPeer["uuid"] = Guid.NewGuid().ToString();
            Open(phone);

            var device = new Device { UUID = (string)phone.LocalPeer["uuid"], Alias = "Phone", Username = username, UserUID = user.UID, Type = DeviceType.SENDER };
            device.SaveChanges();
            user.Devices.Add(device);
            user.SaveChanges();
            phone.VNIndexManager.AuthenticateUser(username, hash);

            return User.LogInUser(username, hash);
        }

        /// <summary>
        /// Queries the user's peers and binds the phone's peer to its device, as
        /// TransferControl.onPeerQueryResponse does.
        /// </summary>
        public static Device FindPhone(User user)
        {
            List<Peer> found = null;
            ConnectionManager.PeerQueryResponse response = (peers, completed, id, page, limit, total) => found = peers;
            SP2PManager.Instance.onPeerQueryResponse += response;
            SP2PManager.Instance.Query("UID:{$in:" + user.GetPeersUidsJson() + "}");
            SP2PManager.Instance.onPeerQueryResponse -= response;

            Peer peer = found.Single(p => !Device.HostUID.Equals(p["uuid"]));
            Device device = user.Devices.Single(d => d.UUID == (string)peer["uuid"]);
            device.Peer = peer;
            return device;
        }
    }
}
