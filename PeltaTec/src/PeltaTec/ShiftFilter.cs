/*
 * Holds a date range and three shift start and end values, and turns them into a byte array and
 * back with BinaryWriter and BinaryReader. FromByteArray reads the fields in the exact order
 * ToByteArray writes them: two length-prefixed date strings, the shift count, three start values,
 * then three end values, so any change to one method must be made in the other.
 */
using System;
using System.IO;
using System.Linq;

namespace PeltaTec
{
    public class ShiftFilter
    {
        public DateTime startDate;
        public DateTime endDate;
        public int noOfShifts;
        public uint[] start = new uint[3];
        public uint[] end = new uint[3];

        public byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // ToLongDateString drops the time of day and follows the current culture, so
                    // Convert.ToDateTime in FromByteArray reads it back correctly only under a
                    // matching culture.
                    writer.Write(startDate.ToLongDateString());
                    writer.Write(endDate.ToLongDateString());
                    writer.Write(noOfShifts);

                    for (int i = 0; i < 3; i++)
                    {
                        writer.Write(start[i]);
                    }

                    for (int i = 0; i < 3; i++)
                    {
                        writer.Write(end[i]);
                    }

                    return stream.ToArray();
                }
            }
        }

        public void FromByteArray(byte[] data)
        {

            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                startDate = Convert.ToDateTime(reader.ReadString());
                endDate = Convert.ToDateTime(reader.ReadString());
                noOfShifts = reader.ReadInt32();

                for (int i = 0; i < 3; i++)
                {
                    start[i] = reader.ReadUInt32();
                }

                for (int i = 0; i < 3; i++)
                {
                    end[i] = reader.ReadUInt32();
                }
            }
        }
    }
}
