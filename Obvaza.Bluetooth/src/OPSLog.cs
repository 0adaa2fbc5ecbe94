using System;
using System.IO;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    /// <summary>
    /// One block of the operations log, 32 bytes: ID, the number of entries used (0 to 7), two
    /// reserved bytes, then seven 32-bit entries. There is no room for the serial. A block of
    /// fewer than seven entries is the last.
    /// </summary>
    [Serializable]
    public class OPSLog : Message
    {
        public byte mPktID = (byte)PacketType.PKT_OPS_LOG;
        public byte mNoOfEntries;
        public ushort mReserved;
        public uint[] mLogEntry = new uint[MAX_ENTRIES];

        private static int MAX_ENTRIES = 7;

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    writer.Write(this.mNoOfEntries);
                    writer.Write(this.mReserved);
                    for (int i = 0; i < MAX_ENTRIES; i++)
                    {
                        writer.Write(this.mLogEntry[i]);
                    }

                    return stream.ToArray();
                }
            }
        }

        public override void FromByteArray(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                this.mPktID = reader.ReadByte();
                this.mNoOfEntries = reader.ReadByte();
                this.mReserved = reader.ReadUInt16();
                for (int i = 0; i < MAX_ENTRIES; i++)
                {
                    this.mLogEntry[i] = reader.ReadUInt32();
                }
            }
        }

        public int NoOfLogMessages()
        {
            return Math.Min((int)this.mNoOfEntries, MAX_ENTRIES);
        }

        /// <summary>
        /// first is 1 to start again from the newest entry, 0 for the next block. A failed read
        /// leaves no entries.
        /// </summary>
        public async Task<bool> ReadAsync(byte first)
        {
            this.mNoOfEntries = 0;
            return await this.ReadAsync(new Poll(PollCommand.CMD_GET_OPS_LOG, first, 0, 0, 0, 0), PacketType.PKT_OPS_LOG);
        }
    }
}
