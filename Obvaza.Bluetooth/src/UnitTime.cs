using System;
using System.IO;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    /// <summary>
    /// The unit's clock, 11 bytes: ID, 4-byte serial, then seconds, minutes, hours, day, month and
    /// two-digit year, one byte each, in the order of the Poll clock fields.
    /// </summary>
    [Serializable]
    public class UnitTime : Message
    {
        public byte mPktID = (byte)PacketType.PKT_UNIT_TIME;
        public uint mSerialNum;

        public byte mRtcSec;
        public byte mRtcMin;
        public byte mRtcHr;
        public byte mRtcDay;
        public byte mRtcMth;
        public byte mRtcYr;

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    writer.Write(Message.deviceSerialNumber);
                    writer.Write(this.mRtcSec);
                    writer.Write(this.mRtcMin);
                    writer.Write(this.mRtcHr);
                    writer.Write(this.mRtcDay);
                    writer.Write(this.mRtcMth);
                    writer.Write(this.mRtcYr);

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
                this.mRtcSec = reader.ReadByte();
                this.mRtcMin = reader.ReadByte();
                this.mRtcHr = reader.ReadByte();
                this.mRtcDay = reader.ReadByte();
                this.mRtcMth = reader.ReadByte();
                this.mRtcYr = reader.ReadByte();
            }
        }

        public async Task<bool> ReadAsync()
        {
            return await this.ReadAsync(new Poll(PollCommand.CMD_GET_UNIT_TIME), PacketType.PKT_UNIT_TIME);
        }

        /// <summary>
        /// Sends the PC's local time, year as two digits.
        /// </summary>
        public async Task<bool> SetTimeAsync()
        {
            DateTime now = DateTime.Now;

            this.mPktID = (byte)PacketType.PKT_UNIT_TIME;
            this.mRtcSec = (byte)now.Second;
            this.mRtcMin = (byte)now.Minute;
            this.mRtcHr = (byte)now.Hour;
            this.mRtcDay = (byte)now.Day;
            this.mRtcMth = (byte)now.Month;
            this.mRtcYr = (byte)(now.Year % 100);

            return await this.WriteAsync(this.ToByteArray());
        }
    }
}
