/*
 * Tests how the devices of a signed-up user reach another peer: a second device going online, a
 * rename and a removal read back from the index, and a removal that must still hold after saving.
 * Each test signs up with a phone peer and then drives the PC's Device and User objects. It closes
 * the phone connection before it checks the events or messages collected on the phone side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branevan.Managers;
using Branevan.Models;
using sP2PLib;
using Xunit;

namespace Branevan.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void ASecondDeviceFoundByThePeerQueryIsOnlineAndToldUserOnline()
        {
            User user = Session.SignUpWithPhone(out ConnectionManager phone);
            var messages = new List<int>();
            // Only instant messages from this PC's own peer are recorded, and only their type is
            // kept, so the assertion compares type codes.
            phone.onReceiveInstantMessage += (from, checkpoint, id, type, data) => { if (from == SP2PManager.Instance.LocalPeer.UID) messages.Add(type); };
            var states = new List<DeviceState>();
            // Every device of the user is subscribed, so the state change is caught whichever
            // device reports it.
            user.Devices.ForEach(d => d.StateChanged += (s, e) => states.Add(e.DeviceState));

            Device device = Session.FindPhone(user);
            device.SendUserOnline();
            // The assertions run right after the close with no wait, so they rely on the message
            // and the state change having been delivered by then.
            phone.Close();

            Assert.Equal(new[] { DeviceState.ONLINE }, states);
            Assert.Equal(new[] { (int)MessageTypes.UserOnline }, messages);
        }

        [Fact]
        public void TheOtherDeviceSeesARenameAndARemovalInTheIndex()
        {
            User user = Session.SignUpWithPhone(out ConnectionManager phone);
            Device device = Session.FindPhone(user);
            var seen = new List<Device>();
            phone.onReceiveInstantMessage += (from, checkpoint, id, type, data) =>
            {
                // The test expects both SendDeviceChanged calls to arrive with this type. The
                // payload is the device UID's bytes, so the device is read back from the index by
                // UID as each message arrives.
                if (type == (int)MessageTypes.UserRemoved)
                    seen.Add(Device.FindDeviceByUID(new Guid(data)));
            };

            // As the tile renames and then removes the device.
            device.Rename("Kitchen phone");
            device.SaveChanges();
            user.SendDeviceChanged(device.UID.ToByteArray());
            // The owner is cleared before Delete, so the second lookup must show an empty Username
            // while the alias from the rename stays.
            device.Username = "";
            device.UserUID = Guid.Empty;
            device.Delete();
            device.SaveChanges();
            user.SendDeviceChanged(device.UID.ToByteArray());
            phone.Close();

            // seen[0] still has the user as owner and seen[1] does not, so each lookup reflects
            // the device as saved when its message arrived, not its final state.
            Assert.Equal(2, seen.Count);
            Assert.Equal("Kitchen phone", seen[0].Alias);
            Assert.Equal(user.Username, seen[0].Username);
            Assert.Equal("", seen[1].Username);
            Assert.Equal("Kitchen phone", seen[1].Alias);
            // Lists rebuilt from the index hold other instances of a device; it is removed by UID.
            Assert.True(user.Devices.Remove(seen[1]));
        }

        [Fact]
        public void ARemovedDeviceStaysRemovedAfterADeviceWithAnEmptyAliasWasSaved()
        {
            User user = Session.SignUpWithPhone(out ConnectionManager phone);
            phone.Close();
            // HostUID picks this PC's own device. Single then assumes that the sign-up left
            // exactly one other device, the phone.
            Device pc = user.Devices.Single(d => d.UUID == Device.HostUID);
            // The empty alias on the kept device is the case under test: saving it must not bring
            // the removed device back.
            pc.Alias = "";
            user.SaveChanges();

            user.RemoveDevice(user.Devices.Single(d => d != pc));
            user.SaveChanges();

            // The devices come from the User that Authenticate returns, not from the edited
            // instance, so one remaining device shows the removal was saved.
            Assert.Equal(Device.HostUID, user.Authenticate().Devices.Single().UUID);
        }
    }
}
