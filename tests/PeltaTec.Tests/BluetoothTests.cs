using System.Linq;
using System.Threading.Tasks;
using Obvaza.Bluetooth;
using Xunit;

namespace PeltaTec.Tests
{
    public class BluetoothTests : UnitTestBase
    {
        [Fact]
        public async Task ScanFindsTheController()
        {
            var devices = await mUnit.ScanForDevicesAsync(200);
            Assert.Equal("Test unit", devices.Single().Name);
            Assert.Equal(mController.mAddress, devices.Single().BluetoothAddress);
        }

        [Fact]
        public async Task Global1WrittenIsReadBack()
        {
            await ConnectAsync();
            var written = new Global1() { mUnitType = 7, mLang = 8, mAccessCode1 = 1111, mResetDelay = 5, mRelayMode = 2 };
            Assert.True(await written.WriteAsync());
            Assert.Equal(mController.mSerial, Message.deviceSerialNumber);

            var read = new Global1();
            Assert.True(await read.ReadAsync());
            Assert.Equal(written.ToByteArray(), read.ToByteArray());
        }

        [Fact]
        public async Task WrongAccessCodeFailsTheRead()
        {
            await ConnectAsync();
            Message.SetAccessKey(4321);
            Assert.True(await new Global1().lockAsync());

            Assert.False(await new Global1().ReadAsync());
            Assert.True(Message.LastMessageNacked);
        }

        [Fact]
        public async Task TransportFailuresGiveAnEmptyReply()
        {
            var absent = new ObvazaBluetoothDevice() { BluetoothAddress = 0x999 };
            Assert.False(await mUnit.ConnectToDeviceAsync(absent));
            Assert.Empty(await mUnit.SendCommandAsync(new Poll(PollCommand.CMD_NONE)));
            Assert.False(await new Global1().ReadAsync());
        }

        [Fact]
        public void BadChecksumIsRefused()
        {
            byte[] frame = PeltaTecMessage.CreateMessage(new byte[] { 6, 1, 2, 3 });
            Assert.Equal(new byte[] { 6, 1, 2, 3, 0 }, PeltaTecMessage.ValidateMessage(frame).Take(5));
            frame[34] ^= 1;
            Assert.Empty(PeltaTecMessage.ValidateMessage(frame));
        }

        [Fact]
        public void PollPutsCommandArgumentsAndAccessCodeInPlace()
        {
            Message.SetAccessKey(0x1234);
            byte[] poll = new Poll(PollCommand.CMD_GET_PROGDATA, 0x42, 3, 4, 5, 6).ToByteArray();
            Assert.Equal(27, poll.Length);
            Assert.Equal(new byte[] { 1, (byte)PollCommand.CMD_GET_PROGDATA, 0x42, 3, 4, 5 }, new[] { poll[0] }.Concat(poll.Skip(5).Take(5)));
            Assert.Equal(0, poll[10] + poll[11]);
            Assert.Equal(6, poll[26]);

            byte[] unlock = new Poll(PollCommand.CMD_UNLOCK).ToByteArray();
            Assert.Equal(new byte[] { 0x34, 0x12 }, unlock.Skip(10).Take(2));
        }
    }
}
