/*
 * Holds one cycle-time record that is read from the unit by index; this packet type is never
 * written. The packet id is at offset 0, the 4-byte serial at 1–4, then the program and two
 * status-flag bytes at 5–7. The start time is six single bytes at 8–13, in the order sec, min,
 * hrs, day, mth, yrs, and the end time uses the same order at 14–19. The exit code and memory
 * location follow at 20 and 21. ToByteArray and FromByteArray must list the fields in exactly this
 * order, or every later offset shifts.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    [Serializable]
    public class CycleTime : Message
    {
        /// <summary>
        /// Set from a received packet; outgoing bytes use Message.deviceSerialNumber instead.
        /// </summary>
        public uint mSerialNum;

        public byte mPktID = (byte)PacketType.PKT_CYCLE_TIME;
        public byte mCurrentProgram;
        public byte mStatusFlags1;
        public byte mStatusFlags2;
        /// <summary>
        /// Each time part takes one byte, so each value is limited to 0–255.
        /// </summary>
        public byte mStartSec;
        public byte mStartMin;
        public byte mStartHrs;
        public byte mStartDay;
        public byte mStartMth;
        public byte mStartYrs;
        public byte mEndSec;
        public byte mEndMin;
        public byte mEndHrs;
        public byte mEndDay;
        public byte mEndMth;
        public byte mEndYrs;
        public byte mExitCode;
        public byte mMemLocation;

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    // BinaryWriter writes multi-byte values little-endian, which matches the
                    // ReadUInt32 in FromByteArray.
                    writer.Write(Message.deviceSerialNumber);
                    writer.Write(this.mCurrentProgram);
                    writer.Write(this.mStatusFlags1);
                    writer.Write(this.mStatusFlags2);
                    writer.Write(this.mStartSec);
                    writer.Write(this.mStartMin);
                    writer.Write(this.mStartHrs);
                    writer.Write(this.mStartDay);
                    writer.Write(this.mStartMth);
                    writer.Write(this.mStartYrs);
                    writer.Write(this.mEndSec);
                    writer.Write(this.mEndMin);
                    writer.Write(this.mEndHrs);
                    writer.Write(this.mEndDay);
                    writer.Write(this.mEndMth);
                    writer.Write(this.mEndYrs);
                    writer.Write(this.mExitCode);
                    writer.Write(this.mMemLocation);

                    return stream.ToArray();
                }
            }
        }

        public override void FromByteArray(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                this.mPktID = reader.ReadByte();
                // A packet shorter than the 22 bytes listed here makes a later ReadByte throw
                // EndOfStreamException.
                this.mSerialNum = reader.ReadUInt32();
                this.mCurrentProgram = reader.ReadByte();
                this.mStatusFlags1 = reader.ReadByte();
                this.mStatusFlags2 = reader.ReadByte();
                this.mStartSec = reader.ReadByte();
                this.mStartMin = reader.ReadByte();
                this.mStartHrs = reader.ReadByte();
                this.mStartDay = reader.ReadByte();
                this.mStartMth = reader.ReadByte();
                this.mStartYrs = reader.ReadByte();
                this.mEndSec = reader.ReadByte();
                this.mEndMin = reader.ReadByte();
                this.mEndHrs = reader.ReadByte();
                this.mEndDay = reader.ReadByte();
                this.mEndMth = reader.ReadByte();
                this.mEndYrs = reader.ReadByte();
                this.mExitCode = reader.ReadByte();
                this.mMemLocation = reader.ReadByte();
            }
        }

        /// <summary>
        /// The index is sent as the poll's parameter to pick which stored record comes back; the
        /// response is expected to be a PKT_CYCLE_TIME packet.
        /// </summary>
        public async Task<bool> ReadAsync(byte index)
        {
            Poll p = new Poll(PollCommand.CMD_GET_CYCLE_TIME, index, 0, 0, 0, 0);
            return await this.ReadAsync(p, PacketType.PKT_CYCLE_TIME);
        }
    }
}
