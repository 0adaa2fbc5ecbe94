using System;
using System.IO;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    /// <summary>
    /// Load pumps, 26 bytes: ID, 4-byte serial, the master load pump, then the load pump of each of
    /// the 20 programs.
    /// </summary>
    [Serializable]
    public class LastPumpSettings : Message
    {
        public byte mPktID = (byte)PacketType.PKT_SETLOADPUMP;
        public uint mSerialNum;

        public byte mMasterLoadPump;
        public byte[] mProgramLoadPump = new byte[MAX_PROGRAMS];

        private static int MAX_PROGRAMS = 20;

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    writer.Write(Message.deviceSerialNumber);
                    writer.Write(this.mMasterLoadPump);
                    writer.Write(this.mProgramLoadPump);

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
                this.mMasterLoadPump = reader.ReadByte();
                this.mProgramLoadPump = reader.ReadBytes(MAX_PROGRAMS);
            }
        }

        public async Task<bool> ReadAsync()
        {
            bool ok = await this.ReadAsync(new Poll(PollCommand.CMD_GET_LOAD_PUMPS), PacketType.PKT_SETLOADPUMP);

            if (ok && Message.VerifyMode)
                ok = this.VerifyData(this.ToByteArray());

            return ok;
        }

        public async Task<bool> WriteAsync()
        {
            this.mPktID = (byte)PacketType.PKT_SETLOADPUMP;
            return await this.WriteAsync(this.ToByteArray());
        }
    }
}
