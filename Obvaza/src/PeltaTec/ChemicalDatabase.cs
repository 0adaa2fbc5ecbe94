/*
 * Stores pump names, chemical names and pump-to-chemical assignments as one JSON document in a
 * file named relative to the working directory. ChemicalDatabase owns one list of each kind.
 * ToJson takes each list's own JSON, parses it again and joins the parts under "Pump Names",
 * "Chemical Names" and "Assignments" with a timestamp. Load reads those keys back through each
 * list's FromJson. Load writes a new file when none exists, and saves again when an empty stored
 * pump list was refilled with defaults. SetChemicalAssignmentForPump and Clear save at once;
 * changes made directly on the exposed lists need an explicit Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PeltaTec
{
    public class ChemicalDatabase
    {
        #region Private Fields

        private readonly ChemicalNameList _chemicalNameList;
        private readonly PumpNameList _pumpNameList;
        private readonly ChemicalToPumpAssignmentList _chemicalToPumpAssignmentList;
        #endregion

        #region Public Properties

        public ChemicalNameList ChemicalNameList
        {
            get { return _chemicalNameList; }
        }

        public PumpNameList PumpNameList
        {
            get { return _pumpNameList;  }
        }

        public ChemicalToPumpAssignmentList ChemicalToPumpAssignmentList
        {
            get { return _chemicalToPumpAssignmentList; }
        }
        #endregion

        // Fields.
        private readonly string ChemicalDatabaseFileName = "chemical_database.txt";

        public ChemicalDatabase()
        {
            // The pump list fills itself with ten default names here, so a new database already
            // has pumps but no chemicals or assignments.
            _chemicalNameList = new ChemicalNameList();
            _pumpNameList = new PumpNameList();
            _chemicalToPumpAssignmentList = new ChemicalToPumpAssignmentList();
        }

        public string ToJson()
        {
            var chemicalNameListJson = _chemicalNameList.ToJson();
            var pumpNameListJson = _pumpNameList.ToJson();
            var chemicalAssignmentListJson = _chemicalToPumpAssignmentList.ToJson();

            // Each part is parsed back so its inner value can be lifted. The chemical list writes
            // its names under "Chemicals", which the file stores as "Chemical Names".
            var chemicalNameListObj = JObject.Parse(chemicalNameListJson);
            var pumpNameListObj = JObject.Parse(pumpNameListJson);
            var chemicalAssignmentListObj = JObject.Parse(chemicalAssignmentListJson);

            // The assignment object goes in whole, while the two name lists contribute only their
            // inner arrays.
            var chemicalDatabaseObj = new JObject(
                new JProperty("Auto Generated On", GetDateTimeNowText()),
                new JProperty("Pump Names", pumpNameListObj["Pump Names"]),
                new JProperty("Chemical Names", chemicalNameListObj["Chemicals"]),
                new JProperty("Assignments", chemicalAssignmentListObj)
            );

            var chemicalDatabaseJson = chemicalDatabaseObj.ToString();

            return chemicalDatabaseJson;
        }

        private string GetDateTimeNowText()
        {
            var dateTimeNow = DateTime.Now;

            // Local time as text followed by the tick count in hexadecimal in parentheses.
            var dateTimeNowText = string.Format("{0} ({1:X})", dateTimeNow.ToString(), dateTimeNow.Ticks);
            return dateTimeNowText;
        }

        public void Load()
        {
            if (!File.Exists(ChemicalDatabaseFileName))
            {
                // With no file yet, the current in-memory state is written and nothing is read.
                Save();
                return;
            }

            var chemicalDatabaseJson = File.ReadAllText(ChemicalDatabaseFileName);
            // Malformed JSON makes JObject.Parse throw, and Load does not catch it.
            var chemicalDatabaseObj = JObject.Parse(chemicalDatabaseJson);

            // A missing key yields a null token; FromJson then fails inside its try block, returns
            // false and leaves the list as it was.
            var pumpNameListToken = chemicalDatabaseObj["Pump Names"];
            _pumpNameList.FromJson(pumpNameListToken);

            var pumpNameListEmpty = false;
            if (_pumpNameList.GetPumpBaseNames().Count == 0)
            {
                // An empty stored array leaves no pump names, so ten defaults are put back; the
                // true result marks the file for rewriting below.
                pumpNameListEmpty = _pumpNameList.InitialiseWithDefaults();
            }

            var chemicalNameListToken = chemicalDatabaseObj["Chemical Names"];
            _chemicalNameList.FromJson(chemicalNameListToken);

            var chemicalToPumpAssignmentListToken = chemicalDatabaseObj["Assignments"];
            _chemicalToPumpAssignmentList.FromJson(chemicalToPumpAssignmentListToken);

            // Rewrites the file so it holds the restored default pump names.
            if (pumpNameListEmpty)
                Save();
        }

        public void Save()
        {
            var chemicalDatabaseJson = ToJson();

            File.WriteAllText(ChemicalDatabaseFileName, chemicalDatabaseJson);
        }

        public void SetChemicalAssignmentForPump(string pumpName, string chemicalName)
        {
            // The list reports false when the pump already has this chemical, so an unchanged
            // value causes no file write.
            var chemicalAssignmentChanged =_chemicalToPumpAssignmentList.SetChemicalAssignmentForPump(pumpName, chemicalName);
            if (chemicalAssignmentChanged)
            {
                Save();
            }
        }

        public void Clear()
        {
            // Pump names are kept; assignments and chemical names are emptied and the file is
            // overwritten.
            _chemicalToPumpAssignmentList.Clear();
            _chemicalNameList.Clear();
            Save();
        }
    }

    public class ChemicalNameList
    {
        public const string ChemicalNameListJsonPropertyName = "Chemical Names";

        /// <summary>
        /// Public and replaced by a new list in FromJson, so references taken earlier stop tracking
        /// this object.
        /// </summary>
        public List<string> ChemicalNames;

        public int Count
        {
            get { return ChemicalNames.Count; }
        }

        public ChemicalNameList()
        {
            ChemicalNames = new List<string>();
        }

        public bool Add(string chemicalName)
        {
            // Duplicate names are refused using the default case-sensitive string comparison.
            if (IsPresent(chemicalName))
            {
                return false;
            }

            ChemicalNames.Add(chemicalName);
            return true;
        }

        public bool Remove(string chemicalName)
        {
            if (!IsPresent(chemicalName))
            {
                return false;
            }

            return ChemicalNames.Remove(chemicalName);
        }

        public bool IsPresent(string chemicalName)
        {
            return ChemicalNames.Contains(chemicalName);
        }

        public string ToJson()
        {
            // Names are sorted only in the output; the in-memory order stays as added or loaded.
            var obj = new JObject(
                new JProperty("Chemicals",
                    new JArray(from cn in ChemicalNames
                               orderby cn
                               select cn)));

            var str = obj.ToString();

            return str;
        }

        public bool FromJson(JToken chemicalNameListJsonToken)
        {
            List<string> chemicalNames;
            try
            {
                // The token is written back to text and read as a string list. A JSON null gives
                // null and a non-array throws, and in both cases false is returned with the
                // current names kept.
                chemicalNames = JsonConvert.DeserializeObject<List<string>>(chemicalNameListJsonToken.ToString());
                if (chemicalNames == null)
                {
                    return false;
                }
                ChemicalNames = chemicalNames.ToList();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public void Clear()
        {
            ChemicalNames.Clear();
        }
    }

    public class ChemicalToPumpAssignmentList
    {
        public const string ChemicalToPumpAssignmentListJsonPropertyName = "Assignments";

        /// <summary>
        /// Maps pump name to chemical name, so each pump has at most one chemical.
        /// </summary>
        private Dictionary<string,string> _assignments;

        public ChemicalToPumpAssignmentList()
        {
            _assignments = new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns the live dictionary, so changes by the caller go into the next save.
        /// </summary>
        public Dictionary<string,string> Assignments()
        {
            return _assignments;
        }

        public bool Add(string pump, string chemical)
        {
            try
            {
                // Dictionary.Add throws on an existing pump, so the first assignment stays and
                // false is returned.
                _assignments.Add(pump, chemical);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public bool Remove(string pump)
        {
            if (!IsPresent(pump))
            {
                return false;
            }

            return _assignments.Remove(pump);
        }

        public bool IsPresent(string pump)
        {
            return _assignments.ContainsKey(pump);
        }

        public string ToJson()
        {
            // Serialised as a flat JSON object with pump names as property names.
            var obj = JsonConvert.SerializeObject(_assignments);
            return obj;
        }

        public bool FromJson(JToken assignmentListJsonToken)
        {
            Dictionary<string, string> assignments;
            try
            {
                assignments = JsonConvert.DeserializeObject<Dictionary<string, string>>(assignmentListJsonToken.ToString());
                if (assignments == null)
                {
                    return false;
                }
                // The loaded dictionary replaces the old one rather than merging with it.
                _assignments = assignments;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public string GetChemicalAssignmentForPump(string pumpName)
        {
            if (!_assignments.ContainsKey(pumpName))
            {
                return null;
            }

            return _assignments[pumpName];
        }

        public bool SetChemicalAssignmentForPump(string pumpName, string chemicalName)
        {
            // E.g. setting "Pump 1" to the chemical it already has returns false; a new pump or a
            // different chemical is stored and returns true.
            if (_assignments.ContainsKey(pumpName) && _assignments[pumpName] == chemicalName)
            {
                return false;
            }

            _assignments[pumpName] = chemicalName;
            return true;
        }

        public void Merge(Dictionary<string, string> assignmentOverrides)
        {
            foreach (var assignmentOverride in assignmentOverrides)
            {
                // Override values win; pumps absent from the overrides keep their assignments.
                _assignments[assignmentOverride.Key] = assignmentOverride.Value;
            }
        }

        public static string ToAssignedPresentationString(string pumpName, string chemicalName)
        {
            return pumpName + " -> " + chemicalName;
        }

        public string ToFullNameString(string pumpName)
        {
            var chemicalName = GetChemicalAssignmentForPump(pumpName);
            string fullName;
            // A pump with no assignment, or an empty one, shows its name alone; otherwise "Pump 2"
            // with chemical "Acid" gives "Pump 2 (Acid)".
            if (string.IsNullOrEmpty(chemicalName))
            {
                fullName = pumpName;
            }
            else
            {
                fullName = pumpName + " (" + chemicalName + ")";
            }

            return fullName;
        }

        public void Clear()
        {
            _assignments.Clear();
        }
    }

    public class PumpNameList
    {
        public const int MaxNumberOfPumps = 10;

        public const string PumpNameListJsonPropertyName = "Pump Names";

        private const string PumpBaseNameRoot = "Pump";

        /// <summary>
        /// Holds "Pump 1" to "Pump 10" after construction, or whatever the file held after
        /// FromJson.
        /// </summary>
        private List<string> _baseNames;

        public PumpNameList()
        {
            _baseNames = new List<string>();
            InitialiseWithDefaults();
        }

        public List<string> GetPumpBaseNames()
        {
            return _baseNames;
        }

        public List<string> GetPumpDisplayNames(string rootPumpDisplayName)
        {
            var pumpDisplayNames = new List<string>();
            // Numbers come from list position, not from the base names: two entries with root
            // "Dosing" give "Dosing 1" and "Dosing 2".
            for (var n = 0; n < _baseNames.Count; n++)
            {
                var pumpDisplayName = string.Format("{0} {1}", rootPumpDisplayName, n + 1);
                pumpDisplayNames.Add(pumpDisplayName);
            }

            return pumpDisplayNames;
        }

        public string GetPumpBaseNameFromDisplayName(string pumpDisplayName)
        {
            if (string.IsNullOrEmpty(pumpDisplayName))
            {
                return null;
            }

            var i = pumpDisplayName.LastIndexOf(' ');

            // The substring keeps the leading space, which int.TryParse accepts. "Dosing 3" gives
            // 3 and so "Pump 3"; a suffix that doesn't parse leaves 0.
            int.TryParse(pumpDisplayName.Substring(i), out int pumpNumber);

            var pumpBaseName = string.Format("{0} {1}", PumpBaseNameRoot, pumpNumber);
            return pumpBaseName;
        }

        public string GetPumpDisplayNameFromBaseName(string pumpBaseName, string rootPumpDisplayName)
        {
            if (string.IsNullOrEmpty(pumpBaseName))
            {
                return null;
            }

            int i = pumpBaseName.LastIndexOf(' ');

            int.TryParse(pumpBaseName.Substring(i), out int pumpNumber);

            // Mirror of the method above: "Pump 3" with root "Dosing" gives "Dosing 3".
            var pumpDisplayName = string.Format("{0} {1}", rootPumpDisplayName, pumpNumber);
            return pumpDisplayName;
        }

        public bool InitialiseWithDefaults()
        {
            // Fills only an empty list and reports whether it did; Load uses the result to decide
            // whether to save.
            if (_baseNames.Count != 0)
            {
                return false;
            }

            for (var n = 0; n < MaxNumberOfPumps; n++)
            {
                var pumpBaseName = string.Format("{0} {1}", PumpBaseNameRoot, n + 1);
                _baseNames.Add(pumpBaseName);
            }

            return true;
        }

        public string ToJson()
        {
            var obj = new JObject(
                new JProperty(PumpNameListJsonPropertyName, new JArray(from n in _baseNames
                                                        select n)));

            var str = obj.ToString();

            return str;
        }

        public bool FromJson(JToken pumpNameListJsonToken)
        {
            List<string> pumpNames;
            try
            {
                pumpNames = JsonConvert.DeserializeObject<List<string>>(pumpNameListJsonToken.ToString());
                if (pumpNames == null)
                {
                    return false;
                }

                // Copied into a new list that replaces the current names; failure returns false
                // and keeps them.
                _baseNames = pumpNames.ToList();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public void Clear()
        {
            _baseNames.Clear();
        }
    }
}
