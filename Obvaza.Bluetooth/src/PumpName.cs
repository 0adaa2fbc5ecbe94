/*
 * Represents one pump's name packet: packet id, 4-byte serial, pump index byte, then 25 name
 * bytes. It follows the same pattern as ProgName. ToByteArray fills the mName buffer from
 * mPumpName before writing, and FromByteArray rebuilds the string from the received buffer.
 * ReadAsync stores the pump index, polls for it and optionally verifies. WriteAsync sets the id,
 * index and name, then sends the packet.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Obvaza.Bluetooth
{
    [Serializable]
    public class PumpName : Message, ISerializable
    {
        public byte mPktID;
        public uint mSerialNum;

        /// <summary>
        /// Stored by ReadAsync before polling, so a verify-mode re-serialization carries the
        /// requested index.
        /// </summary>
        public byte mPump;       // 0 - 9
        public string mPumpName;     // max 25 characters
        public byte[] mName = new byte[MAX_PUMPNAME];

        private static int MAX_PUMPNAME = 25;
        
        /// <summary>
        /// Only the id, index and name come back; the serial stays 0 and mName is a new zeroed
        /// buffer.
        /// </summary>
        protected PumpName(
            SerializationInfo info,
            StreamingContext context)
        {
            this.mPktID = info.GetByte("PktID");
            this.mPump = info.GetByte("Pump");
            this.mPumpName = info.GetString("PumpName");
        }


        [SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(
            SerializationInfo info,
            StreamingContext context)
        {
            info.AddValue("PktID", this.mPktID);
            info.AddValue("Pump", this.mPump);
            info.AddValue("PumpName", this.mPumpName);
        }

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    writer.Write(Message.deviceSerialNumber);

                    // The name buffer is filled before the index is written, but the wire order is
                    // still index first, then name.
                    ByteArrayFromString(this.mName, this.mPumpName);
                    writer.Write(this.mPump);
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
                this.mPump = reader.ReadByte();
                // A short packet yields a shorter buffer than MAX_PUMPNAME, because ReadBytes
                // stops at the end of the stream.
                this.mName = reader.ReadBytes(MAX_PUMPNAME);
                this.mPumpName = StringFromByteArray(this.mName);
            }
        }

        /// <summary>
        /// Sets the id and length limit that ToByteArray and the base-class helpers rely on.
        /// </summary>
        public PumpName()
        {
            this.mPktID = (byte)PacketType.PKT_PUMPNAME;
            this.mMaxStringLen = MAX_PUMPNAME;
            this.mName[0] = 0;
            this.mPump = 0;
        }

        public async Task<bool> ReadAsync(byte pump)
        {
            this.mPump = pump;

            bool ok = await this.ReadAsync(new Poll(PollCommand.CMD_GET_PUMPNAME, this.mPump, 0, 0, 0, 0), PacketType.PKT_PUMPNAME);

            if (ok && Message.VerifyMode)
                ok = this.VerifyData(this.ToByteArray());

            return ok;
        }

        public async Task<bool> WriteAsync(byte pump, string name)
        {
            // Re-tags the packet as PKT_PUMPNAME in case a received packet changed mPktID.
            this.mPktID = (byte)PacketType.PKT_PUMPNAME;
            this.mPump = pump;
            this.mPumpName = name;

            return await this.WriteAsync(this.ToByteArray());
        }
    }
}
