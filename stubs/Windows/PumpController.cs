// Stand-in for the pump controller that the program reaches over Bluetooth LE. The device itself
// is not rebuilt: this plain controller checks each frame, keeps what it is written and answers
// the protocol's polls from what it holds, so the program runs and is tested without hardware.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Windows.Devices.Bluetooth
{
    public class PumpController
    {
        private const byte PKT_POLL = 0x01, PKT_ACK = 0x02, PKT_NAK = 0x03, PKT_GLOBAL1 = 0x06;
        private const byte PKT_REPORT = 0x0E, PKT_COMMENTS = 0x12, PKT_OPS_LOG = 0x1F;
        private const byte PKT_OBVAZA = 0x3E, PKT_ERASEEEPROM = 0x3F, PKT_PROG1A = 0x40, PKT_PROG21B = 0x69;
        private const byte CMD_NONE = 0, CMD_GET_CYCLES = 2, CMD_GET_GLOBAL = 3, CMD_GET_PROGDATA = 10;
        private const byte CMD_ERASE_FORMULA = 11, CMD_ERASE_NAMES = 12, CMD_RESET = 13, CMD_LOCK = 14;
        private const byte CMD_UNLOCK = 15, CMD_GET_REPORT = 16, CMD_GET_CYC_DOSE = 17, CMD_GET_COMMENTS = 18;
        private const byte CMD_GET_CYCLE_TIME = 19, CMD_ERASE_CYCLE = 20, CMD_GET_OPS_LOG = 29;

        /// <summary>
        /// Read polls answered with the packet stored under this type, selected by the poll argument.
        /// </summary>
        private static readonly Dictionary<byte, byte> mReadPolls = new Dictionary<byte, byte>
        {
            { 4, 0x08 }, { 5, 0x09 }, { 6, 0x0A }, { 7, 0x0B }, { 8, 0x0C }, { 9, 0x0D }, { 21, 0x16 },
            { 23, 0x18 }, { 24, 0x1C }, { 25, 0x1D }, { 26, 0x1E }, { 27, 0x6A },
            { CMD_GET_CYCLES, 0x05 }, { CMD_GET_CYC_DOSE, 0x11 }, { CMD_GET_CYCLE_TIME, 0x15 }
        };

        /// <summary>
        /// The controllers in range; one by default.
        /// </summary>
        public static readonly List<PumpController> Controllers = new List<PumpController>
        {
            new PumpController("Pump controller", 0x00A0B1C2D3E4, 20001)
        };

        public readonly string mName;
        public readonly ulong mAddress;
        public readonly uint mSerial;
        public byte[] mVersion = { (byte)'1', (byte)'0', (byte)'0' };
        public readonly List<uint> mOpsLog = new List<uint>();

        private readonly Dictionary<int, byte[]> mPackets = new Dictionary<int, byte[]>();
        private readonly Dictionary<byte, List<byte[]>> mRecords = new Dictionary<byte, List<byte[]>>
        {
            { 0x05, new List<byte[]>() }, { 0x11, new List<byte[]>() }, { PKT_COMMENTS, new List<byte[]>() }, { 0x15, new List<byte[]>() }
        };
        private bool mLocked = true;
        private bool mEraseArmed;
        private int mLogPosition;

        public PumpController(string name, ulong address, uint serial)
        {
            mName = name;
            mAddress = address;
            mSerial = serial;
        }

        /// <summary>
        /// Takes one 35-byte frame and gives the framed reply.
        /// </summary>
        public byte[] Receive(byte[] frame)
        {
            lock (this)
            {
                if (frame.Length != 35 || frame[0] != '0' || Checksum(frame) != ((frame[33] << 8) | frame[34]))
                {
                    return Frame(Reply(PKT_NAK));
                }
                byte[] packet = new byte[32];
                Array.Copy(frame, 1, packet, 0, 32);
                if (packet[0] == PKT_POLL)
                {
                    return Frame(Poll(packet));
                }
                if (mLocked)
                {
                    return Frame(Reply(PKT_NAK));
                }
                return Frame(Write(packet));
            }
        }

        /// <summary>
        /// Keeps a packet as if it had been written: cycle records and comments are appended, anything
        /// else replaces what is held under its type and selector.
        /// </summary>
        public void Store(byte[] packet)
        {
            byte[] copy = new byte[32];
            Array.Copy(packet, copy, Math.Min(packet.Length, 32));
            lock (this)
            {
                if (mRecords.ContainsKey(copy[0]))
                {
                    mRecords[copy[0]].Add(copy);
                }
                else
                {
                    mPackets[Key(copy[0], Selector(copy))] = copy;
                }
            }
        }

        private byte[] Poll(byte[] poll)
        {
            byte command = poll[5];
            byte arg = poll[6];
            byte arg2 = poll[7];
            ushort accessCode = BitConverter.ToUInt16(poll, 10);

            switch (command)
            {
                case CMD_NONE:
                    return Reply(PKT_ACK);
                case CMD_UNLOCK:
                    mLocked = !AccessCodes().Contains(accessCode);
                    return Reply(mLocked ? PKT_NAK : PKT_ACK);
                case CMD_LOCK:
                    mLocked = true;
                    return Reply(PKT_ACK);
            }
            if (mLocked)
            {
                return Reply(PKT_NAK);
            }

            switch (command)
            {
                case CMD_GET_GLOBAL:
                    return Stored((byte)(PKT_GLOBAL1 + arg), 0);
                case CMD_GET_PROGDATA:
                    return Stored(arg, arg2);
                case CMD_GET_REPORT:
                    return Stored(PKT_REPORT, arg | (arg2 << 8));
                case CMD_GET_COMMENTS:
                    return Comment(Math.Max(arg, (byte)1));
                case CMD_GET_OPS_LOG:
                    return OpsLog(arg == 1);
                case CMD_ERASE_FORMULA:
                    Remove(type => type >= PKT_PROG1A && type <= PKT_PROG21B);
                    return Reply(PKT_ACK);
                case CMD_ERASE_NAMES:
                    Remove(type => type == 0x08 || type == 0x09);
                    mRecords[PKT_COMMENTS].Clear();
                    return Reply(PKT_ACK);
                case CMD_ERASE_CYCLE:
                    mRecords[0x05].Clear();
                    mRecords[0x11].Clear();
                    mRecords[0x15].Clear();
                    return Reply(PKT_ACK);
                case CMD_RESET:
                    Remove(type => type == (arg == 0 ? PKT_REPORT : 0x0C));
                    return Reply(PKT_ACK);
            }

            byte packetType;
            if (!mReadPolls.TryGetValue(command, out packetType))
            {
                return Reply(PKT_NAK);
            }
            if (mRecords.ContainsKey(packetType))
            {
                return arg < mRecords[packetType].Count ? mRecords[packetType][arg] : Reply(PKT_NAK);
            }
            return Stored(packetType, arg);
        }

        private byte[] Write(byte[] packet)
        {
            bool eraseArmed = mEraseArmed;
            mEraseArmed = packet[0] == PKT_OBVAZA;
            if (packet[0] == PKT_ERASEEEPROM)
            {
                if (!eraseArmed || BitConverter.ToUInt32(packet, 5) != 0xABBA)
                {
                    return Reply(PKT_NAK);
                }
                mPackets.Clear();
                foreach (List<byte[]> records in mRecords.Values)
                {
                    records.Clear();
                }
                mOpsLog.Clear();
            }
            else if (packet[0] != PKT_OBVAZA)
            {
                Store(packet);
            }
            return Reply(PKT_ACK);
        }

        private byte[] Comment(int entry)
        {
            List<byte[]> comments = mRecords[PKT_COMMENTS];
            if (entry > comments.Count)
            {
                return Reply(PKT_NAK);
            }
            byte[] reply = (byte[])comments[entry - 1].Clone();
            reply[29] = (byte)entry;
            reply[30] = (byte)comments.Count;
            return reply;
        }

        /// <summary>
        /// Blocks of up to seven entries; a shorter block ends the log.
        /// </summary>
        private byte[] OpsLog(bool first)
        {
            if (first)
            {
                mLogPosition = 0;
            }
            int count = Math.Max(0, Math.Min(7, mOpsLog.Count - mLogPosition));
            byte[] reply = new byte[32];
            reply[0] = PKT_OPS_LOG;
            reply[1] = (byte)count;
            for (int i = 0; i < count; i++)
            {
                BitConverter.GetBytes(mOpsLog[mLogPosition + i]).CopyTo(reply, 4 + 4 * i);
            }
            mLogPosition += count;
            return reply;
        }

        private byte[] Stored(byte type, int selector)
        {
            byte[] packet;
            if (mPackets.TryGetValue(Key(type, selector), out packet))
            {
                return packet;
            }
            packet = new byte[32];
            packet[0] = type;
            BitConverter.GetBytes(mSerial).CopyTo(packet, 1);
            return packet;
        }

        private void Remove(Func<int, bool> typeMatches)
        {
            foreach (int key in mPackets.Keys.Where(k => typeMatches(k >> 16)).ToList())
            {
                mPackets.Remove(key);
            }
        }

        /// <summary>
        /// The three access codes of the stored Global1, or those of a new controller.
        /// </summary>
        private ushort[] AccessCodes()
        {
            byte[] global1;
            if (!mPackets.TryGetValue(Key(PKT_GLOBAL1, 0), out global1))
            {
                return new ushort[] { 1111, 2222, 3333 };
            }
            return new[] { BitConverter.ToUInt16(global1, 10), BitConverter.ToUInt16(global1, 12), BitConverter.ToUInt16(global1, 14) };
        }

        private byte[] Reply(byte type)
        {
            byte[] reply = new byte[25];
            reply[0] = type;
            BitConverter.GetBytes(mSerial).CopyTo(reply, 1);
            mVersion.CopyTo(reply, 10);
            BitConverter.GetBytes((ushort)mRecords[0x05].Count).CopyTo(reply, 13);
            return reply;
        }

        private static int Selector(byte[] packet)
        {
            switch (packet[0])
            {
                case 0x08:
                case 0x09:
                case 0x0B:
                case 0x0D:
                    return packet[5];
                case PKT_REPORT:
                    return packet[5] | (packet[6] << 8);
            }
            return packet[0] >= PKT_PROG1A && packet[0] <= PKT_PROG21B ? packet[5] : 0;
        }

        private static int Key(byte type, int selector)
        {
            return (type << 16) | selector;
        }

        private static ushort Checksum(byte[] frame)
        {
            ushort sum = 0;
            for (int i = 1; i <= 32; i++)
            {
                sum += frame[i];
            }
            return (ushort)~sum;
        }

        private static byte[] Frame(byte[] payload)
        {
            byte[] frame = new byte[35];
            frame[0] = (byte)'0';
            Array.Copy(payload, 0, frame, 1, Math.Min(payload.Length, 32));
            ushort checksum = Checksum(frame);
            frame[33] = (byte)(checksum >> 8);
            frame[34] = (byte)checksum;
            return frame;
        }
    }
}
