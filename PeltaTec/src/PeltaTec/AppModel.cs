/*
 * Holds one application-wide chemical database and passes loading, saving and pump assignment on
 * to it; the database exists from first use of the class, before Load runs.
 */
namespace PeltaTec
{
    public static class AppModel
    {
        public static ChemicalDatabase ChemicalDatabase = new ChemicalDatabase();

        public static void Load()
        {
            ChemicalDatabase.Load();
        }

        public static void Save()
        {
            ChemicalDatabase.Save();
        }

        public static void AssignChemicalToPump(string pumpName, string chemicalName)
        {
            ChemicalDatabase.SetChemicalAssignmentForPump(pumpName, chemicalName);
        }
    }
}
