/*
 * Holds the first block of global unit settings, which can be read, verified and written as one
 * packet. The wire layout is packet id (0), serial (1–4), three reserved bytes (5–7), unit type
 * and language (8–9), three 16-bit access codes (10–15), signal time (16), interrupt delay
 * (17–18), interrupt pin (19), reset delay (20–21), reset flags (22–23), program-stop enable (24),
 * last-erased day, month and year (25–27), then the view, flush, relay and safety-stop modes
 * (28–31). ReadAsync polls with parameter 0 and, in verify mode, compares the re-serialized fields
 * using the overridden VerifyData. WriteAsync sends the current fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    [Serializable]
    public class Global1 : Message
    {
        /// <summary>
        /// Received serial; ToByteArray writes Message.deviceSerialNumber rather than this field.
        /// </summary>
        public uint mSerialNum;

        public byte mPktID = (byte)PacketType.PKT_GLOBAL1;
        public byte mReserved1;
        public byte mReserved2;
        public byte mReserved3;

        public byte mUnitType;
        public byte mLang;
        /// <summary>
        /// Each access code is two bytes, little-endian on the wire.
        /// </summary>
        public ushort mAccessCode1;
        public ushort mAccessCode2;
        public ushort mAccessCode3;
        public byte mSignalTime;    // msec
        public ushort mIntDelay;    // msec
        public byte mIntPin;        // pin#
        public ushort mResetDelay;  // msec
        public byte mResetDelayOn;
        public byte mResetOn;       // pin#
        public byte mPrmPStopEnbl;
        public byte mLastErasedDay;
        public byte mLastErasedMonth;
        public byte mLastErasedYear;
        public byte mViewMode;
        public byte mFlushMode;
        public byte mRelayMode;
        public byte mSafetyStopMode;

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    // The offsets that VerifyData skips assume that this value takes four bytes,
                    // matching the ReadUInt32 on the read side.
                    writer.Write(deviceSerialNumber);

                    writer.Write(this.mReserved1);
                    writer.Write(this.mReserved2);
                    writer.Write(this.mReserved3);

                    writer.Write(this.mUnitType);
                    writer.Write(this.mLang);

                    writer.Write(this.mAccessCode1);
                    writer.Write(this.mAccessCode2);
                    writer.Write(this.mAccessCode3);
                    writer.Write(this.mSignalTime);
                    writer.Write(this.mIntDelay);    // msec
                    writer.Write(this.mIntPin);        // pin#
                    writer.Write(this.mResetDelay);  // msec
                    writer.Write(this.mResetDelayOn);
                    writer.Write(this.mResetOn);       // pin#
                    writer.Write(this.mPrmPStopEnbl);
                    writer.Write(this.mLastErasedDay);
                    writer.Write(this.mLastErasedMonth);
                    writer.Write(this.mLastErasedYear);
                    writer.Write(this.mViewMode);
                    writer.Write(this.mFlushMode);
                    writer.Write(this.mRelayMode);
                    writer.Write(this.mSafetyStopMode);

                    return stream.ToArray();
                }
            }
        }

        public override void FromByteArray(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                this.mPktID = reader.ReadByte();
                this.mSerialNum = reader.ReadUInt32();

                this.mReserved1 = reader.ReadByte();
                this.mReserved2 = reader.ReadByte();
                this.mReserved3 = reader.ReadByte();

                this.mUnitType = reader.ReadByte();
                this.mLang = reader.ReadByte();
                this.mAccessCode1 = reader.ReadUInt16();
                this.mAccessCode2 = reader.ReadUInt16();
                this.mAccessCode3 = reader.ReadUInt16();
                this.mSignalTime = reader.ReadByte();
                this.mIntDelay = reader.ReadUInt16();    // msec
                this.mIntPin = reader.ReadByte();        // pin#
                this.mResetDelay = reader.ReadUInt16();  // msec
                this.mResetDelayOn = reader.ReadByte();
                this.mResetOn = reader.ReadByte();       // pin#
                this.mPrmPStopEnbl = reader.ReadByte();
                this.mLastErasedDay = reader.ReadByte();
                this.mLastErasedMonth = reader.ReadByte();
                this.mLastErasedYear = reader.ReadByte();
                this.mViewMode = reader.ReadByte();
                this.mFlushMode = reader.ReadByte();
                this.mRelayMode = reader.ReadByte();
                this.mSafetyStopMode = reader.ReadByte();
            }
        }

        /// <summary>
        /// Compares every byte of data against verifyData except offsets 5 to 7 (reserved), 10 to
        /// 15 (access-code bytes) and 25 to 27 (last-erased date). data must not be longer than
        /// verifyData, or indexing throws.
        /// </summary>
        public override bool VerifyData(byte[] data)
        {
            // The loop is bounded by data, so verifyData may be longer than data but not shorter.
            for (int i = 0; i < data.Length; i++)
            {
                // The nested ifs act as a single AND: a byte is compared only when it lies outside
                // all three ranges. For example, i = 12 fails the second test and is skipped,
                // while i = 28 passes all three tests and is compared.
                if (i < 5 || i > 7) // These bytes are ignored by verify
                    if (i < 10 || i > 15)
                        if (i < 25 || i > 27)
                            if (data[i] != verifyData[i])
                                return false;

                // otherwise do nothing in case i is in that range
            }

            // Every compared byte matched, including the serial bytes at 1–4.
            return true;
        }

        public async Task<bool> ReadAsync()
        {
            // Uses the same command as Global2; the parameter 0 (rather than 1) together with the
            // expected PKT_GLOBAL1 type selects this block.
            bool ok = await this.ReadAsync(new Poll(PollCommand.CMD_GET_GLOBAL, 0, 0, 0, 0, 0), PacketType.PKT_GLOBAL1);

            if (ok && Message.VerifyMode)
                ok = this.VerifyData(this.ToByteArray());

            return ok;
        }

        public async Task<bool> WriteAsync()
        {
            // Resets the packet id in case a received packet overwrote it, so the outgoing packet
            // is always tagged PKT_GLOBAL1.
            mPktID = (byte)PacketType.PKT_GLOBAL1;
            return await this.WriteAsync(this.ToByteArray());
        }
    }
}
