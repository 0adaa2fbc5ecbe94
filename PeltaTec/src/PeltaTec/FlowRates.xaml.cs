/*
 * Shows pump calibration volumes and last calibration dates in two panels: the first is filled
 * from MainWindow.deviceData and the second from PeltaTecIF.currentCalibration. Both are filled in
 * the constructor, showing as many pump rows as deviceData.noOfPumps reports and collapsing the
 * rest. The two buttons close the dialog with DialogResult true or false for the caller to read.
 */
using Helpers;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PeltaTec
{
    /// <summary>
    /// Interaction logic for FlowRates.xaml
    /// </summary>
    public partial class FlowRates : Window
    {
        /// <summary>
        /// The default of 6 is replaced in the constructor by the pump count from deviceData.
        /// </summary>
        public int numberOfPumps = 6;
        public FlowRates()
        {
            this.Loaded += FlowRates_Loaded;
            this.Resources.MergedDictionaries.Add(MainWindow.dict);
            InitializeComponent();

            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            this.ResizeMode = ResizeMode.NoResize;

            //determine the number of pump columns to display
            numberOfPumps = MainWindow.deviceData.noOfPumps;
            MainWindow.deviceData.noOfPumps = numberOfPumps;

            List<TextBlock> pumpIDs = PumpID.GetLogicalChildCollection<TextBlock>();
            List<StackPanel> sp = CalibrationData.GetLogicalChildCollection<StackPanel>();
            List<TextBlock> pumpColons = PumpColons.GetLogicalChildCollection<TextBlock>();
            List<TextBox> data = CalibrationData.GetLogicalChildCollection<TextBox>();
            // The lists are indexed together, so sp and pumpColons need at least as many entries
            // as pumpIDs, and data needs two TextBoxes per shown pump: data[2*i] for the volume
            // and data[2*i+1] for the date, e.g. pump 1 uses data[2] and data[3].
            for (int i = 0; i < pumpIDs.Count; i++)
            {
                if (i < numberOfPumps)
                {
                    pumpIDs[i].Visibility = Visibility.Visible;
                    sp[i].Visibility = Visibility.Visible;
                    pumpColons[i].Visibility = Visibility.Visible;

                    // For US units the value is kept in hundredths, so a stored 1250 is shown as
                    // 12.5.
                    float temp = MainWindow.deviceData.mPumpCalibration.mPump[i].mPumpCalVol;
                    if (MainWindow.deviceData.mGlobal1.mLang == (byte)MainWindow.Language.eNG_US)
                        temp /= 100.0f;
                    // float.ToString follows the current culture, so 12.5 may be shown with a
                    // comma as the decimal separator.
                    data[2 * i].Text = temp.ToString();

                    // Day, month and year are joined with slashes and no zero padding, e.g. day 5
                    // and month 3 give "5/3/" followed by the year.
                    data[2 * i + 1].Text = MainWindow.deviceData.mPumpCalibration.mPump[i].mLastCalDay.ToString() + "/" +
                        MainWindow.deviceData.mPumpCalibration.mPump[i].mLastCalMonth.ToString() + "/" +
                        MainWindow.deviceData.mPumpCalibration.mPump[i].mLastCalYear.ToString();
                }
                else
                {
                    // Collapsed rows take no space, and with SizeToContent set the window fits
                    // itself to the rows still shown.
                    pumpIDs[i].Visibility = Visibility.Collapsed;
                    sp[i].Visibility = Visibility.Collapsed;
                    pumpColons[i].Visibility = Visibility.Collapsed;
                }
            }

            // The second panel repeats the same layout but fills it from
            // PeltaTecIF.currentCalibration rather than from deviceData.
            pumpIDs = PumpID2.GetLogicalChildCollection<TextBlock>();
            sp = CalibrationData2.GetLogicalChildCollection<StackPanel>();
            pumpColons = PumpColons2.GetLogicalChildCollection<TextBlock>();
            data = CalibrationData2.GetLogicalChildCollection<TextBox>();
            for (int i = 0; i < pumpIDs.Count; i++)
            {
                if (i < numberOfPumps)
                {
                    pumpIDs[i].Visibility = Visibility.Visible;
                    sp[i].Visibility = Visibility.Visible;
                    pumpColons[i].Visibility = Visibility.Visible;

                    float temp = PeltaTecIF.currentCalibration.mPump[i].mPumpCalVol;
                    if (MainWindow.deviceData.mGlobal1.mLang == (byte)MainWindow.Language.eNG_US)
                        temp /= 100.0f;
                    data[2 * i].Text = temp.ToString();

                    data[2 * i + 1].Text = PeltaTecIF.currentCalibration.mPump[i].mLastCalDay.ToString() + "/" +
                        PeltaTecIF.currentCalibration.mPump[i].mLastCalMonth.ToString() + "/" +
                        PeltaTecIF.currentCalibration.mPump[i].mLastCalYear.ToString();
                }
                else
                {
                    pumpIDs[i].Visibility = Visibility.Collapsed;
                    sp[i].Visibility = Visibility.Collapsed;
                    pumpColons[i].Visibility = Visibility.Collapsed;
                }
            }
        }

        private void FlowRates_Loaded(object sender, RoutedEventArgs e)
        {
            Window theMainWindow = Application.Current.MainWindow;
            // Centred over the main window as in the other dialogs, but shifted 100 pixels to the
            // right.
            this.Left = theMainWindow.Left + 100 + (theMainWindow.Width - this.ActualWidth) / 2;
            this.Top = theMainWindow.Top + (theMainWindow.Height - this.ActualHeight) / 2;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is only allowed when the window was opened with ShowDialog;
            // otherwise WPF throws InvalidOperationException.
            DialogResult = false;
            Close();
        }

        private void WriteCalibration_Click(object sender, RoutedEventArgs e)
        {
            // True only reports the user's choice to the caller; this dialog sends nothing to the
            // device.
            DialogResult = true;
            Close();
        }
    }
}
