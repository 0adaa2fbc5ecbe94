/*
 * A WPF page that shows and edits the per-pump settings of one program and trigger pair, reading
 * and writing them in the shared MainWindow.deviceData. SetInitialPumpSettings must run first: it
 * sets activeProgram and activeTrigger, which every change handler uses to find the entry it
 * writes. It then fills each pump's group box, check box, text boxes and labels from the stored
 * data. The Changed handlers parse text back into bytes and floats, and the PreviewTextInput
 * handlers reject keystrokes that would leave text out of range. The check box handlers switch a
 * pump on or off and raise the static ProgramUsed and TriggerUsed events so listeners learn
 * whether the trigger is still in use.
 */
using Helpers;
using Obvaza.Bluetooth;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace PeltaTec
{
    /// <summary>
    /// Interaction logic for PumpView.xaml
    /// </summary>
    public partial class PumpView : Page
    {
        /// <summary>
        /// Zero-based program index, set in SetInitialPumpSettings, that selects the row of
        /// mProgramData every handler writes to.
        /// </summary>
        private int activeProgram;
        private int activeTrigger;
        /// <summary>
        /// Both events start with an empty handler, so raising them needs no null check even when
        /// nothing has subscribed.
        /// </summary>
        public static event Action<int, bool> ProgramUsed = (program, used) => { };
        public static event Action<int, int, bool> TriggerUsed = (program, trigger, used) => { };
        /// <summary>
        /// Pump group boxes at or past this index are hidden and disabled when the settings are
        /// loaded.
        /// </summary>
        public int numberOfPumps = 4;

        /// <summary>
        /// Puts "0" in the box when its text does not parse as a float, for example when it was
        /// left empty.
        /// </summary>
        private void CheckForNull(object sender, RoutedEventArgs e)
        {
            //make sure the text box doesn't end up empty
            TextBox t = (TextBox)sender;
            try
            {
                // The parsed value is discarded; only whether parsing throws matters.
                float temp = float.Parse(t.Text);
            }
            catch
            {
                t.Text = "0";
            }
        }
        /// <summary>
        /// Validates the text as it would read after this keystroke; boxes tagged "Duration" (dose
        /// mode) allow 0 to 99999, all others 0 to 59.
        /// </summary>
        private void Check00to59_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (((TextBox)sender).Tag != null && ((TextBox)sender).Tag.ToString() == "Duration")
            {
                TextBox box = sender as TextBox;
                // Splices the typed text over the current selection, e.g. text "12" with the caret
                // at 1 and input "3" gives "132".
                String text = box.Text.Substring(0, box.SelectionStart) + e.Text + box.Text.Substring(box.SelectionStart + box.SelectionLength);

                // Setting Handled to true cancels the keystroke, so the box keeps its old text.
                e.Handled = !IsValid(text, 0, 99999);
            }
            else
            {
                TextBox box = sender as TextBox;
                String text = box.Text.Substring(0, box.SelectionStart) + e.Text + box.Text.Substring(box.SelectionStart + box.SelectionLength);

                e.Handled = !IsValid(text, 0, 59);
            }
        }
        /// <summary>
        /// Like Check00to59 but with a limit of 99 for plain boxes; dose boxes in US units accept
        /// decimals, the others only whole numbers up to 99999.
        /// </summary>
        private void Check00to99_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (((TextBox)sender).Tag != null && ((TextBox)sender).Tag.ToString() == "Duration")
            {
                TextBox box = sender as TextBox;
                String text = box.Text.Substring(0, box.SelectionStart) + e.Text + box.Text.Substring(box.SelectionStart + box.SelectionLength);
                if (MainWindow.deviceData.mGlobal1.mLang != (byte)MainWindow.Language.eNG_US)//not US units
                {
                    e.Handled = !IsValid(text, 0, 99999);
                }
                else//US units
                {
                    // US dose values are shown with two decimal places, so the text is parsed as a
                    // float; e.g. "12.5" passes, and any text that cannot be parsed cancels the
                    // keystroke.
                    try
                    {
                        float value = float.Parse(text);
                        // The upper bound is exclusive here, unlike the inclusive bound used by
                        // IsValid.
                        if (value >= 0 && value < 99999)
                        {
                            e.Handled = false;
                        }
                        else
                        {
                            e.Handled = true;
                        }
                    }
                    catch
                    {
                        e.Handled = true;
                    }

                }

            }
            else
            {
                TextBox box = sender as TextBox;
                String text = box.Text.Substring(0, box.SelectionStart) + e.Text + box.Text.Substring(box.SelectionStart + box.SelectionLength);

                e.Handled = !IsValid(text, 0, 99);
            }
        }

        /// <summary>
        /// Accepts only whole numbers within min..max inclusive, so decimal points are refused;
        /// leading zeros pass, e.g. "07" parses as 7.
        /// </summary>
        private static bool IsValid(string str, int min, int max)
        {
            //disallow plus / minus characters
            if (str.Contains("+") || str.Contains("-"))
            {
                // int.TryParse would otherwise accept a leading sign, such as "+5" or "-0".
                return false;
            }

            int val;

            return int.TryParse(str, out val) && val >= min && val <= max;
        }

        public PumpView()
        {
            //merge the pump view page's specific resource dictionary with the main (app-wide) resource dictionary.
            this.Resources.MergedDictionaries.Add(MainWindow.dict);
            // The app-wide dictionary is merged before InitializeComponent so resources looked up
            // while the XAML loads can be found.
            InitializeComponent();
        }
        /// <summary>
        /// prog and inp arrive one-based for display and are turned into zero-based indexes; each
        /// group box is assumed to hold one check box, four text boxes and six text blocks, in that
        /// order, because the collected lists are indexed by pump.
        /// </summary>
        public void SetInitialPumpSettings(int prog, int inp)
        {
            List<CheckBox> ch = Helper.GetLogicalChildCollection<CheckBox>(SettingsByPump as DependencyObject);

            ProgramNo.Text = prog.ToString();
            TriggerNo.Text = inp.ToString();

            // The prefix decrement lowers the parameter before it is stored, e.g. program 1
            // becomes index 0.
            activeProgram = --prog;
            activeTrigger = --inp;

            PulseCount.Text = MainWindow.deviceData.mProgramData[activeProgram, activeTrigger].mPulseCount.ToString();
            // Loading the page also writes the trigger index into the program entry.
            MainWindow.deviceData.mProgramData[activeProgram, activeTrigger].mTrigID = (byte)activeTrigger;

            List<TextBox> txt = Helper.GetLogicalChildCollection<TextBox>(SettingsByPump as DependencyObject);
            PumpConfig pc;
            List<GroupBox> gb = Helper.GetLogicalChildCollection<GroupBox>(SettingsByPump as DependencyObject);
            List<TextBox> tbs = Helper.GetLogicalChildCollection<TextBox>(SettingsByPump as DependencyObject);
            List<TextBlock> tb = Helper.GetLogicalChildCollection<TextBlock>(SettingsByPump as DependencyObject);
            // Walks every pump group box; the check box, text box and text block lists and the
            // pump arrays must have entries for each.
            for (int ii = 0; ii < gb.Count; ii++)
            {
                gb[ii].Header = MainWindow.dict["Pump"].ToString() + " " + (ii + 1).ToString();
                // Appends the stored pump name to the "Pump n" header only when one is set.
                if (MainWindow.deviceData.mPumpName[ii].mPumpName.Length != 0)
                {
                    gb[ii].Header = gb[ii].Header.ToString() + ": " + MainWindow.deviceData.mPumpName[ii].mPumpName.ToString();
                }

                if (ii < numberOfPumps)
                {
                    gb[ii].IsEnabled = true;
                    gb[ii].Visibility = Visibility.Visible;
                }
                else
                {
                    gb[ii].IsEnabled = false;
                    gb[ii].Visibility = Visibility.Hidden;
                }
                // A pump's time and delay boxes can be edited only while it is enabled for this
                // program and trigger.
                bool enabled = (MainWindow.deviceData.mProgramData[activeProgram, activeTrigger].mPump[ii].mEnabled != 0);

                //txt[4 * x] - Run Time Minutes.  (volume if dose is non-zero).
                //txt[4 * x]+1 - Run Time Seconds.  (hide if dose is non-zero).
                //txt[4 * x]+2 - Delay Minutes
                //txt[4 * x]+3 - Delay Seconds
                txt[4 * ii + 0].IsEnabled = enabled;
                txt[4 * ii + 1].IsEnabled = enabled;
                txt[4 * ii + 2].IsEnabled = enabled;
                txt[4 * ii + 3].IsEnabled = enabled;

                //Store presets for this pump
                UInt16 vol = MainWindow.deviceData.mPumpCalibration.mPump[ii].mPumpCalVol;
                pc = MainWindow.deviceData.mProgramData[activeProgram, activeTrigger].mPump[ii];

                ch[ii].IsChecked = (MainWindow.deviceData.mProgramData[activeProgram, activeTrigger].mPump[ii].mEnabled != 0);
                // In dose mode the two bytes form one 16-bit value, e.g. mRunMinutes 1 and
                // mRunSeconds 44 give 300.
                float runtime = pc.mRunMinutes * 256 + pc.mRunSeconds;

                if (MainWindow.deviceData.mGlobal1.mLang == (byte)MainWindow.Language.eNG_US)//need to show two decimal places for flow rate mode
                    runtime /= 100;

                // Without a dose the box shows plain minutes, loses the "Duration" tag so it is
                // checked against the 0..59 or 0..99 limit, and the seconds box stays visible.
                if (vol == 0)//no dose for this pump, show run minutes and run seconds.
                {
                    txt[4 * ii + 0].Text = pc.mRunMinutes.ToString();
                    txt[4 * ii + 0].Tag = "";//not dose mode
                    txt[4 * ii + 0].Width = 30;
                    txt[4 * ii + 1].Visibility = Visibility.Visible;
                }
                else
                {
                    // A dose pump that is not enabled is shown with a zero dose.
                    if (ch[ii].IsChecked == false)
                        runtime = 0;
                    if (MainWindow.deviceData.mGlobal1.mLang == (byte)MainWindow.Language.eNG_US)//need to show two decimal places for flow rate mode.
                    {
                        txt[4 * ii + 0].Text = runtime.ToString("0.00");
                    }
                    else
                    {
                        txt[4 * ii + 0].Text = ((int)runtime).ToString();
                    }
                    // The "Duration" tag switches the PreviewTextInput handlers to the wider dose
                    // range.
                    txt[4 * ii + 0].Tag = "Duration";//used in validation
                    txt[4 * ii + 0].Width = 60;
                    txt[4 * ii + 1].Visibility = Visibility.Hidden;
                }
                // The seconds box is filled even when hidden in dose mode, where it holds the low
                // byte of the dose.
                txt[4 * ii + 1].Text = pc.mRunSeconds.ToString();
                txt[4 * ii + 2].Text = pc.mDelayMinutes.ToString();
                txt[4 * ii + 3].Text = pc.mDelaySeconds.ToString();

                // Relabels the first two text blocks of the group as run time and minutes, or as
                // dose and flow units, and shows the third only without a dose.
                if (vol == 0)//no dose
                {
                    tb[6 * ii + 0].Text = MainWindow.dict["RunTime"].ToString();
                    tb[6 * ii + 1].Text = MainWindow.dict["Mins"].ToString();
                    tb[6 * ii + 2].Visibility = Visibility.Visible;
                }
                else
                {
                    tb[6 * ii + 0].Text = MainWindow.dict["Dose"].ToString();
                    tb[6 * ii + 1].Text = MainWindow.dict["flowunits"].ToString();
                    tb[6 * ii + 2].Visibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// Clears the pump's enabled flag and disables its four boxes; the group box Tag holds the
        /// one-based pump number.
        /// </summary>
        private void PumpDisabledForTrigger(object sender, RoutedEventArgs e)
        {
            GroupBox currentPump = Helper.FindParent<GroupBox>((DependencyObject)(sender));
            if (currentPump != null)
            {
                int pumpID = Convert.ToInt32(currentPump.Tag.ToString()) - 1;
                bool unused = true;
                List<CheckBox> chk = Helper.GetLogicalChildCollection<CheckBox>(SettingsByPump as DependencyObject);

                List<TextBox> tbs = Helper.GetLogicalChildCollection<TextBox>(SettingsByPump as DependencyObject);

                MainWindow.deviceData.mProgramData[activeProgram, activeTrigger].mPump[pumpID].mEnabled = 0;
                tbs[4 * pumpID + 0].IsEnabled = false;
                tbs[4 * pumpID + 1].IsEnabled = false;
                tbs[4 * pumpID + 2].IsEnabled = false;
                tbs[4 * pumpID + 3].IsEnabled = false;

                // Checks every pump of this program and trigger; the trigger counts as unused only
                // when none is still enabled.
                for (int ii = 0; ii < PeltaTecIF.MAX_PUMPS; ii++)
                {
                    if (MainWindow.deviceData.mProgramData[activeProgram, activeTrigger].mPump[ii].mEnabled != 0)
                    {
                        unused = false;
                    }

                }

                if (unused == true)
                {
                    // The active flag is cleared only once no pump remains enabled.
                    MainWindow.deviceData.mProgEnable._programInputStatus.ResetIsActiveBool(activeProgram, activeTrigger);
                }
                
                // Both events get the result of the scan, so listeners learn whether this program
                // and trigger still have a pump in use.
                ProgramUsed(activeProgram, !unused);
                TriggerUsed(activeProgram, activeTrigger, !unused);//let the main window know whether the trigger input for this program is actually being used or not.
            }

        }
        /// <summary>
        /// Enables the pump's boxes, sets its flag and marks the program and trigger active; only
        /// TriggerUsed is raised, and it is raised even when no parent group box is found.
        /// </summary>
        private void PumpEnabledForTrigger(object sender, RoutedEventArgs e)
        {
            GroupBox currentPump = Helper.FindParent<GroupBox>((DependencyObject)(sender));

            List<CheckBox> chk = Helper.GetLogicalChildCollection<CheckBox>(SettingsByPump as DependencyObject);

            List<TextBox> tbs = Helper.GetLogicalChildCollection<TextBox>(SettingsByPump as DependencyObject);
            if (currentPump != null)
            {
                int pumpID = Convert.ToInt32(currentPump.Tag.ToString()) - 1;
                tbs[4 * pumpID + 0].IsEnabled = true;
                tbs[4 * pumpID + 1].IsEnabled = true;
                tbs[4 * pumpID + 2].IsEnabled = true;
                tbs[4 * pumpID + 3].IsEnabled = true;
                MainWindow.deviceData.mProgramData[activeProgram, activeTrigger].mPump[pumpID].mEnabled = 1;
                MainWindow.deviceData.mProgEnable._programInputStatus.SetIsActiveBool(activeProgram, activeTrigger);
            }
            TriggerUsed(activeProgram, activeTrigger, true);//let the main window know that the trigger input for this program is currently being used.
        }

        /// <summary>
        /// Spaces are removed and empty text is stored as 0; the byte conversion only takes whole
        /// numbers from 0 to 255.
        /// </summary>
        private void PulseCountChanged(object sender, RoutedEventArgs e)
        {
            string s = ((TextBox)sender).Text;
            if (s.Contains(" "))
            {
                s = s.Replace(" ", "");
            }
            byte pulseC = 0;

            if (s != "")
            {
                pulseC = Convert.ToByte(s);
            }

            // Nothing is stored while deviceData has not been set.
            if (MainWindow.deviceData != null)
                MainWindow.deviceData.mProgramData[activeProgram, activeTrigger].mPulseCount = pulseC;
        }
        /// <summary>
        /// For a dose pump the text is a dose: in US units it is scaled to hundredths, capped at
        /// 65535 and split over two bytes; without a dose it is stored as minutes in one byte.
        /// </summary>
        private void RunMinChanged(object sender, RoutedEventArgs e)
        {
            GroupBox currentPump = Helper.FindParent<GroupBox>((DependencyObject)(sender));
            int val = 0;
            if (currentPump != null)
            {
                int pumpID = Convert.ToUInt16(currentPump.Tag.ToString()) - 1;

                if (((TextBox)sender).Text.Contains(" "))
                {
                    ((TextBox)sender).Text = ((TextBox)sender).Text.Replace(" ", "");
                }
                bool hasDose = (MainWindow.deviceData.mPumpCalibration.mPump[pumpID].mPumpCalVol != 0);
                float runTime = 0;
                if (((TextBox)sender).Text != "")
                {
                    runTime = Convert.ToSingle(((TextBox)sender).Text);
                    // e.g. "3.00" in US units becomes 300, which is stored as mRunMinutes 1 and
                    // mRunSeconds 44, the reverse of the split used in SetInitialPumpSettings.
                    if ((MainWindow.deviceData.mGlobal1.mLang == (byte)MainWindow.Language.eNG_US) && (hasDose))//US units AND dose mode
                        runTime *= 100;

                    // The cap keeps the value within the 16-bit range before it is converted to
                    // UInt16.
                    if (runTime > 65535) { runTime = 65535; } //Limit Max Run Time to 65535 seconds or 18 hours and 12 minutes.
                    val = Convert.ToUInt16(runTime);
                }
                if (MainWindow.deviceData.mPumpCalibration.mPump[pumpID].mPumpCalVol != 0)
                {
                    // The float dose is stored as well, before the cap or rounding is applied.
                    MainWindow.deviceData.mProgramData[activeProgram, activeTrigger].mPump[pumpID].mVolume = runTime;
                    MainWindow.deviceData.mProgramData[activeProgram, activeTrigger].mPump[pumpID].mRunMinutes = (byte)(val / 256);
                    MainWindow.deviceData.mProgramData[activeProgram, activeTrigger].mPump[pumpID].mRunSeconds = (byte)(val % 256);
                }
                else
                {
                    MainWindow.deviceData.mProgramData[activeProgram, activeTrigger].mPump[pumpID].mRunMinutes = (byte)val;
                }
            }
        }
        /// <summary>
        /// Stores the run seconds as one byte, with empty text stored as 0.
        /// </summary>
        private void RunSecsChanged(object sender, RoutedEventArgs e)
        {
            GroupBox currentPump = Helper.FindParent<GroupBox>((DependencyObject)(sender));
            byte val = 0;
            if (currentPump != null)
            {
                int pumpID = Convert.ToInt32(currentPump.Tag.ToString()) - 1;

                if (((TextBox)sender).Text.Contains(" "))
                {
                    ((TextBox)sender).Text = ((TextBox)sender).Text.Replace(" ", "");
                }
                if (((TextBox)sender).Text != "")
                {
                    val = Convert.ToByte(((TextBox)sender).Text);
                }
                MainWindow.deviceData.mProgramData[activeProgram, activeTrigger].mPump[pumpID].mRunSeconds = val;
            }
        }
        /// <summary>
        /// Stores the delay minutes as one byte, with empty text stored as 0.
        /// </summary>
        private void DelayMinChanged(object sender, RoutedEventArgs e)
        {
            GroupBox currentPump = Helper.FindParent<GroupBox>((DependencyObject)(sender));
            byte val = 0;
            if (currentPump != null)
            {
                int pumpID = Convert.ToInt32(currentPump.Tag.ToString()) - 1;

                if (((TextBox)sender).Text.Contains(" "))
                {
                    ((TextBox)sender).Text = ((TextBox)sender).Text.Replace(" ", "");
                }
                if (((TextBox)sender).Text != "")
                {
                    val = Convert.ToByte(((TextBox)sender).Text);
                }
                MainWindow.deviceData.mProgramData[activeProgram, activeTrigger].mPump[pumpID].mDelayMinutes = val;
            }
        }
        /// <summary>
        /// Stores the delay seconds as one byte, with empty text stored as 0.
        /// </summary>
        private void DelaySecsChanged(object sender, RoutedEventArgs e)
        {
            GroupBox currentPump = Helper.FindParent<GroupBox>((DependencyObject)(sender));
            byte val = 0;
            if (currentPump != null)
            {
                int pumpID = Convert.ToInt32(currentPump.Tag.ToString()) -1;

                if (((TextBox)sender).Text.Contains(" "))
                {
                    ((TextBox)sender).Text = ((TextBox)sender).Text.Replace(" ", "");
                }
                if (((TextBox)sender).Text != "")
                {
                    val = Convert.ToByte(((TextBox)sender).Text);
                }
                MainWindow.deviceData.mProgramData[activeProgram, activeTrigger].mPump[pumpID].mDelaySeconds= val;
            }
        }
    }
}
