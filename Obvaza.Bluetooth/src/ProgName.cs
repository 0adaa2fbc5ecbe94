/*
 * Represents one program's name packet: packet id, 4-byte serial, program index byte, then 25 name
 * bytes. ToByteArray copies mProgramName into the mName buffer and writes it. FromByteArray does
 * the reverse through StringFromByteArray. ReadAsync polls by program index and can verify the
 * result. The WriteAsync overloads either set the index and name first or send the current values.
 * GetObjectData and the protected constructor round-trip only the id, index and name.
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
    public class ProgName : Message, ISerializable
    {
        public byte mPktID;
        public uint mSerialNum;

        /// <summary>
        /// The index also serves as the poll parameter in ReadAsync.
        /// </summary>
        public byte mProgram;    // 0 - 7
        public string mProgramName;  // max 25 characters (ASCII)
        public byte[] mName = new byte[MAX_PROGNAME];
        private static int MAX_PROGNAME = 25;

        /// <summary>
        /// The serial is not restored, and mName is a fresh zeroed 25-byte buffer; it is refilled
        /// from mProgramName on the next ToByteArray.
        /// </summary>
        protected ProgName(
            SerializationInfo info,
            StreamingContext context)
        {
            this.mPktID = info.GetByte("PktID");
            this.mProgram = info.GetByte("Program");
            this.mProgramName = info.GetString("Name");
        }


        [SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(
            SerializationInfo info,
            StreamingContext context)
        {
            info.AddValue("PktID", this.mPktID);
            info.AddValue("Program", this.mProgram);
            info.AddValue("Name", this.mProgramName);
        }

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    writer.Write(Message.deviceSerialNumber);
                    writer.Write(this.mProgram);

                    // Conversion happens here, after the index has been written, so the buffer
                    // always matches the current string.
                    ByteArrayFromString(this.mName, this.mProgramName);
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
                this.mProgram = reader.ReadByte();
                // If fewer than 25 bytes remain, ReadBytes returns a shorter array, and that
                // shorter array replaces the buffer.
                this.mName = reader.ReadBytes(MAX_PROGNAME);
                this.mProgramName = StringFromByteArray(this.mName);
            }
        }

        /// <summary>
        /// Sets the packet id that ToByteArray sends, and sets the string length limit used by the
        /// base-class helpers.
        /// </summary>
        public ProgName()
        {
            this.mPktID = (byte)PacketType.PKT_PROGNAME;
            this.mMaxStringLen = MAX_PROGNAME;
            this.mName[0] = 0;
            this.mProgram = 0;
        }

        public async Task<bool> ReadAsync(byte program)
        {
            // The program index goes only into the poll; mProgram is not assigned here before the
            // call.
            bool ok = await this.ReadAsync(new Poll(PollCommand.CMD_GET_PROGNAME, program, 0, 0, 0, 0), PacketType.PKT_PROGNAME);

            if (ok && Message.VerifyMode)
                ok = this.VerifyData(this.ToByteArray());

            return ok;
        }

        /// <summary>
        /// The fields are set before serializing, so the packet carries the given index and name.
        /// </summary>
        public async Task<bool> WriteAsync(byte program, string name)
        {
            this.mProgramName = name;
            this.mProgram = program;

            return await this.WriteAsync(this.ToByteArray());
        }

        /// <summary>
        /// Sends whatever index and name are currently held.
        /// </summary>
        public async Task<bool> WriteAsync()
        {
            return await this.WriteAsync(this.ToByteArray());
        }
    }
}
