/*
 * A status window that follows commands run by PeltaTecIF. It listens to the static
 * CommandFinished and StatusStringChange events, shows status text as it arrives, and when a
 * command ends turns the progress bar red on failure or back to its original colour, fills it, and
 * shows a localized message for that command. Both handlers may be raised on another thread; each
 * checks whether it is on the dispatcher thread of PrincipleWindow and otherwise posts its work
 * there with BeginInvoke. Both handlers are removed when the window closes.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PeltaTec
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        System.Windows.Threading.DispatcherTimer progressTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Taken from the XAML foreground before any change, so a success after an earlier red
        /// failure can restore the original colour.
        /// </summary>
        private Brush greenBrush;

        public Window1()
        {
            InitializeComponent();

            greenBrush = ProgressBar.Foreground;

            // The handlers are static events on PeltaTecIF, so every Window1 created adds its own
            // handler to them and removes it when it closes.
            PeltaTecIF.CommandFinished += taskDone;
            PeltaTecIF.StatusStringChange += updateStatusText;
            Closed += (sender, e) => { PeltaTecIF.CommandFinished -= taskDone; PeltaTecIF.StatusStringChange -= updateStatusText; };
        }

        /// <summary>
        /// Receives the interface that ran the command and whether it succeeded. The command kind
        /// in taskFunction picks a pair of dictionary keys, one for success and one for failure;
        /// some kinds share a pair, e.g. READ_REPORTS, READ_FILTERED_LOGS and READ_LOGS all use the
        /// ReadReportData keys, and SCAN and SCAN_AND_CONNECT both use the Scan keys. A kind with
        /// no match leaves the previous text in place.
        /// </summary>
        private void taskDone(PeltaTecIF dataSource, bool result)
        {
            // Controls may only be touched on their dispatcher thread, so a call from any other
            // thread goes to the else branch.
            if (PrincipleWindow.Dispatcher.Thread == Thread.CurrentThread)
            {
                if (result == false)
                {
                    ProgressBar.Foreground = new SolidColorBrush(Colors.Red);
                }
                else
                {
                    ProgressBar.Foreground = greenBrush;
                }
                progressUpdate(-1);

                if (dataSource.taskFunction == PeltaTecIF.function.READ)
                {
                    string temp = (result) ? "ReadSuccess" : "ReadFailure";
                    StatusResult.Text = MainWindow.dict[temp].ToString();
                }
                if (dataSource.taskFunction == PeltaTecIF.function.WRITE)
                {
                    string temp = (result) ? "WriteSuccess" : "WriteFailure";
                    StatusResult.Text = MainWindow.dict[temp].ToString();
                }
                if (dataSource.taskFunction == PeltaTecIF.function.VERIFY)
                {
                    string temp = (result) ? "DataVerifiedTrue" : "DataVerifiedFalse";
                    StatusResult.Text = MainWindow.dict[temp].ToString();
                }
                if (dataSource.taskFunction == PeltaTecIF.function.READ_REPORTS)
                {
                    string temp = (result) ? "ReadReportDataTrue" : "ReadReportDataFalse";
                    StatusResult.Text = MainWindow.dict[temp].ToString();
                }
                if (dataSource.taskFunction == PeltaTecIF.function.READ_FILTERED_LOGS)
                {
                    string temp = (result) ? "ReadReportDataTrue" : "ReadReportDataFalse";
                    StatusResult.Text = MainWindow.dict[temp].ToString();
                }
                if (dataSource.taskFunction == PeltaTecIF.function.READ_LOGS)
                {
                    string temp = (result) ? "ReadReportDataTrue" : "ReadReportDataFalse";
                    StatusResult.Text = MainWindow.dict[temp].ToString();
                }
                if (dataSource.taskFunction == PeltaTecIF.function.CONNECT)
                {
                    string temp = (result) ? "ConnectSuccess" : "ConnectFailure";
                    StatusResult.Text = MainWindow.dict[temp].ToString();
                }
                if (dataSource.taskFunction == PeltaTecIF.function.DISCONNECT)
                {
                    string temp = (result) ? "DisconnectSuccess" : "DisconnectFailure";
                    StatusResult.Text = MainWindow.dict[temp].ToString();
                }
                if (dataSource.taskFunction == PeltaTecIF.function.SCAN_AND_CONNECT)
                {
                    string temp = (result) ? "ScanSuccess" : "ScanFailure";
                    StatusResult.Text = MainWindow.dict[temp].ToString();
                }
                if (dataSource.taskFunction == PeltaTecIF.function.SCAN)
                {
                    string temp = (result) ? "ScanSuccess" : "ScanFailure";
                    StatusResult.Text = MainWindow.dict[temp].ToString();
                }
                if (dataSource.taskFunction == PeltaTecIF.function.ERASE_EEPROM)
                {
                    string temp = (result) ? "EraseEepromSuccess" : "EraseEepromFailure";
                    StatusResult.Text = MainWindow.dict[temp].ToString();
                }
                if (dataSource.taskFunction == PeltaTecIF.function.ERASE_CYCLES)
                {
                    string temp = (result) ? "EraseCyclesSuccess" : "EraseCyclesFailure";
                    StatusResult.Text = MainWindow.dict[temp].ToString();
                }
                if (dataSource.taskFunction == PeltaTecIF.function.ERASE_FORMULAS)
                {
                    string temp = (result) ? "EraseFormulasSuccess" : "EraseFormulasFailure";
                    StatusResult.Text = MainWindow.dict[temp].ToString();
                }
                if (dataSource.taskFunction == PeltaTecIF.function.ERASE_NAMES)
                {
                    string temp = (result) ? "EraseNamesSuccess" : "EraseNamesFailure";
                    StatusResult.Text = MainWindow.dict[temp].ToString();
                }
                if (dataSource.taskFunction == PeltaTecIF.function.RESET_WASH_COUNTERS)
                {
                    string temp = (result) ? "ResetWashCountersSuccess" : "ResetWashCountersFailure";
                    StatusResult.Text = MainWindow.dict[temp].ToString();
                }
                if (dataSource.taskFunction == PeltaTecIF.function.RESET_PUMP_COUNTERS)
                {
                    string temp = (result) ? "ResetPumpCountersSuccess" : "ResetPumpCountersFailure";
                    StatusResult.Text = MainWindow.dict[temp].ToString();
                }
                if (dataSource.taskFunction == PeltaTecIF.function.PUMP_OP)
                {
                    string temp = (result) ? "ExecutePumpCommandSuccess" : "ExecutePumpCommandFailure";
                    StatusResult.Text = MainWindow.dict[temp].ToString();
                }
                // On failure the localized Error word and LastError are appended to whichever
                // message was set, or to the earlier text if no kind matched.
                if (result == false)
                {
                    StatusResult.Text += " - " + MainWindow.dict["Error"].ToString() + " " + dataSource.LastError;
                }
            }
            else
            {
                // Re-post it on the right thread
                this.PrincipleWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action<PeltaTecIF, bool>)taskDone, dataSource, result);
            }
            // progressUpdate posts its change through the dispatcher, so this call works from any
            // thread, and the bar ends up full either way.
            progressUpdate(-1);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// A handler for status text from PeltaTecIF. It can be called from any thread, and the
        /// assignment always runs on the UI thread.
        /// </summary>
        public void updateStatusText(String value)
        {
            if (PrincipleWindow.Dispatcher.Thread == Thread.CurrentThread)
            {
                StatusResult.Text = value;
            }
            else
            {
                // value is captured by the delegate, so the text set later is the one passed to
                // this call.
                this.PrincipleWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                 new Action(
                                 delegate()
                                 {
                                     StatusResult.Text = value;
                                 }
                             ));
            }
        }

        /// <summary>
        /// Only -1 has an effect: through the dispatcher it stops the indeterminate animation and
        /// sets Value to 100; any other value is ignored.
        /// </summary>
        private void progressUpdate(int value)
        {
            if (value == -1)
            {
                this.PrincipleWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                 new Action(
                                 delegate ()
                                 {
                                     ProgressBar.IsIndeterminate = false;
                                     ProgressBar.Value = 100;
                                 }
                             ));
            }
        }
    }
}
