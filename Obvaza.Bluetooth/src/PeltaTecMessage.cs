/*
 * Frames a payload into a fixed 35-byte packet and checks such packets on receipt. A packet holds
 * a start byte, exactly 32 payload bytes and a big-endian 16-bit checksum, which is the bitwise
 * complement of the sum of the payload bytes.
 */
namespace Obvaza.Bluetooth
{
    public class PeltaTecMessage
    {
        #region constant

        #endregion
        #region private member

        private static byte STX = (byte)'0';
        #endregion

        public static byte[] CreateMessage(byte[] messageContent)
        {
            byte[] byteResult = new byte[35];

            ushort usChecksum = 0;
            byteResult[0] = STX;

            //copy 32 bytes of message from input array
            for (int i = 1; i <= 32; i++)
            {
                // Payloads shorter than 32 bytes are zero-padded and longer ones are cut. The sum
                // is at most 32 * 255 = 8160, so it never wraps. Example: payload 01 02 sums to 3,
                // giving checksum 0xFFFC, sent as FF FC.
                byteResult[i] = i > messageContent.Length ? (byte)0 : messageContent[i - 1];
                usChecksum += byteResult[i];
            }

            //invert the checksum
            usChecksum = (ushort)~usChecksum;

            //Add the 2 bytes checksum
            byteResult[33] = (byte)((usChecksum >> 8) & 0x00FF);
            byteResult[34] = (byte)(usChecksum & 0x00FF);

            return byteResult;
        }

        static public byte[] ValidateMessage(byte[] messageData)
        {
            // Returns the 32 payload bytes only when the start byte and checksum both match, and
            // an empty array otherwise; input that starts with STX must be at least 35 bytes long.
            bool flag = false;
            ushort usChecksum, calChecksum = 0;

            byte[] byteMsg = new byte[32];

            //Check for correct start bytes
            if (messageData[0] == STX)
            {
                usChecksum = (ushort) (((messageData[33] << 8) & 0xFF00) +
                             (ushort) messageData[34]);

                for (int i = 1; i < 33; i++)
                {
                    calChecksum += messageData[i];
                    byteMsg[i-1] = messageData[i];
                }

                calChecksum = (ushort)~calChecksum;
                flag = (calChecksum == usChecksum);
            }

            if(flag == true)
            {
                return byteMsg;
            }
            else
            {
                return new byte[0];
            }
        }
    }
}
