using System;
using System.IO;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    /// <summary>
    /// Unit description packet, 31 bytes: ID, 4-byte serial, one unused byte written as zero, then
    /// a fixed 25-byte description.
    /// </summary>
    [Serializable]
    public class UnitDesc : Message
    {
        public byte mPktID = (byte)PacketType.PKT_UNIT_DESCRIPTION;
        public uint mSerialNum;

        public byte mUnused;
        public string mDescription;     // max 25 characters
        public byte[] mName = new byte[MAX_DESCRIPTION];

        private static int MAX_DESCRIPTION = 25;

        public UnitDesc()
        {
            this.mMaxStringLen = MAX_DESCRIPTION;
        }

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    writer.Write(Message.deviceSerialNumber);
                    writer.Write(this.mUnused);

                    ByteArrayFromString(this.mName, this.mDescription);
                    writer.Write(this.mName);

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
                this.mUnused = reader.ReadByte();
                this.mName = reader.ReadBytes(MAX_DESCRIPTION);
                this.mDescription = StringFromByteArray(this.mName);
            }
        }

        public async Task<bool> ReadAsync()
        {
            bool ok = await this.ReadAsync(new Poll(PollCommand.CMD_GET_UNIT_DESC), PacketType.PKT_UNIT_DESCRIPTION);

            if (ok && Message.VerifyMode)
                ok = this.VerifyData(this.ToByteArray());

            return ok;
        }

        /// <summary>
        /// Sets the description first, because ToByteArray encodes from mDescription.
        /// </summary>
        public async Task<bool> WriteAsync(string description)
        {
            this.mPktID = (byte)PacketType.PKT_UNIT_DESCRIPTION;
            this.mDescription = description;

            return await this.WriteAsync(this.ToByteArray());
        }
    }
}
