using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Obvaza.Bluetooth;

namespace PeltaTec
{
    /// <summary>
    /// Interaction logic for SelectTimes.xaml
    /// </summary>
    public partial class SelectTimes : Window
    {
        public ShiftFilter filter = new ShiftFilter();
        public SelectTimes()
        {
            this.Resources.MergedDictionaries.Add(MainWindow.dict);
            InitializeComponent();

            this.SizeToContent = SizeToContent.WidthAndHeight;

            makeTextBoxOverWrite();
        }

        private void SelectedShift_Checked(object sender, RoutedEventArgs e)
        {
           if (Shift1 != null)
            {
                if (((RadioButton)sender).Tag.ToString() == "0")
                {
                    filter.noOfShifts = 0;
                    Shift1.Visibility = Visibility.Collapsed;
                    Shift2.Visibility = Visibility.Collapsed;
                    Shift3.Visibility = Visibility.Collapsed;
                }
                else if (((RadioButton)sender).Tag.ToString() == "2")
                {
                    filter.noOfShifts = 2;
                    Shift1.Visibility = Visibility.Visible;
                    Shift2.Visibility = Visibility.Visible;
                    Shift3.Visibility = Visibility.Collapsed;
                }
                else if( ((RadioButton)sender).Tag.ToString() == "3" )
                {
                    filter.noOfShifts = 3;
                    Shift1.Visibility = Visibility.Visible;
                    Shift2.Visibility = Visibility.Visible;
                    Shift3.Visibility = Visibility.Visible;
                }
            }
        }

        void makeTextBoxOverWrite()
        {
            EditingCommands.ToggleInsert.Execute(null, Shift1StartHours);
        }

        private void Check0to23_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsValid(sender, e, 0, 23);
        }

        private void Check0to59_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsValid(sender, e, 0, 59);
        }

        public static bool IsValid(object sender, TextCompositionEventArgs e, int min, int max)
        {
            int value;
            TextBox box = sender as TextBox;
            string textchange = box.Text.Substring(0, box.SelectionStart) + e.Text + box.Text.Substring(box.SelectionStart + box.SelectionLength);

            if (textchange.Length > 2)
            {
                box.SelectionLength = 1;
                textchange = box.Text.Substring(0, box.SelectionStart) + e.Text + box.Text.Substring(box.SelectionStart + box.SelectionLength);
            }
            if (textchange.Contains("+") || textchange.Contains("-"))
                return false;
            else if (int.TryParse(textchange, out value))
                return value >= min && value <= max;
            return false;
        }

        void LostKeyboardFocusHandler(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;

            if (tb.Text.Length == 1)
            {
                tb.Text = "0" + tb.Text;
            }
            if (tb.Text.Length == 0)
            {
                tb.Text = "00";
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            filter.startDate = (DateTime)StartDate.SelectedDate;
            filter.endDate = (DateTime)EndDate.SelectedDate;
            filter.start[0] = (Convert.ToUInt32(Shift1StartHours.Text) * 60 + Convert.ToUInt32(Shift1StartMins.Text)) * 60;
            filter.start[1] = (Convert.ToUInt32(Shift2StartHours.Text)  * 60 + Convert.ToUInt32(Shift2StartMins.Text)) * 60;
            filter.start[2] = (Convert.ToUInt32(Shift3StartHours.Text)  * 60 + Convert.ToUInt32(Shift3StartMins.Text)) * 60;
            filter.end[0] = (Convert.ToUInt32(Shift1EndHours.Text)  * 60 + Convert.ToUInt32(Shift1EndMins.Text)) * 60 - 1;
            filter.end[1] = (Convert.ToUInt32(Shift2EndHours.Text)  * 60 + Convert.ToUInt32(Shift2EndMins.Text)) * 60 - 1;
            filter.end[2] = (Convert.ToUInt32(Shift3EndHours.Text) * 60 + Convert.ToUInt32(Shift3EndMins.Text)) * 60 - 1;
            this.DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

    }
}
