using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;

namespace Obvaza.Bluetooth
{
    /// <summary>
    /// Bluetooth LE transport: scans for units, opens the link to one, and sends each message as a
    /// framed request followed by a read of the framed reply. Requests run one at a time, and any
    /// failure gives an empty reply.
    /// </summary>
    public class ObvazaBluetoothLE
    {
        private readonly List<ObvazaBluetoothDevice> mDevices = new List<ObvazaBluetoothDevice>();
        private readonly SemaphoreSlim mRequestLock = new SemaphoreSlim(1, 1);

        public IReadOnlyCollection<ObvazaBluetoothDevice> DiscoveredDevices
        {
            get
            {
                lock (mDevices)
                {
                    return mDevices.ToArray();
                }
            }
        }

        public async Task ScanForBstarDevicesAsync(int timeInMilliSeconds)
        {
            lock (mDevices)
            {
                mDevices.Clear();
            }
            BluetoothLEAdvertisementWatcher watcher = new BluetoothLEAdvertisementWatcher();
            watcher.Received += AdvertisementReceived;
            watcher.Start();
            await Task.Delay(timeInMilliSeconds);
            watcher.Stop();
            watcher.Received -= AdvertisementReceived;
        }

        private void AdvertisementReceived(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args)
        {
            lock (mDevices)
            {
                if (!mDevices.Any(d => d.BluetoothAddress == args.BluetoothAddress))
                {
                    mDevices.Add(new ObvazaBluetoothDevice() { Name = args.Advertisement.LocalName, BluetoothAddress = args.BluetoothAddress });
                }
            }
        }

        /// <summary>
        /// Opens the device by its address and finds its one GATT characteristic.
        /// </summary>
        public async Task<bool> PairToDeviceAsync(ObvazaBluetoothDevice device)
        {
            await mRequestLock.WaitAsync();
            try
            {
                device.mDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(device.BluetoothAddress).AsTask();
                GattDeviceServicesResult services = await device.mDevice.GetGattServicesAsync().AsTask();
                GattCharacteristicsResult characteristics = await services.Services[0].GetCharacteristicsAsync().AsTask();
                device.mCharacteristic = characteristics.Characteristics[0];
                return true;
            }
            catch (Exception)
            {
                device.mCharacteristic = null;
                return false;
            }
            finally
            {
                mRequestLock.Release();
            }
        }

        public Task<bool> UnPairDeviceAsync(ObvazaBluetoothDevice device)
        {
            if (device == null)
            {
                return Task.FromResult(false);
            }
            device.mCharacteristic = null;
            device.mDevice?.Dispose();
            return Task.FromResult(true);
        }

        /// <summary>
        /// Sends the payload framed by PeltaTecMessage and gives the checked reply payload, or an
        /// empty array.
        /// </summary>
        public async Task<byte[]> WriteToDeviceAndReadReplyAsync(ObvazaBluetoothDevice device, byte[] payload)
        {
            await mRequestLock.WaitAsync();
            try
            {
                DataWriter writer = new DataWriter();
                writer.WriteBytes(PeltaTecMessage.CreateMessage(payload));
                if (await device.mCharacteristic.WriteValueAsync(writer.DetachBuffer()).AsTask() != GattCommunicationStatus.Success)
                {
                    return new byte[0];
                }

                GattReadResult result = await device.mCharacteristic.ReadValueAsync().AsTask();
                if (result.Status != GattCommunicationStatus.Success || result.Value.Length < 35)
                {
                    return new byte[0];
                }
                byte[] frame = new byte[result.Value.Length];
                DataReader.FromBuffer(result.Value).ReadBytes(frame);
                return PeltaTecMessage.ValidateMessage(frame);
            }
            catch (Exception)
            {
                return new byte[0];
            }
            finally
            {
                mRequestLock.Release();
            }
        }
    }
}
