using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Obvaza.Bluetooth;
using Xunit;

namespace PeltaTec.Tests
{
    public class MessageTests : UnitTestBase
    {
        private static ProgramData TenPumps()
        {
            var data = new ProgramData() { mTrigID = 4, mPulseCount = 9 };
            for (int pump = 0; pump < 10; pump++)
            {
                data.mPump[pump].mEnabled = 1;
                data.mPump[pump].mRunSeconds = (byte)(10 + pump);
                data.mPump[pump].mDelayMinutes = (byte)pump;
            }
            return data;
        }

        [Fact]
        public async Task ProgramDataHalvesReadBackIntoTenPumps()
        {
            await ConnectAsync();
            ProgramData written = TenPumps();
            Assert.True(await written.WriteAsync(PacketType.PKT_PROG3A));
            Assert.True(await written.WriteAsync(PacketType.PKT_PROG3B));

            var read = new ProgramData();
            Assert.True(await read.ReadAsync(PacketType.PKT_PROG3A, 4));
            Assert.True(await read.ReadAsync(PacketType.PKT_PROG3B, 4));
            Assert.Equal(9, read.mPulseCount);
            Assert.Equal(Enumerable.Range(10, 10), read.mPump.Select(p => (int)p.mRunSeconds));
            Assert.Equal(9, read.mPump[9].mDelayMinutes);

            var otherTrigger = new ProgramData();
            Assert.True(await otherTrigger.ReadAsync(PacketType.PKT_PROG3A, 5));
            Assert.Equal(0, otherTrigger.mPump[0].mEnabled);
        }

        [Fact]
        public void ProgramDataSaveLayoutCarriesTenPumps()
        {
            Assert.Equal(32, TenPumps().ToByteArray().Length);
            ProgramData.mSaveRestore = true;
            try
            {
                byte[] saved = TenPumps().ToByteArray();
                Assert.Equal(57, saved.Length);
                var restored = new ProgramData();
                restored.FromByteArray(saved);
                Assert.Equal(saved, restored.ToByteArray());
            }
            finally
            {
                ProgramData.mSaveRestore = false;
            }
        }

        [Fact]
        public async Task PumpCalSectionsFillTheirOwnPumps()
        {
            await ConnectAsync();
            var written = new PumpCal();
            for (int pump = 0; pump < 10; pump++)
            {
                written.mPump[pump].mPumpCalVol = (ushort)(1000 + pump);
            }
            PumpCal.mSaveRestore = true;
            try
            {
                Assert.Equal(56, written.ToByteArray().Length);
                Assert.True(await written.WriteAsync());
                Assert.True(await written.WriteAsync(false));

                var read = new PumpCal();
                Assert.True(await read.ReadAsync(false));
                Assert.Equal(0, read.mPump[4].mPumpCalVol);
                Assert.Equal(1009, read.mPump[9].mPumpCalVol);
                Assert.True(await read.ReadAsync());
                Assert.Equal(written.mPump.Select(p => p.mPumpCalVol), read.mPump.Select(p => p.mPumpCalVol));
            }
            finally
            {
                PumpCal.mSaveRestore = false;
            }
        }

        [Fact]
        public async Task ProgEnableBitsGoThroughThePacket()
        {
            await ConnectAsync();
            var written = new ProgEnable();
            written._programInputStatus.SetIsActiveBool(2, 1);
            written._programInputStatus.SetIsActiveBool(17, 9);
            Assert.True(await written.WriteAsync());

            var read = new ProgEnable();
            Assert.True(await read.ReadAsync());
            Assert.True(read._programInputStatus.GetIsActiveBool(2, 1));
            Assert.True(read._programInputStatus.GetIsActiveBool(17, 9));
            Assert.False(read._programInputStatus.GetIsProgramActiveBool(3));
        }

        [Fact]
        public async Task CommentsReadBackInOrder()
        {
            await ConnectAsync();
            Assert.False(await new Comment().ReadAsync(0));
            Assert.True(Message.LastMessageNacked);

            Assert.True(await new Comment().WriteAsync("first line of twenty-four"));
            Assert.True(await new Comment().WriteAsync("second"));
            var first = new Comment();
            Assert.True(await first.ReadAsync(0));
            var second = new Comment();
            Assert.True(await second.ReadAsync(2));
            Assert.Equal(2, first.mNoOfEntriesUsed);
            Assert.Equal("first line of twenty-fou", first.mComment);
            Assert.Equal("second", second.mComment);
            Assert.False(await new Comment().ReadAsync(3));
        }

        [Fact]
        public async Task NamesGivenToWriteAreSent()
        {
            await ConnectAsync();
            Assert.True(await new UnitName().WriteAsync("Line 2"));
            Assert.True(await new CustomerName().WriteAsync("Laundry Ltd", false));

            var unit = new UnitName();
            Assert.True(await unit.ReadAsync());
            Assert.Equal("Line 2", unit.mUnitName);
            var customer = new CustomerName();
            Assert.True(await customer.ReadAsync(false));
            Assert.Equal("Laundry Ltd", customer.mCustomerName);
        }

        [Fact]
        public void MessagesSurviveSerialization()
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, new PumpCycles() { mCycles = 4, mHours = 300 });
                formatter.Serialize(stream, new CustomerName("Laundry Ltd"));
                stream.Position = 0;
                Assert.Equal(300, ((PumpCycles)formatter.Deserialize(stream)).mHours);
                Assert.Equal("Laundry Ltd", ((CustomerName)formatter.Deserialize(stream)).mCustomerName);
            }
        }

        [Fact]
        public async Task LogIsReadInBlocksUntilTheShortOne()
        {
            await ConnectAsync();
            mController.mOpsLog.AddRange(Enumerable.Range(1, 9).Select(i => (uint)i));
            var log = new OPSLog();
            Assert.True(await log.ReadAsync(1));
            Assert.Equal(7, log.NoOfLogMessages());
            Assert.True(await log.ReadAsync(0));
            Assert.Equal(2, log.NoOfLogMessages());
            Assert.Equal(new uint[] { 8, 9 }, log.mLogEntry.Take(2));
            Assert.True(await log.ReadAsync(1));
            Assert.Equal(1u, log.mLogEntry[0]);
        }

        [Fact]
        public async Task VerifyModeComparesWithTheUnit()
        {
            await ConnectAsync();
            var settings = new AutoFS() { mAutofs_mode = 2, mAutofs_time = 300, mAutofs_accept_time = 7 };
            Assert.True(await settings.WriteAsync());
            Message.VerifyMode = true;
            try
            {
                Assert.True(await settings.ReadAsync());
                settings.mAutofs_time = 301;
                Assert.False(await settings.ReadAsync());
            }
            finally
            {
                Message.VerifyMode = false;
            }
        }
    }
}
