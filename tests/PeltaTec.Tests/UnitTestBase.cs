using System;
using System.Threading.Tasks;
using Obvaza.Bluetooth;
using Windows.Devices.Bluetooth;
using Xunit;

namespace PeltaTec.Tests
{
    /// <summary>
    /// Puts one fresh controller stand-in in range and connects the messages to it.
    /// </summary>
    public abstract class UnitTestBase : IDisposable
    {
        protected readonly PumpController mController = new PumpController("Test unit", 0x112233445566, 30001);
        private readonly Obvaza.Bluetooth.PeltaTec mPrevious = Message.Device;
        protected readonly Obvaza.Bluetooth.PeltaTec mUnit = new Obvaza.Bluetooth.PeltaTec();

        protected UnitTestBase()
        {
            PumpController.Controllers.Clear();
            PumpController.Controllers.Add(mController);
            Message.SetAccessKey(1111);
            Message.VerifyMode = false;
        }

        protected async Task ConnectAsync()
        {
            Assert.True(await mUnit.ConnectToDeviceAsync(new ObvazaBluetoothDevice() { BluetoothAddress = mController.mAddress }));
            Assert.True(await new Global1().UnlockAsync(true));
        }

        public void Dispose()
        {
            Message.Device = mPrevious;
        }
    }
}
