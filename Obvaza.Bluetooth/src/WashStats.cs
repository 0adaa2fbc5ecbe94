using System;
using System.IO;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    /// <summary>
    /// Wash statistics, 32 bytes: ID, 4-byte serial, then 27 bytes of counters kept as the unit
    /// sends them.
    /// </summary>
    [Serializable]
    public class WashStats : Message
    {
        public byte mPktID = (byte)PacketType.PKT_WASHSTAT;
        public uint mSerialNum;

        public byte[] mData = new byte[DATA_SIZE];

        private static int DATA_SIZE = 27;

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    writer.Write(Message.deviceSerialNumber);
                    writer.Write(this.mData);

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
                this.mData = reader.ReadBytes(DATA_SIZE);
            }
        }

        public async Task<bool> ReadAsync()
        {
            return await this.ReadAsync(new Poll(PollCommand.CMD_GET_WASHSTAT), PacketType.PKT_WASHSTAT);
        }
    }
}
