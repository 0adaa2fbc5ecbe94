using System;
using System.IO;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    /// <summary>
    /// One program input's pump settings. On the wire a packet carries half of the ten pumps, 32
    /// bytes: ID, 4-byte serial, trigger, pulse count, then five 5-byte PumpConfig blocks. Program
    /// n's A code (0x40 + 2*(n-1)) carries pumps 1 to 5 and its B code pumps 6 to 10. While
    /// mSaveRestore is set, ToByteArray and FromByteArray carry all ten pumps (57 bytes) for the
    /// configuration file; reads and writes to the unit always send the half their code names.
    /// </summary>
    [Serializable]
    public class ProgramData : Message
    {
        public static bool mSaveRestore = false;

        public byte mPktID = (byte)PacketType.PKT_PROG1A;
        public uint mSerialNum;

        public byte mTrigID;
        public byte mPulseCount = 1;
        public PumpConfig[] mPump = new PumpConfig[MAX_PUMPS];

        private static int MAX_PUMPS = 10;
        private bool mOnWire = false;

        public ProgramData()
        {
            for (int pump = 0; pump < MAX_PUMPS; pump++)
            {
                this.mPump[pump] = new PumpConfig();
            }
        }

        public override byte[] ToByteArray()
        {
            return this.ToByteArray(mSaveRestore && !this.mOnWire);
        }

        public override void FromByteArray(byte[] data)
        {
            bool allPumps = mSaveRestore && !this.mOnWire;

            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                this.mPktID = reader.ReadByte();
                this.mSerialNum = reader.ReadUInt32();
                this.mTrigID = reader.ReadByte();
                this.mPulseCount = reader.ReadByte();

                int first = allPumps ? 0 : this.FirstPump();
                for (int pump = first; pump < (allPumps ? MAX_PUMPS : first + 5); pump++)
                {
                    this.mPump[pump].FromByteArray(reader.ReadBytes(PumpConfig.PacketSize));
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
                    writer.Write(this.mTrigID);
                    writer.Write(this.mPulseCount);

                    int first = allPumps ? 0 : this.FirstPump();
                    for (int pump = first; pump < (allPumps ? MAX_PUMPS : first + 5); pump++)
                    {
                        writer.Write(this.mPump[pump].ToByteArray());
                    }

                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// A codes are even offsets from PKT_PROG1A and start at pump 1; B codes start at pump 6.
        /// </summary>
        private int FirstPump()
        {
            return ((this.mPktID - (byte)PacketType.PKT_PROG1A) & 1) * 5;
        }

        /// <summary>
        /// The first poll argument is the packet code, naming program and half; the second is the
        /// trigger.
        /// </summary>
        public async Task<bool> ReadAsync(PacketType packet, byte trigger)
        {
            this.mPktID = (byte)packet;
            this.mOnWire = true;
            try
            {
                bool ok = await this.ReadAsync(new Poll(PollCommand.CMD_GET_PROGDATA, (byte)packet, trigger, 0, 0, 0), packet);

                if (ok && Message.VerifyMode)
                    ok = this.VerifyData(this.ToByteArray(false));

                return ok;
            }
            finally
            {
                this.mOnWire = false;
            }
        }

        public async Task<bool> WriteAsync(PacketType packet)
        {
            this.mPktID = (byte)packet;

            return await this.WriteAsync(this.ToByteArray(false));
        }
    }
}
