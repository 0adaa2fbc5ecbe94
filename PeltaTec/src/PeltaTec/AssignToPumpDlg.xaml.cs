/*
 * Dialog for editing which chemical is assigned to each pump, working on a private copy of the
 * assignments that the caller reads back through AllChemicalToPumpAssignments. Combo boxes and
 * list rows show pump display names, while the dictionary is keyed by the base name the pump name
 * list derives from each display name. Assign and Delete change the dictionary and then rebuild
 * the list from it. Selecting a row parses its text back into names to fill the combo boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PeltaTec
{
    public partial class AssignToPumpDlg : Window
    {
        private List<string> _chemicalNames;
        private List<string> _pumpNames;
        /// <summary>
        /// Maps pump base name to chemical name, so each pump holds at most one chemical.
        /// </summary>
        private Dictionary<string, string> _allChemicalToPumpAssignments;

        public Dictionary<string, string> AllChemicalToPumpAssignments()
        {
            return _allChemicalToPumpAssignments;
        }

        public AssignToPumpDlg(List<string> pumpNames, List<string> chemicalNames, ChemicalToPumpAssignmentList chemicalToPumpAssignments)
        {
            _pumpNames = pumpNames;
            _chemicalNames = chemicalNames;

            // Copied so that edits made in this dialog go into a dictionary separate from the one
            // passed in.
            _allChemicalToPumpAssignments = new Dictionary<string, string>(chemicalToPumpAssignments.Assignments());

            InitializeComponent();

            // Captions come from the main window's shared string dictionary.
            lblPumpName.Content = MainWindow.dict["Pump"].ToString();
            lblChemicalName.Content = MainWindow.dict["Chemical"].ToString();
            btnDeleteAssignment.Content = MainWindow.dict["Delete"].ToString();
            btnAssignToPump.Content = MainWindow.dict["Assign"].ToString();
            btnDialogOk.Content = MainWindow.dict["Ok"].ToString();
            btnDialogCancel.Content = MainWindow.dict["Cancel"].ToString();

            PopulatePumpNameComboBox(pumpNames);
            PopulateChemicalNameComboBox(chemicalNames);
            PopulatePumpAssignmentsListBox();
        }

        private void PopulateChemicalNameComboBox(List<string> chemicalNames)
        {
            cboChemicalName.Items.Clear();
            for (var i = 0; i < chemicalNames.Count; i++)
            {
                var name = chemicalNames[i];
                cboChemicalName.Items.Add(name);
            }
        }

        private void PopulatePumpNameComboBox(List<string> pumpNames)
        {
            cboPumpName.Items.Clear();
            for (var i = 0; i < pumpNames.Count; i++)
            {
                var name = pumpNames[i];
                cboPumpName.Items.Add(name);
            }
        }

        private void PopulatePumpAssignmentsListBox()
        {
            lstPumpAssignments.Items.Clear();

            // Rows follow the order of _pumpNames, and pumps without an entry are left out.
            for (var i = 0; i < _pumpNames.Count; i++)
            {
                var pumpName = _pumpNames[i]; // This is the display name
                var pumpKey = AppModel.ChemicalDatabase.PumpNameList.GetPumpBaseNameFromDisplayName(pumpName);
                if (_allChemicalToPumpAssignments.ContainsKey(pumpKey))
                {
                    var chemicalName = _allChemicalToPumpAssignments[pumpKey];
                    AddPumpAssignmentListBoxItem(pumpName, chemicalName);
                }
            }
        }

        private void AddPumpAssignmentListBoxItem(string pumpName, string chemicalName)
        {
            // Row text is built by ChemicalToPumpAssignmentList, so the selection and delete
            // handlers can parse it back.
            var newItem = ChemicalToPumpAssignmentList.ToAssignedPresentationString(pumpName, chemicalName);
            lstPumpAssignments.Items.Add(newItem);
        }

        #region Event Handlers

        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnDialogCancel_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnAssignToPump_Click(object sender, RoutedEventArgs e)
        {
            var pumpName = cboPumpName.Text;
            var chemicalName = cboChemicalName.Text;

            var pumpKeyName = AppModel.ChemicalDatabase.PumpNameList.GetPumpBaseNameFromDisplayName(pumpName);
            if (IsNewAssignment(pumpName, pumpKeyName, chemicalName))
            {
                // The indexer replaces any earlier chemical for the pump; e.g. with pump key P1
                // set to Acid, assigning Base leaves P1 mapped to Base only.
                _allChemicalToPumpAssignments[pumpKeyName] = chemicalName;
                // Update the list box
                PopulatePumpAssignmentsListBox();
            }
        }

        /// <summary>
        /// Blank pump or chemical text, or a pair identical to the stored one, isn't treated as an
        /// assignment, so nothing is changed or redrawn.
        /// </summary>
        private bool IsNewAssignment(string pumpDisplayName, string pumpKeyName, string chemicalName)
        {
            if (string.IsNullOrWhiteSpace(pumpDisplayName))
                return false;

            if (string.IsNullOrWhiteSpace(chemicalName))
                return false;

            // Check to see if the assignment already exists
            if (_allChemicalToPumpAssignments.ContainsKey(pumpKeyName) &&
                _allChemicalToPumpAssignments[pumpKeyName] == chemicalName)
            {
                return false;
            }

            return true;
        }
        #endregion

        private void lstPumpAssignments_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // When a pump assignment is selected, set the cbo text to the pump name and chemical name
            if (lstPumpAssignments.SelectedIndex == -1)
                return;

            var assignmentText = lstPumpAssignments.SelectedItem.ToString();
            // The row text is "pump -> chemical", so the pump is the name it starts with and the
            // chemical the name it ends with.
            var possiblePumpNames = _pumpNames.Where(pn => assignmentText.StartsWith(pn + " -> ")).ToList();
            // A name is used only when exactly one candidate matches; the trailing " -> " keeps
            // "Pump 1" from matching a row for "Pump 10".
            var pumpName = possiblePumpNames.Count() == 1 ? possiblePumpNames[0] : null;

            var possibleChemicalNames = _chemicalNames.Where(cn => assignmentText.EndsWith(" -> " + cn)).ToList();
            var chemicalName = possibleChemicalNames.Count() == 1 ? possibleChemicalNames[0] : null;

            // If either name can't be resolved to a single match, the combo boxes are left as they
            // were.
            if (pumpName == null || chemicalName == null)
                return;

            cboPumpName.Text = pumpName;
            cboChemicalName.Text = chemicalName;
        }

        private void btnDeleteAssignment_Click(object sender, RoutedEventArgs e)
        {
            // Delete the currently selected assignment from the lstPumpAssignments
            if (lstPumpAssignments.SelectedIndex == -1)
                return;

            var assignmentText = lstPumpAssignments.SelectedItem.ToString();
            var possiblePumpNames = _pumpNames.Where(pn => assignmentText.StartsWith(pn + " -> ")).ToList();
            var pumpDisplayName = possiblePumpNames.Count() == 1 ? possiblePumpNames[0] : null;
            if (pumpDisplayName == null)
                return;

            // The row holds the display name, but the dictionary is keyed by base name.
            var pumpName = AppModel.ChemicalDatabase.PumpNameList.GetPumpBaseNameFromDisplayName(pumpDisplayName);

            // Removing a key that isn't present does nothing, so an unmatched base name changes no
            // entry.
            _allChemicalToPumpAssignments.Remove(pumpName);

            PopulatePumpAssignmentsListBox();
        }
    }
}
