/*
 * Records the results of an MT ferrule inspection. InsertResults stores one database row per fiber
 * of a port through a stored procedure and pushes the port's pass state to the jig view. The other
 * methods write report files under InspecCommon._report_folder, in a folder named for the day. The
 * text summaries open their files in append mode and, on an I/O error, close the streams without
 * reporting it. The two Excel writers name the workbook from the current timestamp and leave its
 * path in the shared _excelPath field. Both repeat reports read repeatList and take the port count
 * from its first entry.
 */
using WelraRex;
using WelraRex.Controls;
using WelraRex.SubWindows;
using SolvoDor.Data;
using SolvoDor.Insp;
using SolvoDor.Intf;
using MySqlConnector;
using Newtonsoft.Json;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Unicode;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;

#pragma warning disable CS0109

namespace WelraRex
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Returns true only when every fiber row was stored. It returns false when the procedure
        /// reports -1 (after showing a message box) or when anything inside the try throws.
        /// </summary>
        private bool InsertResults(MTFerruleResult mtfr, int _port_order)
        {
            bool _intfpass;
            // Fibers per port on the selected jig. It sets the number of rows written and is also
            // the stride into imgproc.rviewList.
            int finCount = (int)SELJIG.dbl_spc;

            #region Save Wide Image
            // The image is saved before any database work and outside the try, so an exception
            // from ImWrite reaches the caller instead of producing false. Port order 0 gives a
            // name ending in "_1i.jpg".
            if(frmWideChart.BITMAPIMAGE != null)
            {
                string _path = $"{InspecCommon._report_folder}\\image\\{InspecCommon._msr_datetime.ToString("yyyyMMdd")}\\{InspecCommon._product_name}_{InspecCommon._serial_no}_{_port_order+1}i.jpg";
                Cv2.ImWrite(_path, frmWideChart.BITMAPIMAGE.ToMat());
            }
            #endregion

            try
            {
                MySqlCommand mcommand = new MySqlCommand();
                System.Text.StringBuilder msb = new System.Text.StringBuilder();
                // Set only while building the first row. Every later row of the port reuses it for
                // its PF parameter.
                _intfpass = true;

                // These bounds stay 0 unless the main profile list has seven items, in which case
                // they come from item 5. With both at 0, only a fiber height of exactly 0 gets
                // flag 1.
                double min = 0;
                double max = 0;

                for (int x = 0; x < finCount; x++)
                {
                    // One command object is reused, so the parameters are cleared first; otherwise
                    // AddWithValue would add a second set of the same names.
                    mcommand.Parameters.Clear();
                    mcommand.CommandText = "CALL insert_history_sub_intf(@SDT, @DEVICE_ID, @PN, @SLOT, @PORT, @RETRY, @VAL, @PF, @WN);";
                    // The builder is cleared on each row, so profile items 1 to 12 appear only in
                    // the VAL of PORT 1.
                    msb.Clear();

                    if (x == 0)
                    {
                        // Index of this port's first view. For example, 12 fibers and port order 2
                        // give index 24.
                        int _port_pos = (_port_order) * (int)SELJIG.dbl_spc;                       
                        List<IntfItem> mainList = imgproc.rviewList[_port_pos].intfList1.ToList();
                        List<IntfItem> subList;

                        // A seven-item main list maps item numbers 1 to 7 onto the measured
                        // values. Item 5 goes through the fiber-height setter, and its limits
                        // become min and max for the per-fiber check below.
                        if(mainList.Count == 7)
                        {
                            DATA.setInterProfileResult(mainList,1, mtfr.Sx);
                            DATA.setInterProfileResult(mainList,2, mtfr.Sy);
                            DATA.setInterProfileResult(mainList,3, mtfr.Rx);
                            DATA.setInterProfileResult(mainList,4, mtfr.Ry);
                            DATA.setInterProfileFiberHeight(mainList,5, mtfr.H);
                            DATA.setInterProfileResult(mainList,6, mtfr.HA);
                            DATA.setInterProfileResult(mainList,7, mtfr.HB);

                            (min, max) = DATA.getInterProfileMinMax(mainList, 5);
                        }
                        else
                        {
                            // For any other count, each item is set by its one-based position with
                            // a value of 0.
                            for (int i = 0; i < mainList.Count; i++) DATA.setInterProfileResult(mainList, i + 1, 0);
                        }

                        subList = imgproc.rviewList[_port_pos].intfList2.ToList();
                        // The five-item sub list carries items 8 to 12. Only 8 (CD) and 11
                        // (geometry limit) get measured values; 9, 10 and 12 are set to 0.
                        if(subList.Count == 5)
                        {
                            DATA.setInterProfileResult(subList,8, mtfr.CD);
                            DATA.setInterProfileResult(subList,9, 0);
                            DATA.setInterProfileResult(subList,10, 0);
                            DATA.setInterProfileResult(subList,11, mtfr.GeometryLimit);
                            DATA.setInterProfileResult(subList,12, 0);
                        }
                        else
                        {
                            for (int i = 0; i < subList.Count; i++) DATA.setInterProfileResult(subList, i + 1, 0);
                        }

                        // The port passes only if no item in either list has res 0. One failing
                        // item is enough to mark it failed.
                        foreach(var item in mainList)
                        {
                            if(item.res == 0)
                            {
                                _intfpass = false;
                                break;
                            }
                        }

                        foreach (var item in subList)
                        {
                            if (item.res == 0)
                            {
                                _intfpass = false;
                                break;
                            }
                        }

                        // Control updates must run on the UI thread, so the jig view is updated
                        // through Dispatcher.Invoke. Invoke blocks this thread until the update is
                        // done.
                        imgproc.rviewList[_port_pos].ipass = _intfpass ? 1 : 0;
                        this.Dispatcher.Invoke(() =>
                        {
                            jigView.SetMTPortState(_port_order, 0, (_intfpass ? 1 : 0), false, 1);
                        });

                        // Each profile entry is written as "item,value|result/". Item 5 uses the
                        // value already stored in mainList, while the other measured items are
                        // converted by getInterProfileVal. Items 9, 10 and 12 always carry value
                        // 0.
                        msb.Append(string.Format("1,{0}|{1}/", DATA.getInterProfileVal(1, mtfr.Sx, true), mainList[0].res));
                        msb.Append(string.Format("2,{0}|{1}/", DATA.getInterProfileVal(2, mtfr.Sy, true), mainList[1].res));
                        msb.Append(string.Format("3,{0}|{1}/", DATA.getInterProfileVal(3, mtfr.Rx, true), mainList[2].res));
                        msb.Append(string.Format("4,{0}|{1}/", DATA.getInterProfileVal(4, mtfr.Ry, true), mainList[3].res));
                        msb.Append(string.Format("5,{0}|{1}/", mainList[4].val, mainList[4].res));
                        msb.Append(string.Format("6,{0}|{1}/", DATA.getInterProfileVal(6, mtfr.HA, true), mainList[5].res));
                        msb.Append(string.Format("7,{0}|{1}/", DATA.getInterProfileVal(7, mtfr.HB, true), mainList[6].res));
                        msb.Append(string.Format("8,{0}|{1}/", DATA.getInterProfileVal(8, mtfr.CD, true), subList[0].res));
                        msb.Append(string.Format("9,{0}|{1}/", 0, subList[1].res));
                        msb.Append(string.Format("10,{0}|{1}/", 0, subList[2].res));
                        msb.Append(string.Format("11,{0}|{1}/", DATA.getInterProfileVal(11, mtfr.GeometryLimit, true), subList[3].res));
                        msb.Append(string.Format("12,{0}|{1}/", 0, subList[4].res));
                    }

                    // Fibers are stored in reverse. With 12 fibers, x = 0 gives fidx 11, so PORT 1
                    // carries the last fiber's measurements.
                    int fidx = finCount - x - 1;
                    // Code 21 is the fiber height with one decimal and a flag: 1 inside [min, max]
                    // inclusive, 0 outside. For example, min -50, max 50 and height 62.3 give
                    // "21,62.3|0/". Codes 22 to 24 carry no flag.
                    msb.Append(string.Format("21,{0:F1}|{1}/", mtfr.FiberHeights[fidx], (mtfr.FiberHeights[fidx] < min || mtfr.FiberHeights[fidx] > max) ? 0 : 1));
                    msb.Append(string.Format("22,{0:F1}/", mtfr.AdjacentHeights[fidx]));
                    msb.Append(string.Format("23,{0:F1}/", mtfr.CoreDips[fidx]));
                    msb.Append(string.Format("24,{0:F3}/", mtfr.FiberRadii[fidx]));

                    // SDT is the second measurement time, to the second. SLOT and PORT are
                    // one-based, and RETRY comes from this port's entry in the current product.
                    mcommand.Parameters.AddWithValue("SDT", InspecCommon._msr_datetime_2nd.ToString("yyyyMMddHHmmss"));
                    mcommand.Parameters.AddWithValue("DEVICE_ID", Appenv._device_id);
                    mcommand.Parameters.AddWithValue("PN", InspecCommon._product_id);
                    mcommand.Parameters.AddWithValue("SLOT", _port_order + 1);
                    mcommand.Parameters.AddWithValue("PORT", x + 1);
                    mcommand.Parameters.AddWithValue("RETRY", DataList.productList[InspecCommon._product_idx].portList[_port_order].retry);
                    mcommand.Parameters.AddWithValue("VAL", msb.ToString());
                    mcommand.Parameters.AddWithValue("PF", _intfpass ? "P" : "F");
                    mcommand.Parameters.AddWithValue("WN", InspecCommon._lot_no);

                    // The procedure's single result is parsed as an int, and -1 means failure. The
                    // remaining fibers are then skipped, and rows already stored stay in the
                    // database. A result that is not an integer throws and ends in the catch
                    // below.
                    if (int.Parse(DBConnection.ExecuteQueryR1(mcommand)) == -1)
                    {
                        MessageBox.Show("Error at saving." + mcommand.CommandText);
                        return false;
                    }
                }
            }
            catch
            {
                // Any exception gives false without a message.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Counts passes and failures per port across all recorded repeats. It appends the counts
        /// to a text file whose name includes the current time to the second.
        /// </summary>
        private void MakeRepeatSummary()
        {
            DateTime dt = DateTime.Now;
            string _dayFolder = dt.ToString("yyyyMMdd").Substring(0, 8);
            string _foldername = $"{InspecCommon._report_folder}\\{_dayFolder}";
            if (!Directory.Exists(_foldername)) Directory.CreateDirectory(_foldername);

            string _filename = $"repeat{Common.MakeValidFileName(dt.ToString("yyyyMMddHHmmss"))}.txt";
            string _filepath = $"{_foldername}\\{_filename}";

            // The port count comes from the first repeat, so every repeat is expected to hold the
            // same number of results. An empty repeatList throws here, before any file is opened.
            int resultCount = repeatList[0]._result.Length, repeatCount = repeatList.Count;

            var res = new REPEAT_DATA();
            res._result = new int[resultCount];

            for(int i = 0; i < repeatCount; i++)
            {
                for(int j = 0; j < resultCount; j++)
                {
                    // Only code 1 counts as a pass. Every other code is counted as a failure by
                    // the subtraction when the lines are written.
                    if(repeatList[i]._result[j] == 1) res._result[j]++;
                }
            }

            FileStream fs = null;
            StreamWriter sw = null;

            try
            {
                // In append mode, a second call within the same second adds another block to the
                // same file.
                fs = new FileStream(_filepath, FileMode.Append, FileAccess.Write);
                sw = new StreamWriter(fs);

                sw.WriteLine("-------------------------------------------------------------------------------------------");
                sw.WriteLine($"--- REPEAT COUNT: {repeatCount}");
                sw.WriteLine($"--- TOTAL PORT: {resultCount}");
                sw.WriteLine("-------------------------------------------------------------------------------------------");

                // One line per port: number, passes, failures. For example, 5 repeats with port 3
                // passing 4 times give "003,4,1".
                for(int i = 0; i < resultCount; i++) sw.WriteLine($"{i+1:D3},{res._result[i]},{repeatCount - res._result[i]}");

                sw.Close();
                fs.Close();
            }
            catch
            {
                // Write errors are dropped after the streams are closed.
                if (sw != null) sw.Close();
                if (fs != null) fs.Close();
            }
        }

        /// <summary>
        /// Writes the repeat results as a grid with one row per repeat and one column per port,
        /// then saves it as a timestamped workbook and notifies the user.
        /// </summary>
        private void MakeRepeatExcelFile()
        {
            DateTime dt = DateTime.Now;
            string _dayFolder = dt.ToString("yyyyMMdd").Substring(0, 8);
            string _foldername = $"{InspecCommon._report_folder}\\{_dayFolder}";
            string _filename = string.Empty;

            if (!Directory.Exists(_foldername)) Directory.CreateDirectory(_foldername);

            using(var wb = new ClosedXML.Excel.XLWorkbook())
            {
                var ws = wb.Worksheets.Add("Sheet1");
                // Row 1 holds three-digit port numbers starting in column 2, and its width is
                // taken from the first repeat.
                for (int j = 0; j < repeatList[0]._result.Length; j++)
                    ws.Cell(1, (2 + j)).Value = string.Format("{0:D3}", j + 1);

                for (int i = 0; i < repeatList.Count; i++)
                {
                    // Repeat i goes to row i + 2, with its measurement time in column 1.
                    ws.Cell(i + 2, 1).Value = repeatList[i]._msr_time;
                    for (int j = 0; j < repeatList[i]._result.Length; j++)
                    {
                        // Code 1 is a green P. Codes 2, 3 and 4 are all F, told apart by orange,
                        // red and dark red font.
                        switch (repeatList[i]._result[j])
                        {
                            case 1: ws.Cell(i + 2, 2 + j).Value = "P";
                                ws.Cell(i + 2, 2 + j).Style.Font.SetFontColor(ClosedXML.Excel.XLColor.Green);
                                break;
                            case 2: ws.Cell(i + 2, 2 + j).Value = "F";
                                ws.Cell(i + 2, 2 + j).Style.Font.SetFontColor(ClosedXML.Excel.XLColor.Orange);
                                break;
                            case 3: ws.Cell(i + 2, 2 + j).Value = "F";
                                ws.Cell(i + 2, 2 + j).Style.Font.SetFontColor(ClosedXML.Excel.XLColor.Red);
                                break;
                            case 4: ws.Cell(i + 2, 2 + j).Value = "F";
                                ws.Cell(i + 2, 2 + j).Style.Font.SetFontColor(ClosedXML.Excel.XLColor.DarkRed);
                                break;
                            // Any other code leaves the cell empty.
                            default:
                                continue;
                        }
                    }
                }

                _filename = string.Format("repeat{0}.xlsx", Common.MakeValidFileName(dt.ToString("yyyyMMddHHmmss")));
                // Overwrites the shared _excelPath, so it always holds the last workbook written
                // by either Excel method.
                _excelPath = $"{_foldername}\\{_filename}";

                wb.SaveAs(_excelPath);
            }

            // Shown after the using block has disposed the workbook, so a failed save throws
            // before this message.
            MessageBox.Show("Inspection result file created.");
        }

        /// <summary>
        /// Fills a copy of the report_1.xlsx template with header data and per-MT zone results,
        /// then saves it as a timestamped workbook. If the template is missing, it only shows an
        /// error box.
        /// </summary>
        private void MakeExcelFile()
        {
            string _template = $"{Appenv.HomeDir}\\sheet\\report_1.xlsx";
            if (File.Exists(_template))
            {
                DateTime dt = DateTime.Now;
                string _folder = $"{InspecCommon._report_folder}\\{dt.ToString("yyyyMMdd").Substring(0, 8)}";
                // Creates the day's image folder, using the same layout InsertResults writes its
                // wide images into.
                string _image = $"{InspecCommon._report_folder}\\image\\{dt.ToString("yyyyMMdd").Substring(0, 8)}";
                string _cellValue = string.Empty;

                if (!Directory.Exists(_folder)) Directory.CreateDirectory(_folder);
                if (!Directory.Exists(_image)) Directory.CreateDirectory(_image);

                using (var wb = new ClosedXML.Excel.XLWorkbook(_template))
                {
                    ClosedXML.Excel.IXLWorksheet ws = wb.Worksheet(1);

                    // Header cells in rows 6 and 7: time, company, lens, jig, fiber type and
                    // profile name.
                    ws.Cell(6, 3).Value = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    ws.Cell(6, 6).Value = Appenv._company_name;

                    ws.Cell(7, 3).Value = InspecCommon._lens_type_name;
                    ws.Cell(7, 6).Value = SELJIG.name;
                    ws.Cell(7, 9).Value = InspecCommon._fiber_type_name;
                    ws.Cell(7, 12).Value = DataList.profileList[InspecCommon._profile_idx].name;

                    // Both branches write the same cells with the same values.
                    if (InspecCommon._frameCount == 1)
                    {
                        ws.Cell(6, 9).Value = InspecCommon._jig_name;
                        ws.Cell(6, 12).Value = InspecCommon._serial_no;

                        #region Summary
                        // The summary cell is set only for PASSES 1 or -1. Any other value is
                        // handled after the branches.
                        if (PASSES == 1)
                        {
                            ws.Cell(9, 12).Value = "PASS";
                            ws.Cell(9, 12).Style.Font.SetFontColor(ClosedXML.Excel.XLColor.Green);
                        }
                        else if (PASSES == -1)
                        {
                            ws.Cell(9, 12).Value = "FAIL";
                            ws.Cell(9, 12).Style.Font.SetFontColor(ClosedXML.Excel.XLColor.Red);
                        }
                        #endregion
                        #region Summary Detail
                        // The port label goes to column 2 of row 13 only, beside the first MT row.
                        ws.Cell(13, 2).Value = $"{SELJIG.portList[stageCon.PORT_ORDER].port}";
                        // MT entry i goes to row 13 + i. Zone ii writes defects to column 3 + 2·ii
                        // and scratches to column 4 + 2·ii, so zone 1 uses columns 5 and 6.
                        for (int iMTIdx = 0; iMTIdx < imgproc.MULTILIST.Count; iMTIdx++)
                        {
                            System.Text.StringBuilder msb = new System.Text.StringBuilder();
                            for (int ii = 0; ii < imgproc.MULTILIST[iMTIdx].zoneList.Count; ii++)
                            {
                                _cellValue = (imgproc.MULTILIST[iMTIdx].zoneList[ii].passesDefects) ? "PASS" : "FAIL";
                                ws.Cell(13 + iMTIdx, 3 + (ii*2)).Value = _cellValue;
                                if (_cellValue.Equals("FAIL")) ws.Cell(13 + iMTIdx, 3 + (ii * 2)).Style.Font.SetFontColor(ClosedXML.Excel.XLColor.Red);

                                _cellValue = (imgproc.MULTILIST[iMTIdx].zoneList[ii].passesScratches) ? "PASS" : "FAIL";
                                ws.Cell(13 + iMTIdx, 4 + (ii*2)).Value = _cellValue;
                                if (_cellValue.Equals("FAIL")) ws.Cell(13 + iMTIdx, 4 + (ii * 2)).Style.Font.SetFontColor(ClosedXML.Excel.XLColor.Red);

                                // Non-empty zone messages are gathered one per line and labelled
                                // with the profile's zone name at the same index, which expects
                                // the profile zones to line up with the inspection zones.
                                if (imgproc.MULTILIST[iMTIdx].inspectList[ii].message.Length > 0)
                                {
                                    msb.AppendLine(string.Format("{0}: {1}", DataList.profileList[InspecCommon._profile_idx].zoneList[ii].name, imgproc.MULTILIST[iMTIdx].inspectList[ii].message));
                                }
                            }
                            // Column 11 reflects the overall PASSES and not this MT's zones. Any
                            // value other than 1, including 0, writes FAIL.
                            _cellValue = (PASSES == 1) ? "PASS" : "FAIL";
                            ws.Cell(13 + iMTIdx, 11).Value = _cellValue;
                            if (_cellValue.Equals("FAIL")) ws.Cell(13 + iMTIdx, 11).Style.Font.SetFontColor(ClosedXML.Excel.XLColor.Red);

                            ws.Cell(13 + iMTIdx, 12).Value = msb.ToString();
                        }
                        #endregion
                    }
                    else
                    {
                        ws.Cell(6, 9).Value = InspecCommon._jig_name;
                        ws.Cell(6, 12).Value = InspecCommon._serial_no;
                        #region Summary
                        if (PASSES == 1)
                        {
                            ws.Cell(9, 12).Value = "PASS";
                            ws.Cell(9, 12).Style.Font.SetFontColor(ClosedXML.Excel.XLColor.Green);
                        }
                        else if (PASSES == -1)
                        {
                            ws.Cell(9, 12).Value = "FAIL";
                            ws.Cell(9, 12).Style.Font.SetFontColor(ClosedXML.Excel.XLColor.Red);
                        }
                        #endregion
                        #region Summary Detail
                        // Same layout as the single-frame branch: port label at row 13, then zones
                        // paired in columns from 3.
                        ws.Cell(13, 2).Value = $"{SELJIG.portList[stageCon.PORT_ORDER].port}";
                        for (int iMTIdx = 0; iMTIdx < imgproc.MULTILIST.Count; iMTIdx++)
                        {
                            System.Text.StringBuilder msb = new System.Text.StringBuilder();
                            for (int ii = 0; ii < imgproc.MULTILIST[iMTIdx].zoneList.Count; ii++)
                            {
                                _cellValue = (imgproc.MULTILIST[iMTIdx].zoneList[ii].passesDefects) ? "PASS" : "FAIL";
                                ws.Cell(13 + iMTIdx, 3 + (ii * 2)).Value = _cellValue;
                                if (_cellValue.Equals("FAIL")) ws.Cell(13 + iMTIdx, 3 + (ii * 2)).Style.Font.SetFontColor(ClosedXML.Excel.XLColor.Red);

                                _cellValue = (imgproc.MULTILIST[iMTIdx].zoneList[ii].passesScratches) ? "PASS" : "FAIL";
                                ws.Cell(13 + iMTIdx, 4 + (ii * 2)).Value = _cellValue;
                                if (_cellValue.Equals("FAIL")) ws.Cell(13 + iMTIdx, 4 + (ii * 2)).Style.Font.SetFontColor(ClosedXML.Excel.XLColor.Red);

                                if (imgproc.MULTILIST[iMTIdx].inspectList[ii].message.Length > 0)
                                {
                                    msb.AppendLine(string.Format("{0}: {1}", DataList.profileList[InspecCommon._profile_idx].zoneList[ii].name, imgproc.MULTILIST[iMTIdx].inspectList[ii].message));
                                }
                            }
                            _cellValue = (PASSES == 1) ? "PASS" : "FAIL";
                            ws.Cell(13 + iMTIdx, 11).Value = _cellValue;
                            if (_cellValue.Equals("FAIL")) ws.Cell(13 + iMTIdx, 11).Style.Font.SetFontColor(ClosedXML.Excel.XLColor.Red);
                            ws.Cell(13 + iMTIdx, 12).Value = msb.ToString();
                        }
                    }

                    #endregion
                    // Clears the template's summary cell when the result is neither pass nor fail.
                    if (PASSES != 1 && PASSES != -1) ws.Cell(9, 12).Value = string.Empty;

                    string _filename = $"{Common.MakeValidFileName(dt.ToString("yyyyMMddHHmmss"))}.xlsx";
                    // The workbook path is kept in _excelPath, replacing any earlier one.
                    _excelPath = $"{_folder}\\{_filename}";

                    wb.SaveAs(_excelPath);
                }

                MessageBox.Show("Inspection result file created.");
            }
            else
            {
                // Nothing is created when the template is absent.
                MessageBox.Show($"Results template not found.", "RESULTS TEMPLATE", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Appends one block of sphere-fit results for a port to the day's interferometer log.
        /// </summary>
        private void MakeInterferometerSummary(SphereFitResult sfr, string _port)
        {
            DateTime dt = DateTime.Now;
            string _dayFolder = dt.ToString("yyyyMMdd").Substring(0, 8);
            string _foldername = $"{InspecCommon._report_folder}\\{_dayFolder}";

            if (!Directory.Exists(_foldername)) Directory.CreateDirectory(_foldername);

            // One file per day, so each call during that day adds a block to it.
            string _filename = $"interferometer_{_dayFolder}.txt";
            string _filepath = $"{_foldername}\\{_filename}";
            FileStream fs = null;
            StreamWriter sw = null;

            try
            {
                fs = new FileStream(_filepath, FileMode.Append, FileAccess.Write);
                sw = new StreamWriter(fs);

                sw.WriteLine("-------------------------------------------------------");
                sw.WriteLine($"--- Measure Date: {dt.ToString("yyyy-MM-dd HH:mm:ss")}");
                sw.WriteLine($"--- Port: {_port}");
                sw.WriteLine("-------------------------------------------------------");
                // A null fit still writes the header, followed by "N/A".
                if (sfr != null)
                {
                    sw.WriteLine($"ROC: {sfr.Result.ferrule_roc:F2}");
                    sw.WriteLine($"Apex Offset: {sfr.Result.apex_off:F2}");
                    // The fiber height is scaled by 1000 before printing; for example, 0.045 is
                    // printed as 45.00.
                    sw.WriteLine($"Fiber Height: {(sfr.Result.fiber_ht * 1000):F2}");
                    // Angle and key error are written only when _apc_type is set.
                    if (_apc_type)
                    {
                        sw.WriteLine($"Angle: {sfr.Result.angle_err:F2}");
                        sw.WriteLine($"Key Error: {sfr.Result.key_err:F2}");
                    }
                }
                else
                {
                    sw.WriteLine("N/A");
                }

                sw.Close();
                fs.Close();
            }
            catch
            {
                // Errors are dropped after the streams are closed, so a failed write leaves at
                // most a partial block.
                if (sw != null) sw.Close();
                if (fs != null) fs.Close();
            }
        }
    }
}
