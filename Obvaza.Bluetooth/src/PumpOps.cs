/*
 * Builds a pump-operation command, made of a pump number, a command byte, a run time and a speed,
 * and sends it to the unit. The packet is packet id, 4-byte serial, then those four bytes in
 * order, nine bytes in all. Only WriteAsync is offered for sending; FromByteArray can parse the
 * same layout.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    [Serializable]
    public class PumpOps : Message
    {
        /// <summary>
        /// Filled only when parsing; ToByteArray sends Message.deviceSerialNumber.
        /// </summary>
        public uint mSerialNum;

        public byte mPktID = (byte)PacketType.PKT_PUMPOPS;
        public byte mPumpNumber;
        public byte mCommand;
        /// <summary>
        /// One byte each for run time and speed, so both are limited to 0–255.
        /// </summary>
        public byte mRunTime;
        public byte mSpeed;

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    writer.Write(Message.deviceSerialNumber);
                    writer.Write(this.mPumpNumber);
                    writer.Write(this.mCommand);
                    writer.Write(this.mRunTime);
                    writer.Write(this.mSpeed);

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
                this.mPumpNumber = reader.ReadByte();
                this.mCommand = reader.ReadByte();
                this.mRunTime = reader.ReadByte();
                this.mSpeed = reader.ReadByte();
            }
        }

        public async Task<bool> WriteAsync(byte pump, byte command, byte runTime, byte runSpeed)
        {
            // Forces the packet id before sending, whatever earlier parsing left in mPktID.
            mPktID = (byte)PacketType.PKT_PUMPOPS;

            this.mPumpNumber = pump;
            this.mCommand = command;
            this.mRunTime = runTime;
            this.mSpeed = runSpeed;

            return await this.WriteAsync(this.ToByteArray());
        }
    }
}
