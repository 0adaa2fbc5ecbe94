/*
 * Edits the per-pump level settings of one program in the shared MainWindow.deviceData, where each
 * pump has three levels and each level has an enabled flag, a run value and a delay.
 * SetInitialPumpSettings selects the program and copies stored values into the pump panels. It
 * takes a 1-based program number, while activeProgram keeps it 0-based, and it reaches each
 * panel's child controls by position. The check box and text box handlers find their pump and
 * level through GetPump and write straight back into deviceData. The enable, disable and run
 * handlers then call CheckActive, which re-derives the first level from its run value and raises
 * ProgramUsed and TriggerUsed. When a pump's calibration volume is non-zero, its run value is a
 * dose volume packed across the run minutes and seconds bytes instead of a time.
 */
using Helpers;
using Obvaza.Bluetooth;
using PeltaTec.Common;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace PeltaTec
{
    /// <summary>
    /// Interaction logic for LevelMode.xaml
    /// </summary>
    public partial class LevelMode : Page
    {
        /// <summary>
        /// Zero-based program index into mProgramData and mProgramLoadPump, set by
        /// SetInitialPumpSettings and read by every handler; until that method has run it stays 0,
        /// so handlers would write into program 0.
        /// </summary>
        int activeProgram;
        int activeTrigger;
        int loadPump;
        /// <summary>
        /// Levels per pump, held at mPump indexes 0 to 2.
        /// </summary>
        const int noOfLevels = 3;
        /// <summary>
        /// Static and started with an empty handler, so CheckActive can raise these without a null
        /// check; subscribers receive events from every LevelMode instance.
        /// </summary>
        public static event Action<int, bool> ProgramUsed = (program, used) => { };
        public static event Action<int, int, bool> TriggerUsed = (program, trigger, used) => { };

        public LevelMode()
        {
            Background = new LinearGradientBrush(Colors.LightBlue, Colors.SlateBlue, 90);
            // Merged before InitializeComponent so that resources referenced by the page's markup
            // are available when it loads.
            Resources.MergedDictionaries.Add(MainWindow.dict);
            InitializeComponent();
        }

        /// <summary>
        /// Level 1 of each pump is enabled exactly when its run value is non-zero. noLevelsEnabled
        /// is reset per pump; noPumpsEnabled is not, so its final value tells ProgramUsed whether
        /// any of the ten pumps has a level enabled.
        /// </summary>
        public void CheckActive()
        {
            bool noPumpsEnabled = true;
            // Ten pumps are checked regardless of deviceData.noOfPumps, so pumps hidden on the
            // page are recomputed too.
            for(int x = 0; x < 10; x++)
            {
                bool noLevelsEnabled = true;
                // The first level's flag comes from its run value, not its check box: zero minutes
                // and zero seconds means disabled. In dose mode these two bytes hold the packed
                // dose, so a zero dose disables it as well.
                if(MainWindow.deviceData.mProgramData[activeProgram, x].mPump[0].mRunMinutes == 0 && MainWindow.deviceData.mProgramData[activeProgram, x].mPump[0].mRunSeconds == 0)
                {
                    MainWindow.deviceData.mProgramData[activeProgram, x].mPump[0].mEnabled = 0;
                }
                else
                {
                    // The active bit is set here and cleared again below only if no level of this
                    // pump ends up enabled.
                    MainWindow.deviceData.mProgEnable._programInputStatus.SetIsActiveBool(activeProgram, x);
                    MainWindow.deviceData.mProgramData[activeProgram, x].mPump[0].mEnabled = 1;
                }
                for (int i = 0; i < noOfLevels; i++)
                    if (MainWindow.deviceData.mProgramData[activeProgram, x].mPump[i].mEnabled != 0)
                        noLevelsEnabled = noPumpsEnabled = false;
                if (noLevelsEnabled)
                    MainWindow.deviceData.mProgEnable._programInputStatus.ResetIsActiveBool(activeProgram, x);
            }
            TriggerUsed(activeProgram, 0, false); // Not currently associated with a trigger on this page.
            ProgramUsed(activeProgram, !noPumpsEnabled);
        }

        /// <summary>
        /// Loads program prog, which is 1-based, so 3 means row 2 of mProgramData. Pump panels are
        /// the tagged StackPanels whose Tag starts with "P", numbered by the order the helper
        /// returns them. Inside each one, controls are reached by fixed positions, so the XAML
        /// layout and this indexing must change together. Two separators sit between neighbouring
        /// pumps, so with 3 pumps separators 0 to 3 show and the rest collapse. setPumpList is
        /// false when this is re-entered from the selection handler, so the pump list is not
        /// rebuilt.
        /// </summary>
        public void SetInitialPumpSettings(int prog, bool setPumpList)
        {
            List<StackPanel> sp = Helper.GetLogicalChildCollection<StackPanel>(SettingsByPump);
            List<Separator> sep = Helper.GetLogicalChildCollection<Separator>(SettingsByPump);

            // Read before the pump list is touched, so the value reselected below is the stored
            // one even if clearing the list raises SelectedPump_SelectionChanged, which writes the
            // then-current index into mProgramLoadPump.
            int pump = MainWindow.deviceData.mLoadPumps.mProgramLoadPump[prog - 1];
            int counter = 0;
            ProgramNo.Text = prog.ToString(); // show program no when textbox left
            prog--;
            // Assigned before SelectedIndex is changed below, because
            // SelectedPump_SelectionChanged indexes by activeProgram and calls back into this
            // method.
            activeProgram = prog;// available throughout class


            if (setPumpList)//only set this up the first time on start up
            {
                // The list is rebuilt only when the count differs; going to 6 pumps, for example,
                // gives items "Pump 1" to "Pump 6" built from the localized "Pump" string.
                if (MainWindow.deviceData.noOfPumps != SelectedPump.Items.Count) //it has changes so only reset them if they are different
                {
                    SelectedPump.Items.Clear();
                    for (int x = 1; x <= MainWindow.deviceData.noOfPumps; x++)
                        SelectedPump.Items.Add(MainWindow.dict["Pump"]?.ToString() + " " + x.ToString());//add 1 to string
                    SelectedPump.SelectedIndex = pump;
                }
                else
                    SelectedPump.SelectedIndex = pump;//otherwise just select which ever pump number was chosen
            }
            loadPump = pump;

            //loop through separaters
            for (int i = 0; i < sep.Count; i++)//all 3 pumps(2 seps between them)
                sep[i].Visibility = i < (MainWindow.deviceData.noOfPumps - 1) * 2 ? Visibility.Visible : Visibility.Collapsed;

            //loop through stackpanels 
            for (int i = 0; i < sp.Count; i++)
            {
                // Untagged panels, such as nested ones, are skipped; tagged panels not starting
                // with "P" are skipped by the next check and do not advance counter.
                if (sp[i].Tag != null)
                {
                    if (sp[i].Tag.ToString().Substring(0, 1) == "P")//choose only pump stackpanel, cut out load pump ones there is only 1 loadpump tick box
                    {
                        // counter is this panel's zero-based pump number, so with noOfPumps 4 the
                        // fifth and later pump panels collapse.
                        sp[i].Visibility = counter < MainWindow.deviceData.noOfPumps ? Visibility.Visible : Visibility.Collapsed; //Visibility.Collapse; make these hidden when no of pumps is less than 6/9 etc

                        // Positions below count descendants in the order this helper returns them:
                        // panels 5 and 10 are the second and third level panels, and each level
                        // owns four text boxes (run, run seconds, delay minutes, delay seconds)
                        // and eight text blocks.
                        List<StackPanel> panels = Helper.GetLogicalChildCollection<StackPanel>(sp[i]);
                        List<TextBox> textBoxes = Helper.GetLogicalChildCollection<TextBox>(sp[i]);
                        List<TextBlock> textBlocks = Helper.GetLogicalChildCollection<TextBlock>(sp[i]);
                        List<CheckBox> checkBoxes = Helper.GetLogicalChildCollection<CheckBox>(sp[i]);

                        //if this is selected pump then hide its second and third level panels
                        if (pump == counter)
                        {
                            // The load pump shows only its first level; its other two levels are
                            // hidden here and their flags cleared in the data.
                            panels[5].Visibility = Visibility.Hidden;
                            panels[10].Visibility = Visibility.Hidden;
                            //also set load pump levels to disabled as it has to be kept enabled to ensure its level has at least one pump enabled....
                            if (counter == pump)
                            {
                                MainWindow.deviceData.mProgramData[activeProgram, counter].mPump[1].mEnabled = 0; // set to 0  disabled
                                MainWindow.deviceData.mProgramData[activeProgram, counter].mPump[2].mEnabled = 0; // set to 0  disabled
                            }
                        }
                        else
                        {
                            panels[5].Visibility = Visibility.Visible;
                            panels[10].Visibility = Visibility.Visible;
                        }

                        //sort enabled check boxes
                        checkBoxes[0].IsChecked = MainWindow.deviceData.mProgramData[activeProgram, counter].mPump[0].mEnabled != 0;
                        // These flag-based values are set again inside the loop below, where the
                        // first box follows the run value instead.
                        checkBoxes[1].IsChecked = MainWindow.deviceData.mProgramData[activeProgram, counter].mPump[1].mEnabled != 0;
                        checkBoxes[2].IsChecked = MainWindow.deviceData.mProgramData[activeProgram, counter].mPump[2].mEnabled != 0;
                        // A non-zero calibration volume puts every level of this pump into dose
                        // mode.
                        float calVol = MainWindow.deviceData.mPumpCalibration.mPump[counter].mPumpCalVol;
                        for (int j = 0; j < 3; j++)
                        {
                            // prog equals activeProgram here, as both come from the same
                            // decremented argument.
                            PumpConfig pumpConfig = MainWindow.deviceData.mProgramData[prog, counter].mPump[j];

                            // The first level's box follows the run value as CheckActive does, so
                            // 0 minutes and 30 seconds ticks it even if its stored flag is 0.
                            if (j != 0)
                                checkBoxes[j].IsChecked = MainWindow.deviceData.mProgramData[prog, counter].mPump[j].mEnabled != 0;
                            else
                                checkBoxes[j].IsChecked = (pumpConfig.mRunMinutes * 256 + pumpConfig.mRunSeconds) != 0; // inlcudes run seconds now
                            // Time mode: the first box holds whole minutes and the seconds box is
                            // shown; the empty Tag makes the PreviewTextInput handlers use their
                            // time ranges.
                            if (calVol == 0)
                            {
                                textBoxes[(4 * j) + 0].Text = pumpConfig.mRunMinutes.ToString(); // just showing integer part of run time (minutes) to match option in main page
                                textBoxes[(4 * j) + 0].Tag = "";// this tag is used to change the width of the box
                                textBoxes[(4 * j) + 0].Width = 30; // width for just minutes(0-255) entry
                                textBoxes[(4 * j) + 1].Visibility = Visibility.Visible; // run seconds number box
                            }
                            else
                            {
                                // Dose mode shows the two bytes as one 16-bit number with minutes
                                // as the high byte, so minutes 1 and seconds 44 give 1*256+44 =
                                // 300. The display is built from this integer, not from mVolume,
                                // so a fraction entered earlier is not shown.
                                textBoxes[(4 * j) + 0].Text = (pumpConfig.mRunMinutes * 256 + pumpConfig.mRunSeconds).ToString(); // showing the dose volume
                                // The "Duration" Tag makes both PreviewTextInput handlers accept
                                // up to 99999.
                                textBoxes[(4 * j) + 0].Tag = "Duration";// this tag is used to change the width of the box
                                textBoxes[(4 * j) + 0].Width = 60; // width for volume entry
                                textBoxes[(4 * j) + 1].Visibility = Visibility.Hidden; // run seconds number box
                            }
                            // Filled in both modes; in dose mode the hidden box holds the low byte
                            // of the packed value.
                            textBoxes[(4 * j) + 1].Text = pumpConfig.mRunSeconds.ToString();// run seconds number box
                            textBoxes[(4 * j) + 2].Text = pumpConfig.mDelayMinutes.ToString();
                            textBoxes[(4 * j) + 3].Text = pumpConfig.mDelaySeconds.ToString();

                            if (calVol == 0)
                            {
                                // Text blocks 2, 3 and 4 of each eight-block level group are the
                                // run label, its unit and the block shown or hidden together with
                                // the seconds box.
                                textBlocks[(8 * j) + 2].Text = (string)MainWindow.dict["RunTime"];
                                textBlocks[(8 * j) + 3].Text = (string)MainWindow.dict["Mins"];
                                textBlocks[(8 * j) + 4].Visibility = Visibility.Visible;
                            }
                            else
                            {
                                textBlocks[(8 * j) + 2].Text = (string)MainWindow.dict["Dose"];
                                textBlocks[(8 * j) + 3].Text = (string)MainWindow.dict["flowunits"];
                                textBlocks[(8 * j) + 4].Visibility = Visibility.Hidden;
                            }
                            // First-level boxes stay editable even when unticked, because typing a
                            // run value is what enables that level through CheckActive; other
                            // levels follow their check box.
                            textBoxes[(4 * j) + 0].IsEnabled = checkBoxes[j].IsChecked.Value | j == 0;
                            textBoxes[(4 * j) + 1].IsEnabled = checkBoxes[j].IsChecked.Value | j == 0;
                            textBoxes[(4 * j) + 2].IsEnabled = checkBoxes[j].IsChecked.Value | j == 0;
                            textBoxes[(4 * j) + 3].IsEnabled = checkBoxes[j].IsChecked.Value | j == 0;

                        }
                        counter++;
                    }
                }
            }
        }

        /// <summary>
        /// Handles unticking a level: clears its flag, clears the pump's active bit when none of
        /// its three levels stays enabled, greys out the level's four boxes, then calls
        /// CheckActive. For the first level, CheckActive sets the flag back to 1 if the run value
        /// is non-zero.
        /// </summary>
        private void PumpDisabledForTrigger(object sender, RoutedEventArgs e)
        {
            int pump = 0;
            int level = 0;
            List<TextBox> tbox = null;
            bool noPumpsEnabled = true;

            if (GetPump(sender, ref pump, ref level, ref tbox))
            {
                MainWindow.deviceData.mProgramData[activeProgram, pump].mPump[level].mEnabled = 0; // set it to disabled in file data here

                for (int i = 0; i < noOfLevels; i++)
                    if (MainWindow.deviceData.mProgramData[activeProgram, pump].mPump[i].mEnabled != 0)
                        noPumpsEnabled = false;
                if (noPumpsEnabled)
                    MainWindow.deviceData.mProgEnable._programInputStatus.ResetIsActiveBool(activeProgram, pump);//set it in the enabled section too


                for (int x = 0; x < 4; x++)//gray out the 4 textboxes
                    tbox[x].IsEnabled = false;

                CheckActive();
            }
        }

        /// <summary>
        /// Three FindParent&lt;StackPanel&gt; steps up from the sender give the level panel and one
        /// more gives the pump panel. Their Tags map to zero-based indexes, so pump Tag "P4" gives
        /// pump 3 and level Tag "2" gives level 1. tbox receives the level's text boxes in the
        /// order SetInitialPumpSettings uses. It always returns true when it returns.
        /// </summary>
        private bool GetPump(object sender, ref int pump, ref int level, ref List<TextBox> tbox)
        {
            StackPanel levelPanel = Helper.FindParent<StackPanel>(Helper.FindParent<StackPanel>(Helper.FindParent<StackPanel>((DependencyObject)sender)));

            StackPanel pumpPanel = Helper.FindParent<StackPanel>(levelPanel);

            pump = Convert.ToInt32(pumpPanel.Tag.ToString().Substring(1)) - 1; //from Pump string when added for xml tag list
            level = Convert.ToInt32(levelPanel.Tag.ToString()) - 1;

            tbox = Helper.GetLogicalChildCollection<TextBox>(levelPanel); // all tex boes here for adjustment

            return true;
        }
        /// <summary>
        /// Handles ticking a level: sets the pump's active bit and the level flag, enables the four
        /// boxes, then calls CheckActive. For the first level with a zero run value, CheckActive
        /// clears the flag again, and clears the active bit too if no other level is enabled.
        /// </summary>
        private void PumpEnabledForTrigger(object sender, RoutedEventArgs e)
        {
            int pump = 0;
            int level = 0;
            List<TextBox> tbox = null;

            if (GetPump(sender, ref pump, ref level, ref tbox))
            {
                MainWindow.deviceData.mProgEnable._programInputStatus.SetIsActiveBool(activeProgram, pump);
                MainWindow.deviceData.mProgramData[activeProgram, pump].mPump[level].mEnabled = 1; // set it to enabled in file data here

                for (int i = 0; i < 4; i++)//enable the 4 textboxes
                    tbox[i].IsEnabled = true;

                CheckActive();
            }
        }
        /// <summary>
        /// Stores a level's first box. Spaces are stripped and the text is parsed as a float, then
        /// Convert.ToUInt16 rounds it to the nearest integer with halves to even, so 12.6 gives 13.
        /// Empty text stores 0.
        /// </summary>
        private void RunMinChanged(object sender, RoutedEventArgs e)
        {
            int pump = 0;
            int level = 0;
            int min = 0;
            List<TextBox> tbox = null;
            float fProgVol = 0;
            if (GetPump(sender, ref pump, ref level, ref tbox))
            {
                if (((TextBox)sender).Text.Contains(" "))
                    ((TextBox)sender).Text = ((TextBox)sender).Text.Replace(" ", "");
                if (((TextBox)sender).Text != "")
                {
                    fProgVol = Convert.ToSingle(((TextBox)sender).Text);
                    try
                    {
                        min = Convert.ToUInt16(fProgVol);// storing as uint16 here
                    }
                    catch (OverflowException)
                    {
                        // Out-of-range values clamp to the 16-bit ends: negatives become 0 and
                        // anything above becomes 65535.
                        min = fProgVol < 0 ? 0 : 65535;
                    }
                }
                // Dose mode keeps the float in mVolume and packs the rounded value into two bytes,
                // high byte first: 300 gives mRunMinutes 1 and mRunSeconds 44, which
                // SetInitialPumpSettings unpacks as 1*256+44.
                if (MainWindow.deviceData.mPumpCalibration.mPump[pump].mPumpCalVol != 0)
                {
                    MainWindow.deviceData.mProgramData[activeProgram, pump].mPump[level].mVolume = fProgVol;
                    MainWindow.deviceData.mProgramData[activeProgram, pump].mPump[level].mRunMinutes = (byte)(min / 256);
                    MainWindow.deviceData.mProgramData[activeProgram, pump].mPump[level].mRunSeconds = (byte)(min % 256);
                }
                else
                {
                    // Time mode stores minutes only, with the byte cast keeping the low 8 bits of
                    // min; mRunSeconds is left to RunSecsChanged.
                    MainWindow.deviceData.mProgramData[activeProgram, pump].mPump[level].mRunMinutes = (byte)min;
                }
                CheckActive();
            }
        }
        /// <summary>
        /// Stores run seconds: Convert.ToByte takes 0 to 255 and empty text stores 0. CheckActive
        /// follows because seconds alone can enable the first level, for example 0 minutes and 15
        /// seconds.
        /// </summary>
        private void RunSecsChanged(object sender, RoutedEventArgs e)
        {
            int pump = 0;
            int level = 0;
            int secs = 0;
            List<TextBox> tbox = null;
            if (GetPump(sender, ref pump, ref level, ref tbox))
            {
                if (((TextBox)sender).Text.Contains(" "))
                    ((TextBox)sender).Text = ((TextBox)sender).Text.Replace(" ", "");
                if (((TextBox)sender).Text != "")
                    secs = Convert.ToByte(((TextBox)sender).Text);
                MainWindow.deviceData.mProgramData[activeProgram, pump].mPump[level].mRunSeconds = (byte)secs;
                CheckActive();
            }
        }
        /// <summary>
        /// Delay values affect no enabled flag, so neither delay handler calls CheckActive.
        /// </summary>
        private void DelayMinChanged(object sender, RoutedEventArgs e)
        {
            int pump = 0;
            int level = 0;
            int min = 0;
            List<TextBox> tbox = null;

            if (GetPump(sender, ref pump, ref level, ref tbox))
            {
                if (((TextBox)sender).Text.Contains(" "))
                    ((TextBox)sender).Text = ((TextBox)sender).Text.Replace(" ", "");
                if (((TextBox)sender).Text != "")
                    min = Convert.ToByte(((TextBox)sender).Text);
                MainWindow.deviceData.mProgramData[activeProgram, pump].mPump[level].mDelayMinutes = (byte)min;
            }
        }
        private void DelaySecsChanged(object sender, RoutedEventArgs e)
        {
            int pump = 0;
            int level = 0;
            int secs = 0;
            List<TextBox> tbox = null;

            if (GetPump(sender, ref pump, ref level, ref tbox))
            {
                if (((TextBox)sender).Text.Contains(" "))
                    ((TextBox)sender).Text = ((TextBox)sender).Text.Replace(" ", "");
                if (((TextBox)sender).Text != "")
                    secs = Convert.ToByte(((TextBox)sender).Text);
                MainWindow.deviceData.mProgramData[activeProgram, pump].mPump[level].mDelaySeconds = (byte)secs;
            }
        }

        /// <summary>
        /// Checks the text as it would read after the keystroke, with the selection replaced by
        /// e.Text. With "5" and the caret at the end, typing "9" gives "59" and passes, while "6"
        /// then "0" gives "60" and is blocked. Boxes tagged "Duration" allow 0 to 99999 instead of
        /// 0 to 59.
        /// </summary>
        private void Check00to59_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Spaces are blocked outright; int.TryParse would otherwise accept leading or trailing
            // whitespace.
            if (e.Text == " ")
            {
                e.Handled = true;
                return;
            }

            // for seconds only
            TextBox textBox;
            string newText;

            if (((TextBox)sender).Tag != null && ((TextBox)sender).Tag.ToString() == "Duration")
            {
                textBox = sender as TextBox;
                newText = textBox.Text.Substring(0, textBox.SelectionStart) + e.Text + textBox.Text.Substring(textBox.SelectionStart + textBox.SelectionLength);
                e.Handled = !IsValid(newText, 0, 99999);
            }
            else
            {
                textBox = sender as TextBox;
                newText = textBox.Text.Substring(0, textBox.SelectionStart) + e.Text + textBox.Text.Substring(textBox.SelectionStart + textBox.SelectionLength);
                e.Handled = !IsValid(newText, 0, 59);
            }
        }

        /// <summary>
        /// Same candidate-text check for minutes boxes, with a 0 to 99 range in time mode.
        /// </summary>
        private void Check00to99_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text == " ")
            {
                e.Handled = true;
                return;
            }

            // for minutes only
            if (((TextBox)sender).Tag != null && ((TextBox)sender).Tag.ToString() == "Duration")
            {
                var textBox = sender as TextBox;
                var newText = textBox.Text.Substring(0, textBox.SelectionStart) + e.Text + textBox.Text.Substring(textBox.SelectionStart + textBox.SelectionLength);

                // Outside US units, only whole numbers pass int.TryParse. The US path parses
                // with Convert.ToSingle under the current culture, so a decimal fraction is
                // accepted there, and 99999 itself is excluded.
                if (MainWindow.deviceData.mGlobal1.mLang != (byte)MainWindow.Language.eNG_US)
                    e.Handled = !IsValid(newText, 0, 99999);
                else
                {
                    try
                    {
                        // With a culture that uses a point as decimal separator, typing "." into
                        // an empty box gives "." which fails to parse and is blocked, while "12."
                        // parses and is allowed.
                        float calib = Convert.ToSingle(newText);
                        if (calib >= 0f && calib < 99999f)
                            e.Handled = false;
                        else
                            e.Handled = true;
                    }
                    catch
                    {
                        e.Handled = true;
                    }
                }
            }
            else
            {
                var textBox = sender as TextBox;
                var newText = textBox.Text.Substring(0, textBox.SelectionStart) + e.Text + textBox.Text.Substring(textBox.SelectionStart + textBox.SelectionLength);
                e.Handled = !IsValid(newText, 0, 99);
            }
        }

        /// <summary>
        /// Rejects any sign, then requires the whole text to parse as an int within min and max
        /// inclusive; leading zeros pass, so "007" counts as 7, and text too long for an int fails
        /// the parse.
        /// </summary>
        private static bool IsValid(string str, int min, int max)
        {
            if (str.Contains("+") || str.Contains("-")) // dont allow minus or plus signs
                return false;
            int val;
            return int.TryParse(str, out val) && val >= min && val <= max;
        }

        /// <summary>
        /// Stores the chosen load pump for the active program, then redraws the panels with
        /// setPumpList false, so SetInitialPumpSettings leaves SelectedIndex alone and this handler
        /// is not run again.
        /// </summary>
        private void SelectedPump_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MainWindow.deviceData.mLoadPumps.mProgramLoadPump[activeProgram] = (byte)SelectedPump.SelectedIndex;

            SetInitialPumpSettings(activeProgram + 1, false);
        }

        /// <summary>
        /// Any text that Convert.ToSingle rejects, such as empty text, is replaced with "0";
        /// numeric text is left as it is.
        /// </summary>
        private void CheckForNull(object sender, RoutedEventArgs e)
        {
            var textbox = (TextBox)sender;

            try
            {
                Convert.ToSingle(textbox.Text);// means value entered is okay i.e not null value
            }
            catch
            {
                textbox.Text = "0";// else null value just set it to 0
            }
        }
    }
}
