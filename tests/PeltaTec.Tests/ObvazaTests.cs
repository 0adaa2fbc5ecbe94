using System;
using System.IO;
using Obvaza.Common;
using PeltaTec.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeltaTec.Tests
{
    public class ObvazaTests
    {
        [Fact]
        public void ProgramInputStatusPacksBothWays()
        {
            var status = new ProgramInputStatus(new byte[20], new byte[5]);
            status.SetIsActiveBool(0, 0);
            status.SetIsActiveBool(3, 7);
            status.SetIsActiveBool(6, 8);
            status.SetIsActiveBool(6, 9);
            status.SetIsActiveBool(19, 9);

            byte[] trigs1to8 = status.BoolToBytes1to8();
            byte[] trigs9to10 = status.BoolToBytes9to10();
            Assert.Equal(0x01, trigs1to8[0]);
            Assert.Equal(0x80, trigs1to8[3]);
            Assert.Equal(0x30, trigs9to10[1]); // program 6 is the third of byte 1: bits 4 and 5
            Assert.Equal(0x80, trigs9to10[4]); // program 19, trigger 10: bit 7 of the last byte

            var back = new ProgramInputStatus(new byte[20], new byte[5]);
            back.ByteArraysToBool(trigs1to8, trigs9to10);
            Assert.Equal(status.IsActiveBool, back.IsActiveBool);
            Assert.True(back.GetIsProgramActiveBool(6));
            Assert.False(back.GetIsProgramActiveBool(5));

            back.ResetIsActiveBool(6, 8);
            Assert.Equal(0x20, back.BoolToBytes9to10()[1]);
        }

        [Fact]
        public void ResetToWashProgramTextBothWays()
        {
            Assert.Equal("Program 05", ResetToWashProgram.ToString(5));
            Assert.Equal(12, ResetToWashProgram.FromString("Program 12"));
            Assert.Equal(0, ResetToWashProgram.FromString("Last program"));
        }

        [Fact]
        public void ChemicalDatabaseSavedAndLoadedBack()
        {
            string previous = Directory.GetCurrentDirectory();
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            try
            {
                var saved = new ChemicalDatabase();
                saved.ChemicalNameList.Add("Alkali");
                saved.ChemicalNameList.Add("Bleach");
                saved.PumpNameList.GetPumpBaseNames().RemoveAt(9);
                saved.SetChemicalAssignmentForPump("Pump 2", "Bleach");

                var loaded = new ChemicalDatabase();
                loaded.Load();
                Assert.Equal(new[] { "Alkali", "Bleach" }, loaded.ChemicalNameList.ChemicalNames);
                Assert.Equal(9, loaded.PumpNameList.GetPumpBaseNames().Count);
                Assert.Equal("Bleach", loaded.ChemicalToPumpAssignmentList.GetChemicalAssignmentForPump("Pump 2"));
                Assert.Equal("Pump 2 (Bleach)", loaded.ChemicalToPumpAssignmentList.ToFullNameString("Pump 2"));

                loaded.PumpNameList.Clear();
                loaded.Save();
                new ChemicalDatabase().Load();
                Assert.Contains("\"Pump 10\"", File.ReadAllText("chemical_database.txt"));
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
                Directory.Delete(dir, true);
            }
        }
    }
}
