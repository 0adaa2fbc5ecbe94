using System;
using System.IO;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    /// <summary>
    /// One comment entry, 31 bytes: ID, 4-byte serial, 24 bytes of text, then the entry number
    /// (from 1) and the number of entries the unit holds. The unit appends entries as they are
    /// written.
    /// </summary>
    [Serializable]
    public class Comment : Message
    {
        public static int PacketSize = 31;

        public byte mPktID = (byte)PacketType.PKT_COMMENTS;
        public uint mSerialNum;

        public string mComment;     // max 24 characters
        public byte[] mText = new byte[MAX_COMMENT];
        public byte mEntryNumber;
        public byte mNoOfEntriesUsed;

        private static int MAX_COMMENT = 24;

        public Comment()
        {
            this.mMaxStringLen = MAX_COMMENT;
        }

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    writer.Write(Message.deviceSerialNumber);

                    ByteArrayFromString(this.mText, this.mComment);
                    writer.Write(this.mText);
                    writer.Write(this.mEntryNumber);
                    writer.Write(this.mNoOfEntriesUsed);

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
                this.mText = reader.ReadBytes(MAX_COMMENT);
                this.mComment = StringFromByteArray(this.mText);
                this.mEntryNumber = reader.ReadByte();
                this.mNoOfEntriesUsed = reader.ReadByte();
            }
        }

        /// <summary>
        /// Entry 0 gives the first entry, as entry 1 does. A unit with no comments answers NAK.
        /// </summary>
        public async Task<bool> ReadAsync(byte index)
        {
            return await this.ReadAsync(new Poll(PollCommand.CMD_GET_COMMENTS, index, 0, 0, 0, 0), PacketType.PKT_COMMENTS);
        }

        public async Task<bool> WriteAsync(string comment)
        {
            this.mPktID = (byte)PacketType.PKT_COMMENTS;
            this.mComment = comment;

            return await this.WriteAsync(this.ToByteArray());
        }
    }
}
