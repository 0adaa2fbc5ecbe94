// Stand-in for the Windows Runtime Bluetooth LE API: only the members that ObvazaBluetoothLE
// calls. Advertisements come from, and the one GATT characteristic talks to, the PumpController
// stand-ins in PumpController.Controllers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.Advertisement
{
    public class BluetoothLEAdvertisement
    {
        public string LocalName { get; internal set; }
    }

    public class BluetoothLEAdvertisementReceivedEventArgs
    {
        public ulong BluetoothAddress { get; internal set; }
        public BluetoothLEAdvertisement Advertisement { get; internal set; }
    }

    public class BluetoothLEAdvertisementWatcher
    {
        private bool mStarted;

        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> Received;

        /// <summary>
        /// Each controller in range advertises once, on a pool thread, while the watcher runs.
        /// </summary>
        public void Start()
        {
            mStarted = true;
            foreach (PumpController controller in PumpController.Controllers.ToArray())
            {
                Task.Run(() =>
                {
                    if (mStarted)
                    {
                        Received?.Invoke(this, new BluetoothLEAdvertisementReceivedEventArgs
                        {
                            BluetoothAddress = controller.mAddress,
                            Advertisement = new BluetoothLEAdvertisement { LocalName = controller.mName }
                        });
                    }
                });
            }
        }

        public void Stop()
        {
            mStarted = false;
        }
    }
}

namespace Windows.Devices.Bluetooth
{
    public class BluetoothLEDevice : IDisposable
    {
        private PumpController mController;

        /// <summary>
        /// Gives null when no controller with that address is in range.
        /// </summary>
        public static IAsyncOperation<BluetoothLEDevice> FromBluetoothAddressAsync(ulong bluetoothAddress)
        {
            return new AsyncOperation<BluetoothLEDevice>(() =>
            {
                PumpController controller = PumpController.Controllers.ToArray().FirstOrDefault(c => c.mAddress == bluetoothAddress);
                return controller == null ? null : new BluetoothLEDevice { mController = controller };
            });
        }

        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesAsync()
        {
            return new AsyncOperation<GattDeviceServicesResult>(() => new GattDeviceServicesResult
            {
                Services = mController == null ? new GattDeviceService[0] : new[] { new GattDeviceService(this) }
            });
        }

        internal PumpController Controller
        {
            get { return mController; }
        }

        public void Dispose()
        {
            mController = null;
        }
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        Success = 0,
        Unreachable = 1
    }

    public class GattDeviceServicesResult
    {
        public IReadOnlyList<GattDeviceService> Services { get; internal set; }
    }

    public class GattDeviceService
    {
        private readonly BluetoothLEDevice mDevice;

        internal GattDeviceService(BluetoothLEDevice device)
        {
            mDevice = device;
        }

        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsAsync()
        {
            return new AsyncOperation<GattCharacteristicsResult>(() => new GattCharacteristicsResult
            {
                Characteristics = new[] { new GattCharacteristic(mDevice) }
            });
        }
    }

    public class GattCharacteristicsResult
    {
        public IReadOnlyList<GattCharacteristic> Characteristics { get; internal set; }
    }

    public class GattReadResult
    {
        public GattCommunicationStatus Status { get; internal set; }
        public IBuffer Value { get; internal set; }
    }

    /// <summary>
    /// A written frame goes to the controller; the next read gives its reply frame.
    /// </summary>
    public class GattCharacteristic
    {
        private readonly BluetoothLEDevice mDevice;
        private byte[] mReply = new byte[0];

        internal GattCharacteristic(BluetoothLEDevice device)
        {
            mDevice = device;
        }

        public IAsyncOperation<GattCommunicationStatus> WriteValueAsync(IBuffer value)
        {
            return new AsyncOperation<GattCommunicationStatus>(() =>
            {
                PumpController controller = mDevice.Controller;
                if (controller == null)
                {
                    return GattCommunicationStatus.Unreachable;
                }
                byte[] frame = new byte[value.Length];
                DataReader.FromBuffer(value).ReadBytes(frame);
                mReply = controller.Receive(frame);
                return GattCommunicationStatus.Success;
            });
        }

        public IAsyncOperation<GattReadResult> ReadValueAsync()
        {
            return new AsyncOperation<GattReadResult>(() => new GattReadResult
            {
                Status = mDevice.Controller == null ? GattCommunicationStatus.Unreachable : GattCommunicationStatus.Success,
                Value = new Storage.Streams.Buffer(mReply)
            });
        }
    }
}
