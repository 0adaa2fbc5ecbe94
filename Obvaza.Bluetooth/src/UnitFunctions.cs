/*
 * Sends maintenance commands to the unit. Erasing names, cycle records or formulas and resetting
 * counters are sent as polls that expect a PKT_ACK reply. Erasing the EEPROM is a two-packet write
 * sequence. The packet itself is packet id, 4-byte serial, and a 4-byte magic value.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Obvaza.Bluetooth
{
    [Serializable]
    public class UnitFunctions : Message
    {
        public static int PacketSize = 32;

        /// <summary>
        /// EraseEepromAsync switches this id between its two packets and leaves it as
        /// PKT_ERASEEEPROM afterwards.
        /// </summary>
        public byte mPktID;
        public uint mSerialNum;
        /// <summary>
        /// Stays 0 until EraseEepromAsync sets it, and it is written in every packet, including the
        /// first step of the erase.
        /// </summary>
        uint mMagicNum;                 // Erase EEPROM 0xABBA

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.mPktID);
                    writer.Write(Message.deviceSerialNumber);
                    writer.Write(this.mMagicNum);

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
                this.mMagicNum = reader.ReadUInt32();
            }
        }

        public async Task<bool> EraseNamesAsync()
        {
            // The single-argument Poll overload is used for commands that take no parameter.
            return await ReadAsync(new Poll(PollCommand.CMD_ERASE_NAMES), PacketType.PKT_ACK);
        }

        public async Task<bool> EraseCycleAsync(byte record)
        {
            // The record number is the poll parameter that selects which cycle record to erase.
            return await ReadAsync(new Poll(PollCommand.CMD_ERASE_CYCLE, record, 0, 0, 0, 0), PacketType.PKT_ACK);
        }

        public async Task<bool> EraseFormulaAsync()
        {
            return await ReadAsync(new Poll(PollCommand.CMD_ERASE_FORMULA), PacketType.PKT_ACK);
        }

        public async Task<bool> ResetPumpCountersAsync()
        {
            // CMD_RESET with parameter 0; ResetWashCountersAsync uses the same command with
            // parameter 1.
            return await ReadAsync(new Poll(PollCommand.CMD_RESET, 0, 0, 0, 0, 0), PacketType.PKT_ACK);
        }

        public async Task<bool> ResetWashCountersAsync()
        {
            return await ReadAsync(new Poll(PollCommand.CMD_RESET, 1, 0, 0, 0, 0), PacketType.PKT_ACK);
        }

        public async Task<bool> EraseEepromAsync()
        {
            // The first packet uses the same PKT_OBVAZA id that UnlockObvaza sends.
            this.mPktID = (byte)PacketType.PKT_OBVAZA;

            // The erase packet is sent only if that first write succeeds; otherwise the method
            // returns false without sending it.
            if (await WriteAsync(this.ToByteArray()))
            {
                this.mPktID = (byte)PacketType.PKT_ERASEEEPROM;
                this.mMagicNum = 0xABBA;

                return await WriteAsync(this.ToByteArray());
            }

            return false;
        }
    }
}
