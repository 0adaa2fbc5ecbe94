/*
 * Sends the one-packet PKT_OBVAZA message, which is just the packet id and the device serial. The
 * same id is used as the first step of UnitFunctions.EraseEepromAsync.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    public class UnlockObvaza : Message
    {
        public byte mPktID;
        public uint mSerialNum;

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    // Outgoing packets always carry Message.deviceSerialNumber; mSerialNum is only
                    // filled by FromByteArray.
                    writer.Write(Message.deviceSerialNumber);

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
            }
        }

        /// <summary>
        /// Without this the id would be 0, because the field has no initializer.
        /// </summary>
        public UnlockObvaza()
        {
            this.mPktID = (byte)PacketType.PKT_OBVAZA;
        }

        /// <summary>
        /// The packet has no payload beyond the id and serial, so nothing needs to be set before
        /// sending.
        /// </summary>
        public async Task<bool> WriteAsync()
        {
            return await this.WriteAsync(this.ToByteArray());
        }
    }
}
