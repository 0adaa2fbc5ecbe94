/*
 * A dialog that rescales stored pump run settings by the ratio of a target weight to the current
 * weight. Both weight boxes are checked as text is typed, stripped of spaces, and reset to 1 when
 * they lose focus on bad or zero text. The Recalculate button reads both boxes and passes them to
 * RecalculateSettings, which rewrites every pump entry of every program step in the shared
 * MainWindow.deviceData in place, and then closes the window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PeltaTec
{
    /// <summary>
    /// Interaction logic for DryWeight.xaml
    /// </summary>
    public partial class DryWeight : Window
    {
        /// <summary>
        /// Set from the two boxes by Recalculate_Click just before they are passed on.
        /// </summary>
        private int fromWeight = 1, toWeight = 1;
        public DryWeight()
        {
            this.Loaded += DryWeight_Loaded;
            // Added before InitializeComponent so that resources the XAML looks up while it loads
            // can be found in the shared dictionary.
            this.Resources.MergedDictionaries.Add(MainWindow.dict);
            InitializeComponent();
        }

        private void DryWeight_Loaded(object sender, RoutedEventArgs e)
        {
            Window theMainWindow = Application.Current.MainWindow;
            // This runs on Loaded because ActualWidth and ActualHeight are only known after
            // layout; e.g. a 400-wide dialog over a 1000-wide main window at Left 100 goes to 100
            // + 300 = 400.
            this.Left = theMainWindow.Left + (theMainWindow.Width - this.ActualWidth) / 2;
            this.Top = theMainWindow.Top + (theMainWindow.Height - this.ActualHeight) / 2;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        /// <summary>
        /// Scales each pump of each step of each program by toWeight/fromWeight. A pump whose
        /// calibration volume is 0 keeps minutes and seconds in its two bytes; otherwise the same
        /// two bytes hold one 16-bit count, low byte first. fromWeight must not be 0, or the
        /// integer division throws.
        /// </summary>
        public static void RecalculateSettings(int toWeight, int fromWeight)
        {
            for (int program = 0; program < PeltaTecIF.MAX_PROGRAMS; ++program)
            {
                for (int step = 0; step < PeltaTecIF.MAX_TRIGGERS; ++step)
                {
                    for (int pump = 0; pump < PeltaTecIF.MAX_PUMPS; ++pump)
                    {
                        if (MainWindow.deviceData.mPumpCalibration.mPump[pump].mPumpCalVol == 0)
                        {
                            int totalSeconds = MainWindow.deviceData.mProgramData[program, step].mPump[pump].mRunSeconds + 60 * MainWindow.deviceData.mProgramData[program, step].mPump[pump].mRunMinutes;
                            // Multiplying before dividing keeps precision: 1 min 30 s is 90 s, and
                            // weights 300 and 200 give 27000 / 200 = 135 s, stored as 2 min 15 s.
                            totalSeconds = (totalSeconds * toWeight) / fromWeight;

                            MainWindow.deviceData.mProgramData[program, step].mPump[pump].mRunSeconds = (byte)(totalSeconds % 60);
                            int minutes = totalSeconds / 60;
                            if (minutes > 99)
                                minutes = 99;
                            MainWindow.deviceData.mProgramData[program, step].mPump[pump].mRunMinutes = (byte)minutes;
                        }
                        else
                        {
                            int totalSeconds = MainWindow.deviceData.mProgramData[program, step].mPump[pump].mRunSeconds + 256 * MainWindow.deviceData.mProgramData[program, step].mPump[pump].mRunMinutes;
                            // Same scaling on the 16-bit count, e.g. 300 with toWeight 200 and
                            // fromWeight 300 gives 60000 / 300 = 200.
                            totalSeconds = (totalSeconds * toWeight) / fromWeight;

                            // Example: a count of 300 is stored as low byte 44 and high byte 1;
                            // counts above 65535 are stored as 65535.
                            if (totalSeconds > 65535)
                                totalSeconds = 65535;
                            MainWindow.deviceData.mProgramData[program, step].mPump[pump].mRunSeconds = (byte)(totalSeconds % 256);
                            MainWindow.deviceData.mProgramData[program, step].mPump[pump].mRunMinutes = (byte)(totalSeconds / 256);
                        }
                    }
                }
            }
        }

        private void Recalculate_Click(object sender, RoutedEventArgs e)
        {
            // Both fields start at "1" and are reset to "1" when focus leaves on unparsable text
            // or zero, so these conversions normally get a weight of at least 1.
            toWeight = Convert.ToInt32(TargetWeight.Text);
            fromWeight = Convert.ToInt32(CurrentWeight.Text);

            // RecalculateSettings changes MainWindow.deviceData directly, so there is no result to
            // handle before closing.
            RecalculateSettings(toWeight, fromWeight);

            base.Close();
        }

        private void CheckWeight_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox box = (sender as TextBox);
            // Builds the text as it would read after this input, with the typed text replacing any
            // selection: "40" with the caret at the end and "0" typed gives "400".
            string str = box.Text.Substring(0, box.SelectionStart) + e.Text + box.Text.Substring(box.SelectionStart + box.SelectionLength);

            // The upper weight limit depends on the device language: 900 for US units, 400 for the
            // others.
            if (MainWindow.deviceData.mGlobal1.mLang != (byte)MainWindow.Language.eNG_US)
            {
                // Setting Handled to true drops the typed character, so with a limit of 400 "400"
                // is accepted but "4000" is refused.
                e.Handled = !IsValid(str, 1, 400);
            }
            else
            {
                e.Handled = !IsValid(str, 1, 900);
            }
        }

        private static bool IsValid(string str, int min, int max)
        {
            // int.TryParse accepts a leading sign, so "+5" would otherwise pass as 5.
            if (str.Contains("+") || str.Contains("-"))
            {
                return false;
            }
            int val;
            return int.TryParse(str, out val) ? val >= min && val <= max : false;
        }

        private void CheckForNull(object sender, RoutedEventArgs e)
        {
            TextBox box = (TextBox)sender;
            try
            {
                // Text that cannot be converted, or zero, which a deletion can leave, falls back
                // to "1".
                if (Convert.ToInt32(box.Text) < 1)
                    box.Text = "1";
            }
            catch (Exception)
            {
                box.Text = "1";
            }
        }

        private void TextChanged(object sender, RoutedEventArgs e)
        {
            // Writing Text raises TextChanged again, but that second pass finds no space and
            // stops.
            if (((TextBox)sender).Text.Contains(" "))
            {
                ((TextBox)sender).Text = ((TextBox)sender).Text.Replace(" ", "");
            }
        }
    }
}
