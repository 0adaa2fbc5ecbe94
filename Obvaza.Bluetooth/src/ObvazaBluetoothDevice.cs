using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace Obvaza.Bluetooth
{
    /// <summary>
    /// A unit found by the scan: its advertised name and address, the description read from it,
    /// and the link that ObvazaBluetoothLE opens to it.
    /// </summary>
    public class ObvazaBluetoothDevice
    {
        public string Name { get; set; }
        public ulong BluetoothAddress { get; set; }
        public string UnitDescription { get; set; }

        internal BluetoothLEDevice mDevice;
        internal GattCharacteristic mCharacteristic;

        public override string ToString()
        {
            return string.IsNullOrEmpty(UnitDescription) ? Name : UnitDescription;
        }
    }
}
