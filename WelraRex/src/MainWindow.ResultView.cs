/*
 * Maintains the inspection result view of the main window and writes finished measurements to the
 * database. rviewListReset builds one placeholder InspectItem per jig port in imgproc.rviewList;
 * for the multi-fibre jig (_jig_mode 1), mviewListReset and mviewListResetPort copy one group of
 * spc items into imgproc.mviewList, and lv_inspect is rebound to whichever list is shown.
 * Ready2Measure inserts the history header row and creates the dated image folder, and the two
 * InsertResults overloads then add per-fibre 2D rows and per-port interferometer rows under the
 * same timestamps. ShowGridLines and ShowFocusGuide share the gridLine list of overlay lines drawn
 * on iGrid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using SolvoDor.Data;
using SolvoDor.Insp;
using WelraRex.Controls;
using WelraRex.SubWindows;
using MaterialDesignThemes.Wpf;
using MySqlConnector;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using static WelraRex.DATA;
using static SolvoDor.Insp.ImageProcess;
using static SolvoDor.Insp.InspecCommon;
using static System.Formats.Asn1.AsnWriter;
using static System.Runtime.CompilerServices.RuntimeHelpers;
using Application = System.Windows.Application;
using Color = OpenCvSharp.Scalar;
using DB = WelraRex.DBConnection;
using Grid = System.Windows.Controls.Grid;
using Point = SolvoDor.Intf.Point3D;
using Rect = OpenCvSharp.Rect;
using Size = System.Windows.Size;

namespace WelraRex
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Adds or removes a dashed red overlay of five vertical and five horizontal lines on
        /// iGrid, depending on _grid_line. Lines are only built when gridLine is empty, so calling
        /// this again with _grid_line true does nothing; mGrid_SizeChanged switches the flag off
        /// and on to force a rebuild at the new size. Because gridLine is shared with
        /// ShowFocusGuide, an existing focus guide also blocks the grid from being built.
        /// </summary>
        private void ShowGridLines()
        {
            if (_grid_line)
            {
                if (gridLine.Count == 0)
                {
                    // Vertical lines sit at the image centre and at one and two steps of Width /
                    // 5.9 on either side, e.g. Width 1180 gives centre 590, step 200, and lines at
                    // x = 190, 390, 590, 790 and 990.
                    var width = mCaptureImage1.Width / 2;
                    var size = mCaptureImage1.Width / 5.9;

                    for (int i = 0; i < 5; i++)
                    {
                        Line l = new Line();
                        l.StrokeDashArray = new DoubleCollection([4, 4]);
                        l.StrokeDashOffset = 2;
                        l.StrokeDashCap = PenLineCap.Round;
                        l.StrokeThickness = 1;
                        l.Stroke = new SolidColorBrush(Colors.Red);
                        // Case 0 is the centre line, cases 1 and 2 step left, cases 3 and 4 step
                        // right; every line spans the full image height.
                        switch (i)
                        {
                            case 0:
                                {
                                    l.X1 = width;
                                    l.Y1 = 0;
                                    l.X2 = width;
                                    l.Y2 = mCaptureImage1.Height;
                                }
                                break;
                            case 1:
                                {
                                    l.X1 = width - size;
                                    l.Y1 = 0;
                                    l.X2 = width - size;
                                    l.Y2 = mCaptureImage1.Height;
                                }
                                break;
                            case 2:
                                {
                                    l.X1 = width - (size * 2);
                                    l.Y1 = 0;
                                    l.X2 = width - (size * 2);
                                    l.Y2 = mCaptureImage1.Height;
                                }
                                break;
                            case 3:
                                {
                                    l.X1 = width + size;
                                    l.Y1 = 0;
                                    l.X2 = width + size;
                                    l.Y2 = mCaptureImage1.Height;
                                }
                                break;
                            case 4:
                                {
                                    l.X1 = width + (size * 2);
                                    l.Y1 = 0;
                                    l.X2 = width + (size * 2);
                                    l.Y2 = mCaptureImage1.Height;
                                }
                                break;
                        }
                        gridLine.Add(l);
                    }
                    // Horizontal lines are centred on Height / 2, but their step is taken from the
                    // image width (Width / 5.7), e.g. Width 1180 and Height 900 give step about
                    // 207.02 and lines at y ≈ 35.96, 242.98, 450, 657.02 and 864.04.
                    var height = mCaptureImage1.Height / 2;
                    var sizeh = mCaptureImage1.Width / 5.7;
                    for (int i = 0; i < 5; i++)
                    {
                        Line l = new Line();
                        l.StrokeDashArray = new DoubleCollection([4, 4]);
                        l.StrokeDashOffset = 2;
                        l.StrokeDashCap = PenLineCap.Round;
                        l.StrokeThickness = 1;
                        l.Stroke = new SolidColorBrush(Colors.Red);
                        switch (i)
                        {
                            case 0:
                                {
                                    l.X1 = 0;
                                    l.Y1 = height;
                                    l.X2 = mCaptureImage1.Width;
                                    l.Y2 = height;
                                }
                                break;
                            case 1:
                                {
                                    l.X1 = 0;
                                    l.Y1 = height - sizeh;
                                    l.X2 = mCaptureImage1.Width;
                                    l.Y2 = height - sizeh;
                                }
                                break;
                            case 2:
                                {
                                    l.X1 = 0;
                                    l.Y1 = height - (sizeh * 2);
                                    l.X2 = mCaptureImage1.Width;
                                    l.Y2 = height - (sizeh * 2);
                                }
                                break;
                            case 3:
                                {
                                    l.X1 = 0;
                                    l.Y1 = height + sizeh;
                                    l.X2 = mCaptureImage1.Width;
                                    l.Y2 = height + sizeh;
                                }
                                break;
                            case 4:
                                {
                                    l.X1 = 0;
                                    l.Y1 = height + (sizeh * 2);
                                    l.X2 = mCaptureImage1.Width;
                                    l.Y2 = height + (sizeh * 2);
                                }
                                break;
                        }
                        gridLine.Add(l);
                    }
                    // Lines are added to iGrid only after both sets are in gridLine, so the
                    // removal branch below can take back exactly the lines that were added.
                    for (int i = 0; i < gridLine.Count; i++)
                    {
                        iGrid.Children.Add(gridLine[i]);
                    }
                }
            }
            else
            {
                // Removes every line in gridLine from iGrid before clearing the list, so no line
                // is left on screen without a reference to it.
                if (gridLine.Count > 0)
                {
                    for (int i = 0; i < gridLine.Count; i++)
                    {
                        iGrid.Children.Remove(gridLine[i]);
                    }
                    gridLine.Clear();
                }
            }
        }
        /// <summary>
        /// Clears any lines currently in gridLine, grid or guide, and then, if _visible is true,
        /// adds a two-line focus marker. With the default false it only clears, and it leaves
        /// _grid_line unchanged.
        /// </summary>
        private void ShowFocusGuide(bool _visible = false)
        {
            if (gridLine.Count > 0)
            {
                for (int i = 0; i < gridLine.Count; i++)
                {
                    iGrid.Children.Remove(gridLine[i]);
                }
                gridLine.Clear();
            }
            if (_visible)
            {
                for (int i = 0; i < 2; i++)
                {
                    Line l = new Line();
                    l.StrokeDashArray = new DoubleCollection([4, 4]);
                    l.StrokeDashOffset = 2;
                    l.StrokeDashCap = PenLineCap.Round;
                    l.StrokeThickness = 2;
                    l.Stroke = new SolidColorBrush(Colors.Red);

                    // One line runs 100 units horizontally and one 100 units vertically from the
                    // origin; both are centred in iGrid by the alignment below, so they cross near
                    // the middle and form a plus-shaped marker.
                    switch (i)
                    {
                        case 0:
                            {
                                l.X1 = 0;
                                l.Y1 = 0;
                                l.X2 = 100;
                                l.Y2 = 0;
                            }
                            break;
                        case 1:
                            {
                                l.X1 = 0;
                                l.Y1 = 0;
                                l.X2 = 0;
                                l.Y2 = 100;
                            }
                            break;
                    }
                    l.VerticalAlignment = VerticalAlignment.Center;
                    l.HorizontalAlignment = HorizontalAlignment.Center;
                    gridLine.Add(l);
                }
                for (int i = 0; i < gridLine.Count; i++)
                {
                    iGrid.Children.Add(gridLine[i]);
                }
            }
        }
        /// <summary>
        /// Rebuilds imgproc.rviewList with one blank InspectItem per port of SELJIG and empties
        /// mviewList. It does nothing while no jig is selected. Results use -1 to mean "not
        /// measured yet", and all text fields start at zero values.
        /// </summary>
        private void rviewListReset()
        {
            if (SELJIG == null)
            {
                return;
            }
            imgproc.rviewList.Clear();
            imgproc.mviewList.Clear();

            // spc is the number of ports in one group of the selected jig, e.g. 12 fibres per
            // multi-fibre connector; it is used as a modulus below.
            var spc = (int)SELJIG.dbl_spc;
            // Without a selected profile (_profile_idx == -1), multi defaults to false and _ilist
            // stays null, so all interferometer limits below become 0.0 and use_yn becomes false.
            bool multi = (_profile_idx > -1 ? DataList.profileList[_profile_idx].multiFiber : false);
            List<IntfItem> _ilist = null;
            if (_profile_idx > -1)
            {
                _ilist = DataList.profileList[_profile_idx].intfList;
            }
            for (int i = 0; i < SELJIG.portList.Count; i++) 
            {
                // port and dport both start as the 1-based port number; dport is later renumbered
                // within a group by mviewListReset and mviewListResetPort.
                InspectItem iItem = new InspectItem()
                {
                    port = i + 1,
                    dport = i + 1,
                    index = -1,
                    defects = -1,
                    scratches = -1,
                    image_n = new BitmapImage(new Uri("/image/camera_setup_gray.png", UriKind.Relative)),
                    normal = (_inspection_2d3d == 1 ? false : true), // default, if 3D = false : true
                    mt = (_jig_mode == 1 && _inspection_cam2 ? true : false), // default
                    apc_type = _apc_type, // default
                    roc_res = -1,
                    apex_res = -1,
                    height_res = -1,
                    roc = "0.00 mm",
                    apex = "0.00 um",
                    height = "0.00 nm",
                    angle = "0 °",
                    key_error = "0 °",
                    ipass = -1,
                    ifail = -1,
                    intfcali = new SolvoDor.Intf.Point3D(),
                    chg_mode = (_inspection_mode == 2 && _jig_mode == 0 ? true : false)
                };
                // Only the first item of each group of spc ports carries the multi-fibre result
                // and interferometer item lists, e.g. spc 12 with 24 ports gives them to items 0
                // and 12. These are the items that lv_inspect_MouseDoubleClick can open.
                if (_jig_mode == 1 && _inspection_cam2 && i % spc == 0)
                {
                    iItem.mt_result = new SolvoDor.Intf.MTFerruleResult();
                    iItem.intfList1 = [];
                    // intfList1 holds seq 1 to 7 and intfList2 holds seq 8 to 12, so twelve
                    // interferometer items exist per group.
                    for (int j=0;j<7;j++)
                    {
                        IntfItem item = new IntfItem()
                        {
                            seq = j + 1,
                            item = InterProfile(j + 1, multi)
                        };
                        // min and max are looked up by seq through getInterProfileMinMax, while
                        // use_yn below is read by list position j, so both depend on _ilist being
                        // stored in seq order.
                        if (_profile_idx > -1 && _ilist != null)
                        {
                            (item.min, item.max) = DATA.getInterProfileMinMax(_ilist, item.seq);
                        } else
                        {
                            item.min = 0.0;
                            item.max = 0.0;
                        }
                        item.use_yn = (_ilist != null && _ilist.Count > 0 && j < _ilist.Count ? _ilist[j].use_yn : false);
                        item.res = -1;
                        iItem.intfList1.Add(item);
                    }
                    iItem.intfList2 = [];
                    for (int j = 7; j < 12; j++)
                    {
                        IntfItem item = new IntfItem()
                        {
                            seq = j + 1,
                            item = InterProfile(j + 1, multi)
                        };
                        if (_profile_idx > -1 && _ilist != null)
                        {
                            (item.min, item.max) = DATA.getInterProfileMinMax(_ilist, item.seq);
                        }
                        else
                        {
                            item.min = 0.0;
                            item.max = 0.0;
                        }
                        item.use_yn = (_ilist != null && _ilist.Count > 0 && j < _ilist.Count ? _ilist[j].use_yn : false);
                        item.res = -1;
                        iItem.intfList2.Add(item);
                    }
                }
                
                imgproc.rviewList.Add(iItem);
            }
            // For the multi-fibre jig only the selected group is shown; otherwise the ListView
            // shows every port.
            if (_jig_mode == 1)
            {
                mviewListReset(_inspection_2d3d);
            } else
            {
                // ItemsSource is cleared first because assigning the same list instance again
                // would not make the ListView refresh its rows.
                lv_inspect.ItemsSource = null;
                lv_inspect.ItemsSource = imgproc.rviewList;
            }
        }
        /// <summary>
        /// Shows one group of rviewList in the ListView. stageCon.SEL_MPO is 1-based, so fist is
        /// the first index of the group, e.g. SEL_MPO 2 and spc 12 give indices 12 to 23. Requires
        /// rviewList to already hold that range.
        /// </summary>
        private void mviewListReset(int _insp_2d3d)
        {
            imgproc.mviewList.Clear();
            var spc = (int)SELJIG.dbl_spc;
            var fist = (stageCon.SEL_MPO - 1) * spc;

            if (_insp_2d3d == 0) // 2d measure.
            {
                // 2D mode copies the whole group and renumbers dport from 1. The items are the
                // same objects as in rviewList, so the renumbering is visible there too.
                var j = 1;
                for (int i = stageCon.SEL_MPO * spc, a = fist; a < i; a++)
                {
                    imgproc.rviewList[a].dport = j++;
                    imgproc.mviewList.Add(imgproc.rviewList[a]);
                }
            } else if (_insp_2d3d == 1) // 3d measure.
            {
                // 3D mode shows only the group's first item, the one that rviewListReset gave the
                // multi-fibre result lists. Any other _insp_2d3d value leaves mviewList empty.
                imgproc.mviewList.Add(imgproc.rviewList[fist]);
            }
            lv_inspect.ItemsSource = null;
            lv_inspect.ItemsSource = imgproc.mviewList;
        }
        /// <summary>
        /// Same as the 2D branch of mviewListReset but takes a 0-based group index, e.g.
        /// _port_order 1 with spc 12 shows items 12 to 23 with dport 1 to 12.
        /// </summary>
        private void mviewListResetPort(int _port_order)
        {
            imgproc.mviewList.Clear();
            int spc = (int)SELJIG.dbl_spc;
            int a = _port_order * spc;
            int j = 1;
            for (int i = (_port_order + 1) * spc; a < i; a++)
            {
                imgproc.rviewList[a].dport = j++;
                imgproc.mviewList.Add(imgproc.rviewList[a]);
            }
            lv_inspect.ItemsSource = null;
            lv_inspect.ItemsSource = imgproc.mviewList;

        }
        /// <summary>
        /// Each result image's Tag holds its row index, and -1 marks an image with no result, whose
        /// tooltip is suppressed by marking the event handled.
        /// </summary>
        private void rImage_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            int t = (int)(sender as System.Windows.Controls.Image)!.Tag;
            if (t == -1)
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// For a real row, the unwrapped interferometer image is filled in only on the first
        /// tooltip opening, from whatever imgproc.MUNWRAP holds at that moment; later openings
        /// reuse the stored bitmap.
        /// </summary>
        private void rifImage_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            int t = (int)(sender as System.Windows.Controls.Image)!.Tag;
            if (t == -1)
            {
                e.Handled = true;
            }
            else
            {
                if (t > -1 && imgproc.rviewList[t].image_i == null)
                {
                    imgproc.rviewList[t].image_i = imgproc.MUNWRAP.ToWriteableBitmap();
                }
            }
        }
        private void lv_inspect_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 3D result of a multi fiber ferrule: fiber heights by fiber
            if (lv_inspect.SelectedItem is InspectItem item && item.mt_result != null && item.intfList1 != null)
            {
                // A single details window is created on first use and reused, with SetDetails
                // called before Show so it always displays the item just clicked.
                if (frmIntfDetails == null)
                {
                    frmIntfDetails = new FrmIntfDetails();
                }
                frmIntfDetails.SetDetails(item);
                frmIntfDetails.Show();
            }
        }
        /// <summary>
        /// Stores the new grid size in RESIZE and, while the grid overlay is on, removes and
        /// rebuilds it so that its lines match the new image dimensions.
        /// </summary>
        private void mGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RESIZE = new System.Windows.Point(mGrid.ActualWidth, mGrid.ActualHeight);
            if (_grid_line)
            {
                _grid_line = false;
                ShowGridLines();
                _grid_line = true;
                ShowGridLines();
            }
        }
        /// <summary>
        /// Writes the header row of a measurement through the insert_history procedure and prepares
        /// the image folder, returning false on either failure. Expects _profile_idx and
        /// _lens_type_idx to point at valid list entries, because both are indexed directly.
        /// </summary>
        private bool Ready2Measure()
        {
            // insert into database.
            MySqlCommand msc = new MySqlCommand
            {
                CommandText = "CALL insert_history(@SDT, @DEVICE_ID, @PN, @SN, @PROFILE_ID, @LENSTYPE_ID, @WN, @DESCRIPTION, @CHG_ID); ",
            };
            // The timestamp comes from _msr_datetime for 2D measurement (_inspection_2d3d 0) and
            // from _msr_datetime_2nd otherwise; InsertResults(int) and
            // InsertResults(SphereFitResult) use the same two fields for their rows.
            msc.Parameters.AddWithValue("SDT", (_inspection_2d3d == 0 ? _msr_datetime.ToString("yyyyMMddHHmmss") : _msr_datetime_2nd.ToString("yyyyMMddHHmmss")));
            msc.Parameters.AddWithValue("DEVICE_ID", Appenv._device_id);
            msc.Parameters.AddWithValue("PN", _product_id); // product_id.
            msc.Parameters.AddWithValue("SN", _serial_no);
            msc.Parameters.AddWithValue("PROFILE_ID", DataList.profileList[_profile_idx].id);
            // Non-2D measurements store the lens type id shifted by 10, e.g. lens type id 3 is
            // saved as 13 for 3D.
            msc.Parameters.AddWithValue("LENSTYPE_ID", DataList.lenstypeList[_lens_type_idx].id + (_inspection_2d3d == 0 ? 0 : 10));
            msc.Parameters.AddWithValue("WN", _lot_no);
            msc.Parameters.AddWithValue("DESCRIPTION", Appenv._device_name);
            msc.Parameters.AddWithValue("CHG_ID", Appenv._user_id);
            // The procedure's single result is parsed as an integer, and -1 means the insert
            // failed; a result that is not a number makes int.Parse throw instead.
            if (int.Parse(DB.ExecuteQueryR1(msc)) == -1)
            {
                MessageBox.Show("[FAIS] Error at saving.");
                return false;
            }
            try
            {
                // The folder is named after the date of _msr_datetime, e.g.
                // "<report>\image\20240115", which is where SaveResultImage and the interferometer
                // image in InsertResults(SphereFitResult) are expected to go.
                System.IO.Directory.CreateDirectory(string.Format("{0}\\image\\{1}",
                    _report_folder, _msr_datetime.ToString("yyyyMMdd")));
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes one insert_history_sub row for each entry of imgproc.MULTILIST, updates the
        /// matching rviewList row, and saves result images for group _port_order. It stops with
        /// false at the first failed insert, so rows already written stay in the database and later
        /// ones are not written.
        /// </summary>
        private bool InsertResults(int _port_order)
        {
            // ALLM (PortInspectMPO): one fibre a frame, the fibre at stageCon.MPO_INDEX
            bool _allm = _jig_mode == 1 && SMODE.Equals("ALLM");
            // Single-port jigs and ALLM runs save an image per call; other multi-fibre runs save
            // one combined image after the loop, using the codes collected in _mresult.
            if (_jig_mode == 0 || _allm)
            {
                imgproc.SaveResultImage(DataList.profileList[_profile_idx], _port_order);
            }
            MySqlCommand msc = new MySqlCommand
            {
            };
            StringBuilder sbpass = new StringBuilder();
            StringBuilder sbfails = new StringBuilder();
            StringBuilder sbhisto = new StringBuilder();
            // spc stays 0 for the single-port jig, where j and port keep the values set from
            // _port_order for every entry.
            var spc = (_jig_mode == 1 ? (int)SELJIG.dbl_spc : 0);
            int j = _port_order;
            int port = SELJIG.portList[j].port - 1;
            int[] _mresult = new int[imgproc.MULTILIST.Count];
            for (int k = 0; k < imgproc.MULTILIST.Count; k++)
            {
                bool insp_defects = true;
                bool insp_pits = true;
                bool insp_scratches = true;

                if (_jig_mode == 1)
                {
                    // Outside ALLM, MULTILIST is mapped to fibres in reverse, e.g. spc 12 and
                    // _port_order 1 give k 0 → j 23 and k 11 → j 12; in ALLM every entry maps to
                    // the fibre at stageCon.MPO_INDEX.
                    j = _port_order * spc + (_allm ? stageCon.MPO_INDEX : spc - 1 - k);
                    port = SELJIG.portList[j].port - 1;
                }
                // The same command object is reused, so its parameters are cleared before each row
                // is built.
                msc.Parameters.Clear();
                msc.CommandText = "CALL insert_history_sub(@SDT, @DEVICE_ID, @PN, @SLOT, @PORT, @RETRY, @VAL, @PF, @WN);";
                sbpass.Clear();
                sbfails.Clear();
                sbhisto.Clear();
                for (int x = 0; x < imgproc.MULTILIST[k].zoneList.Count; x++)
                {
                    // In multi-fibre mode an entry with status 2 has all its zone flags forced to
                    // fail in MULTILIST itself, before they are summarised.
                    if (_jig_mode == 1 
                        && imgproc.MULTILIST[k].status > 1 /*2d img capture in 3d measure.*/
                        && imgproc.MULTILIST[k].status == 2) {
 
                            imgproc.MULTILIST[k].zoneList[x].passesDefects = false;
                            imgproc.MULTILIST[k].zoneList[x].passesPits = false;
                            imgproc.MULTILIST[k].zoneList[x].passesScratches = false;
                        
                    }
                    if (!imgproc.MULTILIST[k].zoneList[x].passesDefects)
                    {
                        insp_defects = false;
                    }
                    if (!imgproc.MULTILIST[k].zoneList[x].passesPits)
                    {
                        insp_pits = false;
                    }
                    if (!imgproc.MULTILIST[k].zoneList[x].passesScratches)
                    {
                        insp_scratches = false;
                    }
                    // PF gets one character per zone: P when both defects and pits pass, then
                    // after a comma P when scratches pass, e.g. three zones give "PPF,PPP".
                    sbpass.Append(string.Format("{0}", (imgproc.MULTILIST[k].zoneList[x].passesDefects && imgproc.MULTILIST[k].zoneList[x].passesPits ? 'P' : 'F')));
                    sbfails.Append(string.Format("{0}", (imgproc.MULTILIST[k].zoneList[x].passesScratches ? 'P' : 'F')));
                    // VAL lists only zones with a non-empty summary as "zone,summary" joined by
                    // "/", with 1-based zone numbers, e.g. "1,abc/3,def".
                    if (imgproc.MULTILIST[k].inspectList.Count > x && imgproc.MULTILIST[k].inspectList[x].summary.Length > 0)
                    {
                        if (sbhisto.Length > 0) sbhisto.Append("/");
                        sbhisto.Append(string.Format("{0},{1}", (x + 1), imgproc.MULTILIST[k].inspectList[x].summary));
                    }
                }
                if (_jig_mode == 0)
                {
                    if (PASSES > -1)
                    {
                        // & binds tighter than ?:, so defects is 1 when defects and pits both
                        // pass, 0 when only pits pass, and 2 when pits fail.
                        imgproc.rviewList[port].defects = insp_defects & insp_pits ? 1 : insp_pits ? 0 : 2;
                        imgproc.rviewList[port].scratches = (insp_scratches ? 1 : 0);
                    }
                    else
                    {
                        imgproc.rviewList[port].defects = -1;
                        imgproc.rviewList[port].scratches = -1;
                    }
                    imgproc.rviewList[port].index = port;
                } else
                {
                    imgproc.rviewList[port].defects = insp_defects & insp_pits ? 1 : insp_pits ? 0 : 2;
                    imgproc.rviewList[port].scratches = (insp_scratches ? 1 : 0);
                }
                // t codes the result for the database and repeat mode: 0 unmeasured, 1 all pass, 2
                // defects fail, 3 pits fail, 4 scratches fail, 5 pits and scratches fail. The
                // checks run in that order, so pits plus scratches failing gives 5 and not 4.
                int t = 0;
                if (imgproc.rviewList[port].defects > -1 || imgproc.rviewList[port].scratches > -1)
                {
                    if (imgproc.rviewList[port].defects == 2 && imgproc.rviewList[port].scratches == 0)
                    {
                        t = 5;
                    } else if (imgproc.rviewList[port].scratches == 0)
                    {
                        t = 4;
                    } else if (imgproc.rviewList[port].defects == 2)
                    {
                        t = 3;
                    } else if (imgproc.rviewList[port].defects == 0)
                    {
                        t = 2;
                    } else
                    {
                        t = 1;
                    }
                }
                // A failed measurement in multi-fibre mode is stored as 0 whatever the zone flags
                // gave.
                if (_jig_mode == 1 && imgproc.MULTILIST[k].status == 2)
                {
                    t = 0; // if measuring was fail then update database result default.
                }
                _mresult[k] = t;
                msc.Parameters.AddWithValue("SDT", _msr_datetime.ToString("yyyyMMddHHmmss"));
                msc.Parameters.AddWithValue("DEVICE_ID", Appenv._device_id);
                msc.Parameters.AddWithValue("PN", _product_id); // _product_id
                
                // Single-port rows use the MULTILIST position as SLOT and the jig's port number;
                // multi-fibre rows use the 1-based group as SLOT and the fibre number as PORT,
                // e.g. spc 12 and k 0 give PORT 12, matching the reversed order above.
                if (_jig_mode == 0)
                {
                    msc.Parameters.AddWithValue("SLOT", k + 1);
                    msc.Parameters.AddWithValue("PORT", SELJIG.portList[j].port);
                } else
                {
                    msc.Parameters.AddWithValue("SLOT", _port_order + 1);
                    msc.Parameters.AddWithValue("PORT", _allm ? stageCon.MPO_INDEX + 1 : (spc - k));
                }
                // RETRY is read from the selected product's port entry at _port_order, so the
                // product must define at least that many ports.
                msc.Parameters.AddWithValue("RETRY", DataList.productList[_product_idx].portList[_port_order].retry); // productList dropdown retry value.
                msc.Parameters.AddWithValue("VAL", sbhisto.ToString());
                msc.Parameters.AddWithValue("PF", string.Format("{0},{1}", sbpass.ToString(), sbfails.ToString()));
                msc.Parameters.AddWithValue("WN", _lot_no); // lot_no.

                if (int.Parse(DB.ExecuteQueryR1(msc)) == -1)
                {
                    MessageBox.Show(string.Format("Error at saving.{0}", msc.CommandText));
                    return false;
                }
                // In repeat mode the code is also stored in repeatItem at the 0-based port index,
                // when a repeat item exists.
                if (REPEAT_MODE)
                {
                    if (repeatItem != null)
                    {
                        repeatItem._result[port] = t;
                    }
                }
            } // for port
            if (_jig_mode == 1 && !_allm)
            {
                imgproc.SaveMTResultImage(DataList.profileList[_profile_idx], _port_order, _mresult);
            }
            return true;
        }

        /// <summary>
        /// Saves the unwrapped interferometer image and writes the 3D sphere-fit values of one port
        /// through insert_history_sub_intf, then builds the interferometer summary. Returns false
        /// only when the database insert fails.
        /// </summary>
        private bool InsertResults(SolvoDor.Intf.SphereFitResult sfr)
        {
            int port = 0;
            if (_jig_mode == 0)
            {
                port = _sel_jig.portList[_port_order].port;
            }
            else
            {
                // On the multi-fibre jig the port number counts across the whole jig from 1, e.g.
                // spc 12, _port_order 1 and _mpo_index 3 give port 16.
                port = _port_order * (int)_sel_jig.dbl_spc + _mpo_index + 1;
            }
            // The file is named "<product>_<serial>_<port>i.jpg" inside the dated folder created
            // by Ready2Measure, and it is written only when an unwrapped bitmap exists.
            var filename = string.Format("{0}\\image\\{1}\\{2}_{3}_{4}i.jpg", _report_folder, _msr_datetime.ToString("yyyyMMdd"),
                _product_name, _serial_no, port);
            if (frmUnwrapped.BITMAPIMAGE != null)
            {
                Cv2.ImWrite(filename, frmUnwrapped.BITMAPIMAGE.ToMat());
            }
            MySqlCommand msc = new MySqlCommand
            {
            };
            StringBuilder sbVal = new StringBuilder();
            var spc = (_jig_mode == 1 ? (int)SELJIG.dbl_spc : 0);
            var j = (_jig_mode == 1 ? stageCon.PORT_ORDER * spc + stageCon.MPO_INDEX : stageCon.PORT_ORDER);
            msc.Parameters.Clear();
            msc.CommandText = "CALL insert_history_sub_intf(@SDT, @DEVICE_ID, @PN, @SLOT, @PORT, @RETRY, @VAL, @PF, @WN);";
            sbVal.Clear();
            // With no selected profile, VAL stays empty. With a profile that lists interferometer
            // items, only enabled items with seq 1 to 5 are written, in the profile's order; other
            // seq values add nothing.
            if (_profile_idx > -1)
            { // Check Inspected data.
                var l = DataList.profileList[_profile_idx].intfList.Count;

                if (l > 0)
                {
                    for (var i = 0; i < l; i++)
                    {
                        var item = DataList.profileList[_profile_idx].intfList[i];
                        if (item.use_yn)
                        {
                            switch (item.seq)
                            {
                                case 1:
                                    {
                                        // Each entry is "seq,value/" with two decimals, e.g.
                                        // "1,15.40/"; fiber height is multiplied by 1000 to turn
                                        // the fit's value into nm.
                                        sbVal.Append(string.Format("{0},{1:F2}/", item.seq, sfr.Result.ferrule_roc)); // um
                                    }
                                    break;
                                case 2:
                                    {
                                        sbVal.Append(string.Format("{0},{1:F2}/", item.seq, sfr.Result.apex_off)); // um
                                    }
                                    break;
                                case 3:
                                    {
                                        sbVal.Append(string.Format("{0},{1:F2}/", item.seq, sfr.Result.fiber_ht * 1000.0)); // nm
                                    }
                                    break;
                                case 4:
                                    {
                                        sbVal.Append(string.Format("{0},{1:F2}/", item.seq, sfr.Result.angle_err)); // angle
                                    }
                                    break;
                                case 5:
                                    {
                                        sbVal.Append(string.Format("{0},{1:F2}/", item.seq, sfr.Result.key_err)); // angle
                                    }
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // Without profile items, ROC, apex offset and fiber height are written only
                    // when ROC is below 100; otherwise all three are written as 0.00. Angle and
                    // key errors are added only for APC types.
                    if (sfr.Result.ferrule_roc < 100)
                    { // 100mm
                        sbVal.Append(string.Format("1,{0:F2}/", sfr.Result.ferrule_roc));
                        sbVal.Append(string.Format("2,{0:F2}/", sfr.Result.apex_off));
                        sbVal.Append(string.Format("3,{0:F2}/", sfr.Result.fiber_ht * 1000.0));
                    }
                    else
                    {
                        sbVal.Append(string.Format("1,{0:F2}/", 0));
                        sbVal.Append(string.Format("2,{0:F2}/", 0));
                        sbVal.Append(string.Format("3,{0:F2}/", 0));
                    }
                    if (_apc_type)
                    {
                        sbVal.Append(string.Format("4,{0:F2}/", sfr.Result.angle_err));
                        sbVal.Append(string.Format("5,{0:F2}/", sfr.Result.key_err));
                    }
                }
            }
            msc.Parameters.AddWithValue("SDT", _msr_datetime_2nd.ToString("yyyyMMddHHmmss"));
            msc.Parameters.AddWithValue("DEVICE_ID", Appenv._device_id);
            msc.Parameters.AddWithValue("PN", _product_id);
            // SLOT and PORT follow stageCon here, not _port_order: slot 1 with the jig port number
            // on the single-port jig, else the 1-based group and 1-based fibre index.
            if (_jig_mode == 0)
            {
                msc.Parameters.AddWithValue("SLOT", 1);
                msc.Parameters.AddWithValue("PORT", SELJIG.portList[j].port);
            } else
            {
                msc.Parameters.AddWithValue("SLOT", stageCon.PORT_ORDER + 1);
                msc.Parameters.AddWithValue("PORT", stageCon.MPO_INDEX + 1);
            }
            msc.Parameters.AddWithValue("RETRY", DataList.productList[_product_idx].portList[stageCon.PORT_ORDER].retry);
            msc.Parameters.AddWithValue("VAL", sbVal.ToString());
            // PF holds one character for the whole port, P only when PASSES is exactly 1.
            msc.Parameters.AddWithValue("PF", (PASSES == 1 ? "P" : "F"));
            msc.Parameters.AddWithValue("WN", _lot_no);
            if (int.Parse(DB.ExecuteQueryR1(msc)) == -1)
            {
                MessageBox.Show(string.Format("Error at saving.{0}", msc.CommandText));
                return false;
            }
            // The summary is built only after a successful insert, and it is labelled with the
            // same port number used in the image file name.
            MakeInterferometerSummary(sfr, port.ToString());
            return true;
        }
    }
}
