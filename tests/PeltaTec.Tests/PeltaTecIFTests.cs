using System;
using System.Linq;
using System.Threading.Tasks;
using ElbeVik;
using Obvaza.Bluetooth;
using Windows.Devices.Bluetooth;
using Xunit;

namespace PeltaTec.Tests
{
    /// <summary>
    /// PeltaTecIF's jobs as the main window starts them: ExecuteCommsCommand, then CommandFinished.
    /// </summary>
    public class PeltaTecIFTests
    {
        private readonly PumpController mController = new PumpController("Laundry unit", 0x665544332211, 40001);
        private readonly PeltaTecIF mData = NewData();

        public PeltaTecIFTests()
        {
            PumpController.Controllers.Clear();
            PumpController.Controllers.Add(mController);
            PeltaTecIF.activeUnit = new ObvazaBluetoothDevice() { BluetoothAddress = mController.mAddress };
            Message.SetAccessKey(1111);
            // A lock ends the messages' unlock window, so the first command sends an unlock.
            new Global1().lockAsync().Wait();
        }

        private static PeltaTecIF NewData()
        {
            PeltaTecIF data = new PeltaTecIF();
            data.Initialise();
            return data;
        }

        private static async Task<bool> RunAsync(PeltaTecIF data, PeltaTecIF.function function, PeltaTecIF.subFunction detail = PeltaTecIF.subFunction.NONE)
        {
            var finished = new TaskCompletionSource<bool>();
            Action<PeltaTecIF, bool> handler = (sender, success) => { if (sender == data) finished.TrySetResult(success); };
            PeltaTecIF.CommandFinished += handler;
            try
            {
                data.ExecuteCommsCommand(function, detail);
                Assert.Same(finished.Task, await Task.WhenAny(finished.Task, Task.Delay(20000)));
                while (data.commandActive)
                {
                    await Task.Delay(10);
                }
                return finished.Task.Result;
            }
            finally
            {
                PeltaTecIF.CommandFinished -= handler;
            }
        }

        [Fact]
        public async Task ScanListsUnitsWithTheirDescription()
        {
            mController.Store(new UnitDesc() { mDescription = "Washer 3" }.ToByteArray());
            Assert.True(await RunAsync(mData, PeltaTecIF.function.SCAN));
            Assert.Equal("Washer 3", PeltaTecIF.devices.Single().UnitDescription);
            Assert.Equal("Laundry unit", PeltaTecIF.devices.Single().Name);
        }

        [Fact]
        public async Task ConnectNeedsAnAccessCodeOfTheUnit()
        {
            mController.Store(new Global1() { mUnitType = 5, mAccessCode1 = 1111, mAccessCode2 = 4242 }.ToByteArray());
            Message.SetAccessKey(4242);
            // Nothing is read after the report: a name stored then stays unread.
            Action<PeltaTecIF, bool> rename = (sender, success) => mController.Store(new CustomerName("Renamed").ToByteArray());
            PeltaTecIF.CommandFinished += rename;
            Assert.True(await RunAsync(mData, PeltaTecIF.function.CONNECT));
            PeltaTecIF.CommandFinished -= rename;
            await Task.Delay(200);
            Assert.Equal("", mData.mCustomerName.mCustomerName);
            Assert.True(mData.isConnected());
            Assert.Equal(6, mData.noOfPumps);
            Assert.True(await RunAsync(mData, PeltaTecIF.function.DISCONNECT));
            Assert.False(mData.isConnected());
            Assert.True(await RunAsync(mData, PeltaTecIF.function.CONNECT));
            Assert.True(await RunAsync(mData, PeltaTecIF.function.DISCONNECT));

            Message.SetAccessKey(2222);
            Assert.False(await RunAsync(mData, PeltaTecIF.function.CONNECT));
        }

        [Fact]
        public async Task PumpOperationAndEraseNeedAnUnlockedUnit()
        {
            Assert.True(await RunAsync(mData, PeltaTecIF.function.CONNECT));
            mData.mPumpOps.mPumpNumber = 2;
            mData.mPumpOps.mCommand = 1;
            mData.mPumpOps.mRunTime = 20;
            Assert.True(await RunAsync(mData, PeltaTecIF.function.PUMP_OP));

            await new Global1().lockAsync();
            Message.SetAccessKey(9999);
            Assert.False(await RunAsync(mData, PeltaTecIF.function.PUMP_OP));
            Assert.False(await RunAsync(mData, PeltaTecIF.function.ERASE_EEPROM));
        }

        [Fact]
        public async Task EraseEepromClearsTheUnit()
        {
            mController.Store(new Comment() { mComment = "kept until erased" }.ToByteArray());
            Assert.True(await RunAsync(mData, PeltaTecIF.function.CONNECT));
            Assert.True(await RunAsync(mData, PeltaTecIF.function.READ, PeltaTecIF.subFunction.COMMENTS));
            Assert.Single(mData.mCommentList);

            Assert.True(await RunAsync(mData, PeltaTecIF.function.ERASE_EEPROM));
            Assert.True(await RunAsync(mData, PeltaTecIF.function.READ, PeltaTecIF.subFunction.COMMENTS));
            Assert.Empty(mData.mCommentList);
        }

        [Fact]
        public async Task CommentsWrittenAreReadBack()
        {
            string text = "Check the alkali level each morning.\nCall service on 0123.";
            Assert.True(await RunAsync(mData, PeltaTecIF.function.CONNECT));
            mData.TextToComments(text);
            Assert.True(await RunAsync(mData, PeltaTecIF.function.WRITE, PeltaTecIF.subFunction.COMMENTS));
            Assert.True(await RunAsync(mData, PeltaTecIF.function.WRITE, PeltaTecIF.subFunction.APPEND_COMMENTS));

            PeltaTecIF other = NewData();
            Assert.True(await RunAsync(other, PeltaTecIF.function.READ, PeltaTecIF.subFunction.COMMENTS));
            Assert.Equal(text + text, other.CommentsToText());
        }

        [Fact]
        public async Task UnitClockIsSetAndRead()
        {
            Assert.True(await RunAsync(mData, PeltaTecIF.function.CONNECT));
            Assert.True(await RunAsync(mData, PeltaTecIF.function.WRITE, PeltaTecIF.subFunction.UNIT_TIME));

            PeltaTecIF other = NewData();
            Assert.True(await RunAsync(other, PeltaTecIF.function.READ, PeltaTecIF.subFunction.UNIT_TIME));
            DateTime now = DateTime.Now;
            Assert.Equal(now.Year % 100, other.mUnitTime.mRtcYr);
            Assert.Equal(now.Month, other.mUnitTime.mRtcMth);
            Assert.Equal(now.Day, other.mUnitTime.mRtcDay);
        }

        [Fact]
        public async Task ProgramEnablesWrittenAreReadBack()
        {
            Assert.True(await RunAsync(mData, PeltaTecIF.function.CONNECT));
            mData.mProgEnable._programInputStatus.SetIsActiveBool(4, 9);
            Assert.True(await RunAsync(mData, PeltaTecIF.function.WRITE, PeltaTecIF.subFunction.PROGRAM_ENABLES));

            PeltaTecIF other = NewData();
            Assert.True(await RunAsync(other, PeltaTecIF.function.READ, PeltaTecIF.subFunction.PROGRAM_ENABLES));
            Assert.True(other.mProgEnable._programInputStatus.GetIsActiveBool(4, 9));
            Assert.False(other.mProgEnable._programInputStatus.GetIsActiveBool(4, 8));
        }

        [Fact]
        public async Task WashStatsAndCycleRecordsAreRead()
        {
            byte[] stats = new byte[32];
            stats[0] = (byte)PacketType.PKT_WASHSTAT;
            stats[5] = 77;
            mController.Store(stats);
            for (byte location = 0; location < 3; location++)
            {
                mController.Store(new Cycles() { mCurrentProgram = location, mMemLocation = location }.ToByteArray());
            }
            Assert.True(await RunAsync(mData, PeltaTecIF.function.CONNECT));
            Assert.Equal(3, Message.LastAckMsg.mTotalCycles);
            Assert.True(await RunAsync(mData, PeltaTecIF.function.READ, PeltaTecIF.subFunction.WASH_STATS));
            Assert.Equal(77, mData.mWashStats.mData[0]);
            Assert.True(await RunAsync(mData, PeltaTecIF.function.READ_CYCLES, PeltaTecIF.subFunction.CYC_CYCLES));
            Assert.Equal(new[] { 0, 1, 2 }, mData.mCycles.Select(c => (int)c.mCurrentProgram));
        }

        [Fact]
        public void SavedConfigurationIsRestoredFieldForField()
        {
            mData.mGlobal1.mUnitType = 7;
            mData.mGlobal2.mPumpSpeed[3] = 55;
            mData.mProgName[2].mProgramName = "Towels";
            mData.mUnitDesc.mDescription = "Washer 3";
            mData.mProgramData[2, 4].mPump[8].mRunSeconds = 33;
            mData.mProgEnable._programInputStatus.SetIsActiveBool(2, 4);
            mData.mPumpCalibration.mPump[9].mPumpCalVol = 1234;
            mData.mAutoFS.mAutofs_time = 600;
            mData.mLoadPumps.mProgramLoadPump[19] = 3;
            mData.TextToComments("First comment, then a second one");
            string saved = mData.SaveSystemData();

            PeltaTecIF restored = NewData();
            Assert.True(restored.RestoreSystemData(Convert.FromBase64String(saved)));
            Assert.Equal(8, restored.noOfPumps);
            Assert.Equal(33, restored.mProgramData[2, 4].mPump[8].mRunSeconds);
            Assert.Equal(saved, restored.SaveSystemData());
            Assert.False(ProgramData.mSaveRestore);
            Assert.False(restored.RestoreSystemData(Convert.FromBase64String(saved).Take(100).ToArray()));
        }

        [Fact]
        public void CommentTextIsCutIntoEntries()
        {
            mData.TextToComments("line one\r\nline two<BR>and the rest of it");
            Assert.Equal(new[] { "line one\nline two\nand th", "e rest of it" }, mData.mCommentList.Select(c => c.mComment));
            Assert.Equal("line one\nline two\nand the rest of it", mData.CommentsToText());
        }

        [Fact]
        public void Log4NetLevelIsSetByName()
        {
            var logger = new Log4NetLogger();
            Assert.True(logger.SetLogLevel("WARN"));
            Assert.Equal("warn", logger.GetLogLevel());
            Assert.False(logger.Info("not written"));
            Assert.True(logger.Error("written"));
            Assert.False(logger.SetLogLevel("loud"));
            Assert.Equal("warn", logger.GetLogLevel());
        }
    }
}
