/*
 * Represents the customer-name packet, which is read from or written to the unit in one of two
 * sections. ToByteArray and FromByteArray convert between the fields and the wire layout: packet
 * id at offset 0, a 4-byte serial from offset 1, the section byte at offset 5, then 25 name bytes.
 * ReadAsync polls for a section, and in verify mode it re-serializes the result and checks it.
 * Both WriteAsync overloads set the section and then send the serialized bytes. The name string
 * and the mName buffer are kept in step by the Message helpers ByteArrayFromString and
 * StringFromByteArray.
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
    public class CustomerName : Message, ISerializable
    {
        /// <summary>
        /// Only FromByteArray fills this field; ToByteArray sends Message.deviceSerialNumber
        /// instead, so changing it has no effect on outgoing packets.
        /// </summary>
        public uint mSerialNum;

        public byte mPktID = (byte)PacketType.PKT_CUSTNAME;
        /// <summary>
        /// The section is 0 for the first string and 1 for the second; the Read and Write methods
        /// set it from their firstString argument.
        /// </summary>
        byte mSection;
        public string mCustomerName;     // max 25 characters
        /// <summary>
        /// Fixed 25-byte wire buffer for the name. FromByteArray replaces it with whatever
        /// ReadBytes returns, which is shorter than 25 if the data ends early.
        /// </summary>
        byte[] mName = new byte[MAX_CUSTOMER_NAME];

        private static int MAX_CUSTOMER_NAME = 25;

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // Copies the current string into the buffer before anything is written, so the
                    // packet always carries the latest mCustomerName.
                    ByteArrayFromString(this.mName, this.mCustomerName);

                    writer.Write(this.mPktID);
                    writer.Write(deviceSerialNumber);
                    writer.Write(this.mSection);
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
                this.mSection = reader.ReadByte();
                this.mName = reader.ReadBytes(MAX_CUSTOMER_NAME);
                this.mCustomerName = StringFromByteArray(this.mName);
            }
        }

        /// <summary>
        /// Restores only the three values GetObjectData stores; the serial stays 0 and mName is a
        /// fresh zeroed buffer until the next ToByteArray call.
        /// </summary>
        protected CustomerName(
            SerializationInfo info,
            StreamingContext context)
        {
            this.mPktID = info.GetByte("PktID");
            this.mSection = info.GetByte("Section");
            this.mCustomerName = info.GetString("Name");
        }

        [SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(
            SerializationInfo info,
            StreamingContext context)
        {
            info.AddValue("PktID", this.mPktID);
            info.AddValue("Section", this.mSection);
            info.AddValue("Name", this.mCustomerName);
        }

        public CustomerName()
        {
            this.mPktID = (byte)PacketType.PKT_CUSTNAME;
            this.mMaxStringLen = MAX_CUSTOMER_NAME;
            this.mName[0] = 0;
            this.mSection = 0;
        }

        /// <summary>
        /// Sets the name; mSection keeps its default.
        /// </summary>
        public CustomerName(string name)
        {
            this.mPktID = (byte)PacketType.PKT_CUSTNAME;
            this.mMaxStringLen = MAX_CUSTOMER_NAME;
            this.mCustomerName = name;
        }

        public async Task<bool> ReadAsync(bool firstString = true)
        {
            // Sets the section before building the poll, because the same value is the poll's
            // parameter and is also written back by the later ToByteArray in verify mode.
            this.mSection = (byte)(firstString == true ? 0 : 1);
            bool ok = await this.ReadAsync(new Poll(PollCommand.CMD_GET_CUSTNAME, this.mSection, 0, 0, 0, 0), PacketType.PKT_CUSTNAME);

            // Verification re-serializes the fields that were just received and passes those bytes
            // to VerifyData.
            if (ok && Message.VerifyMode)
                ok = this.VerifyData(this.ToByteArray());

            return ok;
        }

        public async Task<bool> WriteAsync(string name, bool firstString)
        {
            this.mSection = (byte)(firstString == true ? 0 : 1);
            this.mCustomerName = name;

            return await this.WriteAsync(this.ToByteArray());
        }

        public async Task<bool> WriteAsync(bool firstString)
        {
            // Sends the current mCustomerName with only the section changed.
            this.mSection = (byte)(firstString == true ? 0 : 1);

            return await this.WriteAsync(this.ToByteArray());
        }
    }
}
