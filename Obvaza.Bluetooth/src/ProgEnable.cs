using System.IO;
using System.Threading.Tasks;
using Obvaza.Common;

namespace Obvaza.Bluetooth
{
    /// <summary>
    /// Which inputs of which programs are in use, 30 bytes: ID, 4-byte serial, then the packed
    /// ProgramInputStatus: 20 bytes for inputs 1 to 8 (one byte a program) and 5 bytes for inputs
    /// 9 and 10 (two bits a program).
    /// </summary>
    public class ProgEnable : Message
    {
        public byte mPktID = (byte)PacketType.PKT_PROG_ENABLE;
        public uint mSerialNum;

        public ProgramInputStatus _programInputStatus = new ProgramInputStatus(new byte[20], new byte[5]);

        /// <summary>
        /// The grid the pages edit is packed afresh on every encode.
        /// </summary>
        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    writer.Write(Message.deviceSerialNumber);
                    writer.Write(this._programInputStatus.BoolToBytes1to8());
                    writer.Write(this._programInputStatus.BoolToBytes9to10());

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
                this._programInputStatus._Trigs1_8 = reader.ReadBytes(20);
                this._programInputStatus._Trigs9_10 = reader.ReadBytes(5);
                this._programInputStatus.ByteArraysToBool(this._programInputStatus._Trigs1_8, this._programInputStatus._Trigs9_10);
            }
        }

        public async Task<bool> ReadAsync()
        {
            bool ok = await this.ReadAsync(new Poll(PollCommand.CMD_GET_EN_PROGS), PacketType.PKT_PROG_ENABLE);

            if (ok && Message.VerifyMode)
                ok = this.VerifyData(this.ToByteArray());

            return ok;
        }

        public async Task<bool> WriteAsync()
        {
            this.mPktID = (byte)PacketType.PKT_PROG_ENABLE;
            return await this.WriteAsync(this.ToByteArray());
        }
    }
}
