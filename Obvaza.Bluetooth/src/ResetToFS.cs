using System;
using System.IO;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    /// <summary>
    /// Reset-to program settings, 8 bytes: ID, 4-byte serial, formula select type, reset-to option
    /// (0 the program below, 1 the last program, 2 program 00), program to reset to (from 1).
    /// </summary>
    [Serializable]
    public class ResetToFS : Message
    {
        public byte mPktID = (byte)PacketType.PKT_RESETTO_FS;
        public uint mSerialNum;

        public byte mFormulaSelectType;
        public byte mResetToOpt;
        public byte mProgramToResetTo;

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    writer.Write(Message.deviceSerialNumber);
                    writer.Write(this.mFormulaSelectType);
                    writer.Write(this.mResetToOpt);
                    writer.Write(this.mProgramToResetTo);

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
                this.mFormulaSelectType = reader.ReadByte();
                this.mResetToOpt = reader.ReadByte();
                this.mProgramToResetTo = reader.ReadByte();
            }
        }

        public async Task<bool> ReadAsync()
        {
            bool ok = await this.ReadAsync(new Poll(PollCommand.CMD_GET_RESETTOFS_CFG), PacketType.PKT_RESETTO_FS);

            if (ok && Message.VerifyMode)
                ok = this.VerifyData(this.ToByteArray());

            return ok;
        }

        public async Task<bool> WriteAsync()
        {
            this.mPktID = (byte)PacketType.PKT_RESETTO_FS;
            return await this.WriteAsync(this.ToByteArray());
        }
    }
}
