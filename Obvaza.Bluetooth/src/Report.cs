/*
 * Holds a report packet for one program and one pump range: packet id, 4-byte serial, program
 * byte, range byte, then four PumpCycles entries. Each entry is serialized by its own ToByteArray
 * and parsed from exactly PumpCycles.PacketSize bytes. ReadAsync polls with the program and pump
 * group as the first two poll parameters.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    [Serializable]
    public class Report : Message
    {
        public uint mSerialNum;

        public byte mPktID = (byte)PacketType.PKT_REPORT;
        /// <summary>
        /// The entries start as null; FromByteArray creates all four, and ToByteArray needs all
        /// four to be non-null.
        /// </summary>
        public PumpCycles[] mPump = new PumpCycles[4];
        public byte mProgram;
        public byte mPump_range;
        
        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    writer.Write(Message.deviceSerialNumber);
                    writer.Write(this.mProgram);
                    writer.Write(this.mPump_range);

                    // Each entry adds its own bytes, so the packet length depends on PumpCycles'
                    // serialization.
                    for (int x = 0; x < 4; x++)
                        writer.Write(this.mPump[x].ToByteArray());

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
                this.mProgram = reader.ReadByte();
                this.mPump_range = reader.ReadByte();

                for (int x = 0; x < 4; x++)
                {
                    // A new PumpCycles is created for each slot, so earlier entries are replaced
                    // rather than reused.
                    this.mPump[x] = new PumpCycles();
                    this.mPump[x].FromByteArray(reader.ReadBytes(PumpCycles.PacketSize));
                }
            }
        }

        public async Task<bool> ReadAsync(byte program, byte pumpGroup)
        {
            // Nothing is verified here, unlike the name and global packets.
            return await this.ReadAsync(new Poll(PollCommand.CMD_GET_REPORT, program, pumpGroup, 0, 0, 0), PacketType.PKT_REPORT);
        }
    }
}
