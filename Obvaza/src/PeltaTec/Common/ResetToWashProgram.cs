/*
 * Converts a program number to the label "Program NN" and back.
 */
using System;

namespace PeltaTec.Common
{
    public class ResetToWashProgram
    {
        #region Public Methods

        public static string ToString(byte programNumber)
        {
            var labelText = String.Format("Program {0:D2}", programNumber);
            return labelText;
        }

        public static byte FromString(string labelText)
        {
            var i = labelText.LastIndexOf(" ");

            // Parses the text after the last space, so "Program 07" gives 7; text that doesn't
            // parse gives 0.
            if (int.TryParse(labelText.Substring(i+1), out int programNumber))
            {
                return (byte)programNumber;
            }

            return 0;
        }

        #endregion
    }
}
