using System;
using System.IO;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    /// <summary>
    /// Automatic formula select settings, 9 bytes: ID, 4-byte serial, mode (0 binary, 1 timed,
    /// 2 timed plus), set-up time in seconds (2 bytes), acceptance time in seconds.
    /// </summary>
    [Serializable]
    public class AutoFS : Message
    {
        public byte mPktID = (byte)PacketType.PKT_AUTO_FS;
        public uint mSerialNum;

        public byte mAutofs_mode;
        public ushort mAutofs_time;
        public byte mAutofs_accept_time;

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    writer.Write(Message.deviceSerialNumber);
                    writer.Write(this.mAutofs_mode);
                    writer.Write(this.mAutofs_time);
                    writer.Write(this.mAutofs_accept_time);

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
                this.mAutofs_mode = reader.ReadByte();
                this.mAutofs_time = reader.ReadUInt16();
                this.mAutofs_accept_time = reader.ReadByte();
            }
        }

        public async Task<bool> ReadAsync()
        {
            bool ok = await this.ReadAsync(new Poll(PollCommand.CMD_GET_AUTOFS_CFG), PacketType.PKT_AUTO_FS);

            if (ok && Message.VerifyMode)
                ok = this.VerifyData(this.ToByteArray());

            return ok;
        }

        public async Task<bool> WriteAsync()
        {
            this.mPktID = (byte)PacketType.PKT_AUTO_FS;
            return await this.WriteAsync(this.ToByteArray());
        }
    }
}
