/*
 * Dialog for adding, renaming and deleting chemical names, working on a copy of the names that the
 * caller reads back through AllItems. The text box feeds Add and Edit, and selecting a list entry
 * copies it into the text box so Edit starts from the current name. Additions re-sort only the
 * displayed list, so AllItems keeps names in the order they were added. Names assigned to a pump
 * can't be deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PeltaTec
{
    public partial class ChemicalListDlg : Window
    {
        /// <summary>
        /// Names currently assigned to pumps; used only to block deletion.
        /// </summary>
        private readonly List<string> _assignedChemicalNames;
        private List<string> _allItems;
        public List<string> AllItems => _allItems;

        public ChemicalListDlg(ChemicalNameList chemicalNameList, List<string> assignedChemicalNames)
        {
            _assignedChemicalNames = assignedChemicalNames;
            _allItems = new List<string>();
            // Copied into a new list so additions and removals here don't touch
            // chemicalNameList.ChemicalNames.
            _allItems.AddRange(chemicalNameList.ChemicalNames);

            InitializeComponent();

            lblQuestion.Content = MainWindow.dict["PleaseEnterChemicalName"].ToString();
            btnAddChemicalName.Content = MainWindow.dict["Add"].ToString();
            btnEditChemicalName.Content = MainWindow.dict["Edit"].ToString();
            btnDeleteChemicalName.Content = MainWindow.dict["Delete"].ToString();
            btnDialogOk.Content = MainWindow.dict["Ok"].ToString();
            btnDialogCancel.Content = MainWindow.dict["Cancel"].ToString();

            txtChemicalName.Text = "";
            PopulateListBox(_allItems);
        }

        private void PopulateListBox(List<string> chemicalNames)
        {
            lstExistingChemicalNames.Items.Clear();
            for (var n = 0; n < chemicalNames.Count; n++)
            {
                var chemicalName = chemicalNames[n];
                lstExistingChemicalNames.Items.Add(chemicalName);
            }
        }

        #region Event Handlers

        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnDialogCancel_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnAddChemicalName_Click(object sender, RoutedEventArgs e)
        {

            Console.WriteLine("Add pressed");
            var chemicalName = txtChemicalName.Text;
            AddChemicalName(chemicalName);
        }

        private void AddChemicalName(string chemicalName)
        {
            // Empty or duplicate names are ignored and the text box keeps what was typed.
            if (!IsUniqueChemicalName(chemicalName))
                return;

            _allItems.Add(chemicalName);
            SortChemicalNames();
            txtChemicalName.Text = "";
        }

        private void SortChemicalNames()
        {
            // Sorting a copy leaves _allItems in insertion order; e.g. adding "Acid" to [Chlorine]
            // shows Acid, Chlorine while _allItems stays [Chlorine, Acid].
            var temp = new List<string>(_allItems);
            temp.Sort();
            PopulateListBox(temp);
        }

        private bool IsUniqueChemicalName(string newChemicalName)
        {
            if (String.IsNullOrEmpty(newChemicalName))
                return false;

            // Contains uses ordinal, case-sensitive equality, so "acid" is accepted beside "Acid".
            if (_allItems.Contains(newChemicalName))
                return false;

            return true;
        }

        private void btnEditChemicalName_Click(object sender, RoutedEventArgs e)
        {
            // Retrieve the name of the chemical in txtChemicalName.
            // Retrieve the name of the chemical that's selected in lstExistingChemicalNames control.
            // Delete the selected chemical.
            // Add the new chemical
            var selectedIndex = lstExistingChemicalNames.SelectedIndex;
            if (selectedIndex == -1)
                return;

            // The name is read from the list box rather than _allItems because the shown order can
            // differ after a sort.
            var currentChemicalName = lstExistingChemicalNames.Items[selectedIndex].ToString();
            var newChemicalName = txtChemicalName.Text;
            if (String.IsNullOrEmpty(newChemicalName))
                return;

            lstExistingChemicalNames.Items.RemoveAt(selectedIndex);
            _allItems.Remove(currentChemicalName);
            // When the new name is accepted, AddChemicalName re-sorts and repopulates the list box
            // and clears the text box.
            AddChemicalName(newChemicalName);
        }

        private void btnDeleteChemicalName_Click(object sender, RoutedEventArgs e)
        {
            var selectedIndex = lstExistingChemicalNames.SelectedIndex;
            if (selectedIndex == -1)
                return;

            var currentChemicalName = lstExistingChemicalNames.Items[selectedIndex].ToString();

            // Only delete if it's not assigned to a pump.
            if (!CanBeDeleted(currentChemicalName))
                return;

            lstExistingChemicalNames.Items.RemoveAt(selectedIndex);
            txtChemicalName.Text = "";
            // Unlike Add, deletion removes the single row in place without re-sorting.
            _allItems.Remove(currentChemicalName);
        }

        private bool CanBeDeleted(string item)
        {
            // Exact, case-sensitive match against the assigned names.
            return !_assignedChemicalNames.Any(listItem => listItem == item);
        }

        private void lstExistingChemicalNames_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (lstExistingChemicalNames.SelectedIndex == -1)
                return;

            txtChemicalName.Text = lstExistingChemicalNames.SelectedItem.ToString();
        }

        #endregion

    }
}
