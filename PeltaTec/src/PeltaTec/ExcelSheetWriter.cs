/*
 * Builds a macro-enabled Excel report from a bundled template, filling its "BLogicData" sheet with
 * the device settings and run data held in MainWindow.deviceData. The constructor does all of the
 * work. It copies the template's parts into a new file and rebuilds the sheet as an empty 600-row
 * grid of cells A to X. It then writes header values to column A and settings to column B.
 * Depending on reportType, it writes either per-program pulse and timing blocks or pump cycle
 * blocks from column C onwards. The SetCell overloads locate an existing cell through GetCell and
 * GetRow and set its value and type, so every target cell must already exist in the grid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Obvaza.Bluetooth;
using Bluetooth = Obvaza.Bluetooth;

namespace PeltaTec
{
    internal class ExcelSheetWriter
    {
        /// <summary>
        /// Output document, created and closed inside the constructor; it cannot be used
        /// afterwards.
        /// </summary>
        SpreadsheetDocument resultDoc;
        /// <summary>
        /// The BLogicData sheet of resultDoc. Every SetCell overload writes through this field, so
        /// it must be set before the first SetCell call.
        /// </summary>
        WorksheetPart worksheetPart;

        public ExcelSheetWriter(string filename, int reportType, string worksNumber, int source)
        {
            // The version and serial number are read from LastAckMsg below, so a default Ack is
            // put in place when no acknowledgement has been stored.
            if (Message.LastAckMsg == null)
                Message.LastAckMsg = new Ack();

            // The template is opened read-only and disposed when the using block ends. The result
            // document is built inside the block because its parts come from the template.
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open("Resources/PeltatecUK.xlsm", false))
            {
                resultDoc = SpreadsheetDocument.Create(filename, SpreadsheetDocumentType.MacroEnabledWorkbook);
                foreach (IdPartPair idPart in doc.Parts)
                {
                    // Each template part keeps its relationship id, so the workbook's references
                    // to its sheets still resolve in the new file.
                    resultDoc.AddPart(idPart.OpenXmlPart, idPart.RelationshipId);
                }
                // Each version field is used as a character code, so codes for '1', '0' and '3'
                // give "1.03".
                string verString = ((char)Message.LastAckMsg.mVerMaj).ToString() + "." + ((char)Message.LastAckMsg.mVerMinA).ToString() + ((char)Message.LastAckMsg.mVerMinB).ToString();
                worksheetPart = GetWorksheetPartByName(resultDoc, "BLogicData");

                SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
                // Clearing the sheet data leaves zero children, so the check below always rebuilds
                // the grid.
                sheetData.RemoveAllChildren();

                if (sheetData.ChildElements.Count != 600)
                {
                    // Creates rows 1 to 600 with cells A to X in order. GetCell only finds cells
                    // that exist, so any write outside this grid throws.
                    for (uint i = 1; i <= 600; i++)
                    {
                        for (uint j = 1; j <= 24; j++)
                        {
                            InsertCell(i, j, worksheetPart.Worksheet);
                        }
                    }
                }
                worksheetPart.Worksheet.Save();
                // US language writes the date month first, and every other language writes the day
                // first.
                if (MainWindow.deviceData.mGlobal1.mLang == (byte)MainWindow.Language.eNG_US)
                {
                    SetCell("A", 1, DateTime.Now.ToString("MM/dd/yyyy"));
                    SetCell("A", 2, DateTime.Now.ToString("HH:mm:ss"));
                }
                else
                {
                    SetCell("A", 1, DateTime.Now.ToString("dd/MM/yyyy"));
                    SetCell("A", 2, DateTime.Now.ToString("HH:mm:ss"));
                }
                SetCell("A", 4, worksNumber);
                SetCell("A", 5, MainWindow.deviceData.mCustomerName.mCustomerName);
                SetCell("A", 6, MainWindow.deviceData.mCustomerName2.mCustomerName);
                SetCell("A", 7, verString);
                SetCell("A", 8, source);
                SetCell("A", 9, 0);
                SetCell("A", 10, Message.LastAckMsg.mSerialNum);
                // The pump count is written twice, once prefixed with "L" (4 pumps gives "L4") and
                // once as a number.
                SetCell("B", 1, "L" + MainWindow.deviceData.noOfPumps);
                SetCell("B", 2, MainWindow.deviceData.noOfPumps);
                for (int i = 0; i < PeltaTecIF.MAX_PUMPS; i++)
                {
                    SetCell("B", (uint)(3 + i), (int)MainWindow.deviceData.mGlobal2.mPumpSpeed[i]);
                }
                for (int i = 0; i < PeltaTecIF.MAX_PUMPS; i++)
                {
                    // Each pump's calibration takes four rows starting at row 14: pump 0 uses rows
                    // 14 to 17 and pump 1 uses rows 18 to 21.
                    int col = 14 + (i * 4);
                    SetCell("B", (uint)col, (int)MainWindow.deviceData.mPumpCalibration.mPump[i].mPumpCalVol);
                    SetCell("B", (uint)(col + 1), (int)MainWindow.deviceData.mPumpCalibration.mPump[i].mLastCalDay);
                    SetCell("B", (uint)(col + 2), (int)MainWindow.deviceData.mPumpCalibration.mPump[i].mLastCalMonth);
                    SetCell("B", (uint)(col + 3), (int)MainWindow.deviceData.mPumpCalibration.mPump[i].mLastCalYear);
                }
                SetCell("B", 54, (int)MainWindow.deviceData.mGlobal1.mSignalTime);
                // The time is split into whole sixties and remainder, so 135 gives 2 and 15. The
                // reset delay and accept time below are split the same way.
                SetCell("B", 55, MainWindow.deviceData.mGlobal2.mFvTime[0] / 60);
                SetCell("B", 56, MainWindow.deviceData.mGlobal2.mFvTime[0] % 60);
                SetCell("B", 57, 0);
                SetCell("B", 58, 0);
                SetCell("B", 59, 0);
                SetCell("B", 60, MainWindow.deviceData.mGlobal1.mResetDelay / 60);
                SetCell("B", 61, MainWindow.deviceData.mGlobal1.mResetDelay % 60);
                SetCell("B", 62, (int)MainWindow.deviceData.mGlobal1.mResetDelayOn);
                SetCell("B", 63, (int)MainWindow.deviceData.mAutoFS.mAutofs_mode);
                SetCell("B", 64, MainWindow.deviceData.mAutoFS.mAutofs_accept_time / 60);
                SetCell("B", 65, MainWindow.deviceData.mAutoFS.mAutofs_accept_time % 60);
                // Writes a label from the localized dictionary rather than the raw mode number: 0
                // picks one label and any other value picks the other.
                SetCell("B", 66, (MainWindow.deviceData.mGlobal1.mFlushMode == 0) ? MainWindow.dict["DuringAndAfter"].ToString() : MainWindow.dict["AfterOnly"].ToString());
                SetCell("B", 67, (MainWindow.deviceData.mGlobal1.mSafetyStopMode == 0) ? MainWindow.dict["FlowSwitch"].ToString() : MainWindow.dict["PressureSwitch"].ToString());
                for (int i = 0; i < PeltaTecIF.MAX_PROGRAMS; i++)
                {
                    SetCell("B", (uint)(80 + i), MainWindow.deviceData.mProgName[i].mProgramName);
                }
                for (int i = 0; i < PeltaTecIF.MAX_PUMPS; i++)
                {
                    SetCell("B", (uint)(100 + i), (int)MainWindow.deviceData.mGlobal2.mFVpump[i]);
                }
                if (reportType == (int)Bluetooth.ReportType.PulseCounts)
                {
                    // Each block of six rows holds one trigger and one pump, and each program has
                    // its own column. The block for trigger i and pump j starts at row 1 + 6 × (i
                    // × MAX_PUMPS + j).
                    char col = 'D';
                    int row = 1;
                    for (int i = 0; i < PeltaTecIF.MAX_TRIGGERS; ++i)
                    {
                        ProgramData[,] programData = MainWindow.deviceData.mProgramData;
                        for (int j = 0; j < PeltaTecIF.MAX_PUMPS; j++)
                        {
                            float flowRate = MainWindow.deviceData.mPumpCalibration.mPump[j].mPumpCalVol;
                            if (MainWindow.deviceData.mGlobal1.mLang == (byte)MainWindow.Language.eNG_US)
                            {
                                // In US mode the calibration volume is held in hundredths.
                                flowRate /= 100;
                            }
                            for (int program = 0; program < PeltaTecIF.MAX_PROGRAMS; ++program)
                            {
                                // Character code 68 is 'D', so program 0 goes to column D and
                                // program 1 to column E. The letter must stay within the prepared
                                // columns, which end at X.
                                col = (char)(68 + program);
                                string tempCol = "";
                                tempCol += col.ToString();
                                // Dosage is the flow rate times the run time in minutes.
                                float dosage = (flowRate * (programData[program, i].mPump[j].mRunMinutes + (programData[program, i].mPump[j].mRunSeconds / 60f)));
                                // The pulse count is the same for every pump of a program and
                                // trigger, yet it is repeated at the top of each pump's block.
                                SetCell(tempCol, (uint)row, (int)programData[program, i].mPulseCount);
                                SetCell(tempCol, (uint)(row + 1), (int)programData[program, i].mPump[j].mRunMinutes);
                                SetCell(tempCol, (uint)(row + 2), (int)programData[program, i].mPump[j].mRunSeconds);
                                SetCell(tempCol, (uint)(row + 3), (int)programData[program, i].mPump[j].mDelayMinutes);
                                SetCell(tempCol, (uint)(row + 4), (int)programData[program, i].mPump[j].mDelaySeconds);
                                SetCell(tempCol, (uint)(row + 5), (int)dosage);
                            }
                            row += 6;
                        }
                    }
                }
                else
                {
                    char col;
                    int row = 1;
                    // Each pump takes ten rows of column C.
                    for (int j = 0; j < PeltaTecIF.MAX_PUMPS; j++)
                    {
                        // Column C holds entry 0 of mPumpCycles together with each pump's
                        // calibration. Rows 3 and 4 of each block are blanked.
                        SetCell("C", (uint)row, (int)MainWindow.deviceData.mPumpCycles[0, j].mHours);
                        SetCell("C", (uint)(row + 1), (int)MainWindow.deviceData.mPumpCycles[0, j].mMins);
                        SetCell("C", (uint)(row + 2), (int)MainWindow.deviceData.mPumpCycles[0, j].mSecs);
                        SetCell("C", (uint)(row + 3), "");
                        SetCell("C", (uint)(row + 4), "");
                        SetCell("C", (uint)(row + 5), (int)MainWindow.deviceData.mPumpCycles[0, j].mCycles);
                        SetCell("C", (uint)(row + 6), (int)MainWindow.deviceData.mPumpCalibration.mPump[j].mPumpCalVol);
                        SetCell("C", (uint)(row + 7), (int)MainWindow.deviceData.mPumpCalibration.mPump[j].mLastCalDay);
                        SetCell("C", (uint)(row + 8), (int)MainWindow.deviceData.mPumpCalibration.mPump[j].mLastCalMonth);
                        SetCell("C", (uint)(row + 9), (int)MainWindow.deviceData.mPumpCalibration.mPump[j].mLastCalYear);
                        row += 10;
                    }
                    // Columns D to X (i = 1 to 21) each hold six rows per pump. This differs from
                    // the ten rows per pump used in column C, so rows in the two areas do not line
                    // up.
                    for (int i = 1; i <= 21; i++)
                    {
                        ProgramData[,] programData = MainWindow.deviceData.mProgramData;
                        string tempCol = "";
                        col = (char)(68 + i - 1);
                        tempCol += col.ToString();
                        row = 1;
                        for (int j = 0; j < PeltaTecIF.MAX_PUMPS; j++)
                        {
                            // The index i % 21 maps 1 to 20 unchanged and maps i = 21 to entry 0,
                            // so column X reads the same entry as column C.
                            SetCell(tempCol, (uint)row, (int)MainWindow.deviceData.mPumpCycles[i % 21, j].mHours);
                            SetCell(tempCol, (uint)(row + 1), (int)MainWindow.deviceData.mPumpCycles[i % 21, j].mMins);
                            SetCell(tempCol, (uint)(row + 2), (int)MainWindow.deviceData.mPumpCycles[i % 21, j].mSecs);
                            SetCell(tempCol, (uint)(row + 3), (int)MainWindow.deviceData.mPumpCycles[i % 21, j].mCycles);
                            float dosage = (float)MainWindow.deviceData.mPumpCycles[i % 21, j].mDosage;
                            if (MainWindow.deviceData.mGlobal1.mLang == (byte)MainWindow.Language.eNG_US)
                            {
                                dosage /= 100;
                            }
                            // The float overload keeps the fraction, so a stored 1234 in US mode
                            // is written as 12.34.
                            SetCell(tempCol, (uint)(row + 4), dosage);
                            SetCell(tempCol, (uint)(row + 5), "");
                            row += 6;
                        }
                    }
                }
                // The worksheet is saved before the package so that the cell changes reach the
                // file before it is closed.
                worksheetPart.Worksheet.Save();
                resultDoc.Save();
                resultDoc.Close();
            }
        }

        /// <summary>
        /// The uint value is cast to int before writing, so values above int.MaxValue become
        /// negative.
        /// </summary>
        private void SetCell(string columnName, uint rowIndex, uint value)
        {
            Cell cell = GetCell(worksheetPart.Worksheet, columnName, rowIndex);
            cell.CellValue = new CellValue((int)value);
            cell.DataType = new EnumValue<CellValues>(CellValues.Number);
        }

        private void SetCell(string columnName, uint rowIndex, int value)
        {
            Cell cell = GetCell(worksheetPart.Worksheet, columnName, rowIndex);
            cell.CellValue = new CellValue(value);
            cell.DataType = new EnumValue<CellValues>(CellValues.Number);
        }

        private void SetCell(string columnName, uint rowIndex, float value)
        {
            Cell cell = GetCell(worksheetPart.Worksheet, columnName, rowIndex);
            // The value is widened to double, which can show float rounding such as 0.1 becoming
            // 0.100000001490116.
            cell.CellValue = new CellValue((double)value);
            cell.DataType = new EnumValue<CellValues>(CellValues.Number);
        }

        private void SetCell(string columnName, uint rowIndex, string value)
        {
            Cell cell = GetCell(worksheetPart.Worksheet, columnName, rowIndex);
            cell.CellValue = new CellValue(value);
            cell.DataType = new EnumValue<CellValues>(CellValues.String);
        }

        private void SetCell(string columnName, uint rowIndex, DateTime value)
        {
            Cell cell = GetCell(worksheetPart.Worksheet, columnName, rowIndex);
            // Dates are stored as their OLE Automation serial number, written with invariant
            // culture so the decimal separator is always a dot. The style index 14 refers to the
            // workbook's cell formats.
            cell.CellValue = new CellValue(value.ToOADate().ToString(CultureInfo.InvariantCulture));
            cell.DataType = new EnumValue<CellValues>(CellValues.Date);
            cell.StyleIndex = Convert.ToUInt32(14);
        }

        /// <summary>
        /// Matches the sheet's display name, not its part id, and returns null when no sheet has
        /// that name. The constructor dereferences the result directly, so the template must
        /// contain BLogicData.
        /// </summary>
        public WorksheetPart GetWorksheetPartByName(SpreadsheetDocument document, string sheetName)
        {
            IEnumerable<Sheet> sheets =
                document.WorkbookPart.Workbook.GetFirstChild<Sheets>().
                Elements<Sheet>().Where(s => s.Name == sheetName);
            if (sheets.Count() == 0)
            {
                return null;
            }
            string relationshipId = sheets.First().Id.Value;
            WorksheetPart worksheetPart = (WorksheetPart)document.WorkbookPart.GetPartById(relationshipId);
            return worksheetPart;
        }

        private static Cell GetCell(Worksheet worksheet, string columnName, uint rowIndex)
        {
            Row row = GetRow(worksheet, rowIndex);

            int index = GetColumnIndex(columnName);
            // The comparison ignores case, so "d5" matches "D5". First throws when the row has no
            // such cell.
            return row.Elements<Cell>().Where(c => string.Compare(c.CellReference.Value, columnName +
                    rowIndex.ToString(), true) == 0).First();
        }

        private static Row GetRow(Worksheet worksheet, uint rowIndex)
        {
            Row row;
            SheetData sheetData = worksheet.GetFirstChild<SheetData>();
            // First throws when the row is missing, and the catch treats that as the signal to
            // create it.
            try
            {

                row = worksheet.GetFirstChild<SheetData>().Elements<Row>().
                    Where(r => r.RowIndex == rowIndex).First();
            }
            catch
            {
                // The new row is cloned from row rowIndex - 1, so that row must exist; otherwise
                // First throws out of the catch.
                row = worksheet.GetFirstChild<SheetData>().Elements<Row>().
                    Where(r => r.RowIndex == rowIndex - 1).First();
                Row newRow = (Row)row.Clone();

                newRow.RowIndex = rowIndex;
                byte[] asciiBytes = new byte[1];
                asciiBytes[0] = 65;
                // The cloned cells are renamed A, B, C and so on in their order in the row, which
                // matches their columns only while the row has no gaps.
                foreach (var cell in newRow)
                {
                    Cell newcell = (Cell)cell;
                    string column = Encoding.ASCII.GetString(asciiBytes);
                    newcell.CellReference = column + rowIndex.ToString();
                    asciiBytes[0]++;
                }
                sheetData.InsertAfter(newRow, row);
            }
            return row;
        }

        private static int GetColumnIndex(string cellReference)
        {
            if (string.IsNullOrEmpty(cellReference))
            {
                return 0;
            }
            // Digits are stripped, so "c12" becomes "C" before conversion.
            string columnReference = System.Text.RegularExpressions.Regex.Replace(cellReference.ToUpper(), @"[\d]", string.Empty);

            int columnNumber = -1;
            int mulitplier = 1;

            // Reads the letters as base 26 from the right. For "AB", B gives -1 + 2 = 1, then A
            // adds 26 for 27, and the final +1 returns 28.
            foreach (char c in columnReference.ToCharArray().Reverse())
            {
                columnNumber += mulitplier * ((int)c - 64);

                mulitplier = mulitplier * 26;
            }

            return columnNumber + 1;
        }

        private Cell InsertCell(uint rowIndex, uint columnIndex, Worksheet worksheet)
        {
            Row row = null;
            SheetData sheetData = worksheet.GetFirstChild<SheetData>();
            // Missing rows are appended at the end, so rows must be requested in increasing order
            // to keep the sheet ordered. The constructor's loop does this.
            row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex == rowIndex);
            if (row == null)
            {
                row = new Row { RowIndex = rowIndex };
                sheetData.Append(row);
            }
            // Builds a single-letter column name, so this is only correct for column indexes 1 to
            // 26. For example, index 24 gives 'X'.
            byte[] asciiBytes = new byte[1] { (byte)('A' + columnIndex - 1) };
            string column = Encoding.ASCII.GetString(asciiBytes);
            string cellReference = column + rowIndex.ToString();


            Cell cell = row.Elements<Cell>().FirstOrDefault(c => c.CellReference.Value == cellReference);
            if (cell == null)
            {
                cell = new Cell { CellReference = cellReference };
                // While the constructor fills columns 1 to 24 in order, a row holds j - 1 cells
                // before column j is added, so the new cell is always appended.
                if (row.ChildElements.Count < columnIndex)
                {
                    row.AppendChild(cell);

                }
                else
                {
                    row.InsertAt(cell, (int)columnIndex);
                }
            }
            return cell;
        }
    }
}
