/*
 * Keeps the trigger states of up to MaxNumberOfPrograms programs, ten triggers each, in two forms:
 * a bool grid indexed by program and trigger, and two packed byte arrays. Bit, conversion and copy
 * methods forward to the base-class helpers and pass in the stored grid or arrays. The two forms
 * are not kept in step. Bool methods touch only the grid, bit methods touch only the arrays, and
 * the conversion methods copy one form into the other.
 */
namespace Obvaza.Common
{
    public class ProgramInputStatus : ProgramInputStatusBase
    {
        private bool[,] _isActive;

        /// <summary>
        /// Packed bits for triggers 0 to 7, one byte per program. The constructor stores the
        /// caller's array itself, so bit changes are visible to that caller.
        /// </summary>
        public byte[] _Trigs1_8;

        /// <summary>
        /// Packed bits for triggers 8 and 9, two bits per program and four programs per byte.
        /// </summary>
        public byte[] _Trigs9_10;

        public bool[,] IsActiveBool
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        public ProgramInputStatus(byte[] trigs1_8, byte[] trigs9_10)
        {
            // The grid starts all false whatever the byte arrays hold; ByteArraysToBool loads it
            // from bytes.
            _isActive = new bool[MaxNumberOfPrograms, 10];

            _Trigs1_8 = trigs1_8;

            _Trigs9_10 = trigs9_10;
        }

        public bool GetIsActive(int programNumber, int triggerNumber)
        {
            return GetIsActiveBool(programNumber, triggerNumber);
        }

        private bool GetIsActiveByte(int programNumber, int triggerNumber)
        {
            return false;
        }

        public bool GetIsProgramActiveBool(int programNumber)
        {
            return GetIsProgramActiveBool(programNumber, _isActive);
        }

        public bool GetIsActiveBool(int programNumber, int triggerNumber)
        {
            return _isActive[programNumber, triggerNumber];
        }

        public void SetIsActiveBool(int programNumber, int triggerNumber)
        {
            AssignIsActiveBool(programNumber, triggerNumber, true);
        }

        public void ResetIsActiveBool(int programNumber, int triggerNumber)
        {
            AssignIsActiveBool(programNumber, triggerNumber, false);
        }

        private void AssignIsActiveBool(int programNumber, int triggerNumber, bool isActiveValue)
        {
            _isActive[programNumber, triggerNumber] = isActiveValue;
        }

        public bool GetIsActiveBit(int programNumber, int triggerNumber)
        {
            return GetIsActiveBit(programNumber, triggerNumber, _Trigs1_8, _Trigs9_10);
        }

        public void SetIsActiveBit(int programNumber, int triggerNumber)
        {
            SetIsActiveBit(programNumber, triggerNumber, _Trigs1_8, _Trigs9_10);
        }

        public void ResetIsActiveBit(int programNumber, int triggerNumber)
        {
            ResetIsActiveBit(programNumber, triggerNumber, _Trigs1_8, _Trigs9_10);
        }

        public bool[,] BytesToBool()
        {
            return BytesToBool(_Trigs1_8, _Trigs9_10);
        }

        public void ByteArraysToBool(byte[] bytes1to8, byte[] bytes9to10)
        {
            // Replaces the grid with a new array, so a grid obtained earlier through IsActiveBool
            // no longer reflects this object.
            _isActive = BytesToBool(bytes1to8, bytes9to10);
        }

        public byte[] BoolToBytes1to8()
        {
            var boolArray1To8 = BoolToBytes1to8(_isActive);
            // Later bit methods then act on this new array instead of the one given to the
            // constructor.
            _Trigs1_8 = boolArray1To8;
            return boolArray1To8;
        }

        public byte[] BoolToBytes9to10()
        {
            var boolArray9To10 = BoolToBytes9to10(_isActive);
            _Trigs9_10 = boolArray9To10;
            return boolArray9To10;
        }

        public void CopyProgramBool(int targetProgramNumber, int sourceProgramNumber)
        {
            CopyProgramBool(targetProgramNumber, sourceProgramNumber, _isActive);
        }

        public void ClearProgramBool(int targetProgramNumber)
        {
            ClearProgramBool(targetProgramNumber, _isActive);
        }
    }
}
