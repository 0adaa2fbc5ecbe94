/*
 * Defines byte codes for relay modes and decides which of them count as standard operation.
 */
using System;

namespace DravoRia
{
    public class RelayMode
    {
        public const Byte Standard = 0x00;
        public const Byte Relay = 0x01;
        public const Byte Level = 0x02;
        public const Byte StandardHotCold = 0x03;

        /// <summary>
        /// Only 0x00 and 0x03 count as standard; 0x01, 0x02 and any other byte return false.
        /// </summary>
        public static bool IsStandardMode(Byte relayMode)
        {
            switch (relayMode)
            {
                case 0x00: // Standard
                case 0x03: // StandardHotCold
                    return true;

                default:
                    return false;
            }
        }
    }
}
