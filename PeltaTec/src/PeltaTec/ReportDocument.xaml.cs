/*
 * Builds the device's HTML reports from shared state and shows them in the page's browser control,
 * myReport. UsageReport, FilteredUsageReport and SettingsReport return finished HTML strings built
 * from MainWindow.deviceData, the MainWindow.dict labels and Bluetooth.Message.LastAckMsg.
 * GenerateLaundryReport instead assembles its page from IDS_ resource fragments and displays the
 * result itself through SetReportData, which moves the work onto the UI thread. A comment
 * paragraph written as "<P class=comment>…</P>" links a report to its data:
 * ExtractCommentsFromReport reads it back into deviceData when OpenFile loads a saved report, and
 * ReplaceCommentsReport rewrites it in the shown page. SaveFile and Print act on the browser's
 * current document through late-bound calls, so they have an effect only after a report has been
 * shown. Small helpers format packed volumes, run times and time estimates, and switch to
 * hundredths, fluid ounces and gallons when IsLangAmerican is true.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using log4net;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Threading;
using Bluetooth = Obvaza.Bluetooth;

namespace PeltaTec
{
    /// <summary>
    /// Interaction logic for ReportDocument.xaml
    /// </summary>
    public partial class ReportDocument : System.Windows.Controls.Page
    {
        public ReportDocument()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Shows an HTML string in myReport and may be called from any thread. On the dispatcher's
        /// own thread it navigates at once. From another thread it queues the same work with
        /// BeginInvoke, so the call returns before the report is shown, and callers must not expect
        /// myReport.Document to hold the new page yet.
        /// </summary>
        public void SetReportData(string html)
        {
            if(this.Dispatcher.Thread == Thread.CurrentThread)
            {
                // The string becomes bytes through Encoding.Default and reaches the browser as an
                // in-memory stream, so showing a report writes no file.
                Stream stream = new MemoryStream(Encoding.Default.GetBytes(html));
                myReport.NavigateToStream(stream);
            }
            else
            {
                // WPF controls may only be touched from their dispatcher thread, so the navigation
                // is posted there. The lambda repeats the same two steps as the direct branch.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                 new Action(() =>
                 {
                     Stream stream = new MemoryStream(Encoding.Default.GetBytes(html));
                     myReport.NavigateToStream(stream);
                 }));
            }
        }
        /// <summary>
        /// Formats one pump's part of the estimated-time sentence. The time in seconds is 60 *
        /// flowVolume / flowrate, which is the volume divided by a per-minute rate. For example,
        /// flowVolume 1500 at flowrate 250 gives 360 s, printed as "&lt;Pump&gt; 1 = 06:00
        /// &lt;MinSec&gt;". The pieces are meant to be joined for pumps 1 to noOfPumps in order:
        /// pump 1 gets no leading separator, later pumps get ", ", and the last pump's call adds
        /// the closing period.
        /// </summary>
        public string CalcEstimatedTime(int pump, int noOfPumps, int flowrate, uint flowVolume)
        {
            string result = "";
            // A zero rate yields no text for this pump, which keeps the division below from
            // running with a zero divisor. The ", " separator is skipped as well, because it is
            // added inside this block.
            if (flowrate != 0)
            {
                int sec_all = (int)((60 * flowVolume) / flowrate);
                // Splits the whole seconds into hours, minutes within the hour and seconds within
                // the minute: 3725 s gives 1, 2 and 5.
                int hours = sec_all / 3600;
                int min = (sec_all % 3600) / 60;
                int sec = (sec_all % 3600) % 60;

                if (pump != 1)
                {
                    result = ", ";
                }
                
                // Above one hour the pair printed is hours:minutes with the HrMin label, otherwise
                // minutes:seconds with MinSec. So 3725 s prints "01:02" and 360 s prints "06:00".
                if (sec_all > 3600)
                {
                    // These dictionary entries are dereferenced directly, unlike the ?. lookups in
                    // the report builders, so the HrMin, MinSec and Pump keys must exist in
                    // MainWindow.dict.
                    string txt = MainWindow.dict["HrMin"].ToString();
                    result += string.Format("{0} {1} = {2:00}:{3:00} {4}", MainWindow.dict["Pump"].ToString(), pump, hours, min, txt);
                }
                else
                {
                    string txt = MainWindow.dict["MinSec"].ToString();
                    result += string.Format("{0} {1} = {2:00}:{3:00} {4}", MainWindow.dict["Pump"].ToString(), pump, min, sec, txt);
                }
            }

            // The period is added whether or not the rate was zero, so the sentence is closed even
            // when the last pump has no estimate.
            if (pump == noOfPumps) result += ".";

            return result;
        }
        /// <summary>
        /// Builds the treatment-cycle usage report as one HTML string and returns it without
        /// displaying it. The sections come in order: logo, date/time and identity tables, total
        /// cycles, one row pair per pump, an optional time estimate, one table per active program,
        /// comments and footer. Labels come from MainWindow.dict through ?., so a missing label
        /// becomes empty text instead of an exception.
        /// </summary>
        public string UsageReport(ResourceDictionary dict)
        {
            // Set as soon as any pump is calibrated. It decides whether the flow note and per-pump
            // time estimates follow the pump table.
            bool printWarningVolume = false;

            // A null last acknowledgement is replaced with a default Ack and stored back into the
            // shared static, so the header prints that object's field values instead of failing.
            // Later reports see the same object.
            if (Bluetooth.Message.LastAckMsg == null)
                Bluetooth.Message.LastAckMsg = new Bluetooth.Ack();

            // getBase64 embeds the header image as a data URI, so the HTML needs no external image
            // file when shown or saved. header.jpg must sit beside the executing assembly, or
            // loading it throws.
            string result = @"<html><head><meta http-equiv=""Content - Type"" content=""text / html;  charset=utf8""/></head><BODY><P align=center><A target=new><IMG border=0 src=" + getBase64("header.jpg") + " width=500 height=146></A></P>";

            // Each version field is cast to char, so it prints as the character whose code it
            // holds, not as a number. Fields holding the codes of '1', '0' and '3' give "V1.03".
            string swVersion = "V" + ((char)Bluetooth.Message.LastAckMsg.mVerMaj).ToString() + "." +
                ((char)Bluetooth.Message.LastAckMsg.mVerMinA).ToString() +
                ((char)Bluetooth.Message.LastAckMsg.mVerMinB).ToString();

            result += @"<FONT face=arial><TABLE cellSpacing=0 cellPadding=5 border=0><TBODY><TR>";

            // Date and time use the fixed dd/MM/yyyy and HH:mm:ss patterns whatever the device
            // language.
            result += "<TD>" + MainWindow.dict["Date"]?.ToString() + ": " + DateTime.Now.ToString("dd/MM/yyyy") + "</TD><TD>&nbsp;</TD>";
            result += "<TD>" + MainWindow.dict["Time"]?.ToString() + ": " + DateTime.Now.ToString("HH:mm:ss") + "</TD><TD>&nbsp;</TD>";
            result += "</TR></TBODY></TABLE>";

            result += @"<FONT face=arial><TABLE cellSpacing=0 cellPadding=5 border=0><TBODY><TR>";
            // The unit type is "L" followed by the pump count, so a six-pump unit shows "L6".
            result += "<TD>" + MainWindow.dict["SerialNumber"]?.ToString() + ": " + Bluetooth.Message.LastAckMsg.mSerialNum.ToString() + "</TD><TD>&nbsp;</TD>";
            result += "<TD>" + MainWindow.dict["UnitType"]?.ToString() + ": L" + MainWindow.deviceData.noOfPumps.ToString() + "</TD><TD>&nbsp;</TD>";
            result += "<TD>" + MainWindow.dict["SwVersion"]?.ToString() + ": " + swVersion + "</TD><TD>&nbsp</TD>";
            result += "</TR></TBODY></TABLE>";

            // Total Cycles.
            result += "<P align=center><FONT face=arial>" + "<U><B>"+ MainWindow.dict["TrtCReport"]?.ToString() +"</B></U></FONT></P>";
            // D5 pads the counter to at least five digits: 42 prints as 00042, and larger values
            // print in full.
            result += "<P><FONT face=arial>" + "<B>" + MainWindow.dict["TotalCycles"]?.ToString() + " " + Bluetooth.Message.LastAckMsg.mTotalCycles.ToString("D5") + "</B></FONT></P>";

            // Pumps
            result += "<HR SIZE=1>";
            result += "<P><FONT face=arial>" + "<B>" + MainWindow.dict["TrtCyclesAll"]?.ToString() + "</B></FONT></P><FONT face=arial>";
            result += "<TABLE width=\"75 % \"><TBODY>";

            // One entry per pump up to noOfPumps. A nonzero calibration marks the pump as
            // volume-metered, and its mDosage is shown as a volume together with the flow rate and
            // calibration date. With calibration 0, the same mDosage field is shown as a run time
            // in seconds.
            for (int pumpNo = 0; pumpNo < MainWindow.deviceData.noOfPumps; pumpNo++)
            {
                if (MainWindow.deviceData.mPumpCalibration.mPump[pumpNo].mPumpCalVol != 0)
                {
                    string calVol;

                    float val = MainWindow.deviceData.mPumpCalibration.mPump[pumpNo].mPumpCalVol;
                    // Outside US units the raw calibration value is printed as it is, for example
                    // "250".
                    calVol = val.ToString();
                    
                    // With US units, calibration values are held in hundredths, so 1250 is shown as
                    // "12.50".
                    if (IsLangAmerican())
                    {
                        val /= 100.0F;
                        calVol = val.ToString("0.00");
                    }

                    result += "<TR><TD>" + MainWindow.dict["Pump"]?.ToString() + " ";
                    result += (pumpNo + 1).ToString();
                    
                    // Pump names are user text, so they are HTML-encoded before they go into the
                    // markup. An empty name adds nothing, not even the brackets.
                    if(MainWindow.deviceData.mPumpName[pumpNo].mPumpName != "")
                    {
                        result += " (" + WebUtility.HtmlEncode(MainWindow.deviceData.mPumpName[pumpNo].mPumpName) + ")";
                    }

                    // Row 0 of mPumpCycles supplies the pump-level figures. The program sections
                    // further down read rows 1 upward.
                    result += "</TD><TD>" + MainWindow.dict["TotalDosage"]?.ToString() + " <B>" + printFlowUsage(MainWindow.deviceData.mPumpCycles[0, pumpNo].mDosage) + "</B></TD>";
                    result += "<TD>" + MainWindow.dict["TotalCycles"]?.ToString() + " <B>" + MainWindow.deviceData.mPumpCycles[0, pumpNo].mCycles.ToString("D5") + "</B></TD></TR>";

                    result += "<TR><TD></TD><TD>" + MainWindow.dict["FlowRate"]?.ToString() +  " <B>" + calVol + " " + MainWindow.dict["flowunitstime"]?.ToString();
                    // The calibration date is written day/month/year from three separate fields,
                    // with no zero padding.
                    result += "</B> (" + MainWindow.deviceData.mPumpCalibration.mPump[pumpNo].mLastCalDay.ToString() + "/" + MainWindow.deviceData.mPumpCalibration.mPump[pumpNo].mLastCalMonth.ToString() + "/";
                    result += MainWindow.deviceData.mPumpCalibration.mPump[pumpNo].mLastCalYear.ToString() + ")</TD>";

                    printWarningVolume = true;
                }
                else
                {
                    result += "<TR><TD>" + MainWindow.dict["Pump"]?.ToString() + " ";
                    result += (pumpNo + 1).ToString();

                    if(MainWindow.deviceData.mPumpName[pumpNo].mPumpName != "")
                    {
                        result += " (" + WebUtility.HtmlEncode(MainWindow.deviceData.mPumpName[pumpNo].mPumpName) + ")";
                    }

                    // printTimeData treats mDosage as seconds: 3725 prints as "01:02" with the
                    // HrMin label.
                    result += "</TD><TD>" + MainWindow.dict["TotalRunTime"]?.ToString() + " <B>" + printTimeData(MainWindow.deviceData.mPumpCycles[0, pumpNo].mDosage) + "</B></TD>";
                    result += "<TD>" + MainWindow.dict["TotalCycles"]?.ToString() + " <B>" + MainWindow.deviceData.mPumpCycles[0, pumpNo].mCycles.ToString("D5") + "</B></TD>";
                    result += "</TR>";
                }
            }

            result += "</TR></TBODY></TABLE>";
            // The flow note and estimate are added only when at least one pump is calibrated. An
            // uncalibrated pump still gets a call below, but it adds no text except, for the last
            // pump, the closing period.
            if (printWarningVolume)
            {
                result += "<HR SIZE=1>";
                result += "<P><B>" + MainWindow.dict["FlowNote"]?.ToString() + "</B></P>";
                result += "<P><B><I>" + MainWindow.dict["EstimatedTRT"]?.ToString() + " ";
                // The pump numbers passed are 1-based, so CalcEstimatedTime's rules line up: pump
                // 1 starts the list without a separator and pump noOfPumps ends it with the
                // period.
                for (int pump = 0; pump < MainWindow.deviceData.noOfPumps; pump++)
                    result += CalcEstimatedTime(pump + 1, MainWindow.deviceData.noOfPumps,
                        MainWindow.deviceData.mPumpCalibration.mPump[pump].mPumpCalVol,
                        MainWindow.deviceData.mPumpCycles[0, pump].mDosage);
                result += "</I></B></P>";
            }

            // Program.
            for (int progNo = 0; progNo < PeltaTecIF.MAX_PROGRAMS; progNo++)
            {
                // Only programs flagged active in the enable status get a section.
                if (MainWindow.deviceData.mProgEnable._programInputStatus.GetIsProgramActiveBool(progNo))
                {
                    result += "<HR SIZE=1>";

                    result += "<TABLE width=\"75 % \"><TBODY>";
                    // An unnamed program prints only its 1-based number. Otherwise the encoded
                    // name follows in brackets.
                    if (MainWindow.deviceData.mProgName[progNo].mProgramName == "")
                    {
                         result += @"<TR><B>"+ MainWindow.dict["TrtProgram"]?.ToString() +" " + (progNo + 1).ToString() + @":</B></TR><TR></TR>";
                    }
                    else
                    {
                         result += @"<TR><B>" + MainWindow.dict["TrtProgram"]?.ToString() + " " + (progNo + 1).ToString() + " (" + WebUtility.HtmlEncode(MainWindow.deviceData.mProgName[progNo].mProgramName)
                             + ")" + @":</B></TR><TR></TR>";
                    }

                    // Program progNo reads row progNo + 1 of mPumpCycles, because row 0 holds the
                    // figures in the pump table above.
                    for(int i=0; i<MainWindow.deviceData.noOfPumps; i++)
                    {
                        // The same calibration test as in the pump table decides, for each program
                        // row, between volume and run-time display.
                        if (MainWindow.deviceData.mPumpCalibration.mPump[i].mPumpCalVol != 0)
                        {
                            result += "<TR><TD>" + MainWindow.dict["Pump"]?.ToString() + " " + (i + 1).ToString();

                            if(MainWindow.deviceData.mPumpName[i].mPumpName != "")
                            {
                                result += " (" + WebUtility.HtmlEncode(MainWindow.deviceData.mPumpName[i].mPumpName) + ")";
                            }

                            result += "</TD><TD>" + MainWindow.dict["TotalDosage"]?.ToString() + " <B>" + printFlowUsage(MainWindow.deviceData.mPumpCycles[progNo + 1, i].mDosage) + "</B></TD>";
                            result += "<TD>" + MainWindow.dict["TotalCycles"]?.ToString() + " <B>" + MainWindow.deviceData.mPumpCycles[progNo + 1, i].mCycles.ToString("D5") + "</B></TD>";
                            result += "</TR>";
                        }
                        else
                        {
                            result += "<TR><TD>" + MainWindow.dict["Pump"]?.ToString() + " " + (i + 1).ToString();
                            if(MainWindow.deviceData.mPumpName[i].mPumpName != "")
                            {
                                result += " (" + WebUtility.HtmlEncode(MainWindow.deviceData.mPumpName[i].mPumpName) + ")";
                            }

                            result += "</TD><TD>" + MainWindow.dict["TotalRunTime"]?.ToString() + " <B>" + printTimeData(MainWindow.deviceData.mPumpCycles[progNo + 1, i].mDosage) + "</B></TD>";
                            result += "<TD>" + MainWindow.dict["TotalCycles"]?.ToString() + " <B>" + MainWindow.deviceData.mPumpCycles[progNo + 1, i].mCycles.ToString("D5") + "</B></TD>";
                            result += "</TR>";
                        }
                    }
                    result += "</TR></TBODY></TABLE>";
                }
            }

            // The "Comments:" heading is fixed English text, not a MainWindow.dict label.
            result += "<p><HR SIZE=1><font face=\"arial\"><b>Comments:</b></font><p>";
            string Output = "<P class=comment>";
            for (int i = 0; i < MainWindow.deviceData.mCommentList.Count; i++)
            {
                // Each comment is encoded separately and the results are joined with no separator,
                // so any line breaks must already be in the comment text.
                Output += WebUtility.HtmlEncode(MainWindow.deviceData.mCommentList[i].mComment);
            }
            Output += "</P>";
            // Encoding happens first and the <BR> replacement after it, so the inserted tags stay
            // real markup while a '<' typed by the user stays "&lt;". A "\r\n" pair keeps its '\r'
            // in front of the <BR>.
            Output = Output.Replace("\n", "<BR>");

            result += Output;

            result += "<HR SIZE=1>";

            // The footer image is embedded the same way as the header, and the same file rule
            // applies.
            result += "<p align=left><A target=new><img width=35% src=" + getBase64("footer.jpg") + " border=\"0\"></a></p>";

            result += " </BODY></html>";

            return result;
        }

        /// <summary>
        /// Builds the settings report and returns it without displaying it. It has an identity
        /// header; global settings covering speeds, calibrations, flush-valve assignment, timings
        /// and modes; one table per active program, laid out by relay mode; and the comments.
        /// Labels come through ?. lookups, except the SwVersion key, which is also dereferenced
        /// directly and so must exist.
        /// </summary>
        public string SettingsReport(ResourceDictionary dict)
        {
            if (Bluetooth.Message.LastAckMsg == null)
                Bluetooth.Message.LastAckMsg = new Bluetooth.Ack();

            string result = @"<html><head><meta http-equiv=""Content - Type"" content=""text/html;  charset=utf8""/></head><BODY><P align=center><A target=new><IMG border=0 src=" + getBase64("header.jpg") + " width=500 height=146></A></P>";

            string swVersion = "V" + ((char)Bluetooth.Message.LastAckMsg.mVerMaj).ToString() + "." +
                ((char)Bluetooth.Message.LastAckMsg.mVerMinA).ToString() +
                ((char)Bluetooth.Message.LastAckMsg.mVerMinB).ToString();

            result += @"<FONT face=arial><TABLE cellSpacing=0 cellPadding=5 border=0><TBODY><TR>";

            result += "<TD>" + MainWindow.dict["Date"]?.ToString() + ": " + DateTime.Now.ToString("dd/MM/yyyy") + "</TD><TD>&nbsp;</TD>";
            result += "<TD>" + MainWindow.dict["Time"]?.ToString() + ": " + DateTime.Now.ToString("HH:mm:ss") + "</TD><TD>&nbsp;</TD>";
            result += "</TR></TBODY></TABLE>";

            result += @"<FONT face=arial><TABLE cellSpacing=0 cellPadding=5 border=0><TBODY><TR><TD>&nbsp;</TD>";

            result += "<TD>" + MainWindow.dict["SerialNumber"]?.ToString() + ": " + Bluetooth.Message.LastAckMsg.mSerialNum.ToString() + "</TD><TD>&nbsp;</TD>";
            result += "<TD>" + MainWindow.dict["UnitType"]?.ToString() + ": L" + MainWindow.deviceData.noOfPumps.ToString() + "</TD><TD>&nbsp;</TD>";
            result += "<TD>" + MainWindow.dict["SwVersion"]?.ToString() + ": " + swVersion + "</TD><TD>&nbsp</TD>";
            result += "</TR></TBODY></TABLE>";
            string resourceData = MainWindow.dict["SwVersion"].ToString();

            result += "<P align=center><FONT face=arial>" + "<U><B>" + MainWindow.dict["SettingsReport"]?.ToString() + "</B></U></FONT></P>";
            result += "<HR SIZE=1>";
                   
            /* Global settings. */
            result += "<P>" + "<B>" + MainWindow.dict["GlobalSettings"]?.ToString() + ":</B></P>";
            result += "<TABLE width=\"75 % \"><TBODY>";

            result += "<TR><TD>" + "<B>" + MainWindow.dict["Speeds"]?.ToString() + ":</B></TD></TR>";
            // Speeds are laid out two pumps per row: even indexes open an indented row and odd
            // indexes close it.
            for (int i = 0; i < MainWindow.deviceData.noOfPumps; i++)
            {
                if (i % 2 == 0)
                    result += "<TR><TD>&nbsp;&nbsp;";
                else
                    result += "<TD>";
                result += MainWindow.dict["Pump"]?.ToString() + " " + (i + 1).ToString() + " = " + MainWindow.deviceData.mGlobal2.mPumpSpeed[i].ToString() + "% ";
                if(MainWindow.deviceData.mPumpName[i].mPumpName != "")
                {
                    // With a name, the closing </TD> comes after the encoded name; without one it
                    // is written alone. Either way each cell is closed once.
                    result += " (" + WebUtility.HtmlEncode(MainWindow.deviceData.mPumpName[i].mPumpName) + ")</TD>";
                }
                else
                {
                    result += "</TD>";
                }
                if (i % 2 == 1)
                    result += "</TR>";
            }
            // An odd pump count leaves the last row open, so it is closed here. With 3 pumps, i =
            // 0 opens a row, i = 1 closes it, i = 2 opens another, and this line closes it.
            if (MainWindow.deviceData.noOfPumps % 2 == 1)
                result += "</TR>";

            result += "</TBODY></TABLE>";

            result += "<TABLE width=\"75 % \"><TBODY>";
            result += "<TR>&nbsp</TR>";

            result += "<TR><TD>" + "<B>" + MainWindow.dict["Calibration"]?.ToString() + ":</B></TD></TR>";
            for (int i = 0; i < MainWindow.deviceData.noOfPumps; i++)
            {
                // For US units the calibration is divided by 100; otherwise it is shown raw.
                // val.ToString() uses the default float format of the current culture, so 1250
                // becomes "12.5", not "12.50".
                float val = MainWindow.deviceData.mPumpCalibration.mPump[i].mPumpCalVol; 
                
                if (IsLangAmerican())
                {
                    val /= 100.0F;
                }

                if (i % 2 == 0)
                    result += "<TR><TD>&nbsp;&nbsp;";
                else
                    result += "<TD>";
                
                result += MainWindow.dict["Pump"]?.ToString() + " " + (i + 1).ToString() + " = " + val.ToString() + " " + MainWindow.dict["flowunitstime"]?.ToString() + "</TD>";
                if (i % 2 == 1)
                    result += "</TR>";
            }
            if (MainWindow.deviceData.noOfPumps % 2 == 1)
                result += "</TR>";

            result += "</TBODY></TABLE>";

            result += "<TABLE width=\"75 % \"><TBODY>";
            result += "<TR>&nbsp</TR>";
            result += "<TR><TD>" + "<B>" + MainWindow.dict["FlushValve"]?.ToString() + "</B></TD><TD>&nbsp;</TD>";
            for (int i = 0; i < MainWindow.deviceData.noOfPumps; i++)
            {
                // Pumps are numbered from 1, so the first pump column reads "P01".
                result += "<TD>" + "<B>P" + (i + 1).ToString("D2") + "</B></TD>";
            }

            // Each flush-valve row marks with "X" the pumps whose mFVpump equals that valve number
            // and with "." the others. The final "None" row marks pumps whose value is 0. A pump
            // whose value is none of 0 to 3 gets no X in any row.
            result += "<TR><TD>&nbsp;</TD><TD><B>FV01</B></TD>";
            for (int pump = 0; pump < MainWindow.deviceData.noOfPumps; pump++)
            {
                if (MainWindow.deviceData.mGlobal2.mFVpump[pump] == 1)
                    result += "<TD>X</TD>";
                else
                    result += "<TD>.</TD>";
            }

            result += "<TR><TD>&nbsp;</TD><TD><B>FV02</B></TD>";
            for (int pump = 0; pump < MainWindow.deviceData.noOfPumps; pump++)
            {
                if (MainWindow.deviceData.mGlobal2.mFVpump[pump] == 2)
                    result += "<TD>X</TD>";
                else
                    result += "<TD>.</TD>";
            }

            result += "</TR><TR><TD>&nbsp;</TD><TD><B>FV03</B></TD>";
            for (int pump = 0; pump < MainWindow.deviceData.noOfPumps; pump++)
            {
                if (MainWindow.deviceData.mGlobal2.mFVpump[pump] == 3)
                    result += "<TD>X</TD>";
                else
                    result += "<TD>.</TD>";
            }

            result += "</TR><TR><TD>&nbsp;</TD><TD><B>None</B></TD>";
            for (int pump = 0; pump < MainWindow.deviceData.noOfPumps; pump++)
            {
                if (MainWindow.deviceData.mGlobal2.mFVpump[pump] == 0)
                    result += "<TD>X</TD>";
                else
                    result += "<TD>.</TD>";
            }
            result += "</TR>";

            result += "</TBODY></TABLE>";

            result += "<TABLE width=\"75 % \"><TBODY>";
            result += "<TR>&nbsp</TR>";

            result += "<TR><TD>" + "<B>" + MainWindow.dict["SignalAcceptanceTime"]?.ToString() + ":</B></TD>";
            // The signal acceptance time is printed as a plain number followed by the Seconds
            // label.
            result += "<TD>" + MainWindow.deviceData.mGlobal1.mSignalTime.ToString() + " " + MainWindow.dict["Seconds"]?.ToString() + "</TD><TD></TD><TD></TD></TR>";

            result += "<TR><TD>" + "<B>" + MainWindow.dict["FlushValveTime"]?.ToString() + ":</B></TD>";
            // mFvTime[0] holds seconds and is split into minutes and seconds, so 125 prints as
            // "02m : 05s". Only the first element of mFvTime appears in this report.
            result += "<TD>" + (MainWindow.deviceData.mGlobal2.mFvTime[0] / 60).ToString("D2") + "m : ";
            result += (MainWindow.deviceData.mGlobal2.mFvTime[0] % 60).ToString("D2") + "s</TD><TD></TD><TD></TD></TR>";

            result += "<TD>" + "<B>" + MainWindow.dict["FlushValveMode"]?.ToString() + ":</B></TD>";
            // A flush mode of zero reads as during-and-after and any other value as after-only.
            // The ?. applies to whichever dict entry the conditional picked.
            result += "<TD>" + (MainWindow.deviceData.mGlobal1.mFlushMode == 0 ? MainWindow.dict["DuringAndAfter"] : MainWindow.dict["AfterOnly"])?.ToString();
            result += "</TD><TD></TD><TD></TD></TR>";

            result += "<TR><TD>" + "<B>" + MainWindow.dict["SafetyStopMode"]?.ToString() + ":</B></TD>";
            // A nonzero safety stop mode prints the pressure switch text; zero prints the flow
            // switch text.
            result += "<TD>" + (MainWindow.deviceData.mGlobal1.mSafetyStopMode != 0 ? MainWindow.dict["PressureSwitch"] : MainWindow.dict["FlowSwitch"])?.ToString();
            result += "</TD><TD></TD><TD></TD></TR>";

            result += "<TR><TD>" + "<B>" + MainWindow.dict["AutoFormulaMode"]?.ToString() + ":</B></TD>";
            // GetAutoFsModeText turns the mode into one of three labels.
            result += "<TD>" + GetAutoFsModeText(MainWindow.deviceData.mAutoFS.mAutofs_mode) + "</TD>";
            result += "<TD>" + "<B>" + MainWindow.dict["SetupTime"]?.ToString() + ":</B></TD>";
            // The time shown follows the mode. A nonzero mode shows mAutofs_accept_time and mode 0
            // shows mAutofs_time, both split from seconds into minutes and seconds: 95 gives "01m
            // : 35s".
            int time = MainWindow.deviceData.mAutoFS.mAutofs_mode != 0 ? MainWindow.deviceData.mAutoFS.mAutofs_accept_time : MainWindow.deviceData.mAutoFS.mAutofs_time;
            result += "<TD>" + (time / 60).ToString("D2") + "m : ";
            result += (time % 60).ToString("D2") + "s</TD></TR>";

            result += "<TR><TD>" + "<B>" + MainWindow.dict["ResetDelay"]?.ToString() + ":</B></TD>";
            // The reset delay is shown as minutes and seconds. Next to it, mResetOn 0 prints the
            // LastProgram label and any other value LastInput.
            result += "<TD>" + (MainWindow.deviceData.mGlobal1.mResetDelay / 60).ToString("D2") + "m : ";
            result += (MainWindow.deviceData.mGlobal1.mResetDelay % 60).ToString("D2") + "s</TD>";
            result += "<TD>" + "<B>" + MainWindow.dict["On"]?.ToString() + ":</B></TD><TD>";
            result += (MainWindow.deviceData.mGlobal1.mResetOn == 0 ? MainWindow.dict["LastProgram"] : MainWindow.dict["LastInput"])?.ToString() + "</TD></TR>";

            result += "</TBODY></TABLE>";

            result += "<TABLE width=\"75 % \"><TBODY>";
            result += "</TR></TBODY></TABLE>";

            /* Program settings. */
            for (int prgs = 0; prgs < PeltaTecIF.MAX_PROGRAMS; prgs++) 
            {
                // The program table layout depends on the relay mode. The standard modes (0 and 3)
                // list up to 10 input lines with pulse counts. Mode 2 lists levels. Relay mode
                // prints no program sections at all.
                if (DravoRia.RelayMode.IsStandardMode(MainWindow.deviceData.mGlobal1.mRelayMode))
                {
                    if (MainWindow.deviceData.mProgEnable._programInputStatus.GetIsProgramActiveBool(prgs))
                    {
                        result += "<HR SIZE=1>";

                        result += "<B>" + MainWindow.dict["Program"]?.ToString() + " " + (prgs + 1).ToString();
                        // The brackets are always written here, so an unnamed program shows "()".
                        result += " (" + WebUtility.HtmlEncode(MainWindow.deviceData.mProgName[prgs].mProgramName) + "):</B>";

                        result += "<TABLE width=\"75 % \"><TBODY>";
                        result += "<TR>&nbsp</TR>";
                        result += "<TR" + " align=\"Center\"" + "><TD>" + "<B>" + MainWindow.dict["Input"]?.ToString() + "</B></TD><TD>" + "<B>" + MainWindow.dict["PulseCount"]?.ToString() + "</B></TD>";
                        result += "<TD>" + "<B>" + MainWindow.dict["PumpNo"]?.ToString() + "</B></TD><TD>" + "<B>" + MainWindow.dict["DelayTime"]?.ToString() + "</B></TD>";
                        result += "<TD>" + "<B>" + MainWindow.dict["RunTimeDose"]?.ToString() + "</B></TD></TR>";

                        // Each trigger line is checked against all MAX_PUMPS pump slots, not only
                        // noOfPumps. Each enabled pump on a line gets its own row that repeats the
                        // line number and pulse count. A line with at least one enabled pump is
                        // followed by a blank spacer row.
                        for (int line = 0; line < PeltaTecIF.MAX_TRIGGERS; line++)
                        {
                            Bluetooth.ProgramData mProgramData;
                            mProgramData = MainWindow.deviceData.mProgramData[prgs, line];

                            bool lineHas = false;
                            for (int pump = 0; pump < PeltaTecIF.MAX_PUMPS; pump++)
                            {
                                if (mProgramData.mPump[pump].mEnabled != 0)
                                {
                                    lineHas = true;
                                    result += "<TR" + " align=\"Center\"" + "><TD>" + (line + 1).ToString() + "</TD><TD>" + mProgramData.mPulseCount.ToString() + "</TD><TD>" + (pump + 1).ToString() + "</TD>";
                                    result += "<TD>" + mProgramData.mPump[pump].mDelayMinutes.ToString("D2") + "m:" + mProgramData.mPump[pump].mDelaySeconds.ToString("D2") + "s</TD>";
                                    // An uncalibrated pump shows its run time from mRunMinutes and
                                    // mRunSeconds. With a calibration, the two fields form one
                                    // dose value, mRunMinutes * 256 + mRunSeconds: 4 and 226 give
                                    // 1250, printed as "12.50" in US units and "1250" otherwise.
                                    if (MainWindow.deviceData.mPumpCalibration.mPump[pump].mPumpCalVol == 0)
                                    {
                                        result += "<TD>" + mProgramData.mPump[pump].mRunMinutes.ToString("D2") + "m:" + mProgramData.mPump[pump].mRunSeconds.ToString("D2") + "s</TD></TR>";
                                    }
                                    else
                                    {
                                        if (IsLangAmerican())
                                        {
                                            result += "<TD>" + (((float)mProgramData.mPump[pump].mRunMinutes * 256 +
                                            (float)mProgramData.mPump[pump].mRunSeconds) / 100).ToString("0.00") + " " + MainWindow.dict["flowunits"]?.ToString() + "</TD></TR>";
                                        }
                                        else
                                        {
                                            result += "<TD>" + ((float)mProgramData.mPump[pump].mRunMinutes * 256 +
                                             (float)mProgramData.mPump[pump].mRunSeconds).ToString() + " " + MainWindow.dict["flowunits"]?.ToString() + "</TD></TR>";
                                        }
                                    }
                                }
                            }
                            if(lineHas)
                                result += "<TR><TD>&nbsp;</TD></TR>";
                        }

                        result += "</TBODY></TABLE>";
                    }
                }
                else if(MainWindow.deviceData.mGlobal1.mRelayMode == DravoRia.RelayMode.Level)
                {
                    if (MainWindow.deviceData.mProgEnable._programInputStatus.GetIsProgramActiveBool(prgs))
                    {
                        result += "<HR SIZE=1>";

                        result += "<B>" + MainWindow.dict["Program"]?.ToString() + " " + (prgs + 1).ToString();

                        result += " (" + WebUtility.HtmlEncode(MainWindow.deviceData.mProgName[prgs].mProgramName) + "):</B>";

                        result += "<TABLE width=\"75 % \"><TBODY>";
                        result += "<TR>&nbsp</TR>";
                        result += "<TR" + " align=\"Center\"" + "><TD>" + "<B>" + MainWindow.dict["PumpNo"]?.ToString() + "</B></TD><TD>" + "<B>" + MainWindow.dict["Level"]?.ToString() + "</B></TD>";
                        result += "<TD>" + "<B>" + MainWindow.dict["DelayTime"]?.ToString() + "</B></TD>";
                        result += "<TD>" + "<B>" + MainWindow.dict["RunTimeDose"]?.ToString() + "</B></TD></TR>";

                        // In the level layout the outer index runs up to mUnitType + 1, is printed
                        // in the pump number column, and is the index whose calibration is checked
                        // below. The inner index covers three slots and is printed as the level.
                        // Both index the same mProgramData[prgs, line] record.
                        for (int line = 0; line < MainWindow.deviceData.mGlobal1.mUnitType+1; line++)
                        {
                            Bluetooth.ProgramData mProgramData;
                            mProgramData = MainWindow.deviceData.mProgramData[prgs, line];

                            bool lineHas = false;
                            for (int pump = 0; pump < 3; pump++)
                            {
                                if (mProgramData.mPump[pump].mEnabled != 0)
                                {
                                    lineHas = true;
                                    result += "<TR" + " align=\"Center\"" + "><TD>" + (line + 1).ToString() + "</TD><TD>" + (pump + 1).ToString() + "</TD>";
                                    result += "<TD>" + mProgramData.mPump[pump].mDelayMinutes.ToString("D2") + "m:" + mProgramData.mPump[pump].mDelaySeconds.ToString("D2") + "s</TD>";
                                    if (MainWindow.deviceData.mPumpCalibration.mPump[line].mPumpCalVol == 0)
                                    {
                                        result += "<TD>" + mProgramData.mPump[pump].mRunMinutes.ToString("D2") + "m:" + mProgramData.mPump[pump].mRunSeconds.ToString("D2") + "s</TD></TR>";
                                    }
                                    else
                                    {
                                        if (IsLangAmerican())
                                        {
                                            result += "<TD>" + (((float)mProgramData.mPump[pump].mRunMinutes * 256 +
                                            (float)mProgramData.mPump[pump].mRunSeconds) / 100).ToString("0.00") + " " + MainWindow.dict["flowunits"]?.ToString() + "</TD></TR>";
                                        }
                                        else
                                        {
                                            result += "<TD>" + ((float)mProgramData.mPump[pump].mRunMinutes * 256 +
                                             (float)mProgramData.mPump[pump].mRunSeconds).ToString() + " " + MainWindow.dict["flowunits"]?.ToString() + "</TD></TR>";
                                        }
                                    }
                                }
                            }
                            if (lineHas)
                                result += "<TR><TD>&nbsp;</TD></TR>";
                        }

                        result += "</TBODY></TABLE>";                        
                    }
                }
            }

            result += "<HR SIZE=1>";
            result += "<B>" + MainWindow.dict["Comments"]?.ToString() + ":</B>";
            // The class attribute here is quoted, so this paragraph does not match the unquoted
            // "<P class=comment>" marker that ExtractCommentsFromReport and ReplaceCommentsReport
            // search for.
            result += "<P class=\"comment\">";
            for (int i = 0; i < MainWindow.deviceData.mCommentList.Count; i++)
            {
                string str = MainWindow.deviceData.mCommentList[i].mComment;
                // Each comment is encoded and its "\n" breaks become lowercase <br> before it is
                // appended, so breaks work per comment.
                result += WebUtility.HtmlEncode(str).Replace("\n", @"<br>");
            }
            result += "</P>";

            result += "<HR SIZE=1>";

            result += "<p align=left><A target=new><img width=35% src=" + getBase64("footer.jpg") + " border=\"0\"></a></p>";

            result += " </BODY></html>";

            return result;
        }

        /// <summary>
        /// Maps AutoFS mode 0 to the BinaryMode label, 1 to TimedMode and any other value to
        /// TimedPlusMode. The keys are dereferenced without ?., so all three must be present in
        /// MainWindow.dict.
        /// </summary>
        private string GetAutoFsModeText(int autoFsMode)
        {
            string resultStr = "";

            if (MainWindow.deviceData.mAutoFS.mAutofs_mode == 0)
            {
                resultStr = MainWindow.dict["BinaryMode"].ToString();
            }
            else if(MainWindow.deviceData.mAutoFS.mAutofs_mode == 1)
            {
                resultStr = MainWindow.dict["TimedMode"].ToString();
            }
            else
            {
                resultStr = MainWindow.dict["TimedPlusMode"].ToString();
            }

            return resultStr;
        }

        /// <summary>
        /// Builds the usage report for the shift period and returns it without displaying it. Pump
        /// totals are summed over the configured shifts from row MAX_PROGRAMS of mPumpCycles and
        /// the two shift tables. Each active program then gets one block per shift from row progNo,
        /// headed by that shift's start and end time from MainWindow.deviceData.shifts. Comments
        /// and footer follow in the same form as UsageReport.
        /// </summary>
        public string FilteredUsageReport(ResourceDictionary dict)
        {
            bool printWarningVolume = false;

            if (Bluetooth.Message.LastAckMsg == null)
                Bluetooth.Message.LastAckMsg = new Bluetooth.Ack();

            string result = @"<html><head><meta http-equiv=""Content - Type"" content=""text / html; charset=utf8""/></head><BODY><P align=center><A target=new><IMG border=0 src=" + getBase64("header.jpg") + " width=500 height=146></A></P>";

            string swVersion = "V" + ((char)Bluetooth.Message.LastAckMsg.mVerMaj).ToString() + "." +
                ((char)Bluetooth.Message.LastAckMsg.mVerMinA).ToString() +
                ((char)Bluetooth.Message.LastAckMsg.mVerMinB).ToString();

            result += @"<FONT face=arial><TABLE cellSpacing=0 cellPadding=5 border=0><TBODY><TR>";

            result += "<TD>" + MainWindow.dict["Date"]?.ToString() + ": " + DateTime.Now.ToString("dd/MM/yyyy") + "</TD><TD>&nbsp;</TD>";
            result += "<TD>" + MainWindow.dict["Time"]?.ToString() + ": " + DateTime.Now.ToString("HH:mm:ss") + "</TD><TD>&nbsp;</TD>";
            result += "</TR></TBODY></TABLE>";

            result += @"<FONT face=arial><TABLE cellSpacing=0 cellPadding=5 border=0><TBODY><TR>";
            result += "<TD>" + MainWindow.dict["SerialNumber"]?.ToString() + ": " + Bluetooth.Message.LastAckMsg.mSerialNum.ToString() + "</TD><TD>&nbsp;</TD>";
            result += "<TD>" + MainWindow.dict["UnitType"]?.ToString() + ": L" + MainWindow.deviceData.noOfPumps.ToString() + "</TD><TD>&nbsp;</TD>";
            result += "<TD>" + MainWindow.dict["SwVersion"]?.ToString() + ": " + swVersion + "</TD><TD>&nbsp</TD>";
            result += "</TR></TBODY></TABLE>";

            // Total Cycles.
            result += "<P align=center><FONT face=arial>" + "<U><B>" + MainWindow.dict["TrtCReportAll"]?.ToString() + "</B></U></FONT></P>";
            result += "<P><FONT face=arial>" + "<B>" + MainWindow.dict["TotalCycles"]?.ToString() + " " + Bluetooth.Message.LastAckMsg.mTotalCycles.ToString("D5") + "</B></FONT></P>";

            // Pumps
            result += "<HR SIZE=1>";
            result += "<P><FONT face=arial>" + "<B>" + MainWindow.dict["TrtCycles"]?.ToString() + "</B></FONT></P><FONT face=arial>";
            result += "<TABLE width=\"75 % \"><TBODY>";

            for (int pumpNo = 0; pumpNo < MainWindow.deviceData.noOfPumps; pumpNo++)
            {
                // Shift 1 figures are always taken. Shift 2 is added when noOfShifts is at least
                // 2, and shift 3 when it is 3 or more. In C#'s default unchecked context these
                // uint sums wrap on overflow.
                uint volume = MainWindow.deviceData.mPumpCycles[PeltaTecIF.MAX_PROGRAMS, pumpNo].mDosage;
                uint cycles = MainWindow.deviceData.mPumpCycles[PeltaTecIF.MAX_PROGRAMS, pumpNo].mCycles;

                if (MainWindow.deviceData.shifts.noOfShifts >= 2)
                {
                    volume += MainWindow.deviceData.mPumpCyclesShift2[PeltaTecIF.MAX_PROGRAMS, pumpNo].mDosage;
                    cycles += MainWindow.deviceData.mPumpCyclesShift2[PeltaTecIF.MAX_PROGRAMS, pumpNo].mCycles;
                }
                if (MainWindow.deviceData.shifts.noOfShifts >= 3)
                {
                    volume += MainWindow.deviceData.mPumpCyclesShift3[PeltaTecIF.MAX_PROGRAMS, pumpNo].mDosage;
                    cycles += MainWindow.deviceData.mPumpCyclesShift3[PeltaTecIF.MAX_PROGRAMS, pumpNo].mCycles;
                }

                if (MainWindow.deviceData.mPumpCalibration.mPump[pumpNo].mPumpCalVol != 0)
                {
                    string calVol = MainWindow.deviceData.mPumpCalibration.mPump[pumpNo].mPumpCalVol.ToString();
                    
                    if (IsLangAmerican())
                    {
                        // US units divide the calibration by 100 as a float and print two
                        // decimals, so 875 becomes "8.75".
                        calVol = (MainWindow.deviceData.mPumpCalibration.mPump[pumpNo].mPumpCalVol / 100.0F).ToString("0.00");
                    }

                    result += "<TR><TD>" + MainWindow.dict["Pump"]?.ToString() + " ";
                    result += (pumpNo + 1).ToString();
                    if(MainWindow.deviceData.mPumpName[pumpNo].mPumpName != "")
                    {
                        result += " (" + WebUtility.HtmlEncode(MainWindow.deviceData.mPumpName[pumpNo].mPumpName) + ")";
                    }

                    // The summed volume is formatted as in UsageReport: printFlowUsage for a
                    // calibrated pump, or printTimeData reading it as seconds for an uncalibrated
                    // one.
                    result += "</TD><TD>" + MainWindow.dict["TotalDosage"]?.ToString() + " <B>" + printFlowUsage(volume) + "</B></TD>";
                    result += "<TD>" + MainWindow.dict["TotalCycles"]?.ToString() + " <B>" + cycles.ToString("D5") + "</B></TD></TR>";

                    result += "<TR><TD></TD><TD>" + MainWindow.dict["FlowRate"]?.ToString() + " <B>" + calVol + " " + MainWindow.dict["flowunitstime"]?.ToString();
                    result += "</B> (" + MainWindow.deviceData.mPumpCalibration.mPump[pumpNo].mLastCalDay.ToString() + "/" + MainWindow.deviceData.mPumpCalibration.mPump[pumpNo].mLastCalMonth.ToString() + "/";
                    result += MainWindow.deviceData.mPumpCalibration.mPump[pumpNo].mLastCalYear.ToString() + ")</TD>";

                    printWarningVolume = true;
                }
                else
                {
                    result += "<TR><TD>" + MainWindow.dict["Pump"]?.ToString() + " ";
                    result += (pumpNo + 1).ToString();
                    if (MainWindow.deviceData.mPumpName[pumpNo].mPumpName != "")
                    {
                        result += " (" + WebUtility.HtmlEncode(MainWindow.deviceData.mPumpName[pumpNo].mPumpName) + ")";
                    }

                    result += "</TD><TD>" + MainWindow.dict["TotalRunTime"]?.ToString() + " <B>" + printTimeData(volume) + "</B></TD>";
                    result += "<TD>" + MainWindow.dict["TotalCycles"]?.ToString() + " <B>" + cycles.ToString("D5") + "</B></TD>";
                    result += "</TR>";
                }
            }

            result += "</TR></TBODY></TABLE>";
            if (printWarningVolume)
            {
                result += "<HR SIZE=1>";

                result += "<P><B>" + MainWindow.dict["FlowNote"]?.ToString() + "</B></P>";
                result += "<P><B><I>" + MainWindow.dict["EstimatedTRT"]?.ToString() + " ";
                // The estimate uses the row-20 totals, as the table above does.
                for (int pump = 0; pump < MainWindow.deviceData.noOfPumps; pump++)
                    result += CalcEstimatedTime(pump + 1, MainWindow.deviceData.noOfPumps,
                        MainWindow.deviceData.mPumpCalibration.mPump[pump].mPumpCalVol,
                        MainWindow.deviceData.mPumpCycles[PeltaTecIF.MAX_PROGRAMS, pump].mDosage);
                result += "</I></B></P>";
            }

            // Program.
            for (int progNo = 0; progNo < PeltaTecIF.MAX_PROGRAMS; progNo++)
            {
                if (MainWindow.deviceData.mProgEnable._programInputStatus.GetIsProgramActiveBool(progNo))
                {
                    result += "<HR SIZE=1>";

                    result += "<TABLE width=\"75 % \"><TBODY>";
                    // An empty name leaves progName empty, so the heading then has no brackets.
                    string progName = "";
                    if (MainWindow.deviceData.mProgName[progNo].mProgramName != "")
                        progName = " (" + WebUtility.HtmlEncode(MainWindow.deviceData.mProgName[progNo].mProgramName) + ")";
                    // The heading carries the filter period from shifts.startDate and
                    // shifts.endDate in dd/MM/yyyy. The From label follows the colon with no
                    // space.
                    result += @"<TR><B>" + MainWindow.dict["TrtProgram"]?.ToString() + @" " + (progNo + 1).ToString() + progName
                        + @":" + MainWindow.dict["From"]?.ToString() + @" " + MainWindow.deviceData.shifts.startDate.ToString("dd/MM/yyyy")
                        + @" " + MainWindow.dict["To"]?.ToString() + @" " + MainWindow.deviceData.shifts.endDate.ToString("dd/MM/yyyy")
                        + @"</B></TR><TR></TR>";

                    // A noOfShifts of 0 still produces one block. Shift headings are written only
                    // when there is more than one block.
                    int tableCount = MainWindow.deviceData.shifts.noOfShifts;
                    if (tableCount == 0)
                        tableCount = 1;
                    for (int shiftNumber = 0; shiftNumber < tableCount; shiftNumber++)
                    {
                        if(tableCount != 1)
                        {
                            // Shift times are seconds since midnight, so start 21600 prints 06:00.
                            // One second is added to the end time before it is split, so an end
                            // stored as 28799 prints as 08:00.
                            result += "<TR><TD>" + "<B>" + MainWindow.dict["Shift"]?.ToString() + " " + (shiftNumber + 1).ToString() + "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;"
                            + MainWindow.dict["StartTime"]?.ToString()
                            + " " + ((MainWindow.deviceData.shifts.start[shiftNumber] / 3600).ToString("D2") + @":" +
                            ((MainWindow.deviceData.shifts.start[shiftNumber] / 60) % 60).ToString("D2"))
                            + "&nbsp;&nbsp;&nbsp;" + MainWindow.dict["EndTime"]?.ToString() + " "
                            + ((MainWindow.deviceData.shifts.end[shiftNumber] + 1) / 3600).ToString("D2") +
                            @":" + (((MainWindow.deviceData.shifts.end[shiftNumber] + 1) / 60) % 60).ToString("D2")
                            + "</B></TD></TR>";
                        }

                        for (int pump = 0; pump < MainWindow.deviceData.noOfPumps; pump++)
                        {
                            uint cycles;
                            uint volume;

                            // The shift index picks the table: 0 reads mPumpCycles, 1 reads
                            // mPumpCyclesShift2, and any higher index reads mPumpCyclesShift3,
                            // each at row progNo.
                            if (shiftNumber == 0)
                            {
                                cycles = MainWindow.deviceData.mPumpCycles[progNo, pump].mCycles;
                                volume = MainWindow.deviceData.mPumpCycles[progNo, pump].mDosage;
                            }
                            else if (shiftNumber == 1)
                            {
                                cycles = MainWindow.deviceData.mPumpCyclesShift2[progNo, pump].mCycles;
                                volume = MainWindow.deviceData.mPumpCyclesShift2[progNo, pump].mDosage;
                            }
                            else
                            {
                                cycles = MainWindow.deviceData.mPumpCyclesShift3[progNo, pump].mCycles;
                                volume = MainWindow.deviceData.mPumpCyclesShift3[progNo, pump].mDosage;
                            }

                            if (MainWindow.deviceData.mPumpCalibration.mPump[pump].mPumpCalVol != 0)
                            {
                                result += "<TR><TD>" + MainWindow.dict["Pump"]?.ToString() + " ";
                                result += (pump + 1).ToString();
                                
                                if(MainWindow.deviceData.mPumpName[pump].mPumpName != "")
                                {
                                    result += " (" + WebUtility.HtmlEncode(MainWindow.deviceData.mPumpName[pump].mPumpName) + ")";
                                }

                                result += "</TD><TD>" + MainWindow.dict["TotalDosage"]?.ToString() + " <B>" + printFlowUsage(volume) + "</B></TD>";
                                result += "<TD>" + MainWindow.dict["TotalCycles"]?.ToString() + " <B>" + cycles.ToString("D5") + "</B></TD>";
                                result += "</TR>";
                            }
                            else
                            {
                                result += "<TR><TD>" + MainWindow.dict["Pump"]?.ToString() + " ";
                                result += (pump + 1).ToString();
                                if(MainWindow.deviceData.mPumpName[pump].mPumpName != "")
                                {
                                    result += " (" + WebUtility.HtmlEncode(MainWindow.deviceData.mPumpName[pump].mPumpName) + ")";
                                }

                                result += "</TD><TD>" + MainWindow.dict["TotalRunTime"]?.ToString() + " <B>" + printTimeData(volume) + "</B></TD>";
                                result += "<TD>" + MainWindow.dict["TotalCycles"]?.ToString() + " <B>" + cycles.ToString("D5") + "</B></TD>";
                                result += "</TR>";
                            }
                        }
                        result += "<TR></TR>";
                        result += "<TR> </TR>";
                    }

                    result += "</TR></TBODY></TABLE><BR>";
                }
            }

            // The comment block is built the same way as in UsageReport and in the unquoted marker
            // form that the comment readers search for.
            result += "<p><HR SIZE=1><font face=\"arial\"><b>Comments:</b></font><p>";
            string Output = "<P class=comment>";
            for (int i = 0; i < MainWindow.deviceData.mCommentList.Count; i++)
            {
                Output += WebUtility.HtmlEncode(MainWindow.deviceData.mCommentList[i].mComment);
            }
            Output += "</P>";
            Output = Output.Replace("\n", @"<BR>");

            result += Output;
            result += "<HR SIZE=1>";

            result += "<p align=left><A target=new><img width=35% src=" + getBase64("footer.jpg") + " border=\"0\"></a></p>";

            result += " </BODY></html>";

            return result;
        }
        /// <summary>
        /// Lets the user pick a saved .html report, loads its comments into deviceData and shows
        /// the file. Cancelling the dialog changes nothing. The display uses the same stream path
        /// as SetReportData but without its thread check, so this method must run on the UI thread.
        /// </summary>
        public void OpenFile()
        {
            Microsoft.Win32.OpenFileDialog fileDlg = new Microsoft.Win32.OpenFileDialog();
            fileDlg.DefaultExt = ".html"; // Default file extension
            fileDlg.Filter = "html documents (.html)|*.html"; // Filter files by extension
            var res = fileDlg.ShowDialog();
            if (res == true)
            {
                // ReadAllText honours a byte order mark and otherwise reads UTF-8, the encoding
                // that SaveFile writes.
                var data = File.ReadAllText(fileDlg.FileName);
                // Comments are extracted before display. A file without the marker clears the
                // current comment list. The file is shown as read, with its comment block
                // included.
                ExtractCommentsFromReport(data);                
                Stream stream = new MemoryStream(Encoding.Default.GetBytes(data));
                myReport.NavigateToStream(stream);
            }
        }
        /// <summary>
        /// Saves the shown report as HTML. Nothing happens when no document is loaded or the dialog
        /// is cancelled.
        /// </summary>
        public void SaveFile()
        {
            if (myReport.Document == null)
            {
                return;
            }
            Microsoft.Win32.SaveFileDialog fileDlg = new Microsoft.Win32.SaveFileDialog();
            fileDlg.FileName = "Report"; // Default file name
            fileDlg.DefaultExt = ""; // Default file extension
            fileDlg.Filter = "html documents (.html)|*.html"; // Filter files by extension

            // Show save file dialog box
            var res = fileDlg.ShowDialog();
            if (res == true)
            {
                string fileName = fileDlg.FileName;

                // The document is reached through dynamic late binding. The text saved is the
                // browser's serialization of the root element's contents, not the string the
                // builder produced.
                dynamic doc = myReport.Document;
                string data = doc.documentElement.InnerHtml;

                File.WriteAllText(fileName, data, Encoding.UTF8);
            }
        }
        /// <summary>
        /// Prints the shown report through the browser document's Print command; passing true asks
        /// for the print dialog. Nothing happens when no document is loaded.
        /// </summary>
        public void Print()
        {
            dynamic doc = myReport.Document;
            if (doc != null)
            {
                doc.execCommand("Print", true, null);
            }
        }
        /// <summary>
        /// This parses back the comment paragraph written by the report builders. It relies on the
        /// exact marker "&lt;P class=comment&gt;" with no quotes, the form the usage and laundry
        /// reports write.
        /// </summary>
        public void ExtractCommentsFromReport(string html)
        {
            // Only the first occurrence of the marker is used.
            int commentIndex = html.IndexOf("<P class=comment>");
            if(commentIndex >=0)
            {
                // restStr begins at the marker, so the "</P>" found next must follow it. A marker
                // with no closing tag after it makes the Substring below throw.
                string restStr = html.Substring(commentIndex);
                // The comment block ends at the first "</P>" after the marker. Stored comment text
                // is HTML-encoded, so a '<' typed by the user becomes "&lt;" and cannot end the
                // block early.
                string commentStr = restStr.Substring(0, restStr.IndexOf("</P>") + 4);
                html = html.Replace(commentStr, "<P></P>");
                // Both break spellings the builders write, <BR> and <br>, are turned back into
                // newlines before decoding.
                commentStr = commentStr.Replace(@"<BR>", "\n");
                commentStr = commentStr.Replace(@"<br>", "\n");

                // Strips the 17-character "<P class=comment>" opener and the 4-character "</P>".
                // For example, "<P class=comment>ab</P>" is 23 characters long, which leaves 2
                // characters, "ab".
                int lenToRemove = commentStr.Length - 17 - 4;
                commentStr = commentStr.Substring(17, lenToRemove);
                // HtmlDecode reverses the encoding applied when the report was built, and
                // TextToComments rebuilds deviceData's comment list from the text.
                MainWindow.deviceData.TextToComments(WebUtility.HtmlDecode(commentStr));
            }
            else
            {
                // With no marker the comment list is emptied, so comments from an earlier report
                // do not carry over.
                MainWindow.deviceData.mCommentList.Clear();
            }
        }
        /// <summary>
        /// Rewrites the comment paragraph of the shown report with the current deviceData comments
        /// and shows the result again. It does nothing when no document is loaded or the marker is
        /// not in the browser's serialized markup.
        /// </summary>
        public void ReplaceCommentsReport()
        {
            dynamic doc = myReport.Document;
            if (doc != null)
            {
                string strVal = doc.documentElement.InnerHtml;
                if (strVal != null)
                {
                    int commentIndex = strVal.IndexOf("<P class=comment>");
                    if (commentIndex != -1)
                    {
                        string restStr = strVal.Substring(commentIndex);
                        // The old block runs from the marker through the first "</P>" after it,
                        // the same span ExtractCommentsFromReport takes.
                        string oldComment = restStr.Substring(0, restStr.IndexOf("</P>") + 4); // include end tag;
                        string newComment = MainWindow.deviceData.CommentsToText();
                        // The new comments are encoded and their newlines become <BR>, the form
                        // the usage reports write, so the block can be found and replaced again
                        // later.
                        newComment = @"<P class=comment>" + WebUtility.HtmlEncode(newComment).Replace("\n", @"<BR>") + "</P>";
                        // string.Replace swaps every occurrence of the old block text, not only
                        // the one at commentIndex.
                        strVal = strVal.Replace(oldComment, newComment);
                        // The result is shown through SetReportData as a new navigation, so
                        // SaveFile and Print then work on the new document.
                        SetReportData(strVal);
                    }
                }
            }
        }

        /// <summary>
        /// Loads an image file from the directory of the executing assembly and returns it as a
        /// quoted data URI for an img src attribute. The image is saved again in its own raw format
        /// into memory and base64-encoded. Both the image and the stream are disposed when the
        /// method returns.
        /// </summary>
        private string getBase64(string filename)
        {
            // CodeBase gives the assembly location in URI form. The first six characters of its
            // directory part are cut off to leave a plain path, and the file name is appended
            // after a backslash.
            string fName = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6) +
                "\\" + filename;
            using (System.Drawing.Image image = System.Drawing.Image.FromFile(fName))
            {
                using (MemoryStream m = new MemoryStream())
                {
                    image.Save(m, image.RawFormat);
                    byte[] imageBytes = m.ToArray();

                    // Convert byte[] to Base64 String
                    string base64String = Convert.ToBase64String(imageBytes);
                   
                    // The value keeps its surrounding double quotes, so callers append it straight
                    // after "src=".
                    return "\"data:image/png;base64," + base64String+ "\"";
                }
            }
        }

        /// <summary>
        /// True when the device language byte equals the US English enum value. The reports then
        /// show calibrations and volumes in hundredths with fluid ounces and gallons, and the
        /// laundry report also puts the month first in dates.
        /// </summary>
        public bool IsLangAmerican()
        {
            return MainWindow.deviceData.mGlobal1.mLang == (byte)MainWindow.Language.eNG_US;
        }

        /// <summary>
        /// This builds an HTML string from resource fragments keyed "IDS_..." and shows it.
        /// ReportType 3 produces the settings report, and any other value produces the cycles
        /// report.
        /// </summary>
        public void GenerateLaundryReport(int ReportType)
        {
            // Scratch text reused in turn for pump names, program names and the joined comments.
            string NameString;
            string htmlResult = "";
            // Set once and never changed in this method, so the cycles report takes the branches
            // that add the shift tables and print the From/To period.
            bool showAllCyclesList = true;

            if (Bluetooth.Message.LastAckMsg == null)
                Bluetooth.Message.LastAckMsg = new Bluetooth.Ack();

            int REPORT_TYPE_STATUS = 3;
            int REPORT_TYPE_AUTO = 1;

            // One estimate slot per pump, sized for MAX_PUMPS but filled only up to noOfPumps. A
            // slot holds either 60 * volume / flow rate for a metered pump or the total run
            // seconds for the others. Zero means no estimate is printed for that pump.
            uint[] PrintWarningHours = new uint[PeltaTecIF.MAX_PUMPS];
            // These lookups, like every IDS_ lookup in this method, call ToString without a null
            // check, so each key must exist in MainWindow.dict.
            string lastPumpText = MainWindow.dict["IDS_LAST_PUMP"].ToString();
            string onText = MainWindow.dict["IDS_TXT_ON"].ToString();
            string onInputText = MainWindow.dict["IDS_TXT_ON_INPUT"].ToString();
            string secondText = MainWindow.dict["IDS_TXT_SECOND"].ToString();
            string secondsText = MainWindow.dict["IDS_TXT_SECONDS"].ToString();

            // The head and logo markup come entirely from resource fragments, so the page
            // structure depends on those fragments pairing up with the closing ones added later.
            htmlResult += MainWindow.dict["IDS_HTML_HEAD"].ToString();

            htmlResult += MainWindow.dict["IDS_HTML_LOGO"].ToString();

            htmlResult += MainWindow.dict["IDS_HTML_DATESTAMP_START"].ToString();
            // The US language puts the month first in the date stamp. The time stamp shows hours
            // and minutes only.
            if (IsLangAmerican())
                htmlResult += DateTime.Now.ToString("MM/dd/yyyy");
            else
                htmlResult += DateTime.Now.ToString("dd/MM/yyyy");
            htmlResult += MainWindow.dict["IDS_HTML_TIMESTAMP_START"].ToString();
            htmlResult += DateTime.Now.ToString("HH:mm");
            htmlResult += MainWindow.dict["IDS_HTML_TIMESTAMP_END"].ToString();

            htmlResult += MainWindow.dict["IDS_HTML_COMPANY_START"].ToString();
            // The two customer name parts are joined by a single space.
            htmlResult += MainWindow.deviceData.mCustomerName.mCustomerName;
            htmlResult += " " + MainWindow.deviceData.mCustomerName2.mCustomerName;
            htmlResult += MainWindow.dict["IDS_HTML_COMPANY_END"].ToString();

            if (REPORT_TYPE_AUTO == 1)
            {
                htmlResult += MainWindow.dict["IDS_HTML_SERNO_START"].ToString();
                // The serial number follows a leading space and has no padding.
                htmlResult += String.Format(" {0}", (Bluetooth.Message.LastAckMsg.mSerialNum));
                htmlResult += MainWindow.dict["IDS_HTML_TYPE_START"].ToString();
                htmlResult += "L" + MainWindow.deviceData.noOfPumps.ToString();
                string swVersion = "V" + ((char)Bluetooth.Message.LastAckMsg.mVerMaj).ToString() + "." +
                     ((char)Bluetooth.Message.LastAckMsg.mVerMinA).ToString() +
                     ((char)Bluetooth.Message.LastAckMsg.mVerMinB).ToString();
                htmlResult += MainWindow.dict["IDS_HTML_SVER_START"].ToString();
                htmlResult += swVersion;
                htmlResult += MainWindow.dict["IDS_HTML_SVER_END"].ToString();
            }

            if (ReportType == REPORT_TYPE_STATUS)
            {
                htmlResult += MainWindow.dict["IDS_HTML_PUMP_SETTINGS"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_GLOBAL_SETTINGS"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_SPEEDS_START"].ToString();
                // Each pump cell is preceded by a 15-pixel spacer cell. After every odd index the
                // row is closed and a new one opened, which gives two pumps per row.
                for (int i = 0; i < MainWindow.deviceData.noOfPumps; i++)
                {
                    htmlResult += String.Format("<td width=15>&nbsp;</td>");
                    htmlResult += MainWindow.dict["IDS_HTML_PUMP_START"].ToString();
                    // {0:00} pads the pump number, so pump 3 at speed 80 prints "03 = 80%".
                    htmlResult += String.Format("{0:00} = {1}%", (i + 1), MainWindow.deviceData.mGlobal2.mPumpSpeed[i]);
                    // The bracketed name is " ()" when the name is empty, which is 3 characters
                    // long, so a length above 3 means there is a name: "A" gives " (A)" with
                    // length 4, which is appended.
                    NameString = String.Format(" ({0})",
                        MainWindow.deviceData.mPumpName[i].mPumpName);
                    if (NameString.Length > 3)
                        htmlResult += NameString;
                    htmlResult += MainWindow.dict["IDS_HTML_PSPEED_END"].ToString();
                    if (1 == (i % 2))
                        htmlResult += String.Format("</tr><tr>");
                }
                htmlResult += MainWindow.dict["IDS_HTML_SPEEDS_END"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_CALIBS_START"].ToString();
                for (int i = 0; i < MainWindow.deviceData.noOfPumps; i++)
                {
                    htmlResult += String.Format("<td width=15>&nbsp;</td>");
                    htmlResult += MainWindow.dict["IDS_HTML_PUMP_START"].ToString();

                    // In US units mPumpCalVol is divided by 100 and shown with two decimals, so
                    // 1250 gives "12.50". Other languages show the raw value with ml/min.
                    Bluetooth.PCal calibration = MainWindow.deviceData.GetPumpCalibration(i);

                    if (IsLangAmerican())
                        htmlResult += String.Format("{0:00} = {1:#######.00}ffl oz/min",
                        (i + 1), (double)(calibration.mPumpCalVol) / 100);
                    else
                        htmlResult += String.Format("{0:00} = {1}ml/min",
                        (i + 1), calibration.mPumpCalVol);

                    htmlResult += MainWindow.dict["IDS_HTML_PSPEED_END"].ToString();
                    if ((i % 2) == 1)
                        htmlResult += String.Format("</tr><tr>");
                }
                htmlResult += MainWindow.dict["IDS_HTML_CALIBS_END"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_FLUSH_VALVE_START"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_TABLEHEAD_START"].ToString();
                htmlResult += String.Format("<p align=\"Left\">");
                htmlResult += MainWindow.dict["IDS_HTML_FLUSH_VALVE"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_TABLEHEAD_END"].ToString();

                // The pump column prefix is the single character at index 4 of the
                // IDS_HTML_PUMP_START fragment, so that fragment must be at least five characters
                // long or Substring throws.
                string pumpLetter = MainWindow.dict["IDS_HTML_PUMP_START"].ToString().Substring(4, 1);

                var noOfPumpsLocal = (byte)MainWindow.deviceData.noOfPumps;

                // One header cell per pump, the prefix followed by the two-digit pump number,
                // placed after the valve label column.
                for (byte i = 0; i < noOfPumpsLocal; i++)
                {
                    htmlResult += MainWindow.dict["IDS_HTML_TABLEHEAD_START"].ToString();
                    htmlResult += String.Format("{0}{1:00}", pumpLetter, i + 1);
                    htmlResult += MainWindow.dict["IDS_HTML_TABLEHEAD_END"].ToString();
                }

                // Four rows are written: three flush valves followed by the "none" row. Row i
                // marks the pumps whose mFVpump is i + 1, and the last row those with 0.
                for (byte i = 0; i < 4; i++)
                {
                    htmlResult += MainWindow.dict["IDS_HTML_TABLE_ROW_START"].ToString();

                    htmlResult += MainWindow.dict["IDS_HTML_TABLEHEAD_START"].ToString();

                    htmlResult += String.Format("<p align=\"Right\">");
                    // Rows 0 to 2 are labelled with IDS_FV and the valve number "01" to "03"; row
                    // 3 is labelled with IDS_NONE.
                    if (i != 3)
                    {
                        string valveText = MainWindow.dict["IDS_FV"].ToString();
                        htmlResult += String.Format("{0}{1:00} ", valveText, i + 1);
                    }
                    else
                    {
                        htmlResult += MainWindow.dict["IDS_NONE"].ToString();
                    }
                    htmlResult += MainWindow.dict["IDS_HTML_TABLEHEAD_END"].ToString();

                    for (byte j = 0; j < noOfPumpsLocal; j++)
                    {
                        htmlResult += MainWindow.dict["IDS_HTML_TABLEITEM_START"].ToString();

                        htmlResult += String.Format("<p align=\"Center\">");
                        if (MainWindow.deviceData.mGlobal2.mFVpump[j] == (i + 1) % 4)
                        {
                            htmlResult += String.Format("X");
                        }
                        else
                        {
                            htmlResult += String.Format(".");
                        }

                        htmlResult += MainWindow.dict["IDS_HTML_TABLEITEM_END"].ToString();
                    }
                    htmlResult += MainWindow.dict["IDS_HTML_TABLE_ROW_END"].ToString();
                }
                htmlResult += MainWindow.dict["IDS_HTML_TABLEITEM_END"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_FLUSH_VALVE_END"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_GLOBALS_START"].ToString();
                htmlResult += MainWindow.dict["IDS_HTML_GLOBALS_SIG_S"].ToString();
                // A signal time of exactly 1 takes the singular second text; any other value,
                // including 0, takes the plural.
                htmlResult += String.Format("{0} {1} ", MainWindow.deviceData.mGlobal1.mSignalTime,
                    (MainWindow.deviceData.mGlobal1.mSignalTime == 1 ?
                    secondText : secondsText));
                htmlResult += MainWindow.dict["IDS_HTML_GLOBALS_ROWEND"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_GLOBALS_FLUSH_S"].ToString();
                htmlResult += String.Format("{0:00}m : {1:00}s",
                    MainWindow.deviceData.mGlobal2.mFvTime[0] / 60, MainWindow.deviceData.mGlobal2.mFvTime[0] % 60);
                htmlResult += MainWindow.dict["IDS_HTML_GLOBALS_ROWEND"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_GLOBALS_FLUSH_M"].ToString();
                // A flush mode of zero selects IDS_MODE_FV_DAFTER; any other value selects
                // IDS_MODE_FV_AFTER.
                string modeText =
                    MainWindow.dict[((MainWindow.deviceData.mGlobal1.mFlushMode == 0) ?
                    "IDS_MODE_FV_DAFTER" : "IDS_MODE_FV_AFTER")].ToString();
                htmlResult += String.Format("{0}", modeText);
                htmlResult += MainWindow.dict["IDS_HTML_GLOBALS_ROWEND"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_GLOBALS_SAFETY_STOP"].ToString();
                // A safety stop mode of zero selects the flow text; any other value selects the
                // pressure text.
                modeText =
                    MainWindow.dict[(MainWindow.deviceData.mGlobal1.mSafetyStopMode == 0 ?
                    "IDS_MODE_SAFETY_STOP_FLOW" : "IDS_MODE_SAFETY_STOP_PRESSURE")].ToString();
                htmlResult += String.Format("{0}", modeText);
                htmlResult += MainWindow.dict["IDS_HTML_GLOBALS_ROWEND"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_GLOBALS_AUTOFS_MODE"].ToString();
                // Only two AutoFS labels are used here: mode 0 is binary and any other mode is
                // timed.
                modeText =
                    MainWindow.dict[(MainWindow.deviceData.mAutoFS.mAutofs_mode == 0 ?
                    "IDS_MODE_BINARY" : "IDS_MODE_TIMED")].ToString();
                // A timed mode prints the accept time as plain seconds, so 7 prints "07s". Binary
                // mode prints the setup time split into minutes and seconds. Both format strings
                // close the current cell and open the label and value cells themselves.
                if (MainWindow.deviceData.mAutoFS.mAutofs_mode != 0)
                {
                    string timeLabel = MainWindow.dict["IDS_AUTOFS_ACCEPT_TIME"].ToString();
                    htmlResult += String.Format("{0} </td><td><b>{1}:</b></td><td>{2:00}s",
                     modeText, timeLabel,
                     MainWindow.deviceData.mAutoFS.mAutofs_accept_time
                    );
                }
                else
                {
                    string timeLabel = MainWindow.dict["IDS_AUTOFS_SETUPTIME"].ToString();
                    htmlResult += String.Format("{0} </td><td><b>{1}:</b></td><td>{2:00}m : {3:00}s",
                     modeText, timeLabel,
                     MainWindow.deviceData.mAutoFS.mAutofs_time / 60,
                     MainWindow.deviceData.mAutoFS.mAutofs_time % 60
                    );
                }
                htmlResult += MainWindow.dict["IDS_HTML_GLOBALS_ROWEND"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_GLOBALS_RST_S"].ToString();

                // A nonzero mResetDelayOn prints only the IDS_RST_FEATURE_OFF text. Zero prints
                // the delay as minutes and seconds followed by what the reset applies on.
                if (MainWindow.deviceData.mGlobal1.mResetDelayOn != 0)
                {
                    htmlResult += MainWindow.dict["IDS_RST_FEATURE_OFF"].ToString();
                }
                else
                {
                    // The input wording depends on the unit size: more than six pumps use
                    // IDS_INPUT_TEN, otherwise IDS_INPUT_SIX. It appears only when mResetOn is
                    // nonzero.
                    string inputText = MainWindow.dict[(6 < MainWindow.deviceData.noOfPumps ? "IDS_INPUT_TEN" :
                        "IDS_INPUT_SIX")].ToString();
                    htmlResult += String.Format("{0:00}m : {1:00}s</td><td><b>{2}:</b></td><td>{3}",
                    MainWindow.deviceData.mGlobal1.mResetDelay / 60, MainWindow.deviceData.mGlobal1.mResetDelay % 60, onText,
                    (MainWindow.deviceData.mGlobal1.mResetOn == 0 ? lastPumpText : inputText));
                }

                htmlResult += MainWindow.dict["IDS_HTML_GLOBALS_ROWEND"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_GLOBALS_END"].ToString();

                // A first pass over every trigger line and installed pump decides whether the
                // program has any enabled pump. Only such programs get a heading and a table. The
                // scan does not stop at the first hit.
                for (byte progNo = 0; progNo < PeltaTecIF.MAX_PROGRAMS; progNo++)
                {
                    bool has = false;
                    for (byte line = 0; line < PeltaTecIF.MAX_TRIGGERS; line++)
                    {
                        for (byte pump = 0; pump < MainWindow.deviceData.noOfPumps; pump++)
                        {
                            Bluetooth.PumpConfig info = MainWindow.deviceData.GetProgramData(progNo, line, pump);
                            if (info.mEnabled != 0)
                            {
                                has = true;
                            }
                        }
                    }
                    if (has)
                    {
                        htmlResult += MainWindow.dict["IDS_HTML_PROGRAM_NUM_START"].ToString();
                        // Program names are printed raw, in brackets after the 1-based number, and
                        // left out when empty.
                        NameString = MainWindow.deviceData.mProgName[progNo].mProgramName;
                        if (NameString.Length == 0)
                            htmlResult += String.Format("{0} ", progNo + 1);
                        else
                            htmlResult += String.Format("{0} ({1}) ", progNo + 1, NameString);
                        htmlResult += MainWindow.dict["IDS_HTML_PROGRAM_NUM_END"].ToString();

                        htmlResult += MainWindow.dict["IDS_HTML_PROG_TBL_START"].ToString();

                        // The second pass writes one row per enabled pump on each line, in line
                        // order and then pump order.
                        for (byte line = 0; line < PeltaTecIF.MAX_TRIGGERS; line++)
                        {
                            bool has2 = false;

                            for (byte pump = 0; pump < MainWindow.deviceData.noOfPumps; pump++)
                            {
                                Bluetooth.PumpConfig info = MainWindow.deviceData.GetProgramData(progNo, line, pump);
                                if (info.mEnabled != 0)
                                {
                                    htmlResult += MainWindow.dict["IDS_HTML_PROG_DATALINE"].ToString();

                                    // A calibration of 0 means the dose is shown as run time.
                                    // Otherwise the dose, stored as mRunMinutes * 256 + mRunSeconds,
                                    // is printed, in hundredths for US units.
                                    uint calibration = MainWindow.deviceData.GetPumpCalibration(pump).mPumpCalVol;
                                    uint dose = (uint)(info.mRunMinutes * 256 + info.mRunSeconds);
                                    if (calibration == 0)
                                    {
                                        // An uncalibrated row shows delay and run time as minutes
                                        // with two-digit seconds, so 2 and 5 print "2m:05s". The
                                        // pulse count comes from the line's ProgramData record.
                                        htmlResult += String.Format("<td>{0:00}</td><td>{1}</td><td>{2}</td><td>{3}m:{4:00}s</td><td>{5}m:{6:00}s</td></tr>",
                                            line + 1, MainWindow.deviceData.mProgramData[progNo, line].mPulseCount, pump + 1,
                                            info.mDelayMinutes, info.mDelaySeconds, info.mRunMinutes, info.mRunSeconds);
                                    }
                                    else
                                    {
                                        if (IsLangAmerican())
                                        {
                                            // A calibrated row prints the packed dose: minutes 4
                                            // and seconds 226 give 1250, shown as 12.50 in US
                                            // units and as 1250 otherwise.
                                            htmlResult += String.Format("<td>{0:00}</td><td>{1}</td><td>{2}</td><td>{3}m:{4:00}s</td><td>{5:######.00} ffl oz</td></tr>",
                                            line + 1, MainWindow.deviceData.mProgramData[progNo, line].mPulseCount, pump + 1,
                                            info.mDelayMinutes, info.mDelaySeconds, dose / 100.0);
                                        }
                                        else
                                        {
                                            htmlResult += String.Format("<td>{0:00}</td><td>{1}</td><td>{2}</td><td>{3}m:{4:00}s</td><td>{5:000}ml</td></tr>",
                                            line + 1, MainWindow.deviceData.mProgramData[progNo, line].mPulseCount, pump + 1,
                                            info.mDelayMinutes, info.mDelaySeconds, (double)dose);
                                        }
                                    }
                                    has2 = true;
                                }
                            }
                            if (has2)
                            {
                                // A line that wrote at least one row is followed by the blank-row
                                // fragment.
                                htmlResult += MainWindow.dict["IDS_HTML_PROG_TBL_BLANKROW"].ToString();
                            }
                        }

                        htmlResult += MainWindow.dict["IDS_HTML_PROG_TBL_END"].ToString();
                    }
                }

                htmlResult += MainWindow.dict["IDS_HTML_COMMENTS"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_INS_TAG_START"].ToString();
                NameString = "";
                foreach (var c in MainWindow.deviceData.mCommentList)
                {
                    NameString = NameString + c.mComment;
                }
                // The comments are joined and then rewritten character by character. The ';'
                // replacement comes before the CRLF one so that the inserted separators survive:
                // "a;b\r\nc" becomes "a:b;  c". A lone "\n" is left unchanged.
                NameString = NameString.Replace("\\", " ");
                NameString = NameString.Replace("&", "+");
                NameString = NameString.Replace("<", "(");
                NameString = NameString.Replace(">", ")");
                NameString = NameString.Replace(";", ":");
                NameString = NameString.Replace("\r\n", ";  ");
                htmlResult += NameString;
                htmlResult += MainWindow.dict["IDS_HTML_INS_TAG_END"].ToString();
                htmlResult += MainWindow.dict["IDS_HTML_FOOT"].ToString();
            }
            else
            {
                // The cycles report covers the device total, per-pump totals across shifts, an
                // estimate sentence, and per-program tables split by shift.
                htmlResult += MainWindow.dict["IDS_HTML_CYCLES_SETTINGS"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_TOTAL_CYCLES_START"].ToString();
                // {0:00000} pads the device's total cycle count to five digits.
                htmlResult += String.Format(" {0:00000}", Bluetooth.Message.LastAckMsg.mTotalCycles);

                htmlResult += MainWindow.dict["IDS_HTML_TOTAL_CYCLES_END"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_TOTAL_TC_START"].ToString();

                htmlResult += MainWindow.dict["IDS_TXT_ALL_PROGS"].ToString();
                if (showAllCyclesList)
                {
                    // For the US language the From/To period uses month-first dates.
                    if (IsLangAmerican())
                        htmlResult += String.Format(" From - {0} To - {1}", MainWindow.deviceData.shifts.startDate.ToString("MM/dd/yyyy"),
                            MainWindow.deviceData.shifts.endDate.ToString("MM/dd/yyyy"));
                    else
                        htmlResult += String.Format(" From - {0} To - {1}", MainWindow.deviceData.shifts.startDate.ToString("dd/MM/yyyy"),
                            MainWindow.deviceData.shifts.endDate.ToString("dd/MM/yyyy"));
                }
                htmlResult += MainWindow.dict["IDS_HTML_TOTAL_TC_END"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_PUMPCYCLES_TBL_START"].ToString();
                
                var noOfPumpsLocal = MainWindow.deviceData.noOfPumps;
                bool bMultiMLperPump = false;

                // Each pump gets a volume or run-time cell and a cycle count. Metered pumps also
                // get a flow-rate row with the calibration date.
                for (byte pump = 0; pump < noOfPumpsLocal; pump++)
                {
                    htmlResult += MainWindow.dict["IDS_HTML_PUMPCYCLES_PUMP"].ToString();
                    htmlResult += String.Format("{0:00} ", (pump + 1));
                    uint mins = 0, hours = 0, secs = 0;
                    // Reset for each pump, so after the loop it holds the result for the last pump
                    // only. That last value decides how every estimate below is printed.
                    bMultiMLperPump = false;
                    if (showAllCyclesList)
                    {
                        hours = MainWindow.deviceData.mPumpCycles[PeltaTecIF.MAX_PROGRAMS, pump].mHours;
                        mins = MainWindow.deviceData.mPumpCycles[PeltaTecIF.MAX_PROGRAMS, pump].mMins;
                        secs = MainWindow.deviceData.mPumpCycles[PeltaTecIF.MAX_PROGRAMS, pump].mSecs;

                        // Shift 2 values are added when any shifts are configured and shift 3
                        // values when more than one is. Hours, minutes and seconds are summed
                        // field by field, with no carry between them.
                        if (MainWindow.deviceData.shifts.noOfShifts > 0)
                        {
                            hours += MainWindow.deviceData.mPumpCyclesShift2[PeltaTecIF.MAX_PROGRAMS, pump].mHours;
                            mins += MainWindow.deviceData.mPumpCyclesShift2[PeltaTecIF.MAX_PROGRAMS, pump].mMins;
                            secs += MainWindow.deviceData.mPumpCyclesShift2[PeltaTecIF.MAX_PROGRAMS, pump].mSecs;
                        }
                        if (MainWindow.deviceData.shifts.noOfShifts > 1)
                        {
                            hours += MainWindow.deviceData.mPumpCyclesShift3[PeltaTecIF.MAX_PROGRAMS, pump].mHours;
                            mins += MainWindow.deviceData.mPumpCyclesShift3[PeltaTecIF.MAX_PROGRAMS, pump].mMins;
                            secs += MainWindow.deviceData.mPumpCyclesShift3[PeltaTecIF.MAX_PROGRAMS, pump].mSecs;
                        }
                    }
                    else
                    {
                        hours = MainWindow.deviceData.mPumpCycles[PeltaTecIF.MAX_PROGRAMS, pump].mHours;
                        mins = MainWindow.deviceData.mPumpCycles[PeltaTecIF.MAX_PROGRAMS, pump].mMins;
                        secs = MainWindow.deviceData.mPumpCycles[PeltaTecIF.MAX_PROGRAMS, pump].mSecs;
                    }

                    if (0 != MainWindow.deviceData.GetPumpFlowrate(pump))
                    {
                        // The three fields are read as one packed volume: hours in bits 16 and up,
                        // minutes in bits 8 to 15, seconds in the low byte. So 0, 5 and 220 give
                        // 1500.
                        UInt32 totalML = (uint)((hours << 16) + (mins << 8) + secs);
                        // Integer division truncates: 1500 at a flow rate of 250 gives 60 * 1500 /
                        // 250 = 360.
                        PrintWarningHours[pump] = (uint)(60 * totalML) / (uint)MainWindow.deviceData.GetPumpFlowrate(pump);
                        if (PrintWarningHours[pump] != 0)
                        {
                            bMultiMLperPump = true;
                        }
                        htmlResult += MainWindow.dict["IDS_HTML_PUMPCYCLES_DOSE"].ToString();
                        // A US volume is read as hundredths of a fluid ounce. For example, 25600
                        // is 256.00 oz, which is over 128, so it prints as 2.000 gallons; 1250
                        // prints as 12.50 fl oz.
                        if (IsLangAmerican())
                        {
                            float Volume = (float)totalML;
                            Volume = Volume / 100; // Dividing to get 2 decimal places

                            if (Volume > 128) // 128ozs = 1 gallon
                            {
                                htmlResult += String.Format("{0:######.000} gallons", (Volume / 128));
                            }
                            else
                            {
                                htmlResult += String.Format("{0:######.00} fl oz", Volume);
                            }
                        }
                        else if (totalML > 1000000)
                        {
                            // The metric tiers match printFlowUsage(uint).
                            htmlResult += String.Format("{0},{1:000} litres", (totalML / 1000000), ((totalML / 1000) % 1000));
                        }
                        else if (totalML > 50000)
                        {
                            htmlResult += String.Format("{0}.{1:000} litres", (totalML / 1000), (totalML % 1000));
                        }
                        else if (totalML > 1000)
                        {
                            htmlResult += String.Format("{0},{1:000} ml", (totalML / 1000), (totalML % 1000));
                        }
                        else
                        {
                            // Unlike printFlowUsage, small volumes here are not zero-padded, so 42
                            // prints "42 ml".
                            htmlResult += String.Format("{0} ml", totalML);
                        }
                    }
                    else
                    {
                        htmlResult += MainWindow.dict["IDS_HTML_PUMPCYCLES_TIME"].ToString();

                        // With no flow rate the slot holds the total run time in seconds: 1 h 2
                        // min 5 s gives 3725. printTimeData prints it with the HrMin or MinSec
                        // label.
                        PrintWarningHours[pump] = ((hours * 3600) + (mins * 60) + secs); // total time in seconds.
                        htmlResult += printTimeData(PrintWarningHours[pump]);
                    }
                    htmlResult += MainWindow.dict["IDS_HTML_PUMPCYCLES_CYCLES"].ToString();

                    uint cycles = 0;
                    if (showAllCyclesList)
                    {
                        cycles += MainWindow.deviceData.mPumpCycles[PeltaTecIF.MAX_PROGRAMS, pump].mCycles;
                        cycles += MainWindow.deviceData.mPumpCyclesShift2[PeltaTecIF.MAX_PROGRAMS, pump].mCycles;
                        // Cycles add all three tables at row MAX_PROGRAMS whatever noOfShifts is,
                        // while the volumes above add shift tables only when shifts are
                        // configured.
                        cycles += MainWindow.deviceData.mPumpCyclesShift3[PeltaTecIF.MAX_PROGRAMS, pump].mCycles;
                    }
                    else
                    {
                        cycles = MainWindow.deviceData.mPumpCycles[PeltaTecIF.MAX_PROGRAMS, pump].mCycles;
                    }

                    htmlResult += String.Format("{0:00000}", cycles);

                    htmlResult += MainWindow.dict["IDS_HTML_PUMPCYCLES_END"].ToString();

                    // The flow-rate row appears only for pumps with a nonzero rate.
                    if (0 != MainWindow.deviceData.GetPumpFlowrate(pump))
                    {
                        string flowrate = MainWindow.dict["IDS_TXT_FLOWRATE"].ToString();
                        string mlmin = MainWindow.dict["IDS_TXT_MLMIN"].ToString();
                        if (IsLangAmerican())
                        {
                            // In US units the rate is divided by 100 and the calibration date is
                            // printed month/day/year; other languages print the raw rate and
                            // day/month/year. Each date part is padded to two digits.
                            htmlResult += String.Format("<tr><td>{0}: <b>{1:######.00} {2}</b>  ({3:00}/{4:00}/{5:00})</td></tr>",
                            flowrate,
                             (double)MainWindow.deviceData.GetPumpFlowrate(pump) / 100, mlmin,
                             MainWindow.deviceData.GetPumpCalibration(pump).mLastCalMonth,
                             MainWindow.deviceData.GetPumpCalibration(pump).mLastCalDay,
                             MainWindow.deviceData.GetPumpCalibration(pump).mLastCalYear
                            );
                        }
                        else
                        {
                            htmlResult += String.Format("<tr><td>{0}: <b>{1} {2}</b>  ({3:00}/{4:00}/{5:00})</td></tr>",
                            flowrate,
                             MainWindow.deviceData.GetPumpFlowrate(pump), mlmin,
                             MainWindow.deviceData.GetPumpCalibration(pump).mLastCalDay,
                             MainWindow.deviceData.GetPumpCalibration(pump).mLastCalMonth,
                             MainWindow.deviceData.GetPumpCalibration(pump).mLastCalYear
                            );
                        }
                    }
                }
                htmlResult += MainWindow.dict["IDS_HTML_PUMPCYCLES_TBL_END"].ToString();

                // The estimate sentence starts with the IDS_HTML_FLOW_WARNING_TIME fragment and
                // lists only pumps whose slot is nonzero.
                htmlResult += MainWindow.dict["IDS_HTML_FLOW_WARNING_TIME"].ToString();

                // Stays false when no pump has an estimate; the "no flow rate" text is then added.
                bool hasEstimate = false;
                for (int pump = 0; pump < noOfPumpsLocal; pump++)
                {
                    if (PrintWarningHours[pump] != 0)
                    {
                        string str = MainWindow.dict["IDS_TXT_PUMP"].ToString();
                        // When true, each nonzero slot is printed as a volume: hundredths shown as
                        // fl oz in US units, ml otherwise. When false, each slot is printed as a
                        // duration.
                        if (bMultiMLperPump)
                        {
                            if (IsLangAmerican())
                                htmlResult += String.Format("{0}{1} {2} = {3:######.00}fl oz", (pump == 0) ? " " : "; ",
                                    str, 1 + pump, (double)PrintWarningHours[pump] / 100);
                            else
                                htmlResult += String.Format("{0}{1} {2} = {3}ml", (pump == 0) ? " " : "; ",
                                    str, 1 + pump, PrintWarningHours[pump]);
                        }
                        else
                        {
                            uint seconds = PrintWarningHours[pump];
                            // Durations above one hour print as hours:minutes with IDS_HR_MIN, and
                            // shorter ones as minutes:seconds with IDS_MIN_SEC. So 3725 gives
                            // "1:02" and 360 gives "6:00", with the pump number padded, as in
                            // "01".
                            if (seconds > 3600)
                            {
                                string hrMinText = MainWindow.dict["IDS_HR_MIN"].ToString();
                                htmlResult += String.Format("{0}{1} {2:00} = {3}:{4:00} {5}", (pump == 0) ? " " : ", ",
                                    str, 1 + pump,
                                    ((seconds / 60) / 60), ((seconds / 60) % 60),
                                    hrMinText);
                            }
                            else
                            {
                                string minSecText = MainWindow.dict["IDS_MIN_SEC"].ToString();
                                htmlResult += String.Format("{0}{1} {2:00} = {3}:{4:00} {5}", (pump == 0) ? " " : ", ",
                                    str, 1 + pump,
                                    ((seconds / 60) % 60), (seconds) % 60,
                                    minSecText);
                            }
                        }
                        hasEstimate = true;
                    }
                }

                // The period is always added. When no pump had an estimate, the IDS_NO_FLOWRATE
                // text follows it.
                htmlResult += ".";

                if (!hasEstimate)
                    htmlResult += MainWindow.dict["IDS_NO_FLOWRATE"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_FLOW_END"].ToString();

                // One section per program. Each has a heading with the period, a table for the
                // first shift, and further tables for shifts 2 and 3 depending on noOfShifts.
                for (byte prog = 0; prog < PeltaTecIF.MAX_PROGRAMS; prog++)
                {
                    if (!showAllCyclesList)
                    {
                        if (false == MainWindow.deviceData.IsProgramEnabled(prog))
                            continue;
                    }
                    else
                    {
                        // In the shift view a program is skipped when this sum is zero. The sum
                        // adds, over all MAX_PUMPS pumps, the cycles in row MAX_PROGRAMS of
                        // mPumpCycles and of both shift tables.
                        uint auxSum = 0;
                        for (byte pump = 0; pump < PeltaTecIF.MAX_PUMPS; pump++)
                        {
                            auxSum = auxSum + MainWindow.deviceData.mPumpCycles[PeltaTecIF.MAX_PROGRAMS, pump].mCycles;
                            auxSum = auxSum + MainWindow.deviceData.mPumpCyclesShift2[PeltaTecIF.MAX_PROGRAMS, pump].mCycles;
                            auxSum = auxSum + MainWindow.deviceData.mPumpCyclesShift3[PeltaTecIF.MAX_PROGRAMS, pump].mCycles;

                        }
                        if (auxSum == 0)
                            continue;
                    }

                    htmlResult += MainWindow.dict["IDS_HTML_TOTAL_TC_START"].ToString();
                    NameString = MainWindow.deviceData.mProgName[prog].mProgramName;
                    string programText = MainWindow.dict["IDS_TXT_PROGRAM"].ToString();
                    // An unnamed program prints only its number. A named one adds the raw name in
                    // brackets.
                    if (NameString.Length == 0)
                        htmlResult += String.Format("{0} {1}:", programText, prog + 1);
                    else
                        htmlResult += String.Format("{0} {1} ({2}):", programText, prog + 1, NameString);

                    if (showAllCyclesList)
                    {
                        if (IsLangAmerican())
                            htmlResult += String.Format(" From - {0} To - {1}", MainWindow.deviceData.shifts.startDate.ToString("MM/dd/yyyy"),
                                MainWindow.deviceData.shifts.endDate.ToString("MM/dd/yyyy"));
                        else
                            htmlResult += String.Format(" From - {0} To - {1}", MainWindow.deviceData.shifts.startDate.ToString("dd/MM/yyyy"),
                            MainWindow.deviceData.shifts.endDate.ToString("dd/MM/yyyy"));
                    }
                    htmlResult += MainWindow.dict["IDS_HTML_TOTAL_TC_END"].ToString();

                    // The shift heading text is fixed English. Times are seconds since midnight,
                    // with one second added to the end time: start 50400 and end 57599 print 14:00
                    // and 16:00.
                    if (MainWindow.deviceData.shifts.noOfShifts != 0)
                    {
                        htmlResult += String.Format("<b> SHIFT 1 &nbsp;&nbsp;&nbsp; start time = {0:00}:{1:00} &nbsp;&nbsp;&nbsp; end time = {2:00}:{3:00}</b><br />",
                            MainWindow.deviceData.shifts.start[0] / 3600, (MainWindow.deviceData.shifts.start[0] / 60) % 60,
                            (MainWindow.deviceData.shifts.end[0] + 1) / 3600, ((MainWindow.deviceData.shifts.end[0] + 1) / 60) % 60);
                    }
                    // The first table always shows mPumpCycles for this program; when shifts are
                    // configured it is the shift 1 table.
                    htmlResult += MainWindow.dict["IDS_HTML_PUMPCYCLES_TBL_START"].ToString();
                    for (byte pump = 0; pump < noOfPumpsLocal; pump++)
                    {
                        htmlResult += MainWindow.dict["IDS_HTML_PUMPCYCLES_PUMP"].ToString();
                        htmlResult += String.Format("{0:00} ", (pump + 1));
                        if (showAllCyclesList)
                        {
                            htmlResult += printUsageData(prog, pump, MainWindow.deviceData.mPumpCycles[prog, pump]);
                        }
                        else
                        {
                            htmlResult += printUsageData(prog, pump, MainWindow.deviceData.mPumpCycles[prog, pump]);
                        }
                    }
                    htmlResult += MainWindow.dict["IDS_HTML_PUMPCYCLES_TBL_END"].ToString();

                    // Shift 2 gets its own heading and table whenever any shifts are configured.
                    if (MainWindow.deviceData.shifts.noOfShifts != 0)
                    {
                        htmlResult += String.Format("<b> SHIFT 2 &nbsp;&nbsp;&nbsp; start time = {0:00}:{1:00} &nbsp;&nbsp;&nbsp; end time = {2:00}:{3:00}</b><br />",
                          MainWindow.deviceData.shifts.start[1] / 3600, (MainWindow.deviceData.shifts.start[1] / 60) % 60,
                          (MainWindow.deviceData.shifts.end[1] + 1) / 3600, ((MainWindow.deviceData.shifts.end[1] + 1) / 60) % 60);
                        htmlResult += MainWindow.dict["IDS_HTML_PUMPCYCLES_TBL_START"].ToString();
                        for (byte pump = 0; pump < noOfPumpsLocal; pump++)
                        {
                            htmlResult += MainWindow.dict["IDS_HTML_PUMPCYCLES_PUMP"].ToString();
                            htmlResult += String.Format("{0:00} ", (pump + 1));
                            htmlResult += printUsageData(prog, pump, MainWindow.deviceData.mPumpCyclesShift2[prog, pump]);
                        }
                        htmlResult += MainWindow.dict["IDS_HTML_PUMPCYCLES_TBL_END"].ToString();
                    }

                    // Shift 3 appears only when exactly three shifts are configured.
                    if (MainWindow.deviceData.shifts.noOfShifts == 3)
                    {
                        htmlResult += String.Format("<b> SHIFT 3 &nbsp;&nbsp;&nbsp; start time = {0:00}:{1:00} &nbsp;&nbsp;&nbsp; end time = {2:00}:{3:00}</b><br />",
                            MainWindow.deviceData.shifts.start[2] / 3600, (MainWindow.deviceData.shifts.start[2] / 60) % 60,
                            (MainWindow.deviceData.shifts.end[2] + 1) / 3600, ((MainWindow.deviceData.shifts.end[2] + 1) / 60) % 60);
                        htmlResult += MainWindow.dict["IDS_HTML_PUMPCYCLES_TBL_START"].ToString();
                        for (byte pump = 0; pump < noOfPumpsLocal; pump++)
                        {
                            htmlResult += MainWindow.dict["IDS_HTML_PUMPCYCLES_PUMP"].ToString();
                            htmlResult += String.Format("{0:00} ", (pump + 1));
                            htmlResult += printUsageData(prog, pump, MainWindow.deviceData.mPumpCyclesShift3[prog, pump]);
                        }
                        htmlResult += MainWindow.dict["IDS_HTML_PUMPCYCLES_TBL_END"].ToString();
                    }
                }

                // The comment text is cleaned in the same way as in the settings branch.
                htmlResult += MainWindow.dict["IDS_HTML_COMMENTS"].ToString();

                htmlResult += MainWindow.dict["IDS_HTML_INS_TAG_START"].ToString();
                NameString = "";
                foreach (var c in MainWindow.deviceData.mCommentList)
                {
                    NameString = NameString + c.mComment;
                }
                NameString = NameString.Replace("\\", " ");
                NameString = NameString.Replace("&", "+");
                NameString = NameString.Replace("<", "(");
                NameString = NameString.Replace(">", ")");
                NameString = NameString.Replace(";", ":");
                NameString = NameString.Replace("\r\n", ";  ");
                htmlResult += NameString;
                htmlResult += MainWindow.dict["IDS_HTML_INS_TAG_END"].ToString();
                htmlResult += MainWindow.dict["IDS_HTML_FOOT"].ToString();
            }
            // Unlike the other builders, this one displays its own result instead of returning it.
            SetReportData(htmlResult);
        }

        /// <summary>
        /// Formats the cells for one PumpCycles record. A pump with a flow rate shows the volume
        /// packed into its hours, minutes and seconds fields; otherwise those fields are shown as a
        /// run time. The cycle count, padded to five digits, follows in both cases.
        /// </summary>
        private string printUsageData(int prog, int pump, Bluetooth.PumpCycles info)
        {
            string html_text = "";

            if (0 != MainWindow.deviceData.GetPumpFlowrate(pump))
            {
                ushort hours = info.mHours;
                uint mins = info.mMins;
                uint secs = info.mSecs;
                // hours is shifted into bits 16 and up, mins into bits 8 to 15, and secs stays in
                // the low byte, so 0, 5 and 220 give 1500.
                UInt32 totalML = (UInt32)((hours << 16) + (mins << 8) + secs);
                html_text += MainWindow.dict["IDS_HTML_PUMPCYCLES_DOSE"].ToString();
                if (IsLangAmerican())
                {
                    float Volume = (float)totalML;
                    Volume = Volume / 100; // Dividing to get 2 decimal places

                    if (Volume > 128) // 128ozs = 1 gallon
                    {
                        html_text += String.Format("{0:######.000} gallons", (Volume / 128));
                    }
                    else
                    {
                        html_text += String.Format("{0:######.00} fl oz", Volume);
                    }
                }
                else if (totalML > 1000000)
                {
                    html_text += String.Format("{0},{1:000} litres", (totalML / 1000000), ((totalML / 1000) % 1000));
                }
                else if (totalML > 50000)
                {
                    html_text += String.Format("{0}.{1:000} litres", totalML / 1000, (totalML % 1000));
                }
                else if (totalML > 1000)
                {
                    html_text += String.Format("{0},{1:000} ml", (totalML / 1000), (totalML % 1000));
                }
                else
                {
                    // {0:000} pads small volumes: 42 prints as "042 ml".
                    html_text += String.Format("{0:000} ml", totalML);
                }
            }
            else
            {
                html_text += MainWindow.dict["IDS_HTML_PUMPCYCLES_TIME"].ToString();

                // Run time shows hours:minutes when any hours are recorded, otherwise
                // minutes:seconds, using the stored fields directly.
                if (info.mHours != 0)
                {
                    string hrMinText = MainWindow.dict["IDS_HR_MIN"].ToString();
                    html_text += String.Format("{0:00}:{1:00} {2}", info.mHours, info.mMins, hrMinText);
                }
                else
                {
                    string minSecText = MainWindow.dict["IDS_MIN_SEC"].ToString();
                    html_text += String.Format("{0:00}:{1:00} {2}", info.mMins, info.mSecs, minSecText);
                }
            }
            html_text += MainWindow.dict["IDS_HTML_PUMPCYCLES_CYCLES"].ToString();
            html_text += String.Format("{0:00000}", info.mCycles);
            html_text += MainWindow.dict["IDS_HTML_PUMPCYCLES_END"].ToString();
            return html_text;
        }

        private string printFlowUsage(int prog, int pump, Bluetooth.PumpCycles info)
        {
            string html_text = "";
            ushort hours = info.mHours;
            uint mins = info.mMins;
            uint secs = info.mSecs;
            UInt32 totalML = (UInt32)((hours << 16) + (mins << 8) + secs);
            html_text += MainWindow.dict["IDS_HTML_PUMPCYCLES_DOSE"].ToString();
            if (IsLangAmerican())
            {
                float Volume = (float)totalML;
                Volume = Volume / 100; // Dividing to get 2 decimal places

                if (Volume > 128) // 128ozs = 1 gallon
                {
                    html_text += String.Format("{0:######.000} gallons", (Volume / 128));
                }
                else
                {
                    html_text += String.Format("{0:######.00} fl oz", Volume);
                }
            }
            else if (totalML > 1000000)
            {
                html_text += String.Format("{0},{1:000} litres", (totalML / 1000000), ((totalML / 1000) % 1000));
            }
            else if (totalML > 50000)
            {
                html_text += String.Format("{0}.{1:000} litres", (totalML / 1000), (totalML % 1000));
            }
            else if (totalML > 1000)
            {
                html_text += String.Format("{0},{1:000} ml", (totalML / 1000), (totalML % 1000));
            }
            else
            {
                html_text += String.Format("{0:000} ml", totalML);
            }
            return html_text;
        }

        private string printTimeData(int prog, int pump, Bluetooth.PumpCycles info)
        {
            string html_text = "";
            html_text += MainWindow.dict["IDS_HTML_PUMPCYCLES_TIME"].ToString();

            if (info.mHours != 0)
            {
                string hrMinText = MainWindow.dict["IDS_HR_MIN"].ToString();
                html_text += String.Format("{0:00}:{1:00} {2}", info.mHours, info.mMins, hrMinText);
            }
            else
            {
                string minSecText = MainWindow.dict["IDS_MIN_SEC"].ToString();
                html_text += String.Format("{0:00}:{1:00} {2}", info.mMins, info.mSecs, minSecText);
            }
            return html_text;
        }
        
        
        /// <summary>
        /// Formats a volume for the usage reports. US units read vol as hundredths of a fluid ounce
        /// and switch to gallons above 128 oz. Other languages read vol as ml and pick a tier by
        /// size.
        /// </summary>
        private string printFlowUsage(uint vol)
        {
            string html_text = "";          
            
            if(IsLangAmerican())
            {
                float Volume = (float)vol;
                Volume = Volume / 100; // Dividing to get 2 decimal places

                if (Volume > 128) // 128ozs = 1 gallon
                {
                    // The 0 before the decimal point keeps a leading zero, so 42 hundredths print
                    // as "0.42 fl oz" and 25600 prints as "2.000 gallons".
                    html_text = string.Format("{0:#####0.000} gallons", (Volume / 128));
                }
                else
                {
                    html_text = string.Format("{0:#####0.00} fl oz", Volume);
                }
            }
            else if (vol > 1000000)
            {
                // Above 1,000,000 ml the result is whole litres with a thousands comma: 2,345,678
                // prints "2,345 litres".
                html_text = string.Format("{0},{1:000} litres", (vol / 1000000), ((vol / 1000) % 1000));
            }
            else if (vol > 50000)
            {
                // Above 50,000 ml the result is litres with three decimals: 60,250 prints "60.250
                // litres".
                html_text = string.Format("{0}.{1:000} litres", (vol / 1000), (vol % 1000));
            }
            else if (vol > 1000)
            {
                // Above 1000 ml the result is ml with a thousands comma: 1500 prints "1,500 ml".
                html_text = string.Format("{0},{1:000} ml", (vol / 1000), (vol % 1000));
            }
            else
            {
                // Up to 1000 ml the value is padded to three digits: 42 prints "042 ml".
                html_text = string.Format("{0:000} ml", vol);
            }
            return html_text;
        }

        /// <summary>
        /// Formats a duration in seconds for the usage reports by splitting it into hours, minutes
        /// and seconds.
        /// </summary>
        private string printTimeData(uint totalTime)
        {
            string html_text = "";
            Bluetooth.PumpCycles mInfo = new Bluetooth.PumpCycles();
            // Minutes and seconds are always below 60, so the byte casts keep them. Hours are cast
            // to ushort.
            mInfo.mHours = (ushort)(totalTime / 3600);
            mInfo.mMins = (byte)((totalTime/60) % 60);
            mInfo.mSecs = (byte)(totalTime % 60);

            // With any hours the result is hours:minutes with the HrMin label, so 3725 prints
            // "01:02"; otherwise it is minutes:seconds with MinSec, so 125 prints "02:05".
            if (mInfo.mHours != 0)
            {
                string hrMinText = MainWindow.dict["HrMin"].ToString();
                
                html_text = string.Format("{0:00}:{1:00} {2}", mInfo.mHours, mInfo.mMins, hrMinText);
            }
            else
            {
                string minSecText = MainWindow.dict["MinSec"].ToString();
                html_text = string.Format("{0:00}:{1:00} {2}", mInfo.mMins, mInfo.mSecs, minSecText);
            }
            return html_text;
        }
        private void myReport_LoadCompleted(object sender, NavigationEventArgs e)
        {
            
        }
    }
}
