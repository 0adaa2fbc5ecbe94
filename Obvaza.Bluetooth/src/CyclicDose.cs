/*
 * Holds a per-pump dose record that is read from the unit by index, with the same layout as Cycles
 * but with doses in place of counts. The bytes are packet id, 4-byte serial, program and two
 * status-flag bytes, then ten little-endian 16-bit doses at offsets 8–27, then the exit code at 28
 * and the memory location at 29. Pump n's dose starts at offset 8+2n; pump 3's, for example,
 * starts at 14.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    [Serializable]
    public class CyclicDose : Message
    {
        /// <summary>
        /// Set only by FromByteArray; outgoing packets carry Message.deviceSerialNumber.
        /// </summary>
        public uint mSerialNum;

        public byte mPktID = (byte)PacketType.PKT_CYC_DOSE;
        /// <summary>
        /// ToByteArray and FromByteArray both index this array from 0 to PKT_MAXPUMPS−1, so it must
        /// keep at least ten entries.
        /// </summary>
        public ushort[] mPumpDose = new ushort[PKT_MAXPUMPS];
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
                        writer.Write(this.mPumpDose[pumpIndex]);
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
                    this.mPumpDose[pumpIndex] = reader.ReadUInt16();
                }

                this.mExitCode = reader.ReadByte();
                this.mMemLocation = reader.ReadByte();
            }
        }

        public async Task<bool> ReadAsync(byte index)
        {
            // The index is the poll parameter that picks which stored dose record the unit
            // returns.
            Poll p = new Poll(PollCommand.CMD_GET_CYC_DOSE, index, 0, 0, 0, 0);
            return await this.ReadAsync(p, PacketType.PKT_CYC_DOSE);
        }
    }
}
