/*
 * Packs and unpacks trigger states for MaxNumberOfPrograms programs with ten triggers each.
 * Triggers 0 to 7 of a program take bits 0 to 7 of the byte at the program's index in the first
 * array. Triggers 8 and 9 are packed two bits per program into a second array, four programs per
 * byte. GetByteIndex and GetBitNumber locate a bit, and the bit methods read or change it.
 * BytesToBool and the two BoolToBytes methods convert whole arrays between the packed form and a
 * MaxNumberOfPrograms by 10 bool grid.
 */
namespace Obvaza.Common
{
    public class ProgramInputStatusBase
    {
        public const int MaxNumberOfPrograms = 20;

        public int GetByteIndex(int programNumber, int triggerNumber)
        {
            if (triggerNumber < 8)
            {
                return programNumber;
            }

            if (triggerNumber >= 8)
            {
                // Four programs share each byte for triggers 8 and 9, e.g. program 6 goes to byte
                // 1.
                return programNumber / 4;
            }

            return -1;
        }

        public int GetBitNumber(int programNumber, int triggerNumber)
        {
            if (triggerNumber < 8)
            {
                return triggerNumber;
            }

            if (triggerNumber >= 8)
            {
                // Each program gets two adjacent bits, trigger 8 the even one and trigger 9 the
                // odd one: program 6, trigger 9 gives (6 % 4) * 2 + 1 = 5.
                return (programNumber % 4) * 2 + (triggerNumber % 2);
            }

            return -1;
        }

        public bool GetIsActiveBit(int programNumber, int triggerNumber, byte[] bytes1to8, byte[] bytes9to10)
        {
            var byteIndex = GetByteIndex(programNumber, triggerNumber);
            var bitNumber = GetBitNumber(programNumber, triggerNumber);
            var mask = (byte)(1 << bitNumber);

            // Only the array for the trigger's range is indexed, so the other may be null, which
            // the BoolToBytes methods rely on.
            var byteValueInProgram = (triggerNumber < 8) ? bytes1to8[byteIndex] : bytes9to10[byteIndex];

            return (byteValueInProgram & mask) != 0;
        }

        public void SetIsActiveBit(int programNumber, int triggerNumber, byte[] bytes1to8, byte[] bytes9to10)
        {
            var byteIndex = GetByteIndex(programNumber, triggerNumber);
            var bitNumber = GetBitNumber(programNumber, triggerNumber);
            var mask = (byte)(1 << bitNumber);

            var bytes = (triggerNumber < 8) ? bytes1to8 : bytes9to10;
            bytes[byteIndex] |= mask;
        }

        public void ResetIsActiveBit(int programNumber, int triggerNumber, byte[] bytes1to8, byte[] bytes9to10)
        {
            var byteIndex = GetByteIndex(programNumber, triggerNumber);
            var bitNumber = GetBitNumber(programNumber, triggerNumber);
            // Inverting in int and casting to byte keeps the low eight bits, so bit 5 gives mask
            // 0xDF and clears only that bit.
            var mask = (byte)~(1 << bitNumber);

            var bytes = (triggerNumber < 8) ? bytes1to8 : bytes9to10;
            bytes[byteIndex] &= mask;
        }

        public bool[,] BytesToBool(byte[] bytes1to8, byte[] bytes9to10)
        {
            // Needs bytes1to8 with at least MaxNumberOfPrograms entries and bytes9to10 with at
            // least five, or indexing throws.
            var boolArray = new bool[MaxNumberOfPrograms, 10];

            for (var programNumber = 0; programNumber < MaxNumberOfPrograms; programNumber++)
            {
                for (var triggerNumber = 0; triggerNumber < 10; triggerNumber++)
                {
                    var isActive = GetIsActiveBit(programNumber, triggerNumber, bytes1to8, bytes9to10);
                    boolArray[programNumber, triggerNumber] = isActive;
                }
            }

            return boolArray;
        }

        public bool GetIsActiveBool(int programNumber, int triggerNumber, bool[,] isActiveBool)
        {
            return isActiveBool[programNumber, triggerNumber];
        }

        public bool GetIsProgramActiveBool(int programNumber, bool[,] isActiveBool)
        {
            // Returns at the first set trigger; a program with all ten clear gives false.
            for (var triggerNumber = 0; triggerNumber < 10; triggerNumber++)
            {
                if (isActiveBool[programNumber, triggerNumber])
                {
                    return true;
                }
            }

            return false;
        }

        public void CopyProgramBool(int targetProgramNumber, int sourceProgramNumber, bool[,] isActiveBool)
        {
            // Copies all ten triggers; the source row is left unchanged.
            for (var triggerNumber = 0; triggerNumber < 10; triggerNumber++)
            {
                isActiveBool[targetProgramNumber, triggerNumber] = isActiveBool[sourceProgramNumber, triggerNumber];
            }
        }

        public void ClearProgramBool(int targetProgramNumber, bool[,] isActiveBool)
        {
            for (var triggerNumber = 0; triggerNumber < 10; triggerNumber++)
            {
                isActiveBool[targetProgramNumber, triggerNumber] = false;
            }
        }

        public byte[] BoolToBytes1to8(bool[,] isActive)
        {
            var bytes1To8 = new byte[MaxNumberOfPrograms];

            for (var programNumber = 0; programNumber < MaxNumberOfPrograms; programNumber++)
            {
                bytes1To8[programNumber] = 0;

                for (var triggerNumber = 0; triggerNumber < 8; triggerNumber++)
                {
                    // Writes every bit, set or clear, so the result depends only on the grid. Null
                    // is passed for the array that triggers 0 to 7 never use.
                    if (GetIsActiveBool(programNumber, triggerNumber, isActive))
                    {
                        SetIsActiveBit(programNumber, triggerNumber, bytes1To8, null);
                    }
                    else
                    {
                        ResetIsActiveBit(programNumber, triggerNumber, bytes1To8, null);
                    }
                }
            }

            return bytes1To8;
        }

        public byte[] BoolToBytes9to10(bool[,] isActive)
        {
            // Twenty programs at two bits each need forty bits, which is five bytes.
            var bytes9To10 = new byte[5];

            for (var i = 0; i < 5; i++)
            {
                bytes9To10[i] = 0;
            }

            for (var programNumber = 0; programNumber < MaxNumberOfPrograms; programNumber++)
            {
                // Set and reset change only the one bit for this program and trigger, so programs
                // sharing a byte don't overwrite each other.
                for (var triggerNumber = 8; triggerNumber < 10; triggerNumber++)
                {
                    if (GetIsActiveBool(programNumber, triggerNumber, isActive))
                    {
                        SetIsActiveBit(programNumber, triggerNumber, null, bytes9To10);
                    }
                    else
                    {
                        ResetIsActiveBit(programNumber, triggerNumber, null, bytes9To10);
                    }
                }
            }

            return bytes9To10;
        }
    }
}
