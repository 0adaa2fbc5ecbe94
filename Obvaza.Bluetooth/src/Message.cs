/*
 * Defines the binary messages exchanged with the Bluetooth device and the request/reply logic they
 * inherit from the abstract Message base. Each subclass writes and reads its fields in a fixed
 * little-endian order through BinaryWriter and BinaryReader. Message keeps static state that every
 * instance shares: the PeltaTec device used for transport, the last Ack and Nak, the serial number
 * learned from acks, the access key and the time of the last successful exchange. ReadAsync,
 * WriteAsync and WriteCmdAsync first call UnlockAsync, which sends an unlock poll only when more
 * than 18 seconds have passed since that time. They then send the request and compare the reply's
 * first byte with the expected packet type.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.Serialization;

namespace Obvaza.Bluetooth
{
    /// <summary>
    /// Six-byte record: the cycle count and hours as little-endian ushorts, then minutes and
    /// seconds as one byte each; mDosage is never sent and is only derived when parsing.
    /// </summary>
    [Serializable()]
    public class PumpCycles : Message, ISerializable
    {
        public static int PacketSize = 6;

        public ushort mCycles;
        public ushort mHours;
        public byte   mMins;
        public byte   mSecs;
        public uint   mDosage;

        public PumpCycles()
        {
            mCycles = 0;
            mHours  = 0;
            mMins   = 0;
            mSecs   = 0;
            mDosage = 0;
        }

        /// <summary>
        /// Restores the four values stored by GetObjectData, so the key strings must match there;
        /// mDosage keeps its default of 0.
        /// </summary>
        protected PumpCycles(SerializationInfo info, StreamingContext context)
        {
            mCycles = info.GetUInt16("mCycles");
            mHours  = info.GetUInt16("mHours");
            mMins   = info.GetByte ("mMins");
            mSecs   = info.GetByte ("mSecs");
        }

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand,
                                                                 SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("mCycles", mCycles);
            info.AddValue("mHours",  mHours);
            info.AddValue("mMins",   mMins);
            info.AddValue("mSecs",   mSecs);
        }

        #region Message implementations

        /// <summary>
        /// Produces six bytes, matching PacketSize; ushorts go low byte first, so mCycles = 0x0102
        /// is written as 02 01.
        /// </summary>
        public override byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                writer.Write(mCycles);
                writer.Write(mHours);
                writer.Write(mMins);
                writer.Write(mSecs);

                return ms.ToArray();
            }
        }

        public override void FromByteArray(byte[] data)
        {
            // Needs at least six bytes; the reader throws EndOfStreamException on shorter input.
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                mCycles=    reader.ReadUInt16();
                mHours =    reader.ReadUInt16();
                mMins  =    reader.ReadByte();
                mSecs  =    reader.ReadByte();
                // Packs the time into one value, with seconds in bits 0-7, minutes in bits 8-15
                // and hours in bits 16-31. Example: 2 h 3 min 4 s gives 4 + 3 * 256 + 2 * 65536 =
                // 131844.
                mDosage= (uint)(mSecs + (mMins << 8) + (mHours << 16));
            }
        }
        #endregion
    }

    /// <summary>
    /// Five-byte calibration record: a little-endian ushort volume followed by day, month and year
    /// bytes, written and read in the same order.
    /// </summary>
    [Serializable()]
    public class PCal : Message, ISerializable
    {
        public static int PacketSize = 5;

        public ushort mPumpCalVol;
        public byte   mLastCalDay;
        public byte   mLastCalMonth;
        public byte   mLastCalYear;

        public PCal()
        {
        }

        /// <summary>
        /// Mirror of GetObjectData; the key strings must match those used there.
        /// </summary>
        protected PCal(SerializationInfo info, StreamingContext context)
        {
            mPumpCalVol  = info.GetUInt16("mPumpCalVol");
            mLastCalDay  = info.GetByte("mLastCalDay");
            mLastCalMonth= info.GetByte("mLastCalMonth");
            mLastCalYear = info.GetByte("mLastCalYear");
        }

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand,
                                                                 SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("mPumpCalVol",    mPumpCalVol);
            info.AddValue("mLastCalDay",    mLastCalDay);
            info.AddValue("mLastCalMonth",  mLastCalMonth);
            info.AddValue("mLastCalYear",   mLastCalYear);
        }

        #region Message implementations

        public override byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                writer.Write(mPumpCalVol);
                writer.Write(mLastCalDay);
                writer.Write(mLastCalMonth);
                writer.Write(mLastCalYear);

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Needs at least five bytes, or the reader throws EndOfStreamException.
        /// </summary>
        public override void FromByteArray(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                mPumpCalVol =   reader.ReadUInt16();
                mLastCalDay =   reader.ReadByte();
                mLastCalMonth = reader.ReadByte();
                mLastCalYear =  reader.ReadByte();
            }
        }
        #endregion
    }

    /// <summary>
    /// Five-byte pump timing record. A fresh instance starts with mRunSeconds at 45, and mVolume
    /// lives only in memory because no byte or serialization method reads or writes it.
    /// </summary>
    [Serializable()]
    public class PumpConfig: Message, ISerializable
    {
        public static int PacketSize = 5;

        public byte mEnabled;
        public byte mRunMinutes;
        public byte mRunSeconds = 45;
        public byte mDelayMinutes;
        public byte mDelaySeconds;
        public float mVolume;

        public PumpConfig()
        {
        }

        /// <summary>
        /// Field initializers run before this body, so mRunSeconds is first 45 and then replaced by
        /// the stored value.
        /// </summary>
        protected PumpConfig(SerializationInfo info, StreamingContext context)
        {
            mEnabled        = info.GetByte("mEnabled");
            mRunMinutes     = info.GetByte("mRunMinutes");
            mRunSeconds     = info.GetByte("mRunSeconds");
            mDelayMinutes   = info.GetByte("mDelayMinutes");
            mDelaySeconds   = info.GetByte("mDelaySeconds");
        }

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand,
                                                                 SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("mEnabled",       mEnabled);
            info.AddValue("mRunMinutes",    mRunMinutes);
            info.AddValue("mRunSeconds",    mRunSeconds);
            info.AddValue("mDelayMinutes",  mDelayMinutes);
            info.AddValue("mDelaySeconds",  mDelaySeconds);
        }

        #region Message implementations

        /// <summary>
        /// The wire order puts each seconds byte before its minutes byte, unlike the field order:
        /// enabled, run seconds, run minutes, delay seconds, delay minutes. FromByteArray reads the
        /// same order, so the two methods must change together.
        /// </summary>
        public override byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                writer.Write(mEnabled);
                writer.Write(mRunSeconds);
                writer.Write(mRunMinutes);
                writer.Write(mDelaySeconds);
                writer.Write(mDelayMinutes);

                return ms.ToArray();
            }
        }

        public override void FromByteArray(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                mEnabled = reader.ReadByte();
                mRunSeconds = reader.ReadByte();
                mRunMinutes = reader.ReadByte();
                mDelaySeconds = reader.ReadByte();
                mDelayMinutes = reader.ReadByte();
            }
        }
        #endregion
    }

    /// <summary>
    /// Poll request: packet type, device serial, a command with up to four argument bytes and the
    /// access code. These are followed by a clock stamp (seconds first, two-digit year last), eight
    /// reserved bytes and a report-date byte.
    /// </summary>
    [Serializable()]
    public class Poll : Message
    {
        public static int PacketSize = 32;

        public byte mPktID = (byte)PacketType.PKT_POLL;
        /// <summary>
        /// Filled only when parsing; ToByteArray sends the shared Message.deviceSerialNumber
        /// instead.
        /// </summary>
        public uint mSerialNum;

        public byte   mPollCmd;
        public byte   mPollArg;
        public byte   mPollArg2;
        public byte   mPollArg3;
        public byte   mPollArg4;
        public ushort mAccessCode;

        public byte   mRtcSec;
        public byte   mRtcMin;
        public byte   mRtcHr;
        public byte   mRtcDay;
        public byte   mRtcMth;
        public byte   mRtcYr;
        public byte[] mResrvd = new byte[8];
        public byte   mReportDate;

        /// <summary>
        /// Stamps the local clock and the shared access key and leaves every argument at 0.
        /// Example: the year 2024 is sent as 24.
        /// </summary>
        public Poll(PollCommand cmd)
        {
            System.DateTime now = System.DateTime.Now;

            mPktID      = (byte)PacketType.PKT_POLL;
            mPollCmd    = (byte)cmd;
            mAccessCode = Message.PassKey;

            mRtcYr      = (byte)(now.Year % 100);
            mRtcMth     = (byte) now.Month;
            mRtcDay     = (byte) now.Day;
            mRtcSec     = (byte) now.Second;
            mRtcMin     = (byte) now.Minute;
            mRtcHr      = (byte) now.Hour;
        }

        /// <summary>
        /// This overload sets the arguments but leaves mAccessCode and all clock fields at 0; a
        /// caller that needs them has to assign them afterwards.
        /// </summary>
        public Poll(PollCommand cmd, byte arg1, byte arg2 = 0,
                    byte arg3 = 0, byte arg4 = 0, byte repDate = 0)
        {
            mPktID      = (byte)PacketType.PKT_POLL;
            mPollCmd    = (byte)cmd;
            mPollArg    = arg1;
            mPollArg2   = arg2;
            mPollArg3   = arg3;
            mPollArg4   = arg4;
            mReportDate = repDate;
        }

        #region Message implementations

        public override byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                writer.Write(mPktID);
                // The serial comes from the static deviceSerialNumber, which stays 0 until
                // CheckAckNak stores the serial from an Ack.
                writer.Write(Message.deviceSerialNumber);

                writer.Write(mPollCmd);
                writer.Write(mPollArg);
                writer.Write(mPollArg2);
                writer.Write(mPollArg3);
                writer.Write(mPollArg4);
                writer.Write(mAccessCode);

                writer.Write(mRtcSec);
                writer.Write(mRtcMin);
                writer.Write(mRtcHr);
                writer.Write(mRtcDay);
                writer.Write(mRtcMth);
                writer.Write(mRtcYr);
                // Writes every byte of mResrvd, so the array's length (8 unless replaced) sets the
                // packet length.
                writer.Write(mResrvd);
                writer.Write(mReportDate);

                return ms.ToArray();
            }
        }

        public override void FromByteArray(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                mPktID = reader.ReadByte();
                mSerialNum = reader.ReadUInt32();

                mPollCmd = reader.ReadByte();
                mPollArg = reader.ReadByte();
                mPollArg2 = reader.ReadByte();
                mPollArg3 = reader.ReadByte();
                mPollArg4 = reader.ReadByte();
                mAccessCode = reader.ReadUInt16();

                mRtcSec = reader.ReadByte();
                mRtcMin = reader.ReadByte();
                mRtcHr = reader.ReadByte();
                mRtcDay = reader.ReadByte();
                mRtcMth = reader.ReadByte();
                mRtcYr = reader.ReadByte();
                // If the data ends early, ReadBytes returns fewer than eight bytes instead of
                // throwing, and the ReadByte after it then throws EndOfStreamException.
                mResrvd = reader.ReadBytes(8);
                mReportDate = reader.ReadByte();
            }
        }
        #endregion
    }

    //Any new message must extend this class
    public abstract class Message
    {
        /// <summary>
        /// Transport used by every helper below. The PeltaTec constructor assigns it, and it must
        /// be set before any async helper runs.
        /// </summary>
        public static PeltaTec Device;
        /// <summary>
        /// The most recent Ack and Nak replies, replaced by CheckAckNak whenever one arrives; a Nak
        /// is parsed with the Ack layout.
        /// </summary>
        public static Ack LastAckMsg;
        public static Ack LastNakMsg;

        /// <summary>
        /// Set by CheckAckNak for the last reply it checked; ReadAsync uses it to tell a Nak apart
        /// from other failures.
        /// </summary>
        public static bool LastMessageNacked = false;

        /// <summary>
        /// When true, ReadAsync stores a matching reply in verifyData instead of parsing it, so
        /// VerifyData can compare against it later.
        /// </summary>
        public static bool VerifyMode = false;
        public static byte[] verifyData = null;
        protected int mMaxStringLen = 25;

        /// <summary>
        /// Updated from each Ack and written into the serial field of every outgoing packet built
        /// here.
        /// </summary>
        public static uint deviceSerialNumber = 0;
        /// <summary>
        /// Set through SetAccessKey and copied into each unlock, lock and clock-stamped poll.
        /// </summary>
        protected static ushort PassKey = 0;
        /// <summary>
        /// Time of the last successful exchange, which drives UnlockAsync's 18-second window. Its
        /// initial value lies far in the past, so the first UnlockAsync always sends an unlock.
        /// </summary>
        private static DateTime mLastTimeMessageSent = new DateTime(2015, 01, 01);

        /// <summary>
        /// ReadAsync sets this to true when a reply of the expected type arrives; nothing here sets
        /// it back to false.
        /// </summary>
        public bool readDataValid = false;
        //convert to byte array for BT communication

        public abstract byte[] ToByteArray();

        //fill message memebers from reply returned by the device
        public abstract void FromByteArray(byte[] data);

        public static void SetAccessKey(ushort value)
        {
            PassKey = value;
        }

        public bool Validate()
        {
            // Returns true unconditionally; WriteAsync and WriteCmdAsync call it between unlocking
            // and sending.
            return true;
        }

        /// <summary>
        /// Compares the first data.Length bytes with the reply captured in verify mode. verifyData
        /// must be non-null and at least that long or indexing throws, and an empty data array
        /// returns true.
        /// </summary>
        public virtual bool VerifyData(byte[] data)
        {
            //Default behaviour ... perform a byte - byte check
            for (int index = 0; index < data.Length; index++)
            {
                if (data[index] != verifyData[index])
                {
                    return false;
                }
            }

            return true;
        }

        //helper function to conver a string to byte []
        public void ByteArrayFromString(byte[] var, string text)
        {
            if (text == null)
            {
                text = "";
            }
            // Encodes the text as UTF-8 and fills the whole target buffer: the bytes are cut at
            // var.Length and the rest is zero-filled. Example: "AB" into a 9-byte buffer gives
            // 0x41, 0x42 and seven zeros, and null text gives all zeros.
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            int textLen = buffer.Length;
            for (int i = 0; i < var.Length; i++)
            {
                var[i] = (i < textLen) ? buffer[i] : (byte)0;
            }
        }

        //helper function conert a byte [] to a string
        public string StringFromByteArray(byte[] array)
        {
            // Maps each byte straight to the char with the same code and stops at the first zero
            // byte. It therefore reverses ByteArrayFromString only for ASCII text, and a buffer
            // with no zero byte is read to its end.
            string name = "";
            //convert the arrya back to string
            for(int i = 0; i < array.Length; i++)
            {
                //stop if we get null char
                if((char) array[i] == 0)
                {
                    break;
                }

                name = name + ((char)array[i]).ToString();
            }

            return name;
        }

        //helper function to check a reply for an Ack/Nak
        public bool CheckAckNak(byte[] msg)
        {
            // Cleared first so the flag describes only this reply.
            LastMessageNacked = false;

            //first check for an Ack/Nak and cache the reply
            if (msg.Length > 0)
            {
                // An Ack is parsed into a fresh LastAckMsg, its serial becomes the shared
                // deviceSerialNumber, and the unlock window is renewed. Ack.FromByteArray reads 24
                // bytes and throws EndOfStreamException on a shorter reply.
                if (msg[0] == (byte)Obvaza.Bluetooth.PacketType.PKT_ACK)
                {
                    LastAckMsg = new Ack();
                    LastAckMsg.FromByteArray(msg);
                    deviceSerialNumber = LastAckMsg.mSerialNum;
                    mLastTimeMessageSent = System.DateTime.Now;
                    return true;
                }
                else if (msg[0] == (byte)Obvaza.Bluetooth.PacketType.PKT_NAK)
                {
                    // A Nak is kept for inspection but the method still returns false, as it does
                    // for an empty reply or any other packet type.
                    LastNakMsg = new Ack();
                    LastNakMsg.FromByteArray(msg);
                    LastMessageNacked = true;
                }
            }
            return false;
        }

        //helper function to send the lock command and wait for ack/Nak
        public async Task<bool> lockAsync()
        {
            // The lock poll is clock-stamped like the unlock poll. Only CheckAckNak judges the
            // reply, so success means the device answered with an Ack.
            Poll pollMsg = new Poll(PollCommand.CMD_LOCK);
            pollMsg.mAccessCode = PassKey;

            byte[] msg = await Message.Device.mBLElistener.WriteToDeviceAndReadReplyAsync(Message.Device.mDevice,
                                              pollMsg.ToByteArray());

            bool result = CheckAckNak(msg);

            // Resets the timer so the next operation sends a fresh unlock; done after CheckAckNak,
            // which renews it on an Ack.
            mLastTimeMessageSent = new DateTime(0);

            return result;
        }

        //helper function to unlock the BT device
        public async Task<bool> UnlockAsync(bool force = false)
        {
            //check if device is already unlocked
            if (force ||
                System.DateTime.Now.Subtract(mLastTimeMessageSent).TotalSeconds > 18)
            {
                // An unlock is sent when forced or when more than 18 s have passed since the last
                // success. Example: a successful read 10 s ago returns true with no traffic, while
                // one 20 s ago sends a new unlock. Only an Ack counts as unlocked.
                Poll pollMsg = new Poll(PollCommand.CMD_UNLOCK);
                pollMsg.mAccessCode = PassKey;

                byte[] msg = await Message.Device.mBLElistener.
                    WriteToDeviceAndReadReplyAsync(Message.Device.mDevice, pollMsg.ToByteArray());

                return CheckAckNak(msg);
            }
            else
            {
                return true;
            }
        }

        //helper function to write a pollmessage. Expects to get a definite reply
        public async Task<bool> ReadAsync(Poll cmd,
                                          PacketType expectedReply)
        {
            //first unlock the area
            bool result = true;
            // Measured-temperature polls are sent without unlocking first.
            if (cmd.mPollCmd != (byte)PollCommand.CMD_MEASURED_TEMP)
            {
                result = await UnlockAsync();
            }

            if (result)
            {
                //then read the data
                byte[] msg = await Message.Device.mBLElistener.WriteToDeviceAndReadReplyAsync(Message.Device.mDevice,
                                        cmd.ToByteArray());

                // Called for its side effects: it caches the Ack or Nak, updates the serial number
                // and sets LastMessageNacked. When expectedReply is PKT_ACK it also renews the
                // unlock window before the match below.
                CheckAckNak(msg);

                if (msg.Length > 0)
                {
                    // Only the first byte is compared; the rest of the reply goes to this
                    // instance's FromByteArray, which expects its own type's layout.
                    if (msg[0] == (byte)expectedReply)
                    {
                        //reinterpret the returned data into Poll message
                        readDataValid = true;
                        {
                            readDataValid = true;
                            if (!VerifyMode)
                            {
                                // FromByteArray is virtual, so the reply fills the subclass that
                                // called ReadAsync, not the Poll being sent.
                                FromByteArray(msg);
                            }
                            else
                            {
                                // In verify mode this instance is left untouched and the raw reply
                                // goes to the shared verifyData for VerifyData.
                                verifyData = msg;
                            }
                            Console.WriteLine("Read Succesfull");
                            // A matching reply renews the unlock window.
                            mLastTimeMessageSent = System.DateTime.Now;
                            return true;
                        }
                    }
                }
            }

            // If the unlock step failed, the flag reflects the unlock reply, because the read was
            // never sent. Otherwise it is false for an empty reply or a reply of another type.
            if (LastMessageNacked)
            {
                Console.WriteLine("Read Nacked");
            }
            else
            {
                Console.WriteLine("Read Failed");
            }

            return false;
        }

        public async Task<bool> WriteAsync(byte[] cmd,
                                           PacketType  expectedReply)
        {
            bool    r = false;

            // The unlock is not forced, so inside the 18-second window the command goes out
            // directly.
            r = await UnlockAsync(false);

            if (r == true)
            {
                r = Validate();
            }

            if (r == true)
            {
                r = false;
                byte[] msg = await Message.Device.mBLElistener.WriteToDeviceAndReadReplyAsync(Message.Device.mDevice,
                                          cmd);
                // An empty reply skips CheckAckNak and leaves LastMessageNacked and the cached Ack
                // and Nak unchanged.
                if (msg.Length > 0)
                {
                    CheckAckNak(msg);
                    // Success needs the reply's first byte to equal expectedReply; a Nak or any
                    // other type leaves r false and logs a failure.
                    if (msg[0] == (byte)expectedReply)
                    {
                        Console.WriteLine("Write Succesfull");
                        mLastTimeMessageSent = System.DateTime.Now;
                        r = true;
                    }
                }
            }

            if (r == false)
            {
                Console.WriteLine("Write Failed");
            }
            return r;
        }

        public async Task<byte[]> WriteCmdAsync(byte[] cmd,
                                           PacketType expectedReply)
        {
            // An empty array is the failure result, so callers test Length rather than null.
            byte[] byteArr = new byte[0];

            // The && short-circuits, so Validate runs only after a successful unlock.
            if ( (await UnlockAsync(false) == true) && (Validate() == true) )
            {
                byte[] msg = await Message.Device.mBLElistener.WriteToDeviceAndReadReplyAsync(Message.Device.mDevice,
                                          cmd);
                if (msg.Length > 0)
                {
                    CheckAckNak(msg);
                    if (msg[0] == (byte)expectedReply)
                    {
                        Console.WriteLine("Write Succesfull");
                        mLastTimeMessageSent = System.DateTime.Now;
                        
                        // Returns the whole raw reply, including the packet-type byte, for the
                        // caller to parse.
                        byteArr = msg;
                    }
                }
            }

            if (byteArr.Length == 0)
            {
                Console.WriteLine("Write Failed");
            }

            return byteArr;
        }

        //sends the serial to the uC. Expects success
        public async Task<bool> WriteAsync(byte[] cmd)
        {
            // A plain write succeeds only on an Ack reply.
            return await WriteAsync(cmd, PacketType.PKT_ACK);
        }

        public void PrintByteArray(byte [] byteArray)
        {
            // Prints the bytes as hex, ten per row, with each row prefixed by the offset of its
            // first byte. Example: 12 bytes print "[000]: " and ten values, a line break, then
            // "[010]: " and two values, then a final line break.
            bool flag = false;

            for (int i = 0; i < byteArray.Length; i++)
            {
                flag = false;

                int temp = i % 10;
                if (temp == 0)
                {
                    Console.Write(String.Format("[{0:D3}]: ", i));
                }

                Console.Write(String.Format("{0:X2}, ", byteArray[i]));

                if (temp == 9)
                {
                    Console.WriteLine("");
                    flag = true;
                }
            }

            // Ends a last partial row; when the count is a multiple of ten the row has already
            // ended. An empty array prints one empty line.
            if (flag == false)
            {
                Console.WriteLine("");
            }
        }
    }

    /// <summary>
    /// Diagnostic command packet of 20 bytes: type byte, serial, ten pump bytes and five
    /// single-byte switches. Diagnostic.ExecuteAsync sends it and parses the reply.
    /// </summary>
    [Serializable()]
    public class DiagnosticCmd : Message
    {
        public byte mPktID;
        public uint mSerialNum;
        public byte[] mRun_pump = new byte[10];
        public byte mToggle_pstop_high;
        public byte mToggle_pstop_low;
        public byte mRreset_micro;
        public byte mDisable_bstar;
        public byte mAlarm_test;

        /// <summary>
        /// The keys must match GetObjectData; mSerialNum is neither stored nor restored.
        /// </summary>
        protected DiagnosticCmd(SerializationInfo info, StreamingContext context)
        {
            mPktID                  = info.GetByte("mPktID");
            mRun_pump               = (byte[])info.GetValue("mRun_pump", typeof(byte[]));
            mToggle_pstop_high      = info.GetByte("mToggle_pstop_high");
            mToggle_pstop_low       = info.GetByte("mToggle_pstop_low");
            mRreset_micro           = info.GetByte("mRreset_micro");
            mDisable_bstar          = info.GetByte("mDisable_bstar");
            mAlarm_test             = info.GetByte("mAlarm_test");
        }

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand,
                                                                 SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("mPktID",             mPktID);
            info.AddValue("mRun_pump",          mRun_pump);
            info.AddValue("mToggle_pstop_high", mToggle_pstop_high);
            info.AddValue("mToggle_pstop_low",  mToggle_pstop_low);
            info.AddValue("mRreset_micro",      mRreset_micro);
            info.AddValue("mDisable_bstar",     mDisable_bstar);
            info.AddValue("mAlarm_test",        mAlarm_test);
        }

        public DiagnosticCmd()
        {
            // A new command has type PKT_DIAG_CMD and every other byte set to 0.
            mPktID = (byte)PacketType.PKT_DIAG_CMD;

            for (int i = 0; i < 10; i++)
            {
                mRun_pump[i] = 0;
            }
            mToggle_pstop_high  =0;
            mToggle_pstop_low   =0;
            mRreset_micro       =0;
            mDisable_bstar      =0;
            mAlarm_test         =0;
        }

        public override byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                writer.Write(mPktID);
                // The serial comes from the shared deviceSerialNumber, not from mSerialNum.
                writer.Write(Message.deviceSerialNumber);

                writer.Write(mRun_pump);
                writer.Write(mToggle_pstop_high);
                writer.Write(mToggle_pstop_low);
                writer.Write(mRreset_micro);
                writer.Write(mDisable_bstar);
                writer.Write(mAlarm_test);

                return ms.ToArray();
            }
        }

        public override void FromByteArray(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                mPktID = reader.ReadByte();
                mSerialNum = reader.ReadUInt32();

                // At the end of data, ReadBytes may return fewer than 10 bytes, and ToByteArray
                // then writes that shorter array, which changes the packet length.
                mRun_pump = reader.ReadBytes(10);
                mToggle_pstop_high = reader.ReadByte();
                mToggle_pstop_low = reader.ReadByte();
                mRreset_micro = reader.ReadByte();
                mDisable_bstar = reader.ReadByte();
                mAlarm_test = reader.ReadByte();
            }
        }

        public async Task<bool> WriteAsync()
        {
            // Re-stamps the type byte because FromByteArray may have replaced it, then sends and
            // expects an Ack.
            mPktID = (byte)PacketType.PKT_DIAG_CMD;
            return await WriteAsync(this.ToByteArray());
        }
    }

    /// <summary>
    /// Null poll whose Ack reply is parsed into a private Ack; ToByteArray and FromByteArray pass
    /// straight through to that Ack.
    /// </summary>
    [Serializable()]
    public class NoCommand: Message
    {
        public override byte[] ToByteArray()
        {
            return mConfig.ToByteArray();
        }

        public override void FromByteArray(byte[] data)
        {
            mConfig.FromByteArray(data);
        }

        public async Task<bool> ReadAsync()
        {
            // Sends CMD_NONE and expects PKT_ACK. Because the base ReadAsync calls the virtual
            // FromByteArray, the reply ends up in mConfig, and through CheckAckNak in LastAckMsg
            // as well.
            return await ReadAsync(new Poll(PollCommand.CMD_NONE), PacketType.PKT_ACK);
        }

        private Ack mConfig = new Ack();
        private Poll mPoll = new Poll(PollCommand.CMD_NONE);
    }

    /// <summary>
    /// Diagnostic status reply of 32 bytes: type, serial, version, ten trigger-count bytes and
    /// sixteen status bytes, several of them kept as separate high and low bytes.
    /// </summary>
    [Serializable()]
    public class Diagnostic: Message
    {
        public byte mPktID;
        public uint mSerialNum;
        public byte mVersion;
        public byte[] mTrig_count = new byte[10];
        public byte mTrig_status_high;
        public byte mTrig_status_low;
        public byte mPump_status_high;
        public byte mPump_status_low;
        public byte mCurrent_prog;
        public byte mSw_version_maj;
        public byte mSw_version_mina;
        public byte mSw_version_minb;
        public byte mCycle_count_high;
        public byte mCycle_count_low;
        public byte mFv_status;
        public byte mPstop_high;
        public byte mPstop_low;
        public byte mFflag;
        public byte mNum_pumps;
        public byte mExtended_flags;

        public override byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                writer.Write(mPktID);
                // As in the other packets, the serial written is the shared deviceSerialNumber;
                // mSerialNum is only filled by parsing.
                writer.Write(Message.deviceSerialNumber);

                writer.Write(mVersion);
                writer.Write(mTrig_count);
                writer.Write(mTrig_status_high);
                writer.Write(mTrig_status_low);
                writer.Write(mPump_status_high);
                writer.Write(mPump_status_low);
                writer.Write(mCurrent_prog);
                writer.Write(mSw_version_maj);
                writer.Write(mSw_version_mina);
                writer.Write(mSw_version_minb);
                writer.Write(mCycle_count_high);
                writer.Write(mCycle_count_low);
                writer.Write(mFv_status);
                writer.Write(mPstop_high);
                writer.Write(mPstop_low);
                writer.Write(mFflag);
                writer.Write(mNum_pumps);
                writer.Write(mExtended_flags);

                return ms.ToArray();
            }
        }

        public override void FromByteArray(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                mPktID = reader.ReadByte();
                mSerialNum = reader.ReadUInt32();

                mVersion = reader.ReadByte();
                mTrig_count = reader.ReadBytes(10);

                mTrig_status_high = reader.ReadByte();
                mTrig_status_low = reader.ReadByte();
                mPump_status_high = reader.ReadByte();
                mPump_status_low = reader.ReadByte();
                mCurrent_prog = reader.ReadByte();
                mSw_version_maj = reader.ReadByte();
                mSw_version_mina = reader.ReadByte();
                mSw_version_minb = reader.ReadByte();
                mCycle_count_high = reader.ReadByte();
                mCycle_count_low = reader.ReadByte();
                mFv_status = reader.ReadByte();
                mPstop_high = reader.ReadByte();
                mPstop_low = reader.ReadByte();
                mFflag = reader.ReadByte();
                mNum_pumps = reader.ReadByte();
                mExtended_flags = reader.ReadByte();
            }
        }

        /// <summary>
        /// Sends the command through WriteCmdAsync and parses the reply into this instance only if
        /// a PKT_DIAG_STATUS packet came back; the command object itself is not updated.
        /// </summary>
        public async Task<bool> ExecuteAsync(DiagnosticCmd cmd)
        {
            byte[] msg = await WriteCmdAsync(cmd.ToByteArray(), PacketType.PKT_DIAG_STATUS);

            if (msg.Length > 0)
            {
                // The reply needs all 32 bytes, or the reader throws EndOfStreamException.
                FromByteArray(msg);
                return true;
            }

            return false;
        }
    }


    /// <summary>
    /// Serial-number write packet of 15 bytes: type, shared serial, a reserved byte, then the text
    /// serial as 9 zero-padded UTF-8 bytes.
    /// </summary>
    [Serializable()]
    public class SerialNumber : Message
    {
        public byte mPktID = (byte)PacketType.PKT_SERIAL_NUM;
        public uint mSerialNum;
        public byte mRsvd;
        /// <summary>
        /// Sized from the static MAX_SERIAL. Static initializers run before any instance exists, so
        /// the buffer is 9 bytes even though MAX_SERIAL is declared below.
        /// </summary>
        public byte[] mSerialNo_to_write = new byte[MAX_SERIAL];
        public string mSerialNumber;

        private static int MAX_SERIAL = 9;

        public SerialNumber(string serial)
        {
            //set default state
            mSerialNumber = serial;
        }

        public override byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                // Rebuilt from mSerialNumber on every call, so a changed string takes effect at
                // the next send, and longer serials are cut to 9 bytes. Example: "12345" becomes
                // its five bytes plus four zeros.
                ByteArrayFromString(mSerialNo_to_write, mSerialNumber);

                // The type byte is the constant, not mPktID, so a packet type read by
                // FromByteArray is not sent back.
                writer.Write((byte)PacketType.PKT_SERIAL_NUM);
                writer.Write(Message.deviceSerialNumber);

                writer.Write(mRsvd);
                writer.Write(mSerialNo_to_write);

                return ms.ToArray();
            }
        }

        public override void FromByteArray(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                mPktID = reader.ReadByte();
                mSerialNum = reader.ReadUInt32();

                mRsvd = reader.ReadByte();
                // Fills only the raw buffer and leaves mSerialNumber with its old text;
                // StringFromByteArray can turn the buffer back into a string.
                mSerialNo_to_write = reader.ReadBytes(MAX_SERIAL);
            }
        }

        public async Task<bool> WriteAsync()
        {
            // Succeeds only on an Ack reply.
            return await WriteAsync(this.ToByteArray());
        }
    }

    /// <summary>
    /// Ack and Nak reply layout of 24 bytes, all multi-byte values little-endian. CheckAckNak
    /// parses every Ack and Nak through this class.
    /// </summary>
    [Serializable()]
    public class Ack: Message
    {
        public byte mPktID;
        public uint mSerialNum;

        public byte mCurrentProgram;
        public byte mStatusFlags1;
        public byte mStatusFlags2;
        public byte mUnitType;
        public byte mLang;
        public byte mVerMaj;
        public byte mVerMinA;
        public byte mVerMinB;
        public UInt16 mTotalCycles;
        public byte mSerNumWritten;
        public UInt16 mSecretCycles;
        public UInt32 mMicroSerialNum;
        public byte mProductID;
        public UInt16 mPassword;


        public override byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                writer.Write(mPktID);
                // Writes the shared deviceSerialNumber, not mSerialNum, so re-serializing a parsed
                // Ack after the shared serial changes gives different bytes from those received.
                writer.Write(Message.deviceSerialNumber);

                writer.Write(mCurrentProgram);
                writer.Write(mStatusFlags1);
                writer.Write(mStatusFlags2);
                writer.Write(mUnitType);
                writer.Write(mLang);
                writer.Write(mVerMaj);
                writer.Write(mVerMinA);
                writer.Write(mVerMinB);
                writer.Write(mTotalCycles);
                writer.Write(mSerNumWritten);
                writer.Write(mSecretCycles);
                writer.Write(mMicroSerialNum);
                writer.Write(mProductID);
                writer.Write(mPassword);

                return ms.ToArray();
            }
        }

        public override void FromByteArray(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                // Expects at least 24 bytes; shorter input throws EndOfStreamException.
                mPktID              = reader.ReadByte();
                mSerialNum          = reader.ReadUInt32();

                mCurrentProgram     = reader.ReadByte();
                mStatusFlags1       = reader.ReadByte();
                mStatusFlags2       = reader.ReadByte();
                mUnitType           = reader.ReadByte();
                mLang               = reader.ReadByte();
                mVerMaj             = reader.ReadByte();
                mVerMinA            = reader.ReadByte();
                mVerMinB            = reader.ReadByte();
                mTotalCycles        = reader.ReadUInt16();
                mSerNumWritten      = reader.ReadByte();
                mSecretCycles       = reader.ReadUInt16();
                mMicroSerialNum     = reader.ReadUInt32();
                mProductID          = reader.ReadByte();
                mPassword           = reader.ReadUInt16();
            }
        }

    }

}
