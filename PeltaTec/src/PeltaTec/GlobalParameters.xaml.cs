/*
 * Backs a WPF page that shows and edits the global settings held in the shared
 * MainWindow.deviceData: unit type and pump count, operating mode, reset delay and reset-to
 * program, flush and auto-FS timing, pump speeds and calibration, chemical names, access PINs,
 * customer names and comments. DisplayDataReadFromDevice copies device data into the controls on
 * the UI thread while initialiseComplete is false, so the guarded change handlers, which write
 * control values straight back into deviceData, skip those programmatic updates. Per-pump controls
 * are found by position through Helper.GetLogicalChildCollection, so element i of each collection
 * stands for pump i+1, while handlers that read a control Tag treat it as a 1-based pump number.
 * Buttons queue reads, writes, counter resets and pump runs through
 * deviceData.ExecuteCommsCommand, the progress timer drives ProgressUpdate, and mode changes raise
 * RedrawTree.
 */
using Helpers;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Obvaza.Bluetooth;
using PeltaTec.Common;

namespace PeltaTec
{
	/// <summary>
	/// Interaction logic for GlobalParameters.xaml
	/// </summary>
	public partial class GlobalParameters : Page
	{
		/// <summary>
		/// Pump count, kept as the UnitType index plus one; index 2 means 3 pumps. It bounds the
		/// per-pump loops and decides which per-pump rows are shown.
		/// </summary>
		public int numberOfPumps;
		/// <summary>
		/// Ticks every 250 ms once started by ReadTimes_Click or SetTimes_Click, and each tick
		/// advances the value sent through ProgressUpdate.
		/// </summary>
		public DispatcherTimer progressTimer = new DispatcherTimer();
		/// <summary>
		/// Running counter behind ProgressUpdate; it grows by 2 per tick and is reported modulo
		/// 100.
		/// </summary>
		private int progress;
		/// <summary>
		/// Gate for the handlers that copy control values into deviceData: it is false while
		/// DisplayDataReadFromDevice fills the controls, so those handlers return early instead of
		/// writing the values being shown, or half-filled ones, back into the data. It first
		/// becomes true at the end of the constructor.
		/// </summary>
		private bool initialiseComplete;
		/// <summary>
		/// Position of the last mouse press on the page, set by WindowOnMouseDown.
		/// </summary>
		private Point pointCalibrate;

		/// <summary>
		/// Indexes into the ResetTo combo box used by ResetFSChanged: item 0 maps to reset option 1
		/// and item 1 to reset option 2; any later item is a program.
		/// </summary>
		public const int RESET_TO_USER_CHOICE = 0;
		public const int RESET_TO_LAST_PROG = 1;
		public const int RESET_TO_WAIT_FOR_USER = 2;

		/// <summary>
		/// One-shot timer created by StartCalibrationTimer; its callback disposes it and sets this
		/// field back to null.
		/// </summary>
		public System.Threading.Timer calibrateTimer;

		/// <summary>
		/// Each event starts with an empty handler, so raising it with no subscriber does not throw
		/// a null reference exception.
		/// </summary>
		public event Action <string>	StatusUpdate =		(string	message)	=> { };
		public event Action <int>		ProgressUpdate =	(int	progress)	=> { };
		/// <summary>
		/// RedrawTree carries whether relay mode is selected.
		/// </summary>
		public event Action <bool>		RedrawTree =		(bool   relayMode)  => { };

		public delegate void delGetMainData();

		/*************************************************/

		public GlobalParameters()
		{
			// The shared dictionary is merged before InitializeComponent so resources looked up
			// while the XAML loads can be found; MainWindow.dict also supplies the localized
			// strings used across this page.
			Resources.MergedDictionaries.Add(MainWindow.dict);
			InitializeComponent();
			// The stored unit type index picks the pump count: index n means n+1 pumps.
			UnitType.SelectedIndex = MainWindow.deviceData.mGlobal1.mUnitType;
			numberOfPumps = UnitType.SelectedIndex + 1;

			// Fills every chemical combo box with the database's chemical names before any pump
			// name is shown in them.
			PopulateChemicalNamesComboBoxes();

			progressTimer.Tick += progressTick;
			progressTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);

			MainWindow.deviceData.noOfPumps = numberOfPumps;

			// Runs the unit-type handler directly so the per-pump rows, the flush-volume rows and
			// both pump lists match the starting pump count.
			ComboBox_SelectionChanged(null, null);
			// Index SelectedIndex is the last pump, so the master load pump and every program's
			// load pump start on the last pump, the same pump ComboBox_SelectionChanged selects in
			// LevelResetPump.
			MainWindow.deviceData.mLoadPumps.mMasterLoadPump = (byte) UnitType.SelectedIndex;

			for (int x = 0; x < PeltaTecIF.MAX_PROGRAMS; x++)
			{
				MainWindow.deviceData.mLoadPumps.mProgramLoadPump[x] = (byte) UnitType.SelectedIndex;
			}

			// Only from here on do the guarded change handlers write to deviceData.
			initialiseComplete = true;
			MouseDown += WindowOnMouseDown;
		}

		private void WindowOnMouseDown(object sender, MouseButtonEventArgs args)
		{
			// Records where the mouse was pressed into pointCalibrate.
			Window thisWindow = sender as Window;
			pointCalibrate = args.GetPosition(thisWindow);
		}

		private void progressTick(object sender, EventArgs e)
		{
			// progress rises by 2 on each 250 ms tick and the reported value wraps at 100, so
			// subscribers see 2, 4, ... 98, 0, 2 and so on, one full cycle every 50 ticks, or 12.5
			// seconds.
			ProgressUpdate((progress += 2) % 100);
		}

		public void SetMainData()
		{
			// Clears the two mGlobal1 fields mIntDelay and mIntPin to zero; nothing else in
			// deviceData is touched.
			MainWindow.deviceData.mGlobal1.mIntDelay = 0;
			MainWindow.deviceData.mGlobal1.mIntPin = 0;
		}

		public void enableUnitType()
		{
			// The unit type box is locked while a device is connected and editable otherwise.
			if (MainWindow.deviceData.isConnected())
			{
				UnitType.IsEnabled = false;
			}
			else
			{
				UnitType.IsEnabled = true;
			}
		}

		/// <summary>
		/// Shows the data read from the device on the global view.
		/// </summary>
		public void DisplayDataReadFromDevice()
		{
			// Invoke runs the whole refresh on the UI thread and blocks the caller until it ends,
			// so this can be called from a comms thread and the controls are filled when it
			// returns.
			Dispatcher.Invoke(() =>
			{
				// Closing the gate stops the guarded change handlers from writing the controls'
				// intermediate values back into deviceData while they are filled.
				initialiseComplete = false;

				// Update screen
				MainWindow.deviceData.mGlobal1.mLang = MainWindow.deviceData.mGlobal1.mLang;

				UnitType.SelectedIndex = MainWindow.deviceData.mGlobal1.mUnitType;
				SignalAcceptance.Text = MainWindow.deviceData.mGlobal1.mSignalTime.ToString();

				// mResetDelay is held in seconds and split into minutes and seconds: 125 shows as
				// 2 and 5. ResetTimeChanged rebuilds it as minutes times 60 plus seconds.
				ResetDelayMins.Text = (MainWindow.deviceData.mGlobal1.mResetDelay / 60).ToString();
				ResetDelaySecs.Text = (MainWindow.deviceData.mGlobal1.mResetDelay % 60).ToString();
				ResetDelayOff.IsChecked = (MainWindow.deviceData.mGlobal1.mResetDelayOn != 0);
				ResetOn.SelectedIndex = (MainWindow.deviceData.mGlobal1.mResetOn != 0) ? 1 : 0;
				ViewModeEnable.IsChecked = (MainWindow.deviceData.mGlobal1.mViewMode != 0);
				// mPrmPStopEnbl is a bit field: bit 0 (value 1) is pump stop and bit 1 (value 2)
				// is prime, so a stored 3 ticks both boxes. ViewSettingsChanged writes it back in
				// the same layout.
				PumpStopEnable.IsChecked = ((MainWindow.deviceData.mGlobal1.mPrmPStopEnbl & 1) != 0);
				PrimeEnable.IsChecked = ((MainWindow.deviceData.mGlobal1.mPrmPStopEnbl & 2) != 0);


				// D4 pads each access code to four digits, so 42 shows as 0042.
				Pin1.Text = (MainWindow.deviceData.mGlobal1.mAccessCode1).ToString("D4");
				Pin2.Text = (MainWindow.deviceData.mGlobal1.mAccessCode2).ToString("D4");
				Pin3.Text = (MainWindow.deviceData.mGlobal1.mAccessCode3).ToString("D4");

				// The ResetTo list is rebuilt on each refresh so it holds only the programs active
				// on this device. Items 0 and 1 are fixed and line up with RESET_TO_USER_CHOICE
				// and RESET_TO_LAST_PROG; later items are program names.
				ResetTo.Items.Clear();
				ResetTo.Items.Add(MainWindow.dict["ToLastProgram"]);

				var program = MainWindow.dict["Program"].ToString() + " ";
				ResetTo.Items.Add(program + 0.ToString("D2"));

				// The first program (x equal to 0) is always listed whatever its active flag; each
				// other program x is listed as number x+1 only when its input status marks it
				// active.
				for (int x = 0; x < PeltaTecIF.MAX_PROGRAMS; x++)
				{
					if (x == 0 || MainWindow.deviceData.mProgEnable._programInputStatus.GetIsProgramActiveBool(x) == true)
					{
						ResetTo.Items.Add(program + (x + 1).ToString("D2"));
					}
				}

				// Selection is made after the list is rebuilt so the matching item exists to be
				// found.
				SelectResetToComboItem(MainWindow.deviceData.mResetToFS.mResetToOpt, MainWindow.deviceData.mResetToFS.mProgramToResetTo);

				// The load pump index is zero-based, so a stored 0 selects Pump 1 in the list.
				LevelResetPump.SelectedIndex = MainWindow.deviceData.mLoadPumps.mMasterLoadPump;

				// The matching radio button is checked and its handler called with a null sender;
				// the null sender lets the handler apply the layout although the gate is closed,
				// and because the stored mode already matches, the handler does not reset the data
				// again. A mode outside these four checks no button.
				if (MainWindow.deviceData.mGlobal1.mRelayMode == DravoRia.RelayMode.Standard)
				{
					StandardMode.IsChecked = true;
					StandardModeChecked(null, null);
				}
				else if (MainWindow.deviceData.mGlobal1.mRelayMode == DravoRia.RelayMode.Relay)
				{
					RelayMode.IsChecked = true;
					RelayModeChecked(null, null);
				}
				else if (MainWindow.deviceData.mGlobal1.mRelayMode == DravoRia.RelayMode.Level)
				{
					LevelMode.IsChecked = true;
					LevelModeChecked(null, null);
				}
				else if (MainWindow.deviceData.mGlobal1.mRelayMode == DravoRia.RelayMode.StandardHotCold)
				{
					StandardModeHotCold.IsChecked = true;
					StandardModeHotColdChecked(null, null);
				}

				// mFlushMode 0 means flush during and after, any other value after only;
				// FlushTimeChanged writes 1 for after only and 0 otherwise.
				if (MainWindow.deviceData.mGlobal1.mFlushMode == 0)
				{
					DuringAndAfter.IsChecked = true;
				}
				else
				{
					AfterOnly.IsChecked = true;
				}

				// Only the first flush time is shown; FlushTimeChanged writes the same value to
				// the first three entries.
				FlushTimeMins.Text = (MainWindow.deviceData.mGlobal2.mFvTime[0] / 60).ToString();
				FlushTimeSecs.Text = (MainWindow.deviceData.mGlobal2.mFvTime[0] % 60).ToString();

				if (MainWindow.deviceData.mGlobal1.mSafetyStopMode == 0)
				{
					FlowSwitch.IsChecked = true;
				}
				else
				{
					PressureSwitch.IsChecked = true;
				}

				// mAutofs_mode 0 is binary, 1 is timed and any other value is timed-plus.
				if (MainWindow.deviceData.mAutoFS.mAutofs_mode == 0)
				{
					BinaryMode.IsChecked = true;
				}
				else if (MainWindow.deviceData.mAutoFS.mAutofs_mode == 1)
				{
					TimedMode.IsChecked = true;
				}
				else
				{
					TimedPlusMode.IsChecked = true;
				}


				// Timed modes show mAutofs_accept_time and binary mode shows mAutofs_time, both
				// split into minutes and seconds; an accept time of 45 shows as 0 and 45.
				if (TimedMode.IsChecked.Value || TimedPlusMode.IsChecked.Value)
				{
					AutoFsMins.Text = (MainWindow.deviceData.mAutoFS.mAutofs_accept_time / 60).ToString();
					AutoFsSecs.Text = (MainWindow.deviceData.mAutoFS.mAutofs_accept_time % 60).ToString();
				}
				else
				{
					AutoFsMins.Text = (MainWindow.deviceData.mAutoFS.mAutofs_time / 60).ToString();
					AutoFsSecs.Text = (MainWindow.deviceData.mAutoFS.mAutofs_time % 60).ToString();
				}

				FlushTimeMins.Text = (MainWindow.deviceData.mGlobal2.mFvTime[0] / 60).ToString();
				FlushTimeSecs.Text = (MainWindow.deviceData.mGlobal2.mFvTime[0] % 60).ToString();

				// Pump names start in read-only text boxes with the chemical selectors hidden;
				// EditCalibration_Checked swaps between the two. Index x in both collections
				// stands for pump x+1, and only the first noOfPumps entries are written.
				HideAllChemicalSelectors();
				var someComboBoxes = Helper.GetLogicalChildCollection<ComboBox>(Chemicals);
				for (int x = 0; x < MainWindow.deviceData.noOfPumps; x++)
				{
					someComboBoxes[x].Text = MainWindow.deviceData.mPumpName[x].mPumpName;
				}

				var chemicalTexts = Helper.GetLogicalChildCollection<TextBox>(Chemicals);
				for (int x = 0; x < MainWindow.deviceData.noOfPumps; x++)
				{
					chemicalTexts[x].Text = MainWindow.deviceData.mPumpName[x].mPumpName;
				}

				// Selects the first pump for the run and calibrate controls.
				PumpNo.SelectedIndex = 0;

				var mPumpSpeeds = Helper.GetLogicalChildCollection<TextBox>(PumpSpeedValues);
				var mPumpCalibration = Helper.GetLogicalChildCollection<TextBox>(CalibrationData);
				var mPumpCalibrationTexts = Helper.GetLogicalChildCollection<TextBlock>(CalibrationData);

				// All speed boxes are filled, not only those of active pumps; the speed TextBoxes,
				// calibration TextBoxes and calibration TextBlocks are read by the same index, so
				// they must be in the same pump order and at least as many as the speed boxes.
				for (int i = 0; i < mPumpSpeeds.Count; i++)
				{
					mPumpSpeeds[i].Text = MainWindow.deviceData.mGlobal2.mPumpSpeed[i].ToString();

					float calVal = MainWindow.deviceData.mPumpCalibration.mPump[i].mPumpCalVol;

					// For English (US) the stored calibration is in hundredths and shown as a
					// decimal, so 1250 shows as 12.5; other languages show the stored whole
					// number.
					if (MainWindow.deviceData.mGlobal1.mLang == (byte)MainWindow.Language.eNG_US)
					{
						calVal = calVal / 100.0f;
						mPumpCalibration[i].Text = calVal.ToString();
					}
					else
					{
						mPumpCalibration[i].Text = ((int) (calVal)).ToString();
					}

					// A zero calibration hides the value box and shows the Uncalibrated text in
					// its place.
					if (calVal == 0)
					{
						mPumpCalibrationTexts[i].Text = (string)MainWindow.dict["Uncalibrated"];
						mPumpCalibration[i].Visibility = Visibility.Collapsed;
					}
					else
					{
						mPumpCalibrationTexts[i].Text = (string)MainWindow.dict["flowunitstime"];
						mPumpCalibration[i].Visibility = Visibility.Visible;
					}
				}

				// Flush-volume radio buttons come in groups of four per pump: the first three are
				// checked for mFVpump values 1, 2 and 3, the fourth for 0. For i equal to 8 the
				// group is buttons 8 to 11 and reads mFVpump[2], pump 3.
				var mFlushVols = Helper.GetLogicalChildCollection<RadioButton>(SelectedFV);
				for (int i = 0; i < mFlushVols.Count; i += 4)
				{
					mFlushVols[i + 0].IsChecked = (MainWindow.deviceData.mGlobal2.mFVpump[i / 4] == 1);
					mFlushVols[i + 1].IsChecked = (MainWindow.deviceData.mGlobal2.mFVpump[i / 4] == 2);
					mFlushVols[i + 2].IsChecked = (MainWindow.deviceData.mGlobal2.mFVpump[i / 4] == 3);
					mFlushVols[i + 3].IsChecked = (MainWindow.deviceData.mGlobal2.mFVpump[i / 4] == 0);

					// Groups past the pump count are Hidden, which keeps their space in the
					// layout, whereas the per-pump rows in ComboBox_SelectionChanged are
					// Collapsed.
					if (i < numberOfPumps * 4)
					{
						mFlushVols[i + 0].Visibility = Visibility.Visible;
						mFlushVols[i + 1].Visibility = Visibility.Visible;
						mFlushVols[i + 2].Visibility = Visibility.Visible;
						mFlushVols[i + 3].Visibility = Visibility.Visible;
					}
					else
					{
						mFlushVols[i + 0].Visibility = Visibility.Hidden;
						mFlushVols[i + 1].Visibility = Visibility.Hidden;
						mFlushVols[i + 2].Visibility = Visibility.Hidden;
						mFlushVols[i + 3].Visibility = Visibility.Hidden;
					}
				}

				//Customer Name
				Customer1.Text = MainWindow.deviceData.mCustomerName.mCustomerName;
				Customer2.Text = MainWindow.deviceData.mCustomerName2.mCustomerName;
				// Unit identity panel.
				if (Message.LastAckMsg != null)
				{
					// Identity fields come from the last acknowledgement message and keep their
					// text when none has been received. Serial numbers are padded to eight digits,
					// so 1234 shows as 00001234.
					UnitSN.Text = Message.LastAckMsg.mSerialNum.ToString("D8");
					CpuSN.Text = Message.LastAckMsg.mMicroSerialNum.ToString("D8");
					// Each version byte is shown as a character, so bytes for '2', '0' and '5'
					// give V2.05.
					SWVersion.Text = "V" + ((char)Message.LastAckMsg.mVerMaj) + "." +
						((char)Message.LastAckMsg.mVerMinA) + ((char)Message.LastAckMsg.mVerMinB);
				}

				// Comments are refreshed from deviceData along with the settings.
				UpdateComments();

				// The gate reopens before the next two calls because both return at once while it
				// is false; they then store the auto-FS mode from the radio buttons just set and
				// apply the enabled state of the auto-FS minutes box and the reset-delay controls.
				initialiseComplete = true;
				AutoFsChangedMode(null, null);
				ResetDelayOff_Click(null, null);
			});
		}

		private void SelectResetToComboItem(byte resetToOptions, byte programToResetTo)
		{
			// Maps the stored reset option onto the ResetTo list, the reverse of ResetFSChanged:
			// option 1 selects item 0, option 2 item 1, and any other option selects the item
			// whose text ResetToWashProgram builds from the program number.
			if (resetToOptions == 1)
			{
				ResetTo.SelectedIndex = 0;
			}
			else if (resetToOptions == 2)
			{
				ResetTo.SelectedIndex = 1;
			}
			else
			{
				ResetTo.SelectedValue = ResetToWashProgram.ToString(programToResetTo);
			}
		}

		/// <summary>
		/// Updates the comments.
		/// </summary>
		public void UpdateComments()
		{
			// Entries are joined with nothing between them, so any line breaks must already be
			// part of each mComment. CommentsBox_LostFocus hands the edited text back through
			// TextToComments.
			Dispatcher.Invoke(() =>
			{
				CommentsBox.Text = "";
				for (int i = 0; i < MainWindow.deviceData.mCommentList.Count; i++)
				{
					string line = MainWindow.deviceData.mCommentList[i].mComment;
					CommentsBox.Text += line;
				}
			});
		}

		public void SetTimeWindows(string pc, string unit)
		{
			// Writes directly when called on the UI thread, otherwise posts the update without
			// waiting.
			if (UnitTime.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
			{
				UnitTime.Text = unit;
				PcTime.Text = pc;
			}
			else
			{
				UnitTime.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
				{
					UnitTime.Text = unit;
					PcTime.Text = pc;
				}));
			}
		}

		private void ReadTimes_Click(object sender, RoutedEventArgs e)
		{
			// The progress timer starts before the read is queued so the progress display moves
			// while the exchange runs.
			progressTimer.Start();
			MainWindow.deviceData.ExecuteCommsCommand(PeltaTecIF.function.READ, PeltaTecIF.subFunction.UNIT_TIME);
		}

		private void SetTimes_Click(object sender, RoutedEventArgs e)
		{
			// Set the times.
			progressTimer.Start();
			// The write is queued first, then ShowProgressDialog opens a modal wait window that
			// holds this handler until the window closes.
			MainWindow.deviceData.ExecuteCommsCommand(PeltaTecIF.function.WRITE, PeltaTecIF.subFunction.UNIT_TIME);
			ShowProgressDialog(MainWindow.dict["UnitTime"].ToString());
		}

		private void ViewSettingsChanged(object sender, RoutedEventArgs e)
		{
			if (!initialiseComplete)
				return;

			MainWindow.deviceData.mGlobal1.mViewMode = (byte)(ViewModeEnable.IsChecked.Value ? 1 : 0);

			// View mode is stored as 0 or 1, and the prime and pump-stop byte is written only once
			// both check boxes exist.
			if (PumpStopEnable != null && PrimeEnable != null)
			{
				MainWindow.deviceData.mGlobal1.mPrmPStopEnbl = (byte)((PumpStopEnable.IsChecked.Value ? 1 : 0) + (PrimeEnable.IsChecked.Value ? 2 : 0));
			}
		}

		private void ResetOnChanged(object sender, RoutedEventArgs e)
		{
			// ResetOn index 0 or 1 is stored as it is; DisplayDataReadFromDevice maps any nonzero
			// stored value back to index 1. This handler has no initialiseComplete check.
			MainWindow.deviceData.mGlobal1.mResetOn = (byte)ResetOn.SelectedIndex;
		}

		private void ResetTimeChanged(object sender, RoutedEventArgs e)
		{
			if (!initialiseComplete)
				return;

			// Removing spaces first lets text such as '1 5' convert as 15.
			if (ResetDelayMins.Text.Contains(" "))
				ResetDelayMins.Text = ResetDelayMins.Text.Replace(" ", "");

			if (ResetDelaySecs.Text.Contains(" "))
				ResetDelaySecs.Text = ResetDelaySecs.Text.Replace(" ", "");

			// Nothing is written while either box is empty, so clearing one box keeps the previous
			// delay.
			if (ResetDelayMins.Text != "" && ResetDelaySecs.Text != "")
			{
				try
				{
					// Each box goes through Convert.ToByte, so 2 minutes and 5 seconds store 125.
					// Text that is not a whole number from 0 to 255 throws, and a delay of 0 is
					// stored instead.
					MainWindow.deviceData.mGlobal1.mResetDelay = (ushort)((Convert.ToByte(ResetDelayMins.Text) * 60) + Convert.ToByte(ResetDelaySecs.Text));
				}
				catch
				{
					MainWindow.deviceData.mGlobal1.mResetDelay = 0;
				}
			}
		}

		private void SafetyModeChanged(object sender, RoutedEventArgs e)
		{
			if (initialiseComplete)
			{
				// PressureSwitch maps to 1 and FlowSwitch to 0, matching how
				// DisplayDataReadFromDevice reads mSafetyStopMode.
				MainWindow.deviceData.mGlobal1.mSafetyStopMode = (byte)(PressureSwitch.IsChecked.Value ? 1 : 0);
			}
		}

		private void StandardModeChecked(object sender, RoutedEventArgs e)
		{
			// The device data is reset only when the mode actually changes, so re-selecting the
			// current mode or refreshing from the device keeps the loaded data.
			// A reset is shown at once.
			if (MainWindow.deviceData.mGlobal1.mRelayMode != DravoRia.RelayMode.Standard)
			{
				// The mode is written before ResetData and the refresh; as long as ResetData
				// leaves it in place, the nested call made by DisplayDataReadFromDevice finds the
				// mode unchanged and skips this block, so the reset and refresh do not repeat.
				MainWindow.deviceData.mGlobal1.mRelayMode = DravoRia.RelayMode.Standard;
				MainWindow.deviceData.ResetData(false);
				DisplayDataReadFromDevice();
			}

			// The null sender is how DisplayDataReadFromDevice gets the layout applied while the
			// gate is closed; a click while the gate is closed changes only the data.
			if (initialiseComplete || sender == null)
			{
				RedrawTree(RelayMode.IsChecked.Value);

				// Standard layout: global settings, reset delay, reset-to program and auto-FS
				// boxes shown; the load pump selector collapsed.
				GlobalGroupBox.Visibility = Visibility.Visible;
				LoadPumpSelect.Visibility = Visibility.Collapsed;

				ResetDelaySelect.Visibility = Visibility.Visible;
				ResetToProgram.Visibility = Visibility.Visible;
				AutoGroupBox.Visibility = Visibility.Visible;
			}
		}

		private void StandardModeHotColdChecked(object sender, RoutedEventArgs e)
		{
			// Works like StandardModeChecked for the StandardHotCold mode: ResetData(false) and a
			// refresh on a real change, then the same layout as standard mode.
			if (MainWindow.deviceData.mGlobal1.mRelayMode != DravoRia.RelayMode.StandardHotCold)
			{
				MainWindow.deviceData.mGlobal1.mRelayMode = DravoRia.RelayMode.StandardHotCold;
				MainWindow.deviceData.ResetData(false);
				DisplayDataReadFromDevice();
			}

			if (initialiseComplete || sender == null)
			{
				RedrawTree(RelayMode.IsChecked.Value);

				GlobalGroupBox.Visibility = Visibility.Visible;
				LoadPumpSelect.Visibility = Visibility.Collapsed;

				ResetDelaySelect.Visibility = Visibility.Visible;
				ResetToProgram.Visibility = Visibility.Visible;
				AutoGroupBox.Visibility = Visibility.Visible;
			}
		}

		private void RelayModeChecked(object sender, RoutedEventArgs e)
		{
			// Unlike the other modes this writes 1 without checking for a change and calls no
			// ResetData.
			MainWindow.deviceData.mGlobal1.mRelayMode = DravoRia.RelayMode.Relay;
			// Relay layout collapses the global, reset delay, reset-to program and auto-FS boxes
			// and shows the load pump selector; RedrawTree is told relay mode is on regardless of
			// the check box state.
			if (initialiseComplete || sender == null)
			{
				RedrawTree(true);

				GlobalGroupBox.Visibility = Visibility.Collapsed;
				LevelResetPump.IsEnabled = true;

				LoadPumpSelect.Visibility = Visibility.Visible;

				ResetDelaySelect.Visibility = Visibility.Collapsed;
				ResetToProgram.Visibility = Visibility.Collapsed;
				AutoGroupBox.Visibility = Visibility.Collapsed;
			}
		}

		private void LevelModeChecked(object sender, RoutedEventArgs e)
		{
			if (MainWindow.deviceData.mGlobal1.mRelayMode != DravoRia.RelayMode.Level)
			{
				MainWindow.deviceData.mGlobal1.mRelayMode = DravoRia.RelayMode.Level;
				// Level mode calls ResetData with true, where the standard modes pass false.
				MainWindow.deviceData.ResetData(true);
				DisplayDataReadFromDevice();
			}
			if (initialiseComplete || sender == null)
			{
				RedrawTree(RelayMode.IsChecked.Value);

				LevelResetPump.IsEnabled = true;

				// Level layout shows the global, load pump and auto-FS boxes and collapses the
				// reset delay and reset-to program boxes.
				GlobalGroupBox.Visibility = Visibility.Visible;
				LoadPumpSelect.Visibility = Visibility.Visible;

				ResetDelaySelect.Visibility = Visibility.Collapsed;
				ResetToProgram.Visibility = Visibility.Collapsed;
				AutoGroupBox.Visibility = Visibility.Visible;
			}
		}

		public static void ShowOperatingModeChangeInstructions()
		{
			// Both strings come from the shared dictionary, so the information box follows the
			// selected language.
			string messageLine  = MainWindow.dict["OperatingModeChangeText"].ToString();
			string messageTitle = MainWindow.dict["OperatingModeChangeTitle"].ToString();
			MessageBox.Show(messageLine, messageTitle, MessageBoxButton.OK, MessageBoxImage.Information);
		}

		private void SignalAcceptanceChanged(object sender, RoutedEventArgs e)
		{
			if (SignalAcceptance.Text.Contains(" "))
				SignalAcceptance.Text = SignalAcceptance.Text.Replace(" ", "");

			// An empty box leaves mSignalTime unchanged; otherwise the text goes through
			// Convert.ToByte, which throws for anything but a whole number from 0 to 255, with no
			// catch here.
			if (SignalAcceptance.Text != "")
				MainWindow.deviceData.mGlobal1.mSignalTime = Convert.ToByte(SignalAcceptance.Text);
		}

		private void Customer1Changed(object sender, RoutedEventArgs e)
		{
			// Customer names are written on every change with no gate check, so text set during a
			// refresh also passes through here.
			MainWindow.deviceData.mCustomerName.mCustomerName = Customer1.Text;
		}

		private void Customer2Changed(object sender, RoutedEventArgs e)
		{
			MainWindow.deviceData.mCustomerName2.mCustomerName = Customer2.Text;
		}

		private void ResetDelayOff_Click(object sender, RoutedEventArgs e)
		{
			if (!initialiseComplete)
				return;

			// mResetDelayOn stores 1 when the ResetDelayOff box is checked, and that same checked
			// state disables the minutes, seconds and ResetOn controls.
			MainWindow.deviceData.mGlobal1.mResetDelayOn = (byte)(ResetDelayOff.IsChecked.Value ? 1 : 0);

			if (ResetDelayOff.IsChecked == false)
			{
				ResetDelayMins.IsEnabled = true;
				ResetDelaySecs.IsEnabled = true;
				ResetOn.IsEnabled = true;
			}
			else
			{
				ResetDelayMins.IsEnabled = false;
				ResetDelaySecs.IsEnabled = false;
				ResetOn.IsEnabled = false;
			}
		}

		private void PumpSpeedChanged(object sender, RoutedEventArgs e)
		{
			if (!initialiseComplete)
				return;

			// The TextBox Tag holds the 1-based pump number, hence the pumpNo - 1 index.
			int pumpNo = Convert.ToInt32((sender as TextBox).Tag.ToString());

			if ((sender as TextBox).Text.Contains(" "))
				(sender as TextBox).Text = (sender as TextBox).Text.Replace(" ", "");
			string s = (sender as TextBox).Text;

			if (s != "")
			{
				// Speed is stored as a byte, so text above 255 or not a whole number throws from
				// Convert.ToByte.
				MainWindow.deviceData.mGlobal2.mPumpSpeed[pumpNo - 1] = Convert.ToByte(s);
			}
		}

		private void CalibrationChanged(object sender, RoutedEventArgs e)
		{
			if (!initialiseComplete)
				return;

			int pumpNo = Convert.ToInt32((sender as TextBox).Tag.ToString());

			if ((sender as TextBox).Text.Contains(" "))
				(sender as TextBox).Text = (sender as TextBox).Text.Replace(" ", "");
			string s = (sender as TextBox).Text;

			if (s != "")
			{
				// For English (US) the typed decimal is turned into hundredths, so 12.5 typed is
				// stored as 1250 and DisplayDataReadFromDevice shows it as 12.5 again.
				float value = Convert.ToSingle(s);
				if (MainWindow.deviceData.mGlobal1.mLang == (byte)MainWindow.Language.eNG_US)
				{
					value = 100.0f * value;
				}

				// Convert.ToUInt16 rounds. The filter allows up to 99999 before scaling, and with
				// mLang 8 the value is multiplied by 100 first, so values above 65535 are stored
				// as 65535.
				MainWindow.deviceData.mPumpCalibration.mPump[pumpNo - 1].mPumpCalVol = Convert.ToUInt16(Math.Min(value, 65535f));
				// Each accepted calibration also stamps the current date, with the year stored as
				// year minus 2000.
				MainWindow.deviceData.mPumpCalibration.mPump[pumpNo - 1].mLastCalYear = (byte)(DateTime.Now.Year - 2000);
				MainWindow.deviceData.mPumpCalibration.mPump[pumpNo - 1].mLastCalMonth = (byte)DateTime.Now.Month;
				MainWindow.deviceData.mPumpCalibration.mPump[pumpNo - 1].mLastCalDay = (byte)DateTime.Now.Day;
			}
		}

		private void PumpNameChanged(object sender, RoutedEventArgs e)
		{
			if (!initialiseComplete)
				return;

			// An empty name is ignored, so clearing the box keeps the last stored name.
			int pumpNo = Convert.ToInt32((sender as TextBox).Tag.ToString());
			string s = (sender as TextBox).Text;
			if (s != "")
			{
				MainWindow.deviceData.mPumpName[pumpNo - 1].mPumpName = s;
			}
		}

		private void AutoFsChanged(object sender, RoutedEventArgs e)
		{
			if (!initialiseComplete)
				return;

			if (AutoFsMins.Text.Contains(" "))
				AutoFsMins.Text = AutoFsMins.Text.Replace(" ", "");

			if (AutoFsSecs.Text.Contains(" "))
				AutoFsSecs.Text = AutoFsSecs.Text.Replace(" ", "");

			// Binary mode combines minutes and seconds into the ushort mAutofs_time: 1 minute and
			// 30 seconds store 90.
			if (BinaryMode.IsChecked.GetValueOrDefault())
			{
				if (AutoFsMins.Text != "" && AutoFsSecs.Text != "")
				{
					MainWindow.deviceData.mAutoFS.mAutofs_time = (ushort)((Convert.ToByte(AutoFsMins.Text) * 60) + Convert.ToByte(AutoFsSecs.Text));
				}
			}
			else
			{
				AutoFsMins.Text = "0"; // Timed so only set seconds!
				if (AutoFsMins.Text != "" && AutoFsSecs.Text != "")
				{
					// With minutes forced to 0 the byte accept time is just the seconds value, so
					// 45 stores 45.
					MainWindow.deviceData.mAutoFS.mAutofs_accept_time = (byte)((Convert.ToByte(AutoFsMins.Text) * 60) + Convert.ToByte(AutoFsSecs.Text));
				}
			}
		}

		private void AutoFsChangedMode(object sender, RoutedEventArgs e)
		{
			if (!initialiseComplete)
				return;

			// Stores the mode picked by the radio buttons and reloads the boxes from the time that
			// mode uses: binary edits mAutofs_time in minutes and seconds, while timed (stored as
			// 1) and timed-plus (stored as 2) edit mAutofs_accept_time with the minutes box
			// disabled.
			if (BinaryMode.IsChecked.GetValueOrDefault())
			{
				MainWindow.deviceData.mAutoFS.mAutofs_mode = 0;
				AutoFsMins.IsEnabled = true;

				AutoFsMins.Text = (MainWindow.deviceData.mAutoFS.mAutofs_time / 60).ToString();
				AutoFsSecs.Text = (MainWindow.deviceData.mAutoFS.mAutofs_time % 60).ToString();
			}
			else if (TimedMode.IsChecked.GetValueOrDefault() || TimedPlusMode.IsChecked.GetValueOrDefault())
			{
				MainWindow.deviceData.mAutoFS.mAutofs_mode = TimedMode.IsChecked.GetValueOrDefault() ? (byte)1 : (byte)2;
				AutoFsMins.IsEnabled = false;

				AutoFsMins.Text = (MainWindow.deviceData.mAutoFS.mAutofs_accept_time / 60).ToString();
				AutoFsSecs.Text = (MainWindow.deviceData.mAutoFS.mAutofs_accept_time % 60).ToString();
			}
		}

		private void ResetFSChanged(object sender, RoutedEventArgs e)
		{
			if (!initialiseComplete)
				return;

			// Item 0 stores option 1 and item 1 option 2, each with program 0;
			// SelectResetToComboItem maps them back to the same items.
			if (ResetTo.SelectedIndex == RESET_TO_USER_CHOICE)
			{
				MainWindow.deviceData.mResetToFS.mResetToOpt = 1;
				MainWindow.deviceData.mResetToFS.mProgramToResetTo = 0;
				return;
			}

			if (ResetTo.SelectedIndex == RESET_TO_LAST_PROG)
			{
				MainWindow.deviceData.mResetToFS.mResetToOpt = 2;
				MainWindow.deviceData.mResetToFS.mProgramToResetTo = 0;
				return;
			}

			// Any later item is a program: option 0, with the program number taken from the item
			// text by ResetToWashProgram. With no selection, index -1, only the option is written.
			MainWindow.deviceData.mResetToFS.mResetToOpt = 0;
			if (ResetTo.SelectedIndex != -1)
			{
				var program = ResetToWashProgram.FromString(ResetTo.SelectedValue.ToString());
				MainWindow.deviceData.mResetToFS.mProgramToResetTo = program;
			}
		}

		private void FlushTimeChanged(object sender, RoutedEventArgs e)
		{
			if (!initialiseComplete)
				return;

			// Flush mode is written on each call before the time checks, so it is stored even
			// while a time box is empty.
			MainWindow.deviceData.mGlobal1.mFlushMode = (byte)(AfterOnly.IsChecked.Value ? 1 : 0);

			if (FlushTimeMins.Text.Contains(" "))
				FlushTimeMins.Text = FlushTimeMins.Text.Replace(" ", "");

			if (FlushTimeSecs.Text.Contains(" "))
				FlushTimeSecs.Text = FlushTimeSecs.Text.Replace(" ", "");

			if (FlushTimeMins.Text != "" && FlushTimeSecs.Text != "")
			{
				// Copy to all to simplify things.
				MainWindow.deviceData.mGlobal2.mFvTime[0] = (ushort)((Convert.ToByte(FlushTimeMins.Text) * 60) + Convert.ToByte(FlushTimeSecs.Text));
				MainWindow.deviceData.mGlobal2.mFvTime[1] = (ushort)((Convert.ToByte(FlushTimeMins.Text) * 60) + Convert.ToByte(FlushTimeSecs.Text));
				MainWindow.deviceData.mGlobal2.mFvTime[2] = (ushort)((Convert.ToByte(FlushTimeMins.Text) * 60) + Convert.ToByte(FlushTimeSecs.Text));
			}
		}

		public void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Index n means n+1 pumps; the count is also written to deviceData so its per-pump
			// loops follow it.
			numberOfPumps = UnitType.SelectedIndex + 1;
			MainWindow.deviceData.mGlobal1.mUnitType = (byte)UnitType.SelectedIndex;
			MainWindow.deviceData.noOfPumps = numberOfPumps;

			// These collections are read by position; each must list its elements in pump order
			// and have at least as many entries as PumpID has TextBlocks.
			var mPumpIDTexts = Helper.GetLogicalChildCollection<TextBlock>(PumpID);
			var mPumpChemicalNames = Helper.GetLogicalChildCollection<TextBox>(Chemicals);
			var mPumpCalibration = Helper.GetLogicalChildCollection<StackPanel>(CalibrationData);
			var mPumpSpeeds = Helper.GetLogicalChildCollection<TextBox>(PumpSpeedValues);
			var mPumpPercents = Helper.GetLogicalChildCollection<TextBlock>(PumpPercents);
			var mPumpColons = Helper.GetLogicalChildCollection<TextBlock>(PumpColons);

			for (int i = 0; i < mPumpIDTexts.Count; i++)
			{
				// Rows for pumps beyond the count are Collapsed, so the panels shrink to the
				// active pumps.
				if (i < numberOfPumps)
				{
					mPumpIDTexts[i].Visibility = Visibility.Visible;
					mPumpChemicalNames[i].Visibility = Visibility.Visible;

					mPumpCalibration[i].Visibility = Visibility.Visible;
					mPumpSpeeds[i].Visibility = Visibility.Visible;
					mPumpPercents[i].Visibility = Visibility.Visible;
					mPumpColons[i].Visibility = Visibility.Visible;
				}
				else
				{
					mPumpIDTexts[i].Visibility = Visibility.Collapsed;
					mPumpChemicalNames[i].Visibility = Visibility.Collapsed;

					mPumpCalibration[i].Visibility = Visibility.Collapsed;
					mPumpSpeeds[i].Visibility = Visibility.Collapsed;
					mPumpPercents[i].Visibility = Visibility.Collapsed;
					mPumpColons[i].Visibility = Visibility.Collapsed;
				}
			}

			var mFlushIDTexts = Helper.GetLogicalChildCollection<RadioButton>(SelectedFV);
			var mFlushPumps = Helper.GetLogicalChildCollection<TextBlock>(SelectedFV);
			// Flush radio buttons form groups of four per pump; the pump's TextBlock in SelectedFV
			// sits at index 5 plus the group number, so group 0 uses TextBlock 5 and group 2 uses
			// TextBlock 7.
			for (int i = 0; i < mFlushIDTexts.Count; i += 4)
			{
				if (i < numberOfPumps * 4)
				{
					mFlushPumps[5 + (i / 4)].Visibility = Visibility.Visible;
					mFlushIDTexts[i + 0].Visibility = Visibility.Visible;
					mFlushIDTexts[i + 1].Visibility = Visibility.Visible;
					mFlushIDTexts[i + 2].Visibility = Visibility.Visible;
					mFlushIDTexts[i + 3].Visibility = Visibility.Visible;
				}
				else
				{
					mFlushPumps[5 + (i / 4)].Visibility = Visibility.Hidden;
					mFlushIDTexts[i + 0].Visibility = Visibility.Hidden;
					mFlushIDTexts[i + 1].Visibility = Visibility.Hidden;
					mFlushIDTexts[i + 2].Visibility = Visibility.Hidden;
					mFlushIDTexts[i + 3].Visibility = Visibility.Hidden;
				}
			}

			// The null check covers calls made before PumpNo is assigned; otherwise both pump
			// lists are rebuilt as Pump 1 to Pump n, the first pump is selected for running and
			// the last for the load pump.
			if (PumpNo != null)
			{
				PumpNo.Items.Clear();
				LevelResetPump.Items.Clear();
				for (int i = 0; i < numberOfPumps; i++)
				{
					PumpNo.Items.Add(MainWindow.dict["Pump"] + " " + (i + 1).ToString());
					LevelResetPump.Items.Add(MainWindow.dict["Pump"] + " " + (i + 1).ToString());
				}

				PumpNo.SelectedIndex = 0;
				LevelResetPump.SelectedIndex = numberOfPumps - 1;
			}
		}

		private void PumpNo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var pumpNo = (sender as ComboBox).SelectedIndex;

			var mPumpCalibrationTexts = Helper.GetLogicalChildCollection<TextBlock>(CalibrationData);
			var mPumpCalibration = Helper.GetLogicalChildCollection<TextBox>(CalibrationData);
			// Refreshes the calibration display of each active pump from deviceData, using the
			// same English (US) hundredths rule as DisplayDataReadFromDevice.
			for (int i = 0; i < numberOfPumps; i++)
			{
				float calVal = MainWindow.deviceData.mPumpCalibration.mPump[i].mPumpCalVol;
				if (MainWindow.deviceData.mGlobal1.mLang == (byte)MainWindow.Language.eNG_US)
				{
					calVal = calVal / 100.0f;
				}

				if (calVal == 0)
				{
					mPumpCalibrationTexts[i].Text = MainWindow.dict["Uncalibrated"].ToString();
					mPumpCalibration[i].Visibility = Visibility.Collapsed;
				}
				else
				{
					mPumpCalibrationTexts[i].Visibility = Visibility.Visible;
					mPumpCalibration[i].Text = calVal.ToString();
					mPumpCalibrationTexts[i].Text = MainWindow.dict["flowunitstime"].ToString();
				}
			}
		}

		private void PumpComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Nothing is done while no pump is selected.
			if (PumpNo.SelectedIndex == -1)
				return;
			var mPumpSpeeds = Helper.GetLogicalChildCollection<TextBox>(PumpSpeedValues);
			var mPumpName = MainWindow.deviceData.mPumpName[PumpNo.SelectedIndex].mPumpName;
			var mPumpCalibration = MainWindow.deviceData.mPumpCalibration.mPump[PumpNo.SelectedIndex].mPumpCalVol;
		}

		private void FV_Checked(object sender, RoutedEventArgs e)
		{
			// The pump number comes from the Tag of the StackPanel that holds the radio button and
			// the flush choice from the button's own Tag; mFVpump is indexed by pump number minus
			// one.
			var mParent = Helper.FindParent<StackPanel>(sender as Control);

			if (mParent != null)
			{
				int pumpNo = Convert.ToByte(mParent.Tag.ToString());
				var mode = Convert.ToByte((sender as RadioButton).Tag.ToString());

				MainWindow.deviceData.mGlobal2.mFVpump[pumpNo - 1] = mode;
			}
		}

		private void Check00to59_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			var tb = sender as TextBox;
			// Builds the text as it would be once the typed input replaces the current selection:
			// with '45', the caret at 1 and nothing selected, typing 9 gives '495', which is over
			// 59, so Handled is set and the input is dropped.
			string newText = tb.Text.Substring(0, tb.SelectionStart)
			  + e.Text
			  + tb.Text.Substring(tb.SelectionStart + tb.SelectionLength);

			e.Handled = !IsValid(newText, 0, 59);
		}

		private void Check00to99_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			var tb = sender as TextBox;
			string newText = tb.Text.Substring(0, tb.SelectionStart)
			  + e.Text
			  + tb.Text.Substring(tb.SelectionStart + tb.SelectionLength);

			// Same check for whole numbers from 0 to 99.
			e.Handled = !IsValid(newText, 0, 99);
		}

		private void Check30to100_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			var tb = sender as TextBox;
			string newText = tb.Text.Substring(0, tb.SelectionStart)
			  + e.Text
			  + tb.Text.Substring(tb.SelectionStart + tb.SelectionLength);

			// The lower bound here is 0 so a first digit can be typed; with 30 as the minimum
			// every single digit would be refused. CheckPumpSpeed raises values below 30 to 30.
			e.Handled = !IsValid(newText, 0, 100);
		}

		private void Check00to9999_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			var tb = sender as TextBox;
			string newText = tb.Text.Substring(0, tb.SelectionStart)
			  + e.Text
			  + tb.Text.Substring(tb.SelectionStart + tb.SelectionLength);

			// Same check for 0 to 9999, values of at most four digits.
			e.Handled = !IsValid(newText, 0, 9999);
		}

		private void Check0to99999_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			var tb = sender as TextBox;
			string newText = tb.Text.Substring(0, tb.SelectionStart)
			  + e.Text
			  + tb.Text.Substring(tb.SelectionStart + tb.SelectionLength);
		}

		private void CheckFloat0to99999_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			var tb = sender as TextBox;
			bool validNumber = false;
			string newText = tb.Text.Substring(0, tb.SelectionStart)
			  + e.Text
			  + tb.Text.Substring(tb.SelectionStart + tb.SelectionLength);
			// Outside English (US) calibration is a whole number, so the integer check is used and
			// a decimal point is refused.
			if (MainWindow.deviceData.mGlobal1.mLang != (byte)MainWindow.Language.eNG_US)
			{
				e.Handled = !IsValid(newText, 0, 99999);
				return;
			}
			try
			{
				// For English (US) a decimal value from 0 to 99999 is accepted.
				float val = Convert.ToSingle(newText);
				if ((val >= 0.0f) && (val <= 99999.0f))
				{
					validNumber = true;
				}

				if ((MainWindow.deviceData.mGlobal1.mLang != (byte)MainWindow.Language.eNG_US) && newText.Contains("."))
				{
					validNumber = false;
				}
			}
			catch
			{
				return;
			}
			finally
			{
				// finally runs even after the catch returns, so text that cannot be converted
				// leaves validNumber false and the input is refused.
				e.Handled = !validNumber;
			}

		}

		private void Check0to99999999_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			var tb = sender as TextBox;

			string newText = tb.Text.Substring(0, tb.SelectionStart)
			  + e.Text
			  + tb.Text.Substring(tb.SelectionStart + tb.SelectionLength);

			// Same check for 0 to 99999999, at most eight digits.
			e.Handled = !IsValid(newText, 0, 99999999);
		}

		public static bool IsValid(string str, int min, int max)
		{
			// Reject if signed.
			if ((str.Contains("+")) || (str.Contains("-")))
				return false;

			// Int32.TryParse accepts a leading sign, so signs are refused first; otherwise '-0' or
			// '+5' would pass. Empty text fails TryParse, and IsValid("60", 0, 59) returns false.
			int val;
			bool isValid = Int32.TryParse(str, out val);
			if (isValid)
			{
				if (val >= min && val <= max)
				{
					return true;
				}

				return false;
			}

			return false;
		}

		private void RunPump_Click(object sender, RoutedEventArgs e)
		{
			// Run times in seconds picked by the PumpTime index: 0 is 20 s, 1 is 30 s, 2 is 60 s.
			byte[] mPumpTimes = new byte[] { 20, 30, 60 };

			// Run pump.
			MainWindow.deviceData.mPumpOps.mCommand = 1;
			var mPumpSpeeds = Helper.GetLogicalChildCollection<TextBox>(PumpSpeedValues);
			// The PumpNo index is sent zero-based as the pump number, with the speed taken from
			// that pump's speed box.
			MainWindow.deviceData.mPumpOps.mPumpNumber = (byte) PumpNo.SelectedIndex;
			MainWindow.deviceData.mPumpOps.mSpeed = Convert.ToByte(mPumpSpeeds[PumpNo.SelectedIndex].Text);
			MainWindow.deviceData.mPumpOps.mRunTime = mPumpTimes[PumpTime.SelectedIndex];
			MainWindow.deviceData.ExecuteCommsCommand(PeltaTecIF.function.PUMP_OP, PeltaTecIF.subFunction.NONE);
			// Sleep blocks the UI thread for one second after the run command is queued, before
			// the measurement dialog opens.
			System.Threading.Thread.Sleep(1000);

			AskQuestion qs = new AskQuestion(MainWindow.dict["EnterMeasuredQuantity"].ToString(), "0");
			qs.Title = MainWindow.dict["PumpCalibration"].ToString();
			// The dialog is placed at a fixed offset from the main window.
			qs.Left = Application.Current.MainWindow.Left + 650;
			qs.Top = Application.Current.MainWindow.Top + 400;
			qs.btnDialogCancel.Content = MainWindow.dict["CancelCalibratePump"];

			var mPumpCalibration = Helper.GetLogicalChildCollection<TextBox>(CalibrationData);
			var mPumpCalibrationNumber = Helper.GetLogicalChildCollection<TextBlock>(CalibrationData);

			float result = 0;
			var pumpIndex = PumpNo.SelectedIndex;
			mPumpCalibration[pumpIndex].IsReadOnly = false;
			// result starts as the value already in the box, so a cancelled dialog or an answer
			// that cannot be converted shows the previous value again.
			result = Convert.ToSingle(mPumpCalibration[pumpIndex].Text);
			if (qs.ShowDialog() == true)
			{
				try
				{
					result = Convert.ToSingle(qs.Answer);
					// The measured quantity is scaled to a per-minute rate: times 3 for 20 s,
					// times 2 for 30 s, unchanged for 60 s. Measuring 1.5 in 20 s gives 4.5.
					if (PumpTime.SelectedIndex == 0)
					{
						result = 3 * result; // 20 seconds to L/min
					}
					if (PumpTime.SelectedIndex == 1)
					{
						result = 2 * result; // 30 seconds to L/min
					}
				}
				catch
				{
					MessageBox.Show("Invalid Value", "Measurement Value");
				}
			}
			else
			{
				// Called on close - abort the pump operation
				MainWindow.deviceData.mPumpOps.mCommand = 0;
				// Command 0 is sent so the pump stops when the dialog is not confirmed.
				MainWindow.deviceData.ExecuteCommsCommand(PeltaTecIF.function.PUMP_OP, PeltaTecIF.subFunction.NONE);
			}

			// English (US) shows two decimals, so 4.5 shows as 4.50.
			if(MainWindow.deviceData.mGlobal1.mLang == (byte)MainWindow.Language.eNG_US)
			{
				mPumpCalibration[pumpIndex].Text = result.ToString("0.00");
			}
			else
			{
				mPumpCalibration[pumpIndex].Text = result.ToString();
			}

			// A zero result hides the value box and shows Uncalibrated, the same rule
			// DisplayDataReadFromDevice uses.
			if (result == 0.0f)
			{
				mPumpCalibrationNumber[pumpIndex].Text = MainWindow.dict["Uncalibrated"].ToString();
				mPumpCalibration[pumpIndex].Visibility = Visibility.Collapsed;
			}
			else
			{
				mPumpCalibrationNumber[pumpIndex].Text = MainWindow.dict["flowunitstime"].ToString();
				mPumpCalibration[pumpIndex].Visibility = Visibility.Visible;
			}

		}

		public void ShowProgressDialog(string text)
		{
			// ShowDialog returns only when the wait window closes, so callers queue their command
			// before calling this.
			Window1 wait = new Window1();

			wait.StatusResult.Text = text;
			wait.ShowDialog();
		}

		private void ResetWashCounters_Click(object sender, RoutedEventArgs e)
		{
			// The counters are reset by a comms command alone; no field in deviceData is changed
			// here.
			MainWindow.deviceData.ExecuteCommsCommand(PeltaTecIF.function.RESET_WASH_COUNTERS, PeltaTecIF.subFunction.NONE);
			ShowProgressDialog(MainWindow.dict["ResetWashCounters"].ToString());
		}

		private void ResetPumpCounters_Click(object sender, RoutedEventArgs e)
		{
			MainWindow.deviceData.ExecuteCommsCommand(PeltaTecIF.function.RESET_PUMP_COUNTERS, PeltaTecIF.subFunction.NONE);
			ShowProgressDialog(MainWindow.dict["ResetPumpCounters"].ToString());
		}

		/// <summary>
		/// Checking the box switches to edit mode: chemical combo boxes replace the read-only name
		/// boxes and every calibration box becomes editable, bordered and visible. Unchecking
		/// reverses this and hides any calibration that reads zero again. The loops use the name
		/// TextBox index for the calibration boxes, so both collections must be in the same pump
		/// order.
		/// </summary>
		private void EditCalibration_Checked(object sender, RoutedEventArgs e)
		{
			var chemicals = Helper.GetLogicalChildCollection<ComboBox>(Chemicals);
			var chemicalText = Helper.GetLogicalChildCollection<TextBox>(Chemicals);
			var mPumpCalibration = Helper.GetLogicalChildCollection<TextBox>(CalibrationData);
			var mPumpCalibrationNumber = Helper.GetLogicalChildCollection<TextBlock>(CalibrationData);
			if ((sender as CheckBox).IsChecked.GetValueOrDefault())
			{
				ShowAllChemicalSelectors();
				for (int x = 0; x < chemicalText.Count; x++)
				{
					HideChemicalText(chemicalText[x]);
					mPumpCalibration[x].IsReadOnly = false;
					mPumpCalibration[x].Width = 50;
					mPumpCalibration[x].BorderThickness = new Thickness(1);
					mPumpCalibration[x].Background = Brushes.White;
					mPumpCalibrationNumber[x].Text = MainWindow.dict["flowunitstime"].ToString();
					mPumpCalibration[x].Visibility = Visibility.Visible;
				}
			}
			else
			{
				HideAllChemicalSelectors();
				for (int x = 0; x < chemicalText.Count; x++)
				{
					ShowChemicalText(chemicalText[x]);
					mPumpCalibration[x].IsReadOnly = true;
					// A Width of NaN means automatic width in WPF, undoing the fixed 50 set in
					// edit mode.
					mPumpCalibration[x].Width = double.NaN;
					mPumpCalibration[x].BorderThickness = new Thickness(0);
					mPumpCalibration[x].Background = Brushes.Transparent;

					// A box still reading zero goes back to the Uncalibrated text; text that
					// Convert.ToSingle cannot read throws here.
					if (Convert.ToSingle(mPumpCalibration[x].Text) == 0.0)
					{
						mPumpCalibrationNumber[x].Text = MainWindow.dict["Uncalibrated"].ToString();
						mPumpCalibration[x].Visibility = Visibility.Collapsed;
					}
				}
			}
		}

		private static void ShowChemicalText(TextBox chemicalText)
		{
			// Turns a name box into plain read-only text: automatic width, no border and a
			// transparent background.
			chemicalText.Width = double.NaN;
			chemicalText.Background = Brushes.Transparent;
			chemicalText.BorderThickness = new Thickness(0);
			chemicalText.IsReadOnly = true;
			chemicalText.Visibility = Visibility.Visible;
		}

		private static void HideChemicalText(TextBox chemicalText)
		{
			chemicalText.Visibility = Visibility.Collapsed;
		}

		private void ShowAllChemicalSelectors()
		{
			var chemicals = Helper.GetLogicalChildCollection<ComboBox>(Chemicals);
			// Only the first noOfPumps selectors are shown, while HideAllChemicalSelectors hides
			// every one.
			for (int x = 0; x < MainWindow.deviceData.noOfPumps; x++)
			{
				ShowChemicalSelector(chemicals[x]);
			}
		}

		private void HideAllChemicalSelectors()
		{
			var chemicals = Helper.GetLogicalChildCollection<ComboBox>(Chemicals);
			for (int x = 0; x < chemicals.Count; x++)
			{
				HideChemicalSelector(chemicals[x]);
			}
		}

		private void ShowChemicalSelector(ComboBox chemicalSelector)
		{
			// Selectors are non-editable, so a name can only be picked from the chemical list.
			chemicalSelector.IsEditable = false;
			chemicalSelector.IsReadOnly = true;
			chemicalSelector.Width = 160;
			chemicalSelector.Background = Brushes.Green;
			chemicalSelector.BorderThickness = new Thickness(1);
			chemicalSelector.Visibility = Visibility.Visible;
		}

		private void HideChemicalSelector(ComboBox chemicalSelector)
		{
			chemicalSelector.Visibility = Visibility.Collapsed;
		}

		private void Customer1Changed(object sender, TextChangedEventArgs e)
		{
			MainWindow.deviceData.mCustomerName.mCustomerName = Customer1.Text;
		}

		private void PinChanged(object sender, TextChangedEventArgs e)
		{
			if ((sender as TextBox).Text.Contains(" "))
				(sender as TextBox).Text = (sender as TextBox).Text.Replace(" ", "");

			try
			{
				// Tag 1, 2 or 3 picks which access code is written; text that Convert.ToUInt16
				// cannot convert is ignored and the stored code stays as it was.
				if ((sender as TextBox).Tag.ToString() == "1")
				{
					MainWindow.deviceData.mGlobal1.mAccessCode1 = Convert.ToUInt16(Pin1.Text);
				}
				if ((sender as TextBox).Tag.ToString() == "2")
				{
					MainWindow.deviceData.mGlobal1.mAccessCode2 = Convert.ToUInt16(Pin2.Text);
				}
				if ((sender as TextBox).Tag.ToString() == "3")
				{
					MainWindow.deviceData.mGlobal1.mAccessCode3 = Convert.ToUInt16(Pin3.Text);
				}
			}
			catch
			{
			}
		}

		private void LoadPumpChanged(object sender, SelectionChangedEventArgs e)
		{
			// The chosen load pump becomes the master and is copied to every program's load pump.
			if (initialiseComplete)
			{
				MainWindow.deviceData.mLoadPumps.mMasterLoadPump = (byte) (sender as ComboBox).SelectedIndex;

				for (int x = 0; x < PeltaTecIF.MAX_PROGRAMS; x++)
				{
					MainWindow.deviceData.mLoadPumps.mProgramLoadPump[x] = MainWindow.deviceData.mLoadPumps.mMasterLoadPump;
				}
			}
		}

		private void ResetOnChanged(object sender, SelectionChangedEventArgs e)
		{
			// Same write as the RoutedEventArgs overload, for SelectionChanged events.
			MainWindow.deviceData.mGlobal1.mResetOn = (byte) ResetOn.SelectedIndex;
		}

		private void CheckForNull(object sender, RoutedEventArgs e)
		{
			// Text that cannot be read as a whole number, including empty text, is replaced with
			// 0.
			TextBox tb = (TextBox)sender;
			try
			{
				int value = Convert.ToInt32(tb.Text);
			}
			catch
			{
				tb.Text = "0";
			}
		}

		private void CheckForNullAcceptance(object sender, RoutedEventArgs e)
		{
			// Same as CheckForNull, but the fallback is 1.
			TextBox tb = (TextBox)sender;
			try
			{
				int value = Convert.ToInt32(tb.Text);
			}
			catch
			{
				tb.Text = "1";
			}
		}

		private void CheckPumpSpeed(object sender, RoutedEventArgs e)
		{
			TextBox tb = (TextBox)sender;
			try
			{
				// Values below 30 and unreadable text are raised to 30, so '12' and '' both become
				// '30'.
				int value = Convert.ToInt32(tb.Text);

				if (value < 30)
					tb.Text = "30";
			}
			catch
			{
				tb.Text = "30";
			}
		}

		private void CheckForNullPin(object sender, RoutedEventArgs e)
		{
			TextBox tb = (TextBox)sender;
			int value = 0;

			// Spaces are removed, then the box is rewritten as four digits, so '7' becomes '0007';
			// unreadable text becomes '0000' and value stays 0. The value is then stored in the
			// access code picked by the Tag.
			while (tb.Text.Contains(" "))
				tb.Text = tb.Text.Replace(" ", "");

			try
			{
				value = Convert.ToInt32(tb.Text);
				(sender as TextBox).Text = value.ToString("D4");
			}
			catch
			{
				tb.Text = 0.ToString("D4");
			}

			if (tb.Tag == "1")
			{
				MainWindow.deviceData.mGlobal1.mAccessCode1 = (ushort)value;
			}
			if (tb.Tag == "2")
			{
				MainWindow.deviceData.mGlobal1.mAccessCode2 = (ushort)value;
			}
			if (tb.Tag == "3")
			{
				MainWindow.deviceData.mGlobal1.mAccessCode3 = (ushort)value;
			}
		}

		private void UnitSN_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Spaces are removed and the text stored as the unit serial number; nothing is written
			// while UnitSN or mUnitSerialNo is null.
			if (UnitSN != null && MainWindow.deviceData.mUnitSerialNo != null)
			{
				if (UnitSN.Text.Contains(" "))
					UnitSN.Text = UnitSN.Text.Replace(" ", "");
				MainWindow.deviceData.mUnitSerialNo.mSerialNumber = UnitSN.Text;
			}
		}
		
		private void StartCalibrationTimer(int seconds)
		{
			// A period of Timeout.Infinite makes the timer fire once, seconds times 1000 ms after
			// the start.
			calibrateTimer = new System.Threading.Timer(CalibrateFinished, null, seconds * 1000, System.Threading.Timeout.Infinite);
		}

		private void CalibrateFinished(object stateInfo)
		{
			// The callback runs on a thread-pool thread, so disposal and the button text change
			// are sent to the UI thread.
			Dispatcher.Invoke(() =>
			{
				calibrateTimer.Dispose();
				calibrateTimer = null;
				CalibratePump.Content = MainWindow.dict["CalibratePump"];
			});
		}
		private void Comment_TextChanged(object sender, TextChangedEventArgs e)
		{
		}

		private void CommentsBox_LostFocus(object sender, RoutedEventArgs e)
		{
			// Edited comments go back to deviceData only when the box loses focus.
			MainWindow.deviceData.TextToComments(CommentsBox.Text);
		}


		public void PopulateChemicalNamesComboBoxes()
		{
			// Every chemical combo box, for an active pump or not, gets the full name list; each
			// list is cleared first, so calling this again does not duplicate names.
			var chemicals = Helper.GetLogicalChildCollection<ComboBox>(Chemicals);
			for (int x = 0; x < chemicals.Count; x++)
			{
				PopulateChemicalNamesComboBox(chemicals[x]);
			}
		}

		private void PopulateChemicalNamesComboBox(ComboBox comboBox)
		{
			var chemicalNames = AppModel.ChemicalDatabase.ChemicalNameList.ChemicalNames;
			comboBox.Items.Clear();
			for (int x = 0; x < chemicalNames.Count; x++)
			{
				var name = chemicalNames[x];
				comboBox.Items.Add(name);
			}
		}

		private void ComboBoxChemicals_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!initialiseComplete)
				return;

			var comboChemicals = sender as ComboBox;
			// SelectedIndex -1, as after the list is cleared, is ignored.
			if (comboChemicals.SelectedIndex == -1)
				return;

			// The Tag holds the 1-based pump number; AppModel gets the pump as Pump N, and the
			// chosen name also becomes that pump's name in deviceData.
			int pumpNo = Convert.ToInt32(comboChemicals.Tag.ToString());
			string pumpName = string.Format("Pump {0}", pumpNo);
			string chemicalSelected = comboChemicals.SelectedValue.ToString();
			AppModel.AssignChemicalToPump(pumpName, chemicalSelected);

			MainWindow.deviceData.mPumpName[pumpNo - 1].mPumpName = chemicalSelected;
		}

		public void ShowCurrentChemicalSelection()
		{
			// Shows the stored pump names in both the combo boxes and the read-only name boxes for
			// each active pump, as DisplayDataReadFromDevice does.
			var someComboBoxes = Helper.GetLogicalChildCollection<ComboBox>(Chemicals);
			for (int x = 0; x < MainWindow.deviceData.noOfPumps; x++)
			{
				someComboBoxes[x].Text = MainWindow.deviceData.mPumpName[x].mPumpName;
			}

			var chemicalTexts = Helper.GetLogicalChildCollection<TextBox>(Chemicals);
			for (int x = 0; x < MainWindow.deviceData.noOfPumps; x++)
			{
				chemicalTexts[x].Text = MainWindow.deviceData.mPumpName[x].mPumpName;
			}
		}
	}
}
