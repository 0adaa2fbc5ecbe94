// Stand-in for the Windows Runtime's Windows.Storage.Streams buffer types: only the members that
// Obvaza.Bluetooth calls.
namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    internal class Buffer : IBuffer
    {
        public readonly byte[] mData;

        public Buffer(byte[] data)
        {
            mData = data;
        }

        public uint Length
        {
            get { return (uint)mData.Length; }
        }
    }

    public class DataWriter
    {
        private readonly System.IO.MemoryStream mStream = new System.IO.MemoryStream();

        public void WriteBytes(byte[] value)
        {
            mStream.Write(value, 0, value.Length);
        }

        public IBuffer DetachBuffer()
        {
            byte[] data = mStream.ToArray();
            mStream.SetLength(0);
            return new Buffer(data);
        }
    }

    public class DataReader
    {
        private readonly byte[] mData;
        private int mPosition;

        private DataReader(byte[] data)
        {
            mData = data;
        }

        public static DataReader FromBuffer(IBuffer buffer)
        {
            return new DataReader(((Buffer)buffer).mData);
        }

        public void ReadBytes(byte[] value)
        {
            System.Array.Copy(mData, mPosition, value, 0, value.Length);
            mPosition += value.Length;
        }
    }
}
