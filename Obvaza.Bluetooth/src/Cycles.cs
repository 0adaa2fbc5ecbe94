/*
 * Holds a per-pump cycle-count record that is read from the unit by index. The layout is packet
 * id, 4-byte serial, program, two status-flag bytes, then ten 16-bit counts, then the exit code
 * and memory location: 30 bytes in all. Counts are little-endian, so pump n's count sits at
 * offsets 8+2n and 9+2n. For example, a count of 300 (0x012C) for pump 0 appears as 2C 01 at
 * offsets 8 and 9.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    [Serializable]
    public class Cycles : Message
    {
        /// <summary>
        /// Filled only from received data; ToByteArray writes Message.deviceSerialNumber in its
        /// place.
        /// </summary>
        public uint mSerialNum;

        public byte mPktID = (byte)PacketType.PKT_CYCLES;
        /// <summary>
        /// One entry per pump. The loops in both conversion methods run exactly PKT_MAXPUMPS times,
        /// so the array must keep at least that length.
        /// </summary>
        public ushort[] mPumpCycles = new ushort[PKT_MAXPUMPS];
        private static int PKT_MAXPUMPS = 10;
        public byte mCurrentProgram;
        public byte mStatusFlags1;
        public byte mStatusFlags2;
        public byte mExitCode;
        public byte mMemLocation;

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    writer.Write(Message.deviceSerialNumber);
                    writer.Write(this.mCurrentProgram);
                    writer.Write(this.mStatusFlags1);
                    writer.Write(this.mStatusFlags2);

                    for (int pumpIndex = 0; pumpIndex < PKT_MAXPUMPS; pumpIndex++)
                    {
                        writer.Write(this.mPumpCycles[pumpIndex]);
                    }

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
                this.mSerialNum = reader.ReadUInt32();
                this.mCurrentProgram = reader.ReadByte();
                this.mStatusFlags1 = reader.ReadByte();
                this.mStatusFlags2 = reader.ReadByte();

                for (int pumpIndex = 0; pumpIndex < PKT_MAXPUMPS; pumpIndex++)
                {
                    this.mPumpCycles[pumpIndex] = reader.ReadUInt16();
                }

                this.mExitCode = reader.ReadByte();
                this.mMemLocation = reader.ReadByte();
            }
        }

        public async Task<bool> ReadAsync(byte index)
        {
            // The index goes into the poll as its parameter to select the record.
            Poll p = new Poll(PollCommand.CMD_GET_CYCLES, index, 0, 0, 0, 0);
            return await this.ReadAsync(p, PacketType.PKT_CYCLES);
        }
    }
}
