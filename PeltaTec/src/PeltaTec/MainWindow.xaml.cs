using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Obvaza.Bluetooth;

namespace PeltaTec
{
    /// <summary>
    /// The program's start: holds the strings, the device data and the pages, and puts each job
    /// of the pages, dialogs and PeltaTecIF in reach of a menu, the unit list and the program tree.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Unit language codes; 8 is the US-units language everywhere in the code.
        /// </summary>
        public new enum Language : byte
        {
            eNG_US = 8
        }

        public static ResourceDictionary dict;
        public static PeltaTecIF deviceData;
        public static bool isDistributor = false;

        private GlobalParameters mGlobalParameters;
        private PumpView mPumpView;
        private TriggerView mTriggerView;
        private LevelMode mLevelMode;
        private ReportDocument mReportDocument;

        public MainWindow()
        {
            dict = new ResourceDictionary() { Source = new Uri("/PeltaTec;component/Strings.xaml", UriKind.Relative) };
            deviceData = new PeltaTecIF();
            deviceData.Initialise();
            AppModel.Load();

            InitializeComponent();

            mGlobalParameters = new GlobalParameters();
            mPumpView = new PumpView();
            mTriggerView = new TriggerView();
            mLevelMode = new LevelMode();
            mReportDocument = new ReportDocument();

            PeltaTecIF.CommandFinished += (data, success) => Dispatcher.BeginInvoke(new Action(() => CommandDone(data, success)));
            PeltaTecIF.StatusStringChange += text => Dispatcher.BeginInvoke(new Action(() => StatusText.Text = text));
            mGlobalParameters.ProgressUpdate += progress => Progress.Value = progress;
            // Showing data read or opened sets the mode, which raises RedrawTree.
            mGlobalParameters.RedrawTree += relayMode => BuildTree();
            PumpView.ProgramUsed += (program, used) => ShowUsedMarks();
            PumpView.TriggerUsed += (program, trigger, used) => ShowUsedMarks();
            LevelMode.ProgramUsed += (program, used) => ShowUsedMarks();

            mGlobalParameters.DisplayDataReadFromDevice();

            string file = string.IsNullOrEmpty(App.AssociatedFileName) ? App.Args?[0] : App.AssociatedFileName;
            if (file != null)
            {
                OpenConfiguration(file);
            }
        }

        #region Commands

        /// <summary>
        /// The status window subscribes before the command starts, so it cannot miss a fast finish.
        /// </summary>
        private void RunCommand(PeltaTecIF.function function, PeltaTecIF.subFunction detail = PeltaTecIF.subFunction.NONE)
        {
            if (deviceData.commandActive)
            {
                return;
            }
            Window1 status = new Window1() { Owner = this };
            deviceData.ExecuteCommsCommand(function, detail);
            status.ShowDialog();
        }

        /// <summary>
        /// CommandFinished is raised before the command is marked done, so a follow-on command
        /// waits for that.
        /// </summary>
        private async void RunWhenIdle(Action command)
        {
            while (deviceData.commandActive)
            {
                await Task.Delay(50);
            }
            command();
        }

        private void SetReadWriteParts()
        {
            deviceData.rdwrFormulaData = FormulaData.IsChecked;
            deviceData.rdwrProgramNamesEnable = ProgramNames.IsChecked;
            deviceData.rdwrPumpNameEnable = PumpNames.IsChecked;
            deviceData.rdwrCommentsEnable = Comments.IsChecked;
            deviceData.rdwrCommentsReplace = CommentsReplace.IsChecked;
            deviceData.rdwrCalibration = Calibration.IsChecked;
            deviceData.rdwrUnitDescription = UnitDescription.IsChecked;
            deviceData.rdwrSerialNoEnable = SerialNumber.IsChecked;
        }

        private void CommandDone(PeltaTecIF data, bool success)
        {
            switch (data.taskFunction)
            {
                case PeltaTecIF.function.SCAN:
                case PeltaTecIF.function.SCAN_AND_CONNECT:
                    Units.ItemsSource = PeltaTecIF.devices;
                    Units.SelectedItem = PeltaTecIF.activeUnit;
                    mGlobalParameters.enableUnitType();
                    break;
                case PeltaTecIF.function.CONNECT:
                    mGlobalParameters.enableUnitType();
                    if (success)
                    {
                        mGlobalParameters.DisplayDataReadFromDevice();
                    }
                    break;
                case PeltaTecIF.function.DISCONNECT:
                    mGlobalParameters.enableUnitType();
                    break;
                case PeltaTecIF.function.READ:
                    if (data.taskSubFunction == PeltaTecIF.subFunction.CONFIG && success)
                    {
                        mGlobalParameters.DisplayDataReadFromDevice();
                    }
                    if (data.taskSubFunction == PeltaTecIF.subFunction.COMMENTS)
                    {
                        mGlobalParameters.UpdateComments();
                    }
                    if (data.taskSubFunction == PeltaTecIF.subFunction.UNIT_TIME)
                    {
                        mGlobalParameters.progressTimer.Stop();
                        UnitTime time = deviceData.mUnitTime;
                        mGlobalParameters.SetTimeWindows(DateTime.Now.ToString("dd/MM/yy HH:mm:ss"),
                            string.Format("{0:D2}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", time.mRtcDay, time.mRtcMth, time.mRtcYr, time.mRtcHr, time.mRtcMin, time.mRtcSec));
                    }
                    if (data.taskSubFunction == PeltaTecIF.subFunction.CALIBRATION && success
                        && new FlowRates() { Owner = this }.ShowDialog() == true)
                    {
                        RunWhenIdle(() => WriteConfiguration(() => deviceData.rdwrCalibration = true));
                    }
                    break;
                case PeltaTecIF.function.WRITE:
                    if (data.taskSubFunction == PeltaTecIF.subFunction.UNIT_TIME)
                    {
                        mGlobalParameters.progressTimer.Stop();
                    }
                    if (data.taskSubFunction == PeltaTecIF.subFunction.CONFIG && success)
                    {
                        RunWhenIdle(() =>
                        {
                            SetReadWriteParts();
                            deviceData.ExecuteCommsCommand(PeltaTecIF.function.VERIFY);
                        });
                    }
                    break;
                case PeltaTecIF.function.VERIFY:
                    StatusText.Text = dict[success ? "DataVerifiedTrue" : "DataVerifiedFalse"].ToString();
                    break;
                case PeltaTecIF.function.READ_REPORTS:
                    if (success)
                    {
                        ShowReport(mReportDocument.UsageReport(dict));
                    }
                    break;
                case PeltaTecIF.function.READ_FILTERED_LOGS:
                    if (success)
                    {
                        ShowReport(mReportDocument.FilteredUsageReport(dict));
                    }
                    break;
            }
        }

        private void Scan_Click(object sender, RoutedEventArgs e)
        {
            RunCommand(PeltaTecIF.function.SCAN);
        }

        private void ScanAndConnect_Click(object sender, RoutedEventArgs e)
        {
            if (AskAccessCode())
            {
                RunCommand(PeltaTecIF.function.SCAN_AND_CONNECT);
            }
        }

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            PeltaTecIF.activeUnit = Units.SelectedItem as ObvazaBluetoothDevice ?? PeltaTecIF.activeUnit;
            if (PeltaTecIF.activeUnit == null)
            {
                return;
            }
            if (AskAccessCode())
            {
                RunCommand(PeltaTecIF.function.CONNECT);
            }
        }

        /// <summary>
        /// The access code typed is the key that unlocks the unit.
        /// </summary>
        private bool AskAccessCode()
        {
            Password password = new Password() { Owner = this };
            ushort accessCode;
            if (password.ShowDialog() == true && ushort.TryParse(password.passwordBox.Password, out accessCode))
            {
                Message.SetAccessKey(accessCode);
                return true;
            }
            return false;
        }

        private void Disconnect_Click(object sender, RoutedEventArgs e)
        {
            RunCommand(PeltaTecIF.function.DISCONNECT);
        }

        private void Read_Click(object sender, RoutedEventArgs e)
        {
            SetReadWriteParts();
            RunCommand(PeltaTecIF.function.READ, PeltaTecIF.subFunction.CONFIG);
        }

        private void Write_Click(object sender, RoutedEventArgs e)
        {
            WriteConfiguration();
        }

        /// <summary>
        /// Writes the parts chosen, or only the part that onlyPart chooses; a successful write is verified.
        /// </summary>
        private void WriteConfiguration(Action onlyPart = null)
        {
            // Moving the focus off the comments box stores its text in the comment list.
            Programs.Focus();
            mGlobalParameters.SetMainData();
            SetReadWriteParts();
            if (onlyPart != null)
            {
                deviceData.rdwrFormulaData = deviceData.rdwrProgramNamesEnable = deviceData.rdwrPumpNameEnable = false;
                deviceData.rdwrCommentsEnable = deviceData.rdwrUnitDescription = deviceData.rdwrSerialNoEnable = false;
                deviceData.rdwrCalibration = false;
                onlyPart();
            }
            RunCommand(PeltaTecIF.function.WRITE, PeltaTecIF.subFunction.CONFIG);
        }

        private void Verify_Click(object sender, RoutedEventArgs e)
        {
            SetReadWriteParts();
            RunCommand(PeltaTecIF.function.VERIFY);
        }

        private void ReadComments_Click(object sender, RoutedEventArgs e)
        {
            RunCommand(PeltaTecIF.function.READ, PeltaTecIF.subFunction.COMMENTS);
        }

        /// <summary>
        /// Replacing erases the names area, so WriteConfig writes back the names it erases.
        /// </summary>
        private void WriteComments_Click(object sender, RoutedEventArgs e)
        {
            WriteConfiguration(() => deviceData.rdwrCommentsEnable = deviceData.rdwrCommentsReplace = true);
        }

        private void AppendComments_Click(object sender, RoutedEventArgs e)
        {
            Programs.Focus();
            RunCommand(PeltaTecIF.function.WRITE, PeltaTecIF.subFunction.APPEND_COMMENTS);
        }

        private void ReadCalibration_Click(object sender, RoutedEventArgs e)
        {
            deviceData.ExecuteCommsCommand(PeltaTecIF.function.READ, PeltaTecIF.subFunction.CALIBRATION);
        }

        private void ReadWashStats_Click(object sender, RoutedEventArgs e)
        {
            RunCommand(PeltaTecIF.function.READ, PeltaTecIF.subFunction.WASH_STATS);
        }

        private void ReadProgramEnables_Click(object sender, RoutedEventArgs e)
        {
            RunCommand(PeltaTecIF.function.READ, PeltaTecIF.subFunction.PROGRAM_ENABLES);
        }

        private void WriteProgramEnables_Click(object sender, RoutedEventArgs e)
        {
            RunCommand(PeltaTecIF.function.WRITE, PeltaTecIF.subFunction.PROGRAM_ENABLES);
        }

        private void ReadCycles_Click(object sender, RoutedEventArgs e)
        {
            deviceData.ExecuteCommsCommand(PeltaTecIF.function.READ_CYCLES, PeltaTecIF.subFunction.CYC_ALL);
        }

        private void Erase_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            if (MessageBox.Show(this, item.Header + "?", Title, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                RunCommand((PeltaTecIF.function)Enum.Parse(typeof(PeltaTecIF.function), (string)item.Tag));
            }
        }

        #endregion

        #region Pages and data

        /// <summary>
        /// Global settings, then the 20 programs; in standard and hot/cold mode each program has
        /// its 10 inputs, in level mode a program is one page, and relay mode has no program pages.
        /// </summary>
        private void BuildTree()
        {
            Programs.Items.Clear();
            Programs.Items.Add(new TreeViewItem() { Header = dict["GlobalSettings"], IsSelected = true });
            if (deviceData.mGlobal1.mRelayMode != DravoRia.RelayMode.Relay)
            {
                for (int program = 0; program < PeltaTecIF.MAX_PROGRAMS; program++)
                {
                    TreeViewItem programItem = new TreeViewItem() { Header = dict["Program"] + " " + (program + 1), Tag = new[] { program } };
                    if (deviceData.mGlobal1.mRelayMode != DravoRia.RelayMode.Level)
                    {
                        for (int trigger = 0; trigger < PeltaTecIF.MAX_TRIGGERS; trigger++)
                        {
                            programItem.Items.Add(new TreeViewItem() { Header = dict["Input"] + " " + (trigger + 1), Tag = new[] { program, trigger } });
                        }
                    }
                    Programs.Items.Add(programItem);
                }
            }
            ShowUsedMarks();
            ShowSelectedPage();
        }

        /// <summary>
        /// Programs and inputs in use are shown bold.
        /// </summary>
        private void ShowUsedMarks()
        {
            foreach (TreeViewItem programItem in Programs.Items.OfType<TreeViewItem>().Where(i => i.Tag != null))
            {
                int program = ((int[])programItem.Tag)[0];
                programItem.FontWeight = deviceData.isProgramUsed(program) ? FontWeights.Bold : FontWeights.Normal;
                foreach (TreeViewItem triggerItem in programItem.Items)
                {
                    bool used = deviceData.isProgramTrigger(program, ((int[])triggerItem.Tag)[1]);
                    triggerItem.FontWeight = used ? FontWeights.Bold : FontWeights.Normal;
                }
            }
        }

        private void Programs_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ShowSelectedPage();
        }

        private void ShowSelectedPage()
        {
            int[] position = (Programs.SelectedItem as TreeViewItem)?.Tag as int[];
            if (position == null)
            {
                PageFrame.Navigate(mGlobalParameters);
            }
            else if (position.Length == 2)
            {
                mPumpView.numberOfPumps = deviceData.noOfPumps;
                mPumpView.SetInitialPumpSettings(position[0] + 1, position[1] + 1);
                PageFrame.Navigate(mPumpView);
            }
            else if (deviceData.mGlobal1.mRelayMode == DravoRia.RelayMode.Level)
            {
                mLevelMode.SetInitialPumpSettings(position[0] + 1, true);
                PageFrame.Navigate(mLevelMode);
            }
            else
            {
                mTriggerView.numberOfPumps = deviceData.noOfPumps;
                mTriggerView.PrepareTriggerSummary(position[0] + 1);
                PageFrame.Navigate(mTriggerView);
            }
        }

        private void OpenConfiguration_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog fileDlg = new Microsoft.Win32.OpenFileDialog() { Filter = ConfigurationFilter };
            if (fileDlg.ShowDialog() == true)
            {
                OpenConfiguration(fileDlg.FileName);
            }
        }

        private void OpenConfiguration(string fileName)
        {
            try
            {
                if (!deviceData.RestoreSystemData(Convert.FromBase64String(File.ReadAllText(fileName))))
                {
                    MessageBox.Show(this, fileName, dict["ReadFailure"].ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, dict["ReadFailure"].ToString());
                return;
            }
            mGlobalParameters.DisplayDataReadFromDevice();
        }

        private void SaveConfiguration_Click(object sender, RoutedEventArgs e)
        {
            Programs.Focus();
            Microsoft.Win32.SaveFileDialog fileDlg = new Microsoft.Win32.SaveFileDialog() { Filter = ConfigurationFilter };
            if (fileDlg.ShowDialog() == true)
            {
                File.WriteAllText(fileDlg.FileName, deviceData.SaveSystemData());
            }
        }

        private const string ConfigurationFilter = "Configuration files (*.cfg)|*.cfg|All files (*.*)|*.*";

        private void EditUnitDescription_Click(object sender, RoutedEventArgs e)
        {
            AskQuestion question = new AskQuestion(UnitDescription.Header.ToString(), deviceData.mUnitDesc.mDescription) { Owner = this };
            if (question.ShowDialog() == true)
            {
                deviceData.mUnitDesc.mDescription = question.Answer;
            }
        }

        private void DryWeight_Click(object sender, RoutedEventArgs e)
        {
            new DryWeight() { Owner = this }.ShowDialog();
            ShowSelectedPage();
        }

        private void Chemicals_Click(object sender, RoutedEventArgs e)
        {
            ChemicalDatabase database = AppModel.ChemicalDatabase;
            ChemicalListDlg dialog = new ChemicalListDlg(database.ChemicalNameList, database.ChemicalToPumpAssignmentList.Assignments().Values.ToList()) { Owner = this };
            if (dialog.ShowDialog() == true)
            {
                database.ChemicalNameList.ChemicalNames = dialog.AllItems;
                AppModel.Save();
                mGlobalParameters.PopulateChemicalNamesComboBoxes();
                mGlobalParameters.ShowCurrentChemicalSelection();
            }
        }

        private void AssignChemicals_Click(object sender, RoutedEventArgs e)
        {
            ChemicalDatabase database = AppModel.ChemicalDatabase;
            AssignToPumpDlg dialog = new AssignToPumpDlg(database.PumpNameList.GetPumpDisplayNames(dict["Pump"].ToString()),
                database.ChemicalNameList.ChemicalNames, database.ChemicalToPumpAssignmentList) { Owner = this };
            if (dialog.ShowDialog() == true)
            {
                database.ChemicalToPumpAssignmentList.Clear();
                database.ChemicalToPumpAssignmentList.Merge(dialog.AllChemicalToPumpAssignments());
                AppModel.Save();
                for (int pump = 0; pump < deviceData.noOfPumps; pump++)
                {
                    deviceData.mPumpName[pump].mPumpName = database.ChemicalToPumpAssignmentList.GetChemicalAssignmentForPump("Pump " + (pump + 1)) ?? "";
                }
                mGlobalParameters.ShowCurrentChemicalSelection();
            }
        }

        #endregion

        #region Reports

        private void ShowReport(string html)
        {
            mReportDocument.SetReportData(html);
            PageFrame.Navigate(mReportDocument);
        }

        private void UsageReport_Click(object sender, RoutedEventArgs e)
        {
            RunCommand(PeltaTecIF.function.READ_REPORTS);
        }

        private void FilteredUsageReport_Click(object sender, RoutedEventArgs e)
        {
            SelectTimes dialog = new SelectTimes() { Owner = this };
            if (dialog.ShowDialog() == true)
            {
                deviceData.shifts = dialog.filter;
                RunCommand(PeltaTecIF.function.READ_FILTERED_LOGS);
            }
        }

        private void SettingsReport_Click(object sender, RoutedEventArgs e)
        {
            ShowReport(mReportDocument.SettingsReport(dict));
        }

        private void LaundrySettingsReport_Click(object sender, RoutedEventArgs e)
        {
            mReportDocument.GenerateLaundryReport((int)ReportType.PulseCounts);
            PageFrame.Navigate(mReportDocument);
        }

        /// <summary>
        /// Reports the usage read by dates and shifts.
        /// </summary>
        private void LaundryUsageReport_Click(object sender, RoutedEventArgs e)
        {
            if (deviceData.shifts != null)
            {
                mReportDocument.GenerateLaundryReport((int)ReportType.Cycles);
                PageFrame.Navigate(mReportDocument);
            }
        }

        private void PrintReport_Click(object sender, RoutedEventArgs e)
        {
            mReportDocument.Print();
        }

        private void SaveReport_Click(object sender, RoutedEventArgs e)
        {
            mReportDocument.SaveFile();
        }

        private void OpenReport_Click(object sender, RoutedEventArgs e)
        {
            PageFrame.Navigate(mReportDocument);
            mReportDocument.OpenFile();
            mGlobalParameters.UpdateComments();
        }

        private void ReportComments_Click(object sender, RoutedEventArgs e)
        {
            new ReportComments() { Owner = this }.ShowDialog();
            mReportDocument.ReplaceCommentsReport();
            mGlobalParameters.UpdateComments();
        }

        private void ExcelExport_Click(object sender, RoutedEventArgs e)
        {
            ReportType reportType = (ReportType)Enum.Parse(typeof(ReportType), (string)((MenuItem)sender).Tag);
            Microsoft.Win32.SaveFileDialog fileDlg = new Microsoft.Win32.SaveFileDialog() { Filter = "Excel workbooks (*.xlsm)|*.xlsm" };
            AskQuestion question = new AskQuestion("Works number") { Owner = this };
            if (fileDlg.ShowDialog() == true && question.ShowDialog() == true)
            {
                new ExcelSheetWriter(fileDlg.FileName, (int)reportType, question.Answer, 0);
            }
        }

        #endregion

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (deviceData.isConnected())
            {
                deviceData.ExecuteCommsCommand(PeltaTecIF.function.DISCONNECT);
            }
        }
    }
}
