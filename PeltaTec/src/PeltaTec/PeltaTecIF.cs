/*
 * Keeps an in-memory image of a multi-pump unit's settings, names, comments, calibration and usage
 * counts, and moves it to and from the unit over a Bluetooth link. A caller sets the rdwr flags
 * and any input data, then calls ExecuteCommsCommand with a function and subFunction. A
 * BackgroundWorker runs CommsTask_DoWork, which hands off to an async handler. That handler awaits
 * each block's ReadAsync or WriteAsync in a fixed order, reports progress through
 * StatusStringChange, and ends by raising CommandFinished and clearing commandActive. The
 * connection, device list, watcher and calibration snapshot are static and shared by every
 * instance. The image can also be saved to a base64 string, restored from bytes or copied into
 * another instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Obvaza.Bluetooth;
using System.IO;
using System.Windows;

namespace PeltaTec
{
    /// <summary>
    /// Each block object fills itself with ReadAsync, sends itself with WriteAsync and round-trips
    /// through ToByteArray and FromByteArray. Most of this class therefore sequences those calls
    /// and decides which ones run.
    /// </summary>
    public class PeltaTecIF
    {
        #region Public_Constants
        /// <summary>
        /// These three sizes fix every array below. The loops that walk them use byte counters,
        /// which stay well within range at 20 and 10.
        /// </summary>
        public const int MAX_PROGRAMS = 20;
        public const int MAX_PUMPS = 10;
        public const int MAX_TRIGGERS = 10;
        #endregion

        #region Public_Events
        /// <summary>
        /// Raised once at the end of every command with this instance and the overall result. It is
        /// static, so commands from any instance reach the same subscribers. The empty default
        /// handlers let both events be raised without a null check.
        /// </summary>
        public static event Action<PeltaTecIF, bool> CommandFinished = (data, success) => { };
        /// <summary>
        /// Receives progress text, usually looked up in MainWindow.dict. ReadConfig sends an empty
        /// string to clear it after reading program data.
        /// </summary>
        public static event Action<string> StatusStringChange = (textString) => { };
        #endregion

        #region Public Data Attributes
        public Ack LastAck;
        /// <summary>
        /// Each block mirrors one area of the unit's data. ResetData swaps in fresh objects, while
        /// RestoreSystemData and CopyPeltaTecData overwrite the existing ones in place through
        /// FromByteArray.
        /// </summary>
        public Global1 mGlobal1 = new Global1();
        public Global2 mGlobal2 = new Global2();
        public ProgName[] mProgName = new ProgName[MAX_PROGRAMS];
        public PumpName[] mPumpName = new PumpName[MAX_PUMPS];
        public UnitName mUnitName = new UnitName();
        public CustomerName mCustomerName = new CustomerName();
        public CustomerName mCustomerName2 = new CustomerName();
        public UnitDesc mUnitDesc = new UnitDesc();
        /// <summary>
        /// Indexed as [program, trigger], each entry holding per-pump settings in mPump. Reads and
        /// writes use one packet for pumps 1 to 5 and, on units with more than five pumps, a second
        /// packet for pumps 6 to 10.
        /// </summary>
        public ProgramData[,] mProgramData = new ProgramData[MAX_PROGRAMS, MAX_TRIGGERS];
        public CyclicDose mCyclicDose = new CyclicDose();
        public Cycles mCycle = new Cycles();
        public CycleTime mCycleTime = new CycleTime();
        public Report mReport = new Report();
        public PumpOps mPumpOps = new PumpOps();
        public WashStats mWashStats = new WashStats();
        public Comment mComment = new Comment();
        public ProgEnable mProgEnable = new ProgEnable();
        public AutoFS mAutoFS = new AutoFS();
        public ResetToFS mResetToFS = new ResetToFS();
        public UnitTime mUnitTime = new UnitTime();
        public OPSLog mOPSLog = new OPSLog();
        /// <summary>
        /// Stays null until ResetData, RestoreSystemData, ReadConfig or VerifyConfig builds it from
        /// a serial string. WriteConfig sends it when rdwrSerialNoEnable is set.
        /// </summary>
        public SerialNumber mUnitSerialNo;
        /// <summary>
        /// Holds a master value and one trigger index per program, all set to Global1.mUnitType by
        /// ResetData. In Level relay mode, WriteConfig uses mProgramLoadPump[prog] as the trigger
        /// whose pump 1 it enables.
        /// </summary>
        public LastPumpSettings mLoadPumps = new LastPumpSettings();

        /// <summary>
        /// Filled by ReadCycleInfo in the order the unit returns entries. Each list is cleared at
        /// the start of its own read pass.
        /// </summary>
        public List<CycleTime> mCycleTimes = new List<CycleTime>();
        public List<CyclicDose> mCyclicDoses = new List<CyclicDose>();
        public List<Cycles> mCycles = new List<Cycles>();
        /// <summary>
        /// Ordered comment chunks of at most 24 ASCII characters, as built by TextToComments.
        /// Writes send them in list order, and CommentsToText joins them back together.
        /// </summary>
        public List<Comment> mCommentList = new List<Comment>();
        public List<uint> mLogData = new List<uint>();

        /// <summary>
        /// Set by Scan or ScanAndConnect. Connect and Disconnect act on activeUnit, which a caller
        /// must choose from devices before issuing CONNECT.
        /// </summary>
        public static IReadOnlyCollection<ObvazaBluetoothDevice> devices;
        public static ObvazaBluetoothDevice activeUnit;
        /// <summary>
        /// Holds the first failure message since the last success; see setLastError.
        /// </summary>
        public string LastError = "";
        public PumpCal mPumpCalibration = new PumpCal();
        /// <summary>
        /// Must be assigned before READ_FILTERED_LOGS. CommsTask_DoWork reads its date range, shift
        /// count and the shift start and end times in seconds from it.
        /// </summary>
        public ShiftFilter shifts;
        /// <summary>
        /// Each array has one row per program plus an extra row at index MAX_PROGRAMS. ReadReports
        /// fills that row from the unit's report at index 20, while ReadLogsFilteredAsync fills it
        /// with the per-pump sums of rows 0 to 19.
        /// </summary>
        public PumpCycles[,] mPumpCycles = new PumpCycles[MAX_PROGRAMS+1,MAX_PUMPS];
        public PumpCycles[,] mPumpCyclesShift2 = new PumpCycles[MAX_PROGRAMS + 1, MAX_PUMPS];
        public PumpCycles[,] mPumpCyclesShift3 = new PumpCycles[MAX_PROGRAMS + 1, MAX_PUMPS];
        /// <summary>
        /// A shared calibration snapshot. ReadCalibration fills it from the unit, and a successful
        /// WriteConfig copies mPumpCalibration into it.
        /// </summary>
        public static PumpCal currentCalibration = new PumpCal();
        public static bool isDistributer = false;
        /// <summary>
        /// When false, load-pump settings are never read or written, even in a non-standard relay
        /// mode.
        /// </summary>
        public static bool hasLevelModeSupport = true;
        /// <summary>
        /// Set by WriteConfig when it sends calibration. VerifyConfig reads calibration back only
        /// while this is true.
        /// </summary>
        public bool pumpCalibrationWritten = false;

        /// <summary>
        /// These flags choose what ReadConfig, VerifyConfig and WriteConfig touch. rdwrFormulaData
        /// covers globals, program enables, load pumps, program data and, for reads, calibration;
        /// rdwrCalibration alone controls calibration writes. WriteConfig may switch the name and
        /// comment flags on itself, and they stay on after it returns.
        /// </summary>
        public bool rdwrSerialNoEnable = false;
        public bool rdwrPumpNameEnable = false;
        public bool rdwrProgramNamesEnable = false;
        public bool rdwrFormulaData = false;
        public bool rdwrCommentsEnable = false;
        public bool rdwrCommentsReplace = false;
        public bool rdwrCalibration = false;
        public bool rdwrUnitDescription = false;
        /// <summary>
        /// A single static watcher shared by all instances for scanning, connecting and
        /// disconnecting.
        /// </summary>
        private static Obvaza.Bluetooth.PeltaTec watcher = new Obvaza.Bluetooth.PeltaTec();

        #endregion

        #region Private_Attributes
        /// <summary>
        /// Runs CommsTask_DoWork off the calling thread. Initialise must wire it before any command
        /// is issued.
        /// </summary>
        private BackgroundWorker CommsTask = new BackgroundWorker();
        /// <summary>
        /// Static, so every instance sees the same link state. Connect sets it only after unlock
        /// and the first block reads also succeed.
        /// </summary>
        static bool connected = false;
        /// <summary>
        /// Set by ExecuteCommsCommand and cleared by each handler when it finishes. While it is
        /// true, further ExecuteCommsCommand calls are ignored rather than queued.
        /// </summary>
        public bool commandActive = false;

        /// <summary>
        /// The top-level command that CommsTask_DoWork dispatches on. The six erase and reset
        /// values all go through SendCommand, while READ, WRITE and READ_CYCLES also depend on
        /// taskSubFunction.
        /// </summary>
        public enum function
        {
            NONE,
            CONNECT,
            DISCONNECT,
            SCAN,
            SCAN_AND_CONNECT,
            READ,
            VERIFY,
            WRITE,
            READ_REPORTS,
            READ_LOGS,
            READ_FILTERED_LOGS,
            READ_CYCLES,
            PUMP_OP,
            ERASE_EEPROM,
            ERASE_CYCLES,
            ERASE_FORMULAS,
            ERASE_NAMES,
            RESET_WASH_COUNTERS,
            RESET_PUMP_COUNTERS,
        };

        /// <summary>
        /// READ honours UNIT_TIME, CONFIG, CALIBRATION, PROGRAM_ENABLES, WASH_STATS and COMMENTS.
        /// WRITE honours CONFIG, UNIT_TIME, PROGRAM_ENABLES, COMMENTS and APPEND_COMMENTS. The CYC_
        /// values select what ReadCycleInfo reads, and any other pairing does nothing.
        /// </summary>
        public enum subFunction
        {
            NONE,
            UNIT_TIME,
            CONFIG,
            CALIBRATION,
            COMMENTS,
            APPEND_COMMENTS,
            CYC_ALL,
            CYC_DOSE,
            CYC_CYCLES,
            CYC_TIMES,
            PROGRAM_ENABLES,
            WASH_STATS
        };
        public function taskFunction;
        public subFunction taskSubFunction;
        /// <summary>
        /// Always Global1.mUnitType plus one, so a unit type of 7 gives 8 pumps. Values above 5 add
        /// the second calibration and program packet, above 4 the second report page, and above 8
        /// the third.
        /// </summary>
        public int noOfPumps;
        #endregion

        #region Helper_Functions
        /// <summary>
        /// Keeps only the first failure: after "Reading Global2" is stored, later failing steps
        /// leave it unchanged. Any call with success true clears it, which is why ReadConfig and
        /// VerifyConfig start with a true call.
        /// </summary>
        public void setLastError(bool success, string error)
        {
            if (success)
            {
                LastError = "";
                return;
            }
            else
            {
                if (LastError == "")
                {
                    LastError = error;
                }
            }
        }
        /// <summary>
        /// This and the following helpers read the enable table of MainWindow.deviceData, not this
        /// instance's mProgEnable. A copy made by CopyPeltaTecData therefore answers with the main
        /// instance's enables.
        /// </summary>
        public bool isProgramUsed(int program)
        {
            return MainWindow.deviceData.mProgEnable._programInputStatus.GetIsProgramActiveBool(program);
        }

        public bool isProgramTrigger(int program, int triggerPump)
        {
            return MainWindow.deviceData.mProgEnable._programInputStatus.GetIsActiveBool(program, triggerPump);
        }

        public void useProgram(int program, int triggerPump)
        {
            MainWindow.deviceData.mProgEnable._programInputStatus.SetIsActiveBool(program, triggerPump);
        }
        public void clearProgram(int program, int triggerPump)
        {
            MainWindow.deviceData.mProgEnable._programInputStatus.ResetIsActiveBool(program, triggerPump);
        }
        /// <summary>
        /// Takes a zero-based pump index straight into the calibration array, so an index outside
        /// the array throws.
        /// </summary>
        public PCal GetPumpCalibration(int pump)
        {
            return mPumpCalibration.mPump[pump];
        }

        /// <summary>
        /// Returns mPumpCalVol. ReadLogsFilteredAsync treats any nonzero value as a calibrated pump
        /// when it splits sums into hours, minutes and seconds.
        /// </summary>
        public int GetPumpFlowrate(int pump)
        {
            return mPumpCalibration.mPump[pump].mPumpCalVol;
        }

        public PumpConfig GetProgramData(int program, int trigger, int pump)
        {
            return mProgramData[program, trigger].mPump[pump];
        }
        public bool IsProgramEnabled(int program)
        {
            return MainWindow.deviceData.mProgEnable._programInputStatus.GetIsProgramActiveBool(program);
        }
        public bool isConnected()
        {
            return connected;
        }
        
        /// <summary>
        /// Call once before any command. It wires the worker and calls ResetData, which fills the
        /// name and program arrays that are left with null entries after construction.
        /// </summary>
        public void Initialise()
        {
            CommsTask.WorkerReportsProgress = true;
            CommsTask.WorkerSupportsCancellation = true;
            CommsTask.DoWork += new DoWorkEventHandler(CommsTask_DoWork);

            ResetData(false);
        }
        /// <summary>
        /// Rebuilds every block with defaults while keeping the language, relay mode and unit type
        /// of the current Global1. Passing true forces the Level relay mode. The shift-cycle arrays
        /// are allocated with null entries here and stay that way until ReadLogsFilteredAsync fills
        /// them.
        /// </summary>
        public void ResetData(bool LevelMode)
        {
            // Copies the current settings through a byte round trip before mGlobal1 is replaced,
            // so the three kept fields can be read back from the copy.
            Global1 g1 = new Global1();
            g1.FromByteArray(mGlobal1.ToByteArray());

            mGlobal1 = new Global1();
            mGlobal1.mLang = g1.mLang;
            mGlobal1.mRelayMode = g1.mRelayMode;
            mGlobal1.mUnitType = g1.mUnitType;
            // Fixed factory defaults for timing, view mode, access codes and reset delay. These
            // are applied on every reset regardless of the kept fields.
            mGlobal1.mSignalTime = 1;
            mGlobal1.mPrmPStopEnbl = 3; 
            mGlobal1.mViewMode = 1;
            mGlobal1.mAccessCode1 = 1111;
            mGlobal1.mAccessCode2 = 2222;
            mGlobal1.mAccessCode3 = 3333;
            mGlobal1.mResetDelay = 20;

            if(LevelMode)
            {
                mGlobal1.mRelayMode = DravoRia.RelayMode.Level;
            }

            mGlobal2 = new Global2();
            mProgName = new ProgName[MAX_PROGRAMS];
            mPumpName = new PumpName[MAX_PUMPS];
            mUnitName = new UnitName();
            mCustomerName = new CustomerName();
            mCustomerName2 = new CustomerName();
            mProgramData = new ProgramData[MAX_PROGRAMS, MAX_TRIGGERS];

            mPumpCalibration = new PumpCal();
            mCyclicDose = new CyclicDose();
            mCycle = new Cycles();
            mCycleTime = new CycleTime();
            mReport = new Report();
            mPumpOps = new PumpOps();
            mWashStats = new WashStats();
            mComment = new Comment();
            mProgEnable = new ProgEnable();
            mAutoFS = new AutoFS(); mAutoFS.mAutofs_accept_time = 1; mAutoFS.mAutofs_time = 20;
            mResetToFS = new ResetToFS(); mResetToFS.mFormulaSelectType = 0; mResetToFS.mProgramToResetTo = 1;
            mUnitTime = new UnitTime();
            mOPSLog = new OPSLog();

            mCycleTimes.Clear();
            mCyclicDoses.Clear();
            mCycles.Clear();
            mLogData.Clear();
            mCommentList.Clear();

            // Uses an all-zero placeholder serial until a real one is read or restored.
            mUnitSerialNo = new SerialNumber("00000000");
            mLoadPumps.mMasterLoadPump = mGlobal1.mUnitType;
            // Every program's load-pump trigger starts at the unit type value, the same as the
            // master value.
            for (int i = 0; i < MAX_PROGRAMS; i++)
            {
                mLoadPumps.mProgramLoadPump[i] = mGlobal1.mUnitType;
            }
            mPumpCycles = new PumpCycles[MAX_PROGRAMS+1, MAX_PUMPS];
            mPumpCyclesShift2 = new PumpCycles[MAX_PROGRAMS + 1, MAX_PUMPS];
            mPumpCyclesShift3 = new PumpCycles[MAX_PROGRAMS + 1, MAX_PUMPS];
            // Each trigger's mTrigID equals its index, and its pulse count defaults to 1.
            for (byte i = 0; i < MAX_PROGRAMS; i++)
            {
                mProgName[i] = new ProgName() { mProgramName = "" };
                for (byte trig = 0; trig < MAX_TRIGGERS; trig++)
                {
                    mProgramData[i, trig] = new ProgramData() { mTrigID = trig, mPulseCount = 1 };
                    // In Level mode every pump's run time and volume start at zero. Otherwise they
                    // keep the ProgramData constructor's values.
                    if(mGlobal1.mRelayMode == DravoRia.RelayMode.Level)
                    {
                        for (byte pump = 0; pump < MAX_PUMPS; pump++)
                        {
                            mProgramData[i, trig].mPump[pump].mRunSeconds = 0;
                            mProgramData[i, trig].mPump[pump].mRunMinutes = 0;
                            mProgramData[i, trig].mPump[pump].mVolume = 0;
                        }
                    }
                }
            }

            for (byte pump = 0; pump < MAX_PUMPS; pump++)
            {
                mPumpName[pump] = new PumpName() { mPumpName = "" };
            }
            for(byte prog=0;prog<MAX_PROGRAMS+1;prog++)
            {
                for (byte p=0;p<MAX_PUMPS;p++)
                {
                    mPumpCycles[prog, p] = new PumpCycles();
                }
            }
        }

        /// <summary>
        /// Clears program data in place rather than replacing the objects, so the array entries
        /// must already exist. Level mode gives pulse count 0 and 0 run seconds; other modes give
        /// pulse count 1 and 45 run seconds. ReadConfig calls this before reading, so triggers it
        /// does not read keep these values.
        /// </summary>
        void ClearProgramData()
        {
            for (byte i = 0; i < MAX_PROGRAMS; i++)
            {
                for (byte trig = 0; trig < MAX_TRIGGERS; trig++)
                {
                    mProgramData[i, trig].mPulseCount = (byte)((mGlobal1.mRelayMode == DravoRia.RelayMode.Level) ? 0 : 1);
                    mProgramData[i, trig].mTrigID = trig;
                    for (byte pump = 0; pump < MAX_PUMPS; pump++)
                    {
                        mProgramData[i, trig].mPump[pump].mEnabled = 0;
                        mProgramData[i, trig].mPump[pump].mRunSeconds = (byte)((mGlobal1.mRelayMode != DravoRia.RelayMode.Level) ? 45 : 0);
                        mProgramData[i, trig].mPump[pump].mRunMinutes = 0;
                        mProgramData[i, trig].mPump[pump].mVolume = 0;
                        mProgramData[i, trig].mPump[pump].mDelaySeconds = 0;
                        mProgramData[i, trig].mPump[pump].mDelayMinutes = 0;
                    }
                }
            }
            ClearProgramNames();
        }
        /// <summary>
        /// Blanks both the string and byte form of each name and re-stamps mProgram with the array
        /// index.
        /// </summary>
        void ClearProgramNames()
        {
            for (int i = 0; i < MAX_PROGRAMS; i++)
            {
                mProgName[i].mProgramName = "";
                mProgName[i].mName[0] = 0;
                mProgName[i].mProgram = (byte)i;
            }
        }

        /// <summary>
        /// Serializes the whole image to a base64 string, with blocks in a fixed order that
        /// RestoreSystemData must mirror exactly. It returns an empty string if any block throws.
        /// </summary>
        public string SaveSystemData()
        {
            // These static flags are set for the whole serialization. They are cleared on both the
            // success path and the exception path so later device reads and writes see them false.
            ProgramData.mSaveRestore = true;
            PumpCal.mSaveRestore = true;
            try
            {
                MemoryStream m = new MemoryStream();
                UInt32 noOfMessages = 0;

                using (BinaryWriter writer = new BinaryWriter(m))
                {
                    // Writes a length-prefixed header string and then the format version. Version
                    // 2 adds the trailing load-pump block.
                    string header = "PeltaTec Version";
                    UInt32 version = 2;
                    writer.Write(header);
                    writer.Write(version);
                    writer.Write(mGlobal1.ToByteArray());

                    writer.Write(mGlobal2.ToByteArray());

                    for (int i = 0; i < MAX_PROGRAMS; i++)
                    {
                        writer.Write(mProgName[i].ToByteArray());
                    }
                    for (int i = 0; i < MAX_PUMPS; i++)
                    {
                        writer.Write(mPumpName[i].ToByteArray());
                    }
                    writer.Write(mUnitName.ToByteArray());
                    writer.Write(mCustomerName.ToByteArray());
                    writer.Write(mCustomerName2.ToByteArray());
                    writer.Write(mUnitDesc.ToByteArray());
                    for (int prog = 0; prog < MAX_PROGRAMS; prog++)
                    {
                        for (int trig = 0; trig < MAX_TRIGGERS; trig++)
                        {
                            writer.Write(mProgramData[prog, trig].ToByteArray());
                        }
                    }
                    writer.Write(mPumpOps.ToByteArray());
                    writer.Write(mWashStats.ToByteArray());
                    writer.Write(mProgEnable.ToByteArray());
                    for (int pump = 0; pump < MAX_PUMPS; pump++)
                    {
                        writer.Write(mPumpCalibration.mPump[pump].ToByteArray());
                    }
                    writer.Write(mAutoFS.ToByteArray());
                    writer.Write(mResetToFS.ToByteArray());
                    writer.Write(mUnitTime.ToByteArray());
                    // Uses <= so the extra totals row at index MAX_PROGRAMS is saved too, giving
                    // 21 rows of 10 entries.
                    for (int prog = 0; prog <= MAX_PROGRAMS; prog++)
                    {
                        for (int pump = 0; pump < MAX_PUMPS; pump++)
                        {
                            writer.Write(mPumpCycles[prog, pump].ToByteArray());
                        }
                    }
                    // The last acknowledgement is always written, created empty if no message has
                    // been acknowledged yet, so the restore layout keeps a fixed size.
                    if (Message.LastAckMsg == null) Message.LastAckMsg = new Ack();
                    writer.Write(Message.LastAckMsg.ToByteArray());
                    // The comment block is the only variable-length part, so its count is written
                    // first and the reader can consume exactly that many fixed-size packets.
                    noOfMessages = (UInt32)mCommentList.Count();
                    writer.Write(noOfMessages);
                    for(int i=0;i<noOfMessages;i++)
                    {
                        Comment c = mCommentList[i];
                        writer.Write(c.ToByteArray());
                    }
                    writer.Write(mLoadPumps.ToByteArray());
                    // The flags must be cleared here because the return inside the using block
                    // leaves before the code after the try.
                    ProgramData.mSaveRestore = false;
                    PumpCal.mSaveRestore = false;

                    return Convert.ToBase64String(m.ToArray());
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                ProgramData.mSaveRestore = false;
                PumpCal.mSaveRestore = false;
            }
            return "";
        }

        /// <summary>
        /// Reads blocks in the order SaveSystemData writes them. Each block's length is taken from
        /// the current object's ToByteArray size, so the block sizes must match those used when
        /// saving. A throw returns false but leaves the blocks read before the failure already
        /// overwritten.
        /// </summary>
        public bool RestoreSystemData(byte[] data)
        {
            ProgramData.mSaveRestore = true;
            PumpCal.mSaveRestore = true;
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                try
                {
                    // The header is read but not checked. Only the version is used later, to
                    // decide whether a load-pump block follows.
                    string header = reader.ReadString();
                    UInt32 version = reader.ReadUInt32();
                    mGlobal1.FromByteArray(reader.ReadBytes(mGlobal1.ToByteArray().Length));
                    // Derived the same way as after a live Global1 read, so later pump loops see
                    // the restored unit's size.
                    noOfPumps = mGlobal1.mUnitType + 1;
                    mUnitSerialNo = new SerialNumber(mGlobal1.mSerialNum.ToString());

                    mGlobal2.FromByteArray(reader.ReadBytes(mGlobal2.ToByteArray().Length));

                    for (int i = 0; i < MAX_PROGRAMS; i++)
                    {
                        mProgName[i].FromByteArray(reader.ReadBytes(mProgName[i].ToByteArray().Length));
                    }
                    for (int i = 0; i < MAX_PUMPS; i++)
                    {
                        mPumpName[i].FromByteArray(reader.ReadBytes(mPumpName[i].ToByteArray().Length));
                    }
                    mUnitName.FromByteArray(reader.ReadBytes(mUnitName.ToByteArray().Length));
                    mCustomerName.FromByteArray(reader.ReadBytes(mCustomerName.ToByteArray().Length));
                    mCustomerName2.FromByteArray(reader.ReadBytes(mCustomerName2.ToByteArray().Length));
                    mUnitDesc.FromByteArray(reader.ReadBytes(mUnitDesc.ToByteArray().Length));
                    for (int prog = 0; prog < MAX_PROGRAMS; prog++)
                    {
                        for (int trig = 0; trig < MAX_TRIGGERS; trig++)
                        {
                            mProgramData[prog, trig].FromByteArray(reader.ReadBytes(mProgramData[prog, trig].ToByteArray().Length));
                        }
                    }
                    mPumpOps.FromByteArray(reader.ReadBytes(mPumpOps.ToByteArray().Length));
                    mWashStats.FromByteArray(reader.ReadBytes(mWashStats.ToByteArray().Length));
                    mProgEnable.FromByteArray(reader.ReadBytes(mProgEnable.ToByteArray().Length));
                    for (int i = 0; i < MAX_PUMPS; i++)
                    {
                        mPumpCalibration.mPump[i].FromByteArray(reader.ReadBytes(mPumpCalibration.mPump[i].ToByteArray().Length));
                    }
                    mAutoFS.FromByteArray(reader.ReadBytes(mAutoFS.ToByteArray().Length));
                    mResetToFS.FromByteArray(reader.ReadBytes(mResetToFS.ToByteArray().Length));
                    // A fresh UnitTime is created before reading, so nothing from the previous
                    // object survives if its ToByteArray size depends on its state.
                    mUnitTime = new UnitTime();
                    mUnitTime.FromByteArray(reader.ReadBytes(mUnitTime.ToByteArray().Length));
                    for (int prog = 0; prog <=MAX_PROGRAMS; prog++)
                    {
                        for (int pump = 0; pump < MAX_PUMPS; pump++)
                        {
                            mPumpCycles[prog, pump].FromByteArray(reader.ReadBytes(mPumpCycles[prog, pump].ToByteArray().Length));
                        }
                    }

                    Message.LastAckMsg = new Ack();
                    Message.LastAckMsg.FromByteArray(reader.ReadBytes(Message.LastAckMsg.ToByteArray().Length));
                    // An empty comment list is represented by a count of 0, which leaves
                    // mCommentList empty. mComment ends up holding the last comment read.
                    UInt32 noOfComments = reader.ReadUInt32();
                    mCommentList.Clear();
                    for(int i=0;i<noOfComments;i++)
                    {
                        mComment = new Comment();
                        mComment.FromByteArray(reader.ReadBytes(Comment.PacketSize));
                        mCommentList.Add(mComment);
                    }
                    // Version 1 data ends after the comments, so mLoadPumps keeps its current
                    // values in that case.
                    if(version>=2)
                    {
                        mLoadPumps.FromByteArray(reader.ReadBytes(mLoadPumps.ToByteArray().Length));
                    }
                }
                catch (Exception)
                {
                    ProgramData.mSaveRestore = false;
                    PumpCal.mSaveRestore = false;
                    return false;
                }
            }
            ProgramData.mSaveRestore = false;
            PumpCal.mSaveRestore = false;
            return true;
        }

        #endregion

        #region Exported_Methods_Scan_Connect
        /// <summary>
        /// Starts a scan without checking or setting commandActive, so it must not be called while
        /// the worker is busy. Scan clears commandActive when it completes.
        /// </summary>
        public void ScanForDevices()
        {
            taskFunction = function.SCAN;
            CommsTask.RunWorkerAsync();
        }
        /// <summary>
        /// Records the command and starts the worker only when no command is active. RunWorkerAsync
        /// would throw on a busy worker, and the commandActive check prevents that for commands
        /// issued this way.
        /// </summary>
        public void ExecuteCommsCommand(function mainFunction, subFunction detail = subFunction.NONE)
        {
            if (commandActive == false)
            {
                commandActive = true;
                taskFunction = mainFunction;
                taskSubFunction = detail;
                CommsTask.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Each handler is async void, so this method returns at the handler's first await and the
        /// worker finishes early. The handler then completes later and raises CommandFinished
        /// itself.
        /// </summary>
        void CommsTask_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                switch (taskFunction)
                {
                    case function.SCAN:
                        Scan();
                        break;
                    case function.SCAN_AND_CONNECT:
                        ScanAndConnect();
                        break;
                    case function.CONNECT:
                        Connect();
                        break;
                    // Each subFunction check is independent, and at most one matches, so a READ
                    // with an unlisted subFunction runs nothing and never raises CommandFinished.
                    case function.READ:
                        if (taskSubFunction == subFunction.CONFIG)
                        {
                            ReadConfig();
                        }
                        if (taskSubFunction == subFunction.CALIBRATION)
                        {
                            ReadCalibration();
                        }
                        if (taskSubFunction == subFunction.UNIT_TIME)
                        {
                            updateTime(false);
                        }
                        if (taskSubFunction == subFunction.PROGRAM_ENABLES)
                        {
                            updateProgramEnables(false);
                        }
                        if (taskSubFunction == subFunction.WASH_STATS)
                        {
                            readWashStats();
                        }
                        if (taskSubFunction == subFunction.COMMENTS)
                        {
                            readComments();
                        }
                        break;
                    case function.VERIFY:
                        VerifyConfig();
                        break;
                    case function.READ_REPORTS:
                        ReadReports();
                        break;
                    case function.READ_CYCLES:
                        ReadCycleInfo(taskSubFunction);
                        break;
                    case function.READ_LOGS:
                        ReadLogs();
                        break;
                    case function.READ_FILTERED_LOGS:
                        // The shift filter supplies the range, the number of shifts and the
                        // per-shift start and end arrays.
                        ReadLogsFilteredAsync(shifts.startDate, shifts.endDate, shifts.noOfShifts, shifts.start, shifts.end);
                        break;
                    case function.WRITE:
                        if (taskSubFunction == subFunction.CONFIG)
                        {
                            WriteConfig();
                        }
                        if (taskSubFunction == subFunction.UNIT_TIME)
                        {
                            updateTime(true);
                        }
                        if (taskSubFunction == subFunction.PROGRAM_ENABLES)
                        {
                            updateProgramEnables(true);
                        }
                        if (taskSubFunction == subFunction.COMMENTS)
                        {
                            writeComments(true);
                        }
                        if (taskSubFunction == subFunction.APPEND_COMMENTS)
                        {
                            writeComments(false);
                        }
                        break;
                    case function.DISCONNECT:
                        Disconnect();
                        break;
                    case function.PUMP_OP:
                        DoPumpOp();
                        break;
                    // All six erase and reset commands share one dispatcher that maps taskFunction
                    // to the matching unit function.
                    case function.ERASE_EEPROM:
                    case function.ERASE_CYCLES:
                    case function.ERASE_FORMULAS:
                    case function.ERASE_NAMES:
                    case function.RESET_WASH_COUNTERS:
                    case function.RESET_PUMP_COUNTERS:
                        SendCommand(taskFunction);
                        break;
                    default:
                        break;
                }
            }
            catch
            {
                // On an exception raised before a handler's first await, this reports failure and
                // frees the command slot.
                CommandFinished(this, false);
                commandActive = false;
            }
        }

        /// <summary>
        /// Sends the pump number, command, run time and speed that the caller stored in mPumpOps
        /// before issuing PUMP_OP.
        /// </summary>
        async void DoPumpOp()
        {
            bool success = false;
            success = await mPumpOps.WriteAsync(mPumpOps.mPumpNumber,
                                                mPumpOps.mCommand,
                                                mPumpOps.mRunTime,
                                                mPumpOps.mSpeed); 
            CommandFinished(this, success);
            commandActive = false;
        }

        /// <summary>
        /// Creates a fresh UnitFunctions for each command, and any unlisted value reports failure.
        /// ERASE_CYCLES passes 0 to the cycle erase.
        /// </summary>
        async void SendCommand(function cmd)
        {
            UnitFunctions functions = new UnitFunctions();
            bool success = false;
            switch (cmd)
            {
                case function.ERASE_EEPROM:
                    success = await functions.EraseEepromAsync();
                    break;
                case function.ERASE_CYCLES:
                    success = await functions.EraseCycleAsync(0);
                    break;
                case function.ERASE_FORMULAS:
                    success = await functions.EraseFormulaAsync();
                    break;
                case function.ERASE_NAMES:
                    success = await functions.EraseNamesAsync();
                    break;
                case function.RESET_WASH_COUNTERS:
                    success = await functions.ResetWashCountersAsync();
                    break;
                case function.RESET_PUMP_COUNTERS:
                    success = await functions.ResetPumpCountersAsync();
                    break;
                default:
                    break;
            }
            CommandFinished(this, success);
            commandActive = false;
        }

        /// <summary>
        /// Comment 0 reports how many entries are in use. The loop then reads entries 2 to that
        /// count, so a count of 3 reads 0, 2 and 3 and yields three list entries. Once a read
        /// fails, &amp;= still issues the remaining reads but nothing further is added.
        /// </summary>
        async void readComments()
        {
            mCommentList.Clear();
            Comment firstComment = new Comment();
            bool success = await firstComment.ReadAsync(0);
            if (success)
            {
                byte noComments = firstComment.mNoOfEntriesUsed;
                mCommentList.Add(firstComment);
                for (byte i = 2; i <= noComments; i++)
                {
                    Comment comment = new Comment();
                    success &= await comment.ReadAsync(i);
                    if (success)
                    {
                        mCommentList.Add(comment);
                    }
                }
            }
            // A NACK on the last message is treated as the normal end of the comment area, so the
            // read still reports success.
            if (Message.LastMessageNacked)
            {
                success = true;
            }
            CommandFinished(this, success);
            commandActive = false;
        }

        /// <summary>
        /// When erase is true, names are erased first and the list replaces what was on the unit.
        /// Otherwise the list is written without erasing.
        /// </summary>
        async void writeComments(bool erase)
        {
            bool success = true;
            if (erase)
            {
                UnitFunctions functions = new UnitFunctions();
                success &= await functions.EraseNamesAsync();
            }
            // Because of &=, every remaining comment is still sent after a failed write, and the
            // overall result stays false.
            foreach (Comment comment in mCommentList)
            {
                success &= await comment.WriteAsync(comment.mComment);  // just the comment without the 2 trailing bytes
            }
            CommandFinished(this, success);
            commandActive = false;
        }

        async void readWashStats()
        {
            bool success = await mWashStats.ReadAsync();
            CommandFinished(this, success);
            commandActive = false;
        }

        /// <summary>
        /// A single packet read or write of the program enable table, depending on the flag.
        /// </summary>
        async void updateProgramEnables(bool write)
        {
            bool success;
            if (!write)
            {
                success = await mProgEnable.ReadAsync();
            }
            else
            {
                success = await mProgEnable.WriteAsync();
            }
            CommandFinished(this, success);
            commandActive = false;
        }

        /// <summary>
        /// Reading fetches the unit clock into mUnitTime, and writing calls SetTimeAsync on the
        /// same object.
        /// </summary>
        async void updateTime(bool write)
        {
            bool success;
            if (!write)
            {
                success = await mUnitTime.ReadAsync();
            }
            else
            {
                success = await mUnitTime.SetTimeAsync();
            }
            CommandFinished(this, success);
            commandActive = false;
        }

        /// <summary>
        /// Reads each selected category by walking the unit's memory until a read fails. CYC_ALL
        /// runs all three in turn. A failure not caused by a NACK leaves success false, so the
        /// later categories clear their lists but read nothing.
        /// </summary>
        async void ReadCycleInfo(subFunction opt)
        {
            bool success = true;
            byte location = 0;
            DateTime start = DateTime.Now;
            if (opt == subFunction.CYC_ALL || opt == subFunction.CYC_CYCLES)
            {
                location = 0;
                mCycles.Clear();
                while (success)
                {
                    mCycle = new Cycles();
                    success = await mCycle.ReadAsync(location);
                    if (success)
                    {
                        mCycles.Add(mCycle);
                    }
                    // The next location follows the entry just returned, so a reply at location 5
                    // makes the next request 6. The byte cast wraps 255 to 0.
                    location = (byte)(mCycle.mMemLocation + 1);
                }
                // A NACK marks the end of the stored entries, so it is turned back into success
                // and the next category can run.
                if (Message.LastMessageNacked)
                {
                    success = true;
                }
            }
            if (opt == subFunction.CYC_ALL || opt == subFunction.CYC_DOSE)
            {
                location = 0;
                mCyclicDoses.Clear();
                while (success)
                {
                    mCyclicDose = new CyclicDose();
                    success = await mCyclicDose.ReadAsync(location);
                    if (success)
                    {
                        mCyclicDoses.Add(mCyclicDose);
                    }
                    location = (byte)(mCyclicDose.mMemLocation + 1);
                }
                if (Message.LastMessageNacked)
                {
                    success = true;
                }
            }
            if (opt == subFunction.CYC_ALL || opt == subFunction.CYC_TIMES)
            {
                location = 0;
                mCycleTimes.Clear();
                while (success)
                {
                    mCycleTime = new CycleTime();
                    success = await mCycleTime.ReadAsync(location);
                    if (success)
                    {
                        mCycleTimes.Add(mCycleTime);
                    }
                    location = (byte)(mCycleTime.mMemLocation + 1);
                }
                if (Message.LastMessageNacked)
                {
                    success = true;
                }
            }
            DateTime end = DateTime.Now;
            CommandFinished(this, success);
            commandActive = false;
            Console.WriteLine((end - start).TotalMilliseconds.ToString());
        }
        /// <summary>
        /// Loads the context that reports and logs need: Global1, program enables, calibration,
        /// then names for used programs and for each fitted pump. It clears the save-restore flags
        /// first so blocks use their live format. Any exception returns false.
        /// </summary>
        async Task<bool> ReadReportConfigDataAsync()
        {
            PumpCal.mSaveRestore = false;
            ProgramData.mSaveRestore = false;
            bool success = false;
            try
            {
                StatusStringChange(MainWindow.dict["ReadingPumpCalibration"].ToString());
                success = await mGlobal1.ReadAsync();
                setLastError(success, MainWindow.dict["ReadingGlobalConfig"].ToString());
                if (success)
                {
                    // noOfPumps is updated only on a good read, so a failure keeps the previous
                    // unit size.
                    noOfPumps = mGlobal1.mUnitType + 1;
                }
                success &= await mProgEnable.ReadAsync();
                setLastError(success, MainWindow.dict["ReadingActiveProgram"].ToString());

                success &= await mPumpCalibration.ReadAsync();
                setLastError(success, MainWindow.dict["ReadingPumpCalibration"].ToString() + " (1-5)");
                // The second calibration packet covers pumps 6 to 10 and is requested only when
                // more than five pumps are fitted.
                if ((success) && (noOfPumps > 5))
                {
                    success &= await mPumpCalibration.ReadAsync(false); 
                    setLastError(success, MainWindow.dict["ReadingPumpCalibration"].ToString() + " (6-10)");
                }
                if (success)
                {
                    StatusStringChange(MainWindow.dict["ReadingProgramNames"].ToString());
                    // Names are fetched only for programs the shared enable table marks as used.
                    for (byte i = 0; i < MAX_PROGRAMS; i++)
                    {
                        if (isProgramUsed(i))
                        {
                            if (success)
                            {
                                success &= await mProgName[i].ReadAsync(i);
                            }
                            setLastError(success, MainWindow.dict["ReadingProgramNames"].ToString());
                        }
                    }
                }
                if (success)
                {
                    StatusStringChange(MainWindow.dict["ReadingPumpNames"].ToString());
                    for (byte i = 0; i < noOfPumps; i++)
                    {
                        if ( success)
                        {
                            success &= await mPumpName[i].ReadAsync(i);
                        }
                        setLastError(success, MainWindow.dict["ReadingPumpNames"].ToString() + " " + (i + 1).ToString());
                    }
                }
            }
            catch
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Reads the unit's reports for 21 rows, where row 20 fills the totals row. Each report
        /// page carries up to four pumps: page 0 gives pumps 0 to 3, page 1 pumps 4 to 7, and page
        /// 2 pumps 8 and 9. A 10-pump unit therefore needs three reads per row.
        /// </summary>
        async void ReadReports()
        {
            bool success = await ReadReportConfigDataAsync();
            for (byte i = 0; i < MAX_PROGRAMS + 1; i++)
            {
                if (success)
                {
                    StatusStringChange(MainWindow.dict["ReadingReportDataProgram"].ToString() + " " + (i + 1).ToString());
                }
                // Every row is reset first, so pumps the unit does not report, or rows whose read
                // failed, hold empty counts.
                for (byte p = 0; p < MAX_PUMPS; p++)
                {
                    mPumpCycles[i, p] = new PumpCycles();
                }
                // With &=, later pages and rows are still requested after a failure, but their
                // data is no longer copied because success stays false.
                success &= await mReport.ReadAsync(i, 0);
                if (success)
                {
                    for (byte p = 0; p < 4; p++)
                    {
                        mPumpCycles[i, p] = mReport.mPump[p];
                    }
                }
                if (noOfPumps > 4)
                {
                    success &= await mReport.ReadAsync(i, 1);
                    if (success)
                    {
                        for (byte p = 0; p < 4; p++)
                        {
                            mPumpCycles[i, p + 4] = mReport.mPump[p];
                        }
                    }
                }
                if (noOfPumps > 8)
                {
                    success &= await mReport.ReadAsync(i, 2); 
                    if (success)
                    {
                        for (byte p = 0; p < 2; p++)
                        {
                            mPumpCycles[i, p + 8] = mReport.mPump[p];
                        }
                    }
                }
            }
            CommandFinished(this, success);
            commandActive = false;
        }

        /// <summary>
        /// Reads the operations log in batches. The first request passes 1 and follow-ups pass 0,
        /// and a batch of exactly 7 entries means more may follow. Batches of 7, 7 and 3 give 17
        /// entries over three reads.
        /// </summary>
        async void ReadLogs()
        {
            int totalLogs = 0;
            bool success = await ReadReportConfigDataAsync();
            StatusStringChange(MainWindow.dict["ReadingLogData"].ToString());
            success &= await mOPSLog.ReadAsync(1);  //first time
            if (success)
            {
                int noLogs = mOPSLog.NoOfLogMessages();
                totalLogs += noLogs;
                for (int i = 0; i < noLogs; i++)
                {
                    processLogMessage(mOPSLog.mLogEntry[i]);
                }
            }
            // Any batch with fewer than 7 entries, or a failed read, ends the loop.
            while (success && mOPSLog.NoOfLogMessages() == 7)
            {
                StatusStringChange(MainWindow.dict["ReadingLogRecord"].ToString() + " " + totalLogs.ToString());
                success = await mOPSLog.ReadAsync(0);
                if (success)
                {
                    int noLogs = mOPSLog.NoOfLogMessages();
                    totalLogs += noLogs;
                    for (int i = 0; i < noLogs; i++)
                    {
                        processLogMessage(mOPSLog.mLogEntry[i]);
                    }
                }
            }
            Console.WriteLine("Log Entries = " + mOPSLog.NoOfLogMessages().ToString());
            CommandFinished(this, success);
            commandActive = false;
        }

        /// <summary>
        /// Reads log batches until a date earlier than startDate appears or a batch is short. It
        /// keeps date records and the pump records that follow an in-range date. It then adds each
        /// nonzero dose to the shift arrays by time of day, sums programs into the totals row and
        /// converts the sums to hours, minutes and seconds.
        /// </summary>
        public async void ReadLogsFilteredAsync(DateTime startDate, DateTime endDate, int noOfShifts, uint[] start, uint[] end)
        {
            bool foundEnd = false;
            // All three shift arrays are rebuilt with zero counts, which also replaces the null
            // entries ResetData leaves in the shift 2 and 3 arrays.
            for(byte prog=0;prog<(MAX_PROGRAMS+1);prog++)
            {
                for (byte pump = 0; pump < MAX_PUMPS; pump++)
                {
                    mPumpCycles[prog, pump] = new PumpCycles() { mCycles = 0, mDosage = 0 };
                    mPumpCyclesShift2[prog, pump] = new PumpCycles() { mCycles = 0, mDosage = 0 };
                    mPumpCyclesShift3[prog, pump] = new PumpCycles() { mCycles = 0, mDosage = 0 };
                }
            }
            bool first = true;
            int noLogs = 0;
            int totalLogs = 0;
            uint time = 0;
            bool success = false;
            List<UInt32> records = new List<uint>();
            bool dateFound = false;
            // Placeholder date used until the first valid date record. dateFound, not this value,
            // decides whether pump records are kept.
            DateTime date = new DateTime(1900, 1, 1);
            // The loop continues only while reads succeed, no record older than startDate has been
            // seen, and the last batch was full at 7 entries.
            do
            {
                if (first)
                {
                    success = await ReadReportConfigDataAsync();
                }
                StatusStringChange(MainWindow.dict["ReadingLogRecord"].ToString() + " " + totalLogs.ToString());
                success &= await mOPSLog.ReadAsync((byte)(first ? 1 : 0));  //first time
                first = false;
                if (success)
                {
                    noLogs = mOPSLog.NoOfLogMessages();
                    totalLogs += noLogs;
                    for (int i = 0; i < noLogs; i++)
                    {
                        // The low two bits of every entry give its record type, and the remaining
                        // bits are laid out per type.
                        logTypes logType = (logTypes)(mOPSLog.mLogEntry[i]& 0x03);
                        if ( logType == logTypes.date_record)
                        {
                            try
                            {
                                // A date record holds the day in bits 2 to 6, the month in bits 7
                                // to 10, the year after 2000 in bits 11 to 16, and the time in
                                // four-second units from bit 17.
                                uint day = (mOPSLog.mLogEntry[i] >> 2) & 0x1F;
                                uint month = (mOPSLog.mLogEntry[i] >> 7) & 0x0F;
                                uint year = (mOPSLog.mLogEntry[i] >> 11) & 0x3F;
                                // time is in seconds. A field of 900 gives 3600, which prints as
                                // 1:0:0.
                                time = 4 * (mOPSLog.mLogEntry[i] >> 17);
                                string debug = "time " + (time / 3600).ToString() + ":" + ((((time) / 60) % 60)).ToString() + ":" + ((time) % 60).ToString();
                                // An impossible day or month makes the DateTime constructor throw,
                                // and the catch skips that record. time has already been updated,
                                // but date and dateFound keep their previous values.
                                date = new DateTime((int)year + 2000, (int)month, (int)day);
                                Console.WriteLine(debug + " Date " + day.ToString("D2") + "/" + month.ToString("D2") + "/" + year.ToString("D2"));
                                // The break leaves only the inner loop. foundEnd then stops the
                                // outer loop, so no later batch is fetched.
                                if(date < startDate) 
                                {
                                    foundEnd = true;
                                    break;
                                }
                                else
                                {
                                    records.Add(mOPSLog.mLogEntry[i]);
                                    dateFound = true;
                                }
                            }
                            catch
                            {

                            }
                        }
                        else
                        {
                            // A pump record holds the program in bits 2 to 6, the pump in bits 7
                            // to 10 and the dose from bit 11 upward.
                            byte prog = (byte)((mOPSLog.mLogEntry[i] >> 2) & 0x1F);
                            byte pump = (byte)((mOPSLog.mLogEntry[i] >> 7) & 0x0F);
                            UInt32 dose = mOPSLog.mLogEntry[i] >> 11;
                            // A pump record is kept only when the latest accepted date lies within
                            // the range. Because dateFound is set only alongside a stored date
                            // record, the records list always begins with a date record.
                            if (dateFound && (date >= startDate) && (date <= endDate))
                            {
                                records.Add(mOPSLog.mLogEntry[i]);
                                Console.WriteLine("Prog " + prog.ToString() + " Pump " + pump.ToString() + " Flow " + dose.ToString());
                            }
                            else
                            {
                                Console.WriteLine("-Prog " + prog.ToString() + " Pump " + pump.ToString() + " Flow " + dose.ToString());
                            }
                        }
                    }
                }
            } while (success && !foundEnd && noLogs == 7);
            if(success)
            {
                StatusStringChange(MainWindow.dict["ReadingLogComplete"].ToString());
            }
            else
            {
                StatusStringChange(MainWindow.dict["ReadingLogFailed"].ToString());
            }
            // In the second pass each date record updates time, so every later pump record is
            // counted against the time of the date record before it. Cycle and error records
            // change nothing.
            for (int i = 0; i < records.Count; i++)
            {
                logTypes logType = (logTypes)(records[i] & 0x03);
                UInt32 dose = 0;
                byte program = 0;
                byte pump = 0;
                switch(logType)
                {
                    case logTypes.pump_record:
                        program = (byte)((records[i] >> 2) & 0x1F);
                        pump = (byte)((records[i] >> 7) & 0x0F);
                        dose = records[i] >> 11;
                        Console.WriteLine("Rec " + i.ToString("D3") + "Prog " + program.ToString() + " Pump " + pump.ToString() + " Flow " + dose.ToString());
                        break;
                    case logTypes.cycles_record:
                        UInt16 cycles = (UInt16)((records[i] >> 2) & 0xFFFF);
                        byte programs = (byte)((records[i] >> 18) & 0x1F);
                        break;
                    case logTypes.date_record:
                        time = 4 * (records[i] >> 17);
                        break;
                    case logTypes.error_record:
                        break;
                }
                // Only pump records produce a nonzero dose, and zero-dose pump records are ignored
                // too.
                if (dose != 0)
                {
                    // With no shifts, every dose counts as shift 1. Otherwise start and end must
                    // have at least noOfShifts entries. For example, start[0] of 21600 and end[0]
                    // of 50400 count a record at time 36000, with both bounds inclusive.
                    if ((noOfShifts == 0) || ((noOfShifts >= 1) && (time >= start[0]) && time <= end[0]))
                    {
                        mPumpCycles[program, pump].mCycles += 1;
                        mPumpCycles[program, pump].mDosage += dose;
                        Console.WriteLine("Shift 1");
                    }
                    if (noOfShifts >= 2 && (time >= start[1]) && time <= end[1])
                    {
                        mPumpCyclesShift2[program, pump].mCycles += 1;
                        mPumpCyclesShift2[program, pump].mDosage += dose;
                        Console.WriteLine("Shift 2");
                    }
                    if (noOfShifts >= 3 && (time >= start[2]) && time <= end[2])
                    {
                        Console.WriteLine("Shift 3");
                        mPumpCyclesShift3[program, pump].mCycles += 1;
                        mPumpCyclesShift3[program, pump].mDosage += dose;
                    }
                }
            }

            // Row MAX_PROGRAMS is rebuilt here as the per-pump sum over programs 0 to 19 in each
            // shift array.
            for (byte prog = 0; prog < MAX_PROGRAMS; prog++)
            {
                for (byte pump = 0; pump < MAX_PUMPS; pump++)
                {
                    mPumpCycles[MAX_PROGRAMS, pump].mDosage += mPumpCycles[prog, pump].mDosage;
                    mPumpCycles[MAX_PROGRAMS, pump].mCycles += mPumpCycles[prog, pump].mCycles;
                    mPumpCyclesShift2[MAX_PROGRAMS, pump].mDosage += mPumpCyclesShift2[prog, pump].mDosage;
                    mPumpCyclesShift2[MAX_PROGRAMS, pump].mCycles += mPumpCyclesShift2[prog, pump].mCycles;
                    mPumpCyclesShift3[MAX_PROGRAMS, pump].mDosage += mPumpCyclesShift3[prog, pump].mDosage;
                    mPumpCyclesShift3[MAX_PROGRAMS, pump].mCycles += mPumpCyclesShift3[prog, pump].mCycles;
                }
            }
            // The laundry report reads a calibrated pump's sum (a volume) as PumpCycles.FromByteArray
            // packs it into mDosage, and an uncalibrated pump's sum (run seconds) as a time.
            foreach (PumpCycles[,] shift in new[] { mPumpCycles, mPumpCyclesShift2, mPumpCyclesShift3 })
            {
                for (int prog = 0; prog <= MAX_PROGRAMS; prog++)
                {
                    for (int pump = 0; pump < MAX_PUMPS; pump++)
                    {
                        PumpCycles entry = shift[prog, pump];
                        bool packed = GetPumpFlowrate(pump) != 0;
                        // For a calibrated pump, a sum of 70000 splits as bits to 1 hour, 17
                        // minutes and 112 seconds. For an uncalibrated pump, 3725 seconds becomes
                        // 1 hour, 2 minutes and 5 seconds.
                        entry.mHours = (ushort)(packed ? entry.mDosage >> 16 : entry.mDosage / 3600);
                        entry.mMins = (byte)(packed ? entry.mDosage >> 8 : (entry.mDosage / 60) % 60);
                        entry.mSecs = (byte)(packed ? entry.mDosage : entry.mDosage % 60);
                    }
                }
            }

            CommandFinished(this, success);
            commandActive = false;
        }

        /// <summary>
        /// Reads calibration into the static currentCalibration, not mPumpCalibration. Pumps 6 to
        /// 10 use the second packet, and the method fails without a link.
        /// </summary>
        async void ReadCalibration()
        {
            bool success = true;
            PumpCal.mSaveRestore = false;
            if (connected)
            {
                StatusStringChange(MainWindow.dict["ReadingPumpCalibration"].ToString());
                success &= await currentCalibration.ReadAsync();
                setLastError(success, "Reading Pump Cal 1-5");
                if (success && noOfPumps>5)
                {
                    success &= await currentCalibration.ReadAsync(false);
                    setLastError(success, "Reading Pump Cal 6-10");
                }
            }
            else
            {
                success = false;
            }
            CommandFinished(this, success);
            commandActive = false;
        }

        /// <summary>
        /// Unlocks the unit, then reads each enabled group in order: globals, calibration, load
        /// pumps and program data; program and customer names; pump names; then comments. Each step
        /// runs only while all earlier ones succeeded, and setLastError keeps the first failing
        /// step's text.
        /// </summary>
        async void ReadConfig()
        {
            bool success = true;
            DateTime start = DateTime.Now;

            PumpCal.mSaveRestore = false;
            ProgramData.mSaveRestore = false;
            setLastError(true, "No Errors");

            if (connected)
            {
                if (success)
                {
                    // Every read depends on the unlock. If it fails, all gated reads are skipped
                    // and the result is false.
                    success = await mGlobal1.UnlockAsync();
                }
                if (success && rdwrFormulaData)
                {
                    StatusStringChange(MainWindow.dict["ReadingGlobalConfig"].ToString());
                    success = await mGlobal1.ReadAsync();
                    if (success)
                    {
                        mUnitSerialNo = new SerialNumber(mGlobal1.mSerialNum.ToString());
                        noOfPumps = mGlobal1.mUnitType + 1;
                    }
                    setLastError(success, "Reading Global1");
                    if (success)
                    {
                        success = await mGlobal2.ReadAsync();
                        setLastError(success, "Reading Global2");
                    }
                    if (success)
                    {
                        success = await mAutoFS.ReadAsync();
                        setLastError(success, "Reading Auto FS");
                    }
                    if (success)
                    {
                        success = await mResetToFS.ReadAsync();
                        setLastError(success, "Reading Reset To FS");
                    }
                    if (success)
                    {
                        success = await mProgEnable.ReadAsync();
                        setLastError(success, "Reading Program Enable");
                    }
                    if (success)
                    {
                        StatusStringChange(MainWindow.dict["ReadingPumpCalibration"].ToString());
                        success = await mPumpCalibration.ReadAsync();
                        setLastError(success, "Reading Pump Cal 1-5");
                    }
                    if ((success) && (noOfPumps > 5))
                    {
                        success &= await mPumpCalibration.ReadAsync(false);
                        setLastError(success, "Reading Pump Cal 6-10");
                    }
                    // Load pumps are read in any non-standard relay mode, provided level-mode
                    // support is enabled.
                    if(!DravoRia.RelayMode.IsStandardMode(mGlobal1.mRelayMode) && success && hasLevelModeSupport)
                    {
                        success = await mLoadPumps.ReadAsync();
                        setLastError(success, "Reading Load Pumps");
                    }
                    if (success)
                    {
                        // Resetting first means triggers the enable table marks unused keep
                        // default values instead of stale data.
                        ClearProgramData();
                        StatusStringChange(MainWindow.dict["ReadingProgramData"].ToString());
                        for (byte prog = 0; prog < MAX_PROGRAMS; prog++)
                        {
                            if (isProgramUsed(prog))
                            {
                                string debugString = MainWindow.dict["ReadingProgramData"].ToString() + " " + (prog+1).ToString();
                                StatusStringChange(debugString);
                            }
                            for (byte trig = 0; trig < MAX_TRIGGERS; trig++)
                            {
                                if (isProgramTrigger(prog, trig))
                                {
                                    if (success)
                                    {
                                        // Program packets come in A/B pairs per program, so
                                        // program index 2 uses PKT_PROG1A plus 4 and PKT_PROG1B
                                        // plus 4. Only triggers marked active are read.
                                        success = await mProgramData[prog, trig].ReadAsync(PacketType.PKT_PROG1A + prog * 2, trig);
                                    }
                                    setLastError(success, "Reading Program " + (prog + 1).ToString() + " trigger " + (trig+1).ToString() + " Pumps 1 to 5");
                                    // In Level mode only the first packet is read, even on units
                                    // with more than five pumps.
                                    if (noOfPumps > 5 && mGlobal1.mRelayMode != DravoRia.RelayMode.Level)
                                    {
                                        if (success)
                                        {
                                            success = await mProgramData[prog, trig].ReadAsync(PacketType.PKT_PROG1B + prog * 2, trig);
                                        }
                                        setLastError(success, "Reading Program " + (prog + 1).ToString() + " trigger " + (trig+1).ToString() + " Pumps 6 to 10");
                                    }
                                }
                            }
                        }
                        StatusStringChange("");
                    }
                }
                // Customer names are read after program names and only when those reads succeeded.
                if (rdwrProgramNamesEnable)
                {
                    if(success) StatusStringChange(MainWindow.dict["ReadingProgramNames"].ToString());
                    for (byte p = 0; p < MAX_PROGRAMS; p++)
                    {
                        if (isProgramUsed(p))
                        {
                            if (success)
                            {
                                success = await mProgName[p].ReadAsync(p);
                            }
                            setLastError(success, "Reading Program Name " + (p + 1).ToString());
                        }
                    }
                    if (success)
                    {
                        success = await ReadCustomerNames();
                    }
                }
                if (rdwrPumpNameEnable)
                {
                    StatusStringChange(MainWindow.dict["ReadingPumpNames"].ToString());
                    for (byte p = 0; p < noOfPumps; p++)
                    {
                        if (success)
                        {
                            success = await mPumpName[p].ReadAsync(p);
                        }
                        setLastError(success, "Reading Pump Name " + (p + 1).ToString());
                    }
                }
                if (rdwrCommentsEnable)
                {
                    if (success)
                    {
                        StatusStringChange(MainWindow.dict["ReadingComments"].ToString());
                        mCommentList.Clear();
                        Comment firstComment = new Comment();
                        if (success)
                        {
                            success = await firstComment.ReadAsync(0);
                        }
                        if (success)
                        {
                            byte noComments = firstComment.mNoOfEntriesUsed;
                            mCommentList.Add(firstComment);
                            for (byte i = 2; (i <= noComments); i++)  // comments 2 to noOfComments
                            {
                                Comment comment = new Comment();
                                success &= await comment.ReadAsync(i);
                                if (success)
                                {
                                    mCommentList.Add(comment);
                                }
                                comment = null;
                            }
                        }
                        // A NACK on the last request is treated as the end of the comments, not an
                        // error.
                        if (Message.LastMessageNacked)
                        {
                            success = true;
                        }
                        setLastError(success, "Reading Comments");
                    }
                }
            }
            else
            {
                success = false;
            }
            TimeSpan elapsedTime = DateTime.Now - start;
            Console.WriteLine("Execute Time = " + elapsedTime.TotalMilliseconds.ToString());
            CommandFinished(this, success);
            commandActive = false;
        }

        async Task<bool> ReadCustomerNames()
        {
            bool success = true;
            if (success)
            {
                success &= await mCustomerName.ReadAsync();
                setLastError(success, "Reading Customer Name ");
            }
            if (success)
            {
                success &= await mCustomerName2.ReadAsync(false);
                setLastError(success, "Reading Customer Name 2");
            }
            return success;
        }

        async Task<bool> WriteCustomerNames()
        {
            bool success = true;
            if (success)
            {
                success &= await mCustomerName.WriteAsync(true);
                setLastError(success, "Writing Customer Name Line 1");
            }
            if (success)
            {
                success &= await mCustomerName2.WriteAsync(false);
                setLastError(success, "Writing Customer Name Line 2");
            }
            return success;
        }

        /// <summary>
        /// Repeats ReadConfig's reads under Message.VerifyMode so the unit's data is read back
        /// after a write. Calibration is included only if the last WriteConfig sent it. Comments
        /// are never read here, and customer names are read under rdwrSerialNoEnable.
        /// </summary>
        async void VerifyConfig()
        {
            bool success = true;
            DateTime start = DateTime.Now;
            PumpCal.mSaveRestore = false;
            ProgramData.mSaveRestore = false;
            setLastError(true, "No Errors");

            if (connected)
            {
                if (success)
                {
                    success = await mGlobal1.UnlockAsync();
                }
                // VerifyMode is set before the reads and cleared before CommandFinished, so the
                // reads here run with it on.
                Message.VerifyMode = true;
                if (rdwrFormulaData)
                {
                    StatusStringChange(MainWindow.dict["VerifyGlobalConfig"].ToString());
                    success = await mGlobal1.ReadAsync();
                    setLastError(success, "Reading Global1");
                    if (success)
                    {
                        mUnitSerialNo = new SerialNumber(mGlobal1.mSerialNum.ToString());
                        noOfPumps = mGlobal1.mUnitType + 1;
                    }
                    if (success)
                    {
                        success = await mGlobal2.ReadAsync();
                        setLastError(success, "Reading Global2");
                    }
                    if (success)
                    {
                        success = await mAutoFS.ReadAsync();
                        setLastError(success, "Reading Auto FS");
                    }
                    if (success)
                    {
                        success = await mResetToFS.ReadAsync();
                        setLastError(success, "Reading Reset To FS");
                    }
                    if (success && pumpCalibrationWritten)
                    {
                        StatusStringChange(MainWindow.dict["VerifyPumpCalibration"].ToString());
                        success = await mPumpCalibration.ReadAsync();
                        setLastError(success, "Reading Pump Cal 1-5");
                        if ((success) && (noOfPumps > 5))
                        {
                            success &= await mPumpCalibration.ReadAsync(false);
                            setLastError(success, "Reading Pump Cal 6-10");
                        }
                    }
                    // Unlike ReadConfig, load pumps are verified only in exactly the Level mode,
                    // not in every non-standard mode.
                    if((mGlobal1.mRelayMode==DravoRia.RelayMode.Level)&& success && hasLevelModeSupport)
                    {
                        success = await mLoadPumps.ReadAsync();
                        setLastError(success, "Reading Load Pumps");
                    }

                    if (success)
                    {
                        StatusStringChange(MainWindow.dict["VerifyProgramData"].ToString());
                        for (byte prog = 0; prog < MAX_PROGRAMS; prog++)
                        {
                            if (isProgramUsed(prog))
                            {
                                string debugString = MainWindow.dict["VerifyProgramData"].ToString() + " " + (prog + 1).ToString();
                                StatusStringChange(debugString);
                            }
                            for (byte trig = 0; trig < MAX_TRIGGERS; trig++)
                            {
                                if (isProgramTrigger(prog, trig))
                                {
                                    if (success)
                                    {
                                        success = await mProgramData[prog, trig].ReadAsync(PacketType.PKT_PROG1A + prog * 2, trig);
                                        setLastError(success, "Reading Program " + (prog + 1).ToString() + " trigger " + (trig + 1).ToString() + " Pumps 1 to 5");
                                    }
                                    if (noOfPumps > 5 && mGlobal1.mRelayMode != DravoRia.RelayMode.Level && success)
                                    {
                                        success = await mProgramData[prog, trig].ReadAsync(PacketType.PKT_PROG1B + prog * 2, trig);
                                        setLastError(success, "Reading Program " + (prog + 1).ToString() + " trigger " + (trig + 1).ToString() + " Pumps 6 to 10");
                                    }
                                }
                            }
                        }
                    }
                }
                if (success && rdwrProgramNamesEnable)
                {
                    StatusStringChange(MainWindow.dict["VerifyProgramNames"].ToString());
                    for (byte p = 0; p < MAX_PROGRAMS; p++)
                    {
                        if (isProgramUsed(p) && success)
                        {
                            success = await mProgName[p].ReadAsync(p);
                            setLastError(success, "Reading Program Name " + (p + 1).ToString());
                        }
                    }
                }
                if (success && rdwrPumpNameEnable)
                {
                    StatusStringChange(MainWindow.dict["VerifyPumpNames"].ToString());
                    for (byte p = 0; p < noOfPumps; p++)
                    {
                        if (success)
                        {
                            success = await mPumpName[p].ReadAsync(p);
                            setLastError(success, "Reading Pump Name " + (p + 1).ToString());
                        }
                    }
                }
                // Customer names are checked under the serial-number flag, matching the group
                // WriteConfig sends under its distributor path.
                if (rdwrSerialNoEnable)
                {
                    if (success)
                    {
                        success = await mCustomerName.ReadAsync();
                        setLastError(success, "Reading Customer Name ");
                    }
                    if (success)
                    {
                        success = await mCustomerName2.ReadAsync(false);
                        setLastError(success, "Reading Customer Name 2");
                    }
                }
            }
            else
            {
                success = false;
            }
            TimeSpan elapsedTime = DateTime.Now - start;
            Console.WriteLine("Execute Time = " + elapsedTime.TotalMilliseconds.ToString());
            Message.VerifyMode = false;

            CommandFinished(this, success);
            commandActive = false;
        }

        /// <summary>
        /// Refuses to write when the unit's relay mode differs from the one being written.
        /// Otherwise it writes credentials and customer names, calibration, the unit description,
        /// globals and program data, and names and comments with an erase. It locks the unit only
        /// if every step succeeded.
        /// </summary>
        async void WriteConfig()
        {
            PumpCal.mSaveRestore = false;
            ProgramData.mSaveRestore = false;
            // If the unit cannot be read, the mode reads as 0xFF, which differs from the local
            // mode, so the write is refused and the instructions are shown.
            if (await IsOperatingModeChanged())
            {
                ShowOperatingModeChangeInstructions();
                CommandFinished(this, false);
                commandActive = false;
                return;
            }

            bool success = true;
            UnitFunctions functions = new UnitFunctions();
            bool wasJustProgNames = false;
            bool wasPumpNames = false;
            bool wasComments = false;

            pumpCalibrationWritten = false;
            if (connected)
            {
                // In distributor mode an unlock packet is sent first, and customer names are
                // written only if it succeeded.
                if (MainWindow.isDistributor)
                {
                    UnlockObvaza unlock = new UnlockObvaza();
                    success = await unlock.WriteAsync();
                }
                if (success && MainWindow.isDistributor)
                {
                    success &= await WriteCustomerNames();
                }
                if (rdwrCalibration)
                {
                    pumpCalibrationWritten = true;
                    StatusStringChange(MainWindow.dict["WritingPumpCalibration"].ToString());
                    success &= await mPumpCalibration.WriteAsync();
                    setLastError(success, "Writing Pump Calibration");

                    if ((noOfPumps > 5) && success)
                    {
                        success &= await mPumpCalibration.WriteAsync(false);
                        setLastError(success, "Writing Pump Calibration 2");
                    }
                }
                // After a good run so far, the static snapshot takes the local calibration through
                // a byte round trip, with the save-restore flag set around the copy.
                if (success)
                {
                    PumpCal.mSaveRestore = true;
                    currentCalibration.FromByteArray(mPumpCalibration.ToByteArray());
                    PumpCal.mSaveRestore = false;
                }
                // Names and comments share one erase. When any of them is written, the other name
                // groups are switched on too, and the was flags mark groups that were not
                // requested. Their current values are read from the unit before the erase and
                // written back after it.
                if (rdwrProgramNamesEnable || rdwrPumpNameEnable || (rdwrCommentsEnable && rdwrCommentsReplace))
                {
                    if (!rdwrProgramNamesEnable)
                    {
                        wasJustProgNames = true;
                        rdwrProgramNamesEnable = true;
                    }
                    if (!rdwrPumpNameEnable)
                    {
                        wasPumpNames = true;
                        rdwrPumpNameEnable = true;
                    }
                    // In append mode, or when comments were not enabled, comments join the write.
                    // If the last comment read was not valid, the unit's own comments are fetched
                    // and placed ahead of the local list.
                    if (!rdwrCommentsEnable || !rdwrCommentsReplace)
                    {
                        rdwrCommentsEnable = true;
                        if (!mComment.readDataValid && !rdwrCommentsReplace)
                        {
                            wasComments = true;
                        }
                    }
                }
                if (rdwrUnitDescription && success)
                {
                    success &= await mUnitDesc.WriteAsync(mUnitDesc.mDescription);
                    activeUnit.UnitDescription = mUnitDesc.mDescription;
                    setLastError(success, "Writing Unit Description");
                }
                if (rdwrFormulaData && success)
                {
                    StatusStringChange(MainWindow.dict["WritingGlobalConfig"].ToString());
                    // Level mode forces the reset settings: no reset delay, a delay of 1, reset
                    // off, and reset to program 1 with option 1.
                    if (mGlobal1.mRelayMode == DravoRia.RelayMode.Level)
                    {
                        mGlobal1.mResetDelayOn = 0;
                        mGlobal1.mResetDelay = 1;
                        mGlobal1.mResetOn = 0;
                        mResetToFS.mProgramToResetTo = 1;
                        mResetToFS.mResetToOpt = 1;
                    }
                    mResetToFS.mFormulaSelectType = 0;
                    success &= await mGlobal1.WriteAsync();
                    setLastError(success, "Writing Global 1");
                    if (success)
                    {
                        success &= await mGlobal2.WriteAsync();
                        setLastError(success, "Writing Global 2");
                    }
                    if (success)
                    {
                        success &= await mAutoFS.WriteAsync();
                        setLastError(success, "Writing AutoFS");
                    }
                    if (success)
                    {
                        // Stored formulas are erased before program data is written, so only the
                        // triggers written below remain on the unit.
                        success &= await functions.EraseFormulaAsync();
                        setLastError(success, "Writing Erase Formula");
                    }
                    if (success)
                    {
                        success &= await mResetToFS.WriteAsync();
                        setLastError(success, "Writing ResetFS");
                    }
                    if (success)
                    {
                        StatusStringChange(MainWindow.dict["WritingProgramData"].ToString());
                        // In Level mode, each used program's load-pump trigger gets pump 1 enabled
                        // and is marked active before the write loop runs.
                        if(mGlobal1.mRelayMode==DravoRia.RelayMode.Level)
                        {
                            for (byte prg=0;prg<MAX_PROGRAMS;prg++)
                            {
                                if(isProgramUsed(prg))
                                {
                                    mProgramData[prg, mLoadPumps.mProgramLoadPump[prg]].mPump[0].mEnabled = 1;
                                    useProgram(prg, mLoadPumps.mProgramLoadPump[prg]);
                                }
                            }
                        }
                        for (byte prog = 0; prog < MAX_PROGRAMS; prog++)
                        {
                            if (isProgramUsed(prog))
                            {
                                string debugString = MainWindow.dict["WritingProgramData"].ToString() + " " + (prog + 1).ToString();
                                StatusStringChange(debugString);
                            }
                            for (byte trig = 0; trig < MAX_TRIGGERS; trig++)
                            {
                                if(isProgramTrigger(prog, trig))
                                {
                                    mProgramData[prog, trig].mTrigID = trig;

                                    if (success)
                                    {
                                        // Unlike ReadConfig, the second packet is written whenever
                                        // more than five pumps are fitted, including in Level
                                        // mode.
                                        success &= await mProgramData[prog, trig].WriteAsync(PacketType.PKT_PROG1A + prog * 2);
                                        setLastError(success, "Writing Program Data [" + prog.ToString() + "," + trig.ToString() + "] Pumps 1-5");
                                    }
                                    if (noOfPumps > 5 && success)
                                    {
                                        success &= await mProgramData[prog, trig].WriteAsync(PacketType.PKT_PROG1B + prog * 2);
                                        setLastError(success, "Writing Program Data [" + prog.ToString() + "," + trig.ToString() + "] Pumps 6-10");
                                    }
                                }
                            }
                        }
                    }
                    if (success)
                    {
                        success &= await mProgEnable.WriteAsync();
                        setLastError(success, "Writing Program Enable");
                    }
                    // Load pumps are written in any non-standard relay mode, provided level-mode
                    // support is enabled.
                    if (DravoRia.RelayMode.IsStandardMode(mGlobal1.mRelayMode)==false && success && hasLevelModeSupport)
                    {
                        success = await mLoadPumps.WriteAsync();
                        setLastError(success, "Writing Load Pumps");
                    }
                }
                // Names that were not requested are read from the unit into the local arrays here,
                // so the later write after the erase puts the same values back.
                if (wasJustProgNames && success)
                {
                    for (byte prog = 0; prog < MAX_PROGRAMS; prog++)
                    {
                        if (isProgramUsed(prog))
                        {
                            mProgName[prog].mProgram = prog;
                            if (success)
                            {
                                success = await mProgName[prog].ReadAsync(prog);
                                setLastError(success, "Writing Program Names");
                            }
                        }
                    }
                }
                if (wasPumpNames && success)
                {
                    for (byte pump = 0; pump < noOfPumps; pump++)
                    {
                        mPumpName[pump].mPump = pump;
                        if (success)
                        {
                            success = await mPumpName[pump].ReadAsync(pump);
                            setLastError(success, "Writing Pump Names");
                        }
                    }
                }
                if (wasComments && success)
                {
                    List<Comment> list = new List<Comment>();
                    Comment firstComment = new Comment();
                    success = await firstComment.ReadAsync(0);
                    setLastError(success, "Reading Comments");
                    if (success)
                    {
                        byte noComments = firstComment.mNoOfEntriesUsed;
                        list.Add(firstComment);
                        for (byte i = 2; (i <= noComments); i++)  // comments 2 to noOfComments
                        {
                            Comment comment = new Comment();
                            success &= await comment.ReadAsync(i);
                            setLastError(success, "Reading Comments");
                            if (success)
                            {
                                list.Add(comment);
                            }
                            comment = null;
                        }
                    }
                    if (Message.LastMessageNacked)
                    {
                        success = true;
                    }
                    // The merged list holds the unit's comments first, then the local list in its
                    // existing order.
                    if (success)
                    {
                        foreach (var i in mCommentList)
                        {
                            list.Add(i);
                        }
                        mCommentList.Clear();
                        foreach (var i in list)
                        {
                            mCommentList.Add(i);
                        }
                    }
                    list = null;
                }
                // The erase runs only when names or comments will be rewritten and something was
                // either pulled in for preservation or marked for replacement.
                if ((rdwrProgramNamesEnable || rdwrPumpNameEnable || (rdwrCommentsEnable && rdwrCommentsReplace)) && success && (wasJustProgNames || wasPumpNames || wasComments || (rdwrCommentsEnable && rdwrCommentsReplace)))
                {
                    success = await functions.EraseNamesAsync();
                    setLastError(success, "Erasing Names");
                }

                if (rdwrProgramNamesEnable && success)
                {
                    if(success) StatusStringChange(MainWindow.dict["WritingProgramNames"].ToString());
                    for (byte p = 0; p < MAX_PROGRAMS; p++)
                    {
                        if (isProgramUsed(p))
                        {
                            mProgName[p].mProgram = p;
                            if (success)
                            {
                                success = await mProgName[p].WriteAsync();
                                setLastError(success, MainWindow.dict["WritingProgramNames"].ToString());
                            }
                        }
                    }
                }
                if (rdwrPumpNameEnable && success)
                {
                    if(success) StatusStringChange(MainWindow.dict["WritingPumpNames"].ToString());
                    for (byte p = 0; p < noOfPumps; p++)
                    {
                        mPumpName[p].mPump = p;
                        if (success)
                        {
                            success = await mPumpName[p].WriteAsync(p, mPumpName[p].mPumpName);
                            setLastError(success, MainWindow.dict["WritingPumpNames"].ToString());
                        }
                    }
                }
                if (rdwrCommentsEnable && success)
                {
                    if(success) StatusStringChange(MainWindow.dict["WritingComments"].ToString());
                    foreach (Comment comment in mCommentList)
                    {
                        if (success)
                        {
                            success &= await comment.WriteAsync(comment.mComment);  // just the comment without the 2 trailing bytes
                            setLastError(success, MainWindow.dict["WritingComments"].ToString());
                        }
                    }
                }

                // The serial number is the last data written, and only after every earlier step
                // succeeded.
                if (rdwrSerialNoEnable && success)
                {
                    success = await mUnitSerialNo.WriteAsync();
                    setLastError(success, "Writing Serial Number");
                }
            }
            else
            {
                success = false;
            }
            // The unit is locked again only on full success, and a failed lock makes the whole
            // command report failure.
            if (success)
            {
                success = await mGlobal1.lockAsync();
            }

            CommandFinished(this, success);
            commandActive = false;
        }

        /// <summary>
        /// Locks the unit and then disconnects. connected is cleared only if the disconnect
        /// succeeds, but CommandFinished always reports true.
        /// </summary>
        async void Disconnect()
        {
            if (connected)
            {
                await mGlobal1.lockAsync();
                bool success = await watcher.DisconnectFromDeviceAsync(activeUnit);
                if (success)
                {
                    connected = false;
                }
                CommandFinished(this, true);
                commandActive = false;
            }
            else
            {
                CommandFinished(this, true);
            }
            commandActive = false;
        }
        /// <summary>
        /// Connects to activeUnit and keeps connected true only if unlock and the Global1,
        /// description and customer-name reads also succeed. This sets noOfPumps for later
        /// commands.
        /// </summary>
        async void Connect()
        {
            connected = await watcher.ConnectToDeviceAsync(activeUnit);
            PumpCal.mSaveRestore = false;
            ProgramData.mSaveRestore = false;

            if (connected)
            {
                connected &= await mGlobal1.UnlockAsync();
                if (connected)
                {
                    connected &= await mGlobal1.ReadAsync();
                }
                if (connected)
                {
                    noOfPumps = (mGlobal1.mUnitType + 1);
                }
                if (connected)
                {
                    connected &= await mUnitDesc.ReadAsync();
                }
                if (connected)
                {
                    connected &= await mCustomerName.ReadAsync();
                }
                if (connected)
                {
                    connected &= await mCustomerName2.ReadAsync(false);
                }
            }
            // This runs regardless of the connection result, and its return value does not change
            // connected.
            await ReadCustomerNames();

            CommandFinished(this, connected);
            commandActive = false;
        }
        /// <summary>
        /// Scans, then takes the first device found as activeUnit and opens only the link, without
        /// reading any unit data. An empty scan reports the current connected value.
        /// </summary>
        async void ScanAndConnect()
        {
            // 4000 is passed unchanged as the scan argument.
            devices = await watcher.ScanForDevicesAsync(4000);
            if (devices.Count != 0)
            {
                ObvazaBluetoothDevice device = devices.First();
                activeUnit = device;
                connected = await watcher.ConnectToDeviceAsync(device);
            }
            CommandFinished(this, connected);
            commandActive = false;
        }

        /// <summary>
        /// Scans, then briefly connects to each device to read its description into the device
        /// entry before disconnecting. It reports success when any device was found, and leaves
        /// connected false.
        /// </summary>
        async void Scan()
        {
            try
            {
                if (connected)
                {
                    await watcher.DisconnectFromDeviceAsync(activeUnit);
                }
                devices = await watcher.ScanForDevicesAsync(4000);
                foreach (ObvazaBluetoothDevice device in devices)
                {
                    connected = await watcher.ConnectToDeviceAsync(device);
                    if (connected)
                    {
                        if (await mUnitDesc.ReadAsync())
                        {
                            device.UnitDescription = mUnitDesc.mDescription;
                        }
                        await watcher.DisconnectFromDeviceAsync(device);
                        connected = false;
                    }
                }
                CommandFinished(this, (devices.Count != 0));
                commandActive = false;
            }
            catch (Exception)
            {
                CommandFinished(this, false);
            }
            commandActive = false;
        }

        /// <summary>
        /// Starts the worker with whatever taskFunction and taskSubFunction were last set.
        /// </summary>
        void startScan()
        {
            if (commandActive == false)
            {
                commandActive = true;
                CommsTask.RunWorkerAsync();
            }
        }

        #endregion

        #region Other_Utilities
        /// <summary>
        /// Drops carriage returns, turns each &lt;BR&gt; into a line feed, and encodes as ASCII,
        /// where characters outside ASCII become '?'. It then replaces the list with 24-byte
        /// chunks, so 50 bytes give chunks of 24, 24 and 2.
        /// </summary>
        public void TextToComments(string temp)
        {
            temp = temp.Replace(((char)0x0D).ToString(), ""); // windows eol has \n \r 
            temp = temp.Replace("<BR>", ((char)0x0A).ToString()); // replace <BR> with \n on save  
            byte[] contents;
            byte[] allContents = System.Text.Encoding.ASCII.GetBytes(temp);
            mCommentList.Clear();
            for (int i = 0; i < allContents.Length; i += 24)
            {
                if ((allContents.Length - i) >= 24)
                {
                    contents = new byte[24];
                }
                else
                {
                    contents = new byte[(allContents.Length - i)];
                }
                Array.Copy(allContents, i, contents, 0, contents.Length);
                Comment newComment = new Comment();
                newComment.mComment = System.Text.Encoding.ASCII.GetString(contents);
                mCommentList.Add(newComment);
            }
        }
        /// <summary>
        /// Concatenates the chunks in order without turning line feeds back into &lt;BR&gt;. An
        /// empty list gives an empty string.
        /// </summary>
        public string CommentsToText()
        {
            string temp = "";
            for (int i = 0; i < mCommentList.Count; i++)
            {
                string newString = mCommentList[i].mComment;
                temp += newString;
            }
            return temp;
        }
        /// <summary>
        /// Returns true only for equal lengths and identical bytes. Null arguments throw.
        /// </summary>
        bool compareByteArrays(byte[] first, byte[] second)
        {
            if (first.Length != second.Length)
            {
                return false;
            }
            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Gives the target fresh name, program data and report entries, then copies each block
        /// through a byte round trip with the save-restore flags set. Comments are deep-copied, so
        /// the two instances share no mutable block data in these fields.
        /// </summary>
        public void CopyPeltaTecData(PeltaTecIF copy)
        {
            PumpCal.mSaveRestore = true;
            ProgramData.mSaveRestore = true;
            for (byte i = 0; i < MAX_PROGRAMS; i++)
            {
                copy.mProgName[i] = new ProgName();
                for (byte trig = 0; trig < MAX_TRIGGERS; trig++)
                {
                    copy.mProgramData[i, trig] = new ProgramData();
                }
            }
            for (byte pump = 0; pump < MAX_PUMPS; pump++)
            {
                copy.mPumpName[pump] = new PumpName() { mPumpName = "" };
            }
            for (byte prog = 0; prog < MAX_PROGRAMS + 1; prog++)
            {
                for (byte p = 0; p < MAX_PUMPS; p++)
                {
                    copy.mPumpCycles[prog, p] = new PumpCycles();
                }
            }

            copy.mGlobal1.FromByteArray(mGlobal1.ToByteArray());
            copy.mGlobal2.FromByteArray(mGlobal2.ToByteArray());
            for (int i = 0; i < MAX_PROGRAMS; i++)
            {
                copy.mProgName[i].FromByteArray(mProgName[i].ToByteArray());
            }
            for (int i = 0; i < MAX_PUMPS; i++)
            {
                copy.mPumpName[i].FromByteArray(mPumpName[i].ToByteArray());
            }
            copy.mUnitName.FromByteArray(mUnitName.ToByteArray());
            copy.mCustomerName.FromByteArray(mCustomerName.ToByteArray());
            copy.mCustomerName2.FromByteArray(mCustomerName2.ToByteArray());
            copy.mUnitDesc.FromByteArray(mUnitDesc.ToByteArray());
            for (int prog = 0; prog < MAX_PROGRAMS; prog++)
            {
                for (int trig = 0; trig < MAX_TRIGGERS; trig++)
                {
                    copy.mProgramData[prog, trig].FromByteArray(mProgramData[prog, trig].ToByteArray());
                }
            }
            copy.mPumpOps.FromByteArray(mPumpOps.ToByteArray());
            copy.mWashStats.FromByteArray(mWashStats.ToByteArray());
            copy.mProgEnable.FromByteArray(mProgEnable.ToByteArray());
            for (int i = 0; i < MAX_PUMPS; i++)
            {
                copy.mPumpCalibration.mPump[i].FromByteArray(mPumpCalibration.mPump[i].ToByteArray());
            }
            copy.mAutoFS.FromByteArray(mAutoFS.ToByteArray());
            copy.mResetToFS.FromByteArray(mResetToFS.ToByteArray());
            copy.mUnitTime.FromByteArray(mUnitTime.ToByteArray());
            for (int prog = 0; prog <= MAX_PROGRAMS; prog++)
            {
                for (int pump = 0; pump < MAX_PUMPS; pump++)
                {
                    copy.mPumpCycles[prog, pump].FromByteArray(mPumpCycles[prog, pump].ToByteArray());
                }
            }
            copy.mUnitTime.FromByteArray(mUnitTime.ToByteArray());
            copy.mCommentList.Clear();
            for (int i = 0; i < mCommentList.Count; i++)
            {
                Comment c = new Comment();
                c.FromByteArray(mCommentList[i].ToByteArray());
                copy.mCommentList.Add(c);
            }

            PumpCal.mSaveRestore = false;
            ProgramData.mSaveRestore = false;
        }
        #endregion

        /// <summary>
        /// Classifies an entry by its low two bits. No case acts on the entry.
        /// </summary>
        public void processLogMessage(uint message)
        {
            logTypes logType = (logTypes)(message & 0x03);
            switch (logType)
            {
                case logTypes.pump_record:
                    break;
                case logTypes.date_record:
                    break;
                case logTypes.cycles_record:
                    break;
                case logTypes.error_record:
                    break;
            }
        }


        private void ShowOperatingModeChangeInstructions()
        {
            GlobalParameters.ShowOperatingModeChangeInstructions();
        }

        /// <summary>
        /// Compares the unit's live relay mode with the local mGlobal1 value. A failed read counts
        /// as a change.
        /// </summary>
        private async Task<bool> IsOperatingModeChanged()
        {
            return (await GetUnitOperatingMode() != mGlobal1.mRelayMode);
        }

        /// <summary>
        /// Reads into a throwaway Global1 so the local settings being written are not overwritten.
        /// It returns 0xFF when the read fails.
        /// </summary>
        private async Task<byte> GetUnitOperatingMode()
        {
            var global1 = new Global1();
            var success = await global1.ReadAsync();
            return success ? global1.mRelayMode : (byte)0xFF;
        }
    }
}
