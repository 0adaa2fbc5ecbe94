/*
 * Holds the second block of global settings: a speed byte for each of ten pumps, three 16-bit
 * times, and a byte for each of ten pumps. The wire order is packet id, 4-byte serial, speeds at
 * 5–14, times at 15–20 (little-endian), then pump bytes at 21–30. It uses the same read, verify
 * and write pattern as Global1, with poll parameter 1. New instances start with every speed at 80
 * and every time and pump byte at 0.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    [Serializable]
    public class Global2 : Message
    {
        /// <summary>
        /// Only received data sets this; ToByteArray writes Message.deviceSerialNumber.
        /// </summary>
        public uint mSerialNum;

        public byte mPktID = (byte)PacketType.PKT_GLOBAL2;
        public byte[] mPumpSpeed = new byte[PKT_MAXPUMPS];
        /// <summary>
        /// Fixed at three entries; both conversion loops hardcode the count 3.
        /// </summary>
        public ushort[] mFvTime = new ushort[3];    // Sec
        public byte[] mFVpump = new byte[PKT_MAXPUMPS];
        private static int PKT_MAXPUMPS = 10;

        public Global2()
        {
            for (int pumpIndex = 0; pumpIndex < PKT_MAXPUMPS; pumpIndex++)
            {
                // These defaults are what WriteAsync sends if nothing has been read or set first.
                this.mPumpSpeed[pumpIndex] = 80;
                this.mFVpump[pumpIndex] = 0;
            }

            mFvTime[0] = 0;
            mFvTime[1] = 0;
            mFvTime[2] = 0;
        }

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    writer.Write(deviceSerialNumber);

                    for (int pumpIndex = 0; pumpIndex < PKT_MAXPUMPS; pumpIndex++)
                    {
                        writer.Write(this.mPumpSpeed[pumpIndex]);
                    }

                    for (int timeIndex = 0; timeIndex < 3; timeIndex++)
                    {
                        writer.Write(this.mFvTime[timeIndex]);
                    }

                    for (int pumpIndex = 0; pumpIndex < PKT_MAXPUMPS; pumpIndex++)
                    {
                        writer.Write(this.mFVpump[pumpIndex]);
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
                this.mSerialNum = reader.ReadUInt32();

                for (int pumpIndex = 0; pumpIndex < PKT_MAXPUMPS; pumpIndex++)
                {
                    this.mPumpSpeed[pumpIndex] = reader.ReadByte();
                }

                for (int timeIndex = 0; timeIndex < 3; timeIndex++)
                {
                    this.mFvTime[timeIndex] = reader.ReadUInt16();
                }

                for (int pumpIndex = 0; pumpIndex < PKT_MAXPUMPS; pumpIndex++)
                {
                    this.mFVpump[pumpIndex] = reader.ReadByte();
                }
            }
        }

        public async Task<bool> ReadAsync()
        {
            // Parameter 1 with the expected type PKT_GLOBAL2 picks this block under the shared
            // CMD_GET_GLOBAL command.
            bool ok = await this.ReadAsync(new Poll(PollCommand.CMD_GET_GLOBAL, 1, 0, 0, 0, 0), PacketType.PKT_GLOBAL2);

            if (ok && Message.VerifyMode)
                ok = this.VerifyData(this.ToByteArray());

            return ok;
        }

        public async Task<bool> WriteAsync()
        {
            // Re-tags the packet in case FromByteArray replaced the id.
            mPktID = (byte)PacketType.PKT_GLOBAL2;
            return await this.WriteAsync(this.ToByteArray());
        }
    }
}
