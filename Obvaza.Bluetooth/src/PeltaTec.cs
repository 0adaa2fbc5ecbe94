using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    //This class  holds high level apis that will be used by the app
    public class PeltaTec
    {
        /// <summary>
        /// Registers this instance as the shared device used by every Message helper, so only one
        /// PeltaTec should be live at a time.
        /// </summary>
        public PeltaTec()
        {
            Message.Device = this;
            mBLElistener = new ObvazaBluetoothLE();
        }

        // Takes in a time in miliseconds
        // returns a list of nearby BT devices.
        public async Task<IReadOnlyCollection<ObvazaBluetoothDevice>>
            ScanForDevicesAsync(int timeInMilliSeconds)
        {
            // The scan runs for the given time and then the discovered list is returned as it
            // stands.
            await mBLElistener.ScanForBstarDevicesAsync(timeInMilliSeconds);
            return mBLElistener.DiscoveredDevices;
        }

        //connects to the  bluetooth device and tries to find its service
        public async Task<bool> ConnectToDeviceAsync(ObvazaBluetoothDevice device)
        {
            // The device is kept so later commands and disconnect go to it.
            mDevice = device;
            return await mBLElistener.PairToDeviceAsync(mDevice);
        }

        public async Task<bool> DisconnectFromDeviceAsync(ObvazaBluetoothDevice device)
        {
            // Unpairs the device stored by ConnectToDeviceAsync, not the argument passed here.
            return await mBLElistener.UnPairDeviceAsync(mDevice);
        }

        //sends a command to the device and waits for a response. Could be byte array or one of the defined commands
        public async Task<byte[]> SendCommandAsync(byte[] cmd)
        {
            return await mBLElistener.WriteToDeviceAndReadReplyAsync(mDevice, cmd);
        }

        /// <summary>
        /// Serialises the poll first, so its access code and clock fields are taken from the moment
        /// it was built.
        /// </summary>
        public async Task<byte[]> SendCommandAsync(Poll cmd)
        {
            return await mBLElistener.WriteToDeviceAndReadReplyAsync(mDevice, cmd.ToByteArray());
        }

        public ObvazaBluetoothDevice mDevice;
        public ObvazaBluetoothLE mBLElistener;
    }
}
