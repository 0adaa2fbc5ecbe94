using System;
using System.IO;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    /// <summary>
    /// Pump calibrations. On the wire a packet carries one section of five pumps, 31 bytes: ID,
    /// 4-byte serial, section (0 = pumps 1 to 5, 1 = pumps 6 to 10), then five 5-byte PCal blocks.
    /// While mSaveRestore is set, ToByteArray and FromByteArray carry all ten pumps (56 bytes);
    /// reads and writes to the unit always send one section.
    /// </summary>
    [Serializable]
    public class PumpCal : Message
    {
        public static bool mSaveRestore = false;

        public byte mPktID = (byte)PacketType.PKT_PUMPCAL;
        public uint mSerialNum;

        public byte mSection;
        public PCal[] mPump = new PCal[MAX_PUMPS];

        private static int MAX_PUMPS = 10;
        private bool mOnWire = false;

        public PumpCal()
        {
            for (int pump = 0; pump < MAX_PUMPS; pump++)
            {
                this.mPump[pump] = new PCal();
            }
        }

        public override byte[] ToByteArray()
        {
            return this.ToByteArray(mSaveRestore && !this.mOnWire);
        }

        /// <summary>
        /// A section is placed by the section byte it carries.
        /// </summary>
        public override void FromByteArray(byte[] data)
        {
            bool allPumps = mSaveRestore && !this.mOnWire;

            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                this.mPktID = reader.ReadByte();
                this.mSerialNum = reader.ReadUInt32();
                this.mSection = reader.ReadByte();

                int first = allPumps ? 0 : this.mSection * 5;
                for (int pump = first; pump < (allPumps ? MAX_PUMPS : first + 5); pump++)
                {
                    this.mPump[pump].FromByteArray(reader.ReadBytes(PCal.PacketSize));
                }
            }
        }

        private byte[] ToByteArray(bool allPumps)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    writer.Write(Message.deviceSerialNumber);
                    writer.Write(this.mSection);

                    int first = allPumps ? 0 : this.mSection * 5;
                    for (int pump = first; pump < (allPumps ? MAX_PUMPS : first + 5); pump++)
                    {
                        writer.Write(this.mPump[pump].ToByteArray());
                    }

                    return stream.ToArray();
                }
            }
        }

        public async Task<bool> ReadAsync(bool firstGroup = true)
        {
            this.mSection = (byte)(firstGroup ? 0 : 1);
            this.mOnWire = true;
            try
            {
                bool ok = await this.ReadAsync(new Poll(PollCommand.CMD_GET_PUMPCAL, this.mSection, 0, 0, 0, 0), PacketType.PKT_PUMPCAL);

                if (ok && Message.VerifyMode)
                    ok = this.VerifyData(this.ToByteArray(false));

                return ok;
            }
            finally
            {
                this.mOnWire = false;
            }
        }

        public async Task<bool> WriteAsync(bool firstGroup = true)
        {
            this.mPktID = (byte)PacketType.PKT_PUMPCAL;
            this.mSection = (byte)(firstGroup ? 0 : 1);

            return await this.WriteAsync(this.ToByteArray(false));
        }
    }
}
