/*
 * Represents the unit-name packet: packet id, 4-byte serial, one unused byte that is always
 * written, then 25 name bytes. The conversion, read-with-verify and write methods follow the same
 * pattern as the other name packets. WriteAsync(String) replaces the name before sending, and
 * WriteAsync() sends the current one.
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
    public class UnitName : Message
    {
        public byte mPktID;
        public uint mSerialNum;

        /// <summary>
        /// The constructors set this to 0, but FromByteArray keeps whatever byte was received.
        /// </summary>
        public byte mUnused;
        public String mUnitName;     // max 25 characters
        public byte[] mName = new byte[MAX_UNITNAME];

        private static int MAX_UNITNAME = 25;   
        
        /// <summary>
        /// Restores the id and name only; the unused byte is reset to 0 and the serial is left at
        /// 0.
        /// </summary>
        protected UnitName(
            SerializationInfo info,
            StreamingContext context)
        {
            this.mPktID = info.GetByte("PktID");
            this.mUnused = 0;
            this.mUnitName = info.GetString("Name");
        }


        /// <summary>
        /// Stores two values, the id and the name, which are the ones the protected constructor
        /// reads back.
        /// </summary>
        [SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(
            SerializationInfo info,
            StreamingContext context)
        {
            info.AddValue("PktID", this.mPktID);
            info.AddValue("Name", this.mUnitName);
        }

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    writer.Write(Message.deviceSerialNumber);
                    // This keeps the name at offset 6, the same position it has in the other name
                    // packets.
                    writer.Write(this.mUnused);

                    ByteArrayFromString(this.mName, this.mUnitName);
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
                // The buffer is replaced by whatever ReadBytes returns, which is fewer than 25
                // bytes if the data is short.
                this.mName = reader.ReadBytes(MAX_UNITNAME);
                this.mUnitName = StringFromByteArray(this.mName);
            }
        }

        /// <summary>
        /// Sets the id and string length limit used by ToByteArray and the base-class helpers.
        /// </summary>
        public UnitName()
        {
            this.mPktID = (byte)PacketType.PKT_UNITNAME;
            this.mMaxStringLen = MAX_UNITNAME;
            this.mName[0] = 0;
            this.mUnused = 0;
        }

        public async Task<bool> ReadAsync()
        {
            // The unit has one name, so the poll takes no parameter.
            bool ok = await this.ReadAsync(new Poll(PollCommand.CMD_GET_UNITNAME), PacketType.PKT_UNITNAME);

            if (ok && Message.VerifyMode)
                ok = this.VerifyData(this.ToByteArray());

            return ok;
        }

        public async Task<bool> WriteAsync()
        {
            return await this.WriteAsync(this.ToByteArray());
        }

        public async Task<bool> WriteAsync(String name)
        {
            this.mUnitName = name;

            return await this.WriteAsync(this.ToByteArray());
        }
    }
}
