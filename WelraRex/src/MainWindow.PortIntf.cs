/*
 * Runs an interferometer measurement of one multi-fiber port and reports the resulting fringe
 * images. Each method finds the fringe and records the focus, auto-centres on the port, and moves
 * the stage to one or more z offsets chosen by the jig's row count. At each offset it captures a
 * frame, checks the fiber ribbon count from findAfCircle, and steps the piezo through
 * _interf_image_count positions, capturing one frame per step. Capture uses shared flags: a method
 * raises _capture_frame or clears _fringe_done, then polls until they change or _isCancel is set.
 * imgproc.PreInterferometer then fills four PRELIST images, which are stitched into or copied as
 * four float Mats and sent with status codes through bgw.ReportProgress.
 */
using SolvoDor;
using SolvoDor.Data;
using SolvoDor.Insp;
using WelraRex.Controls;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Threading;
using System.Windows;
using static System.Collections.Specialized.BitVector32;
using static System.Net.Mime.MediaTypeNames;
using Rect = OpenCvSharp.Rect;
using Window = System.Windows.Window;

namespace WelraRex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Measures the port in up to three passes (inner, outer for non-super-wide 16 rows, and a
        /// third at a further offset) and stitches the four PRELIST images of each pass into
        /// side-by-side regions of four shared Mats. Returns 1 on success and 0 when the fringe or
        /// the expected ribbons are not found. Returns -1 on a move failure or a final count
        /// mismatch, and 2 whenever _isCancel is set at the end, overriding the other results.
        /// </summary>
        private int PortIntfMPO2()
        {
            int res = 1;

            stageCon.SetBeamShutter(true);
            setCameraBrightness(false);
            SetImageROI(true);
            // Only a positive result goes on to measuring; zero or negative takes the "Fringe not
            // found" branch at the bottom.
            if (runFindFringeStd() > 0)
            {
                // Stores the stage focus found by the fringe search in this port's entry,
                // truncated to int, under the product selected by _product_idx.
                DataList.productList[InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = (int)(stageCon.FOCUS);
                SetImageROI(false);
                stageCon.SetBeamShutter(false);
                setCameraBrightness(false);
                Thread.Sleep(300);

                // Emptied before detection so ribbon counts checked below start from nothing left
                // by a previous port.
                imgproc.ALIGNLIST.Clear();
                imgproc.RIBBONLIST.Clear();
                imgproc.GUIDELIST.Clear();

                // The jig's dbl_spc is truncated to a row count; the switches below only handle 12
                // and 16, so any other value leaves widths and some checks at their defaults.
                int rows = (int)(InspecCommon._sel_jig.dbl_spc);

                _phase_rc = 0;
                PortAutoCenter(0);
                // Interferometer
                double z_pos = 0;
                // Inner-pass z: 2.5 when not super-wide; when super-wide, 2.5 for 12 rows and 3.5
                // for 16. For other row counts in super-wide mode, z_pos stays 0.
                if (!InspecCommon._inspection_super_wide)
                {
                    z_pos = 2.5;
                } 
                else
                {
                    switch (rows)
                    {
                        case 12:
                            z_pos = 2.5;
                            break;
                        case 16:
                            z_pos = 3.5;
                            break;
                    }
                }

                // Inner measure
                if (stageCon.SendMoveCommand_6cenMPO(z_pos) > 0)
                {
                    Thread.Sleep(InspecCommon._delay_port2);
                    // Handshake: the flag is raised here and cleared elsewhere once a frame is
                    // taken; the loop polls every 10 ms and gives up on cancel, after which the
                    // code below still runs.
                    _capture_frame = true;
                    while (_capture_frame)
                    {
                        Thread.Sleep(10);
                        if (_isCancel)
                        {
                            break;
                        }
                    }
                    // The inner pass uses non-oversize fringes, while the outer and third passes
                    // set this to true before detection.
                    InspecCommon._interf_fringe_oversize = false;
                    imgproc.findAfCircle(12, 780, false);
                    // Expected ribbons on the inner pass: 6 for 12 rows, and 6 or 8 (super-wide)
                    // for 16 rows. Other row counts skip the check.
                    switch (rows)
                    {
                        case 12:
                            if (imgproc.RIBBONLIST.Count != 6)
                            {
                                bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Fiber not found"));
                                // Returning here skips the shutter and camera reset at the end of
                                // the method.
                                return 0;
                            }
                            break;
                        case 16:
                            if (imgproc.RIBBONLIST.Count != (!InspecCommon._inspection_super_wide ? 6 : 8))
                            {
                                bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Fiber not found"));
                                return 0;
                            }
                            break;
                    }

                    stageCon.SetBeamShutter(true);
                    setCameraBrightness(false);
                    Thread.Sleep(300);

                    // _fringe_done is cleared before stepping so the wait after the loop only ends
                    // on the completion signal for this series. Each step moves the piezo to
                    // position i+1, waits _fringe_delay[1] ms, then requests a frame tagged with
                    // index i through _fringe_image.
                    _fringe_done = false;
                    for (int i = 0; i < InspecCommon._interf_image_count; i++)
                    {
                        stageCon.SetPiezo(2, i + 1); 
                        Thread.Sleep(_fringe_delay[1]);
                        _capture_frame = true;
                        _fringe_image = i;
                        while (_capture_frame)
                        {
                            Thread.Sleep(10);
                            if (_isCancel)
                            {
                                break;
                            }
                        }
                    }
                    // Waits until the fringe series is marked done elsewhere, or until cancel.
                    while (!_fringe_done)
                    {
                        Thread.Sleep(10);
                        if (_isCancel)
                        {
                            break;
                        }
                    }
                    // Piezo is returned to position 0 once the series is captured.
                    stageCon.SetPiezo(0, 0);

                    // Layout of the stitched Mats: cm_wd is the total width, mi_wd the x where the
                    // inner pass is pasted, and mt_wd2 its width. For 12 rows with W = mt_wd, the
                    // Mat is 2W wide and the inner image fills columns W to 2W, leaving 0 to W for
                    // the third pass.
                    int cm_wd = 0;
                    int mi_wd = 0;
                    int mt_wd = 0;
                    int mt_wd2 = 0;
                    int mt_ht = 0;

                    if (InspecCommon._inspection_super_wide)
                    {
                        mt_wd = InspecCommon._interf_fringe_mt_super_size.Width;
                        mt_ht = InspecCommon._interf_fringe_mt_super_size.Height;

                        switch (rows)
                        {
                            case 12:
                                cm_wd = mt_wd * 2;
                                mi_wd = mt_wd;
                                mt_wd2 = mt_wd;
                                break;
                            case 16:
                                cm_wd = mt_wd * 2;
                                mi_wd = mt_wd;
                                mt_wd2 = mt_wd;
                                break;
                        }
                    } 
                    else
                    {
                        mt_wd = InspecCommon._interf_fringe_mt_size.Width;
                        mt_ht = InspecCommon._interf_fringe_mt_size.Height;

                        switch (rows)
                        {
                            case 12:
                                cm_wd = mt_wd * 2;
                                mi_wd = mt_wd;
                                mt_wd2 = mt_wd;
                                break;
                            case 16:
                                // Non-super-wide 16 rows adds a middle strip of INTF_MT16_MID_WID
                                // (M). The Mat is 2W+M wide and the inner image goes at x = W+M,
                                // leaving W to W+M for the outer pass and 0 to W for the third.
                                cm_wd = mt_wd * 2 + imgproc.INTF_MT16_MID_WID;
                                mi_wd = mt_wd + imgproc.INTF_MT16_MID_WID;
                                mt_wd2 = mt_wd;
                                break;
                        }
                    }

                    // One single-channel float Mat per PRELIST entry. A Mat built from size and
                    // type is not initialised, so only the regions pasted below hold defined
                    // values.
                    List<Mat> fringes_i = new List<Mat>();
                    for (int i = 0; i < 4; i++)
                    {
                        Mat overlayedFringes = new Mat(new OpenCvSharp.Size(cm_wd, mt_ht), MatType.CV_32FC1);
                        fringes_i.Add(overlayedFringes);
                    }
                    if (!_isCancel)
                    {
                        _meas_result = imgproc.PreInterferometer();
                        if (_meas_result == InspectionState.Passed)
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                // Copies each inner-pass image, whole, into its column range; the
                                // paste happens only when PreInterferometer returns Passed.
                                fringes_i[i][new Rect(mi_wd, 0, mt_wd2, mt_ht)] = imgproc.PRELIST[i].Clone();
                            }
                        }
                    }

                    // Outer measure (16 super_wide unsupported)
                    if (!_isCancel && rows == 16 && !InspecCommon._inspection_super_wide)
                    {
                        // The outer pass runs only for 16 rows without super-wide and fills the
                        // middle strip. It moves with the second move command to offset 5 and
                        // expects exactly 10 ribbons.
                        stageCon.SetBeamShutter(false);
                        setCameraBrightness(false);
                        Thread.Sleep(300);
                        stageCon.SendMoveCommand_6cenMPO2nd(5);
                        Thread.Sleep(InspecCommon._delay_port2);
                        _capture_frame = true;
                        while (_capture_frame)
                        {
                            Thread.Sleep(10);
                            if (_isCancel)
                            {
                                break;
                            }
                        }
                        InspecCommon._interf_fringe_oversize = true;
                        imgproc.findAfCircle(13, 520, false);
                        if (imgproc.RIBBONLIST.Count != 10)
                        {
                            bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Fiber not found"));
                            return 0;
                        }

                        stageCon.SetBeamShutter(true);
                        setCameraBrightness(false);
                        Thread.Sleep(300);

                        _fringe_done = false;
                        for (int i = 0; i < InspecCommon._interf_image_count; i++)
                        {
                            stageCon.SetPiezo(2, i + 1); 
                            Thread.Sleep(_fringe_delay[1]);
                            _capture_frame = true;
                            _fringe_image = i;
                            while (_capture_frame)
                            {
                                Thread.Sleep(10);
                                if (_isCancel)
                                {
                                    break;
                                }
                            }
                        }
                        while (!_fringe_done)
                        {
                            Thread.Sleep(10);
                            if (_isCancel)
                            {
                                break;
                            }
                        }
                        stageCon.SetPiezo(0, 0);

                        // The middle strip is M wide and starts at x = W, right after the left
                        // third-pass region.
                        mt_wd2 = imgproc.INTF_MT16_MID_WID;
                        mi_wd = mt_wd;
                        if (!_isCancel)
                        {
                            _meas_result = imgproc.PreInterferometer();
                            // Requiring |CALCPOINT| below INTF_OS_DIV keeps the source offsets
                            // INTF_OS_DIV - CALCPOINT positive. Otherwise the crop is skipped and
                            // the strip keeps its uninitialised values.
                            if (_meas_result == InspectionState.Passed &&
                                Math.Abs(imgproc.CALCPOINT.X) < imgproc.INTF_OS_DIV && Math.Abs(imgproc.CALCPOINT.Y) < imgproc.INTF_OS_DIV)
                            {
                                // nn centres the M-wide crop inside a W-wide window: with W = 400
                                // and M = 100, nn = 150, so columns 150 to 250 past the shifted
                                // origin are taken.
                                int nn = (mi_wd - mt_wd2) / 2;
                                for (int i = 0; i < 4; i++)
                                {
                                    // Height uses _interf_fringe_mt_size, which equals mt_ht here
                                    // because this branch only runs when not super-wide.
                                    fringes_i[i][new Rect(mi_wd, 0, mt_wd2, InspecCommon._interf_fringe_mt_size.Height)] =
                                        imgproc.PRELIST[i][new Rect(imgproc.INTF_OS_DIV - imgproc.CALCPOINT.X + nn, imgproc.INTF_OS_DIV - imgproc.CALCPOINT.Y, mt_wd2, InspecCommon._interf_fringe_mt_size.Height)].Clone();
                                }
                            }
                        }
                    }

                    // 3rd measure
                    if (!_isCancel)
                    {
                        // The third pass runs for every row count unless cancelled. It covers the
                        // left region and expects as many ribbons as rows.
                        stageCon.SetBeamShutter(false);
                        setCameraBrightness(false);
                        Thread.Sleep(300);
                        // Third-pass positions: 12 rows go to 6 (second command when not
                        // super-wide, first command when super-wide); 16 rows go to 5 (second
                        // command) or 8 (first command, super-wide).
                        switch (rows)
                        {
                            case 12:
                                if (!InspecCommon._inspection_super_wide)
                                {
                                    stageCon.SendMoveCommand_6cenMPO2nd(6);
                                }
                                else
                                {
                                    stageCon.SendMoveCommand_6cenMPO(6);
                                }
                                break;
                            case 16:
                                if (!InspecCommon._inspection_super_wide)
                                {
                                    stageCon.SendMoveCommand_6cenMPO2nd(5);
                                }
                                else
                                {
                                    stageCon.SendMoveCommand_6cenMPO(8);
                                }
                                break;
                        }
                        Thread.Sleep(InspecCommon._delay_port2);
                        _capture_frame = true;
                        while (_capture_frame)
                        {
                            Thread.Sleep(10);
                            if (_isCancel)
                            {
                                break;
                            }
                        }
                        InspecCommon._interf_fringe_oversize = true;
                        imgproc.findAfCircle(11, 780, false);
                        // Unlike the inner pass, the count here must equal rows exactly. Any other
                        // row count therefore also fails here unless the ribbon count happens to
                        // match.
                        if (imgproc.RIBBONLIST.Count != rows)
                        {
                            bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Fiber count mismatch"));
                            return 0;
                        }

                        stageCon.SetBeamShutter(true);
                        setCameraBrightness(false);
                        Thread.Sleep(300);

                        _fringe_done = false;
                        for (int i = 0; i < InspecCommon._interf_image_count; i++)
                        {
                            stageCon.SetPiezo(2, i + 1); 
                            Thread.Sleep(_fringe_delay[1]);
                            _capture_frame = true;
                            _fringe_image = i;
                            while (_capture_frame)
                            {
                                Thread.Sleep(10);
                                if (_isCancel)
                                {
                                    break;
                                }
                            }
                        }
                        while (!_fringe_done)
                        {
                            Thread.Sleep(10);
                            if (_isCancel)
                            {
                                break;
                            }
                        }
                        stageCon.SetPiezo(0, 0);

                        // The third pass fills x = 0 with width W. For rows other than 12 or 16,
                        // mi_wd and mt_wd2 keep their earlier values.
                        if (rows == 12 || rows == 16)
                        {
                            mi_wd = mt_wd;
                            mt_wd2 = 0;
                        }
                        if (!_isCancel)
                        {
                            _meas_result = imgproc.PreInterferometer();
                            if (_meas_result == InspectionState.Passed &&
                                Math.Abs(imgproc.CALCPOINT.X) < imgproc.INTF_OS_DIV && Math.Abs(imgproc.CALCPOINT.Y) < imgproc.INTF_OS_DIV)
                            {
                                for (int i = 0; i < 4; i++)
                                {
                                    // Crops a W by mt_ht window from each PRELIST image, shifted
                                    // by CALCPOINT from the INTF_OS_DIV origin, into the left
                                    // region.
                                    fringes_i[i][new Rect(mt_wd2, 0, mi_wd, mt_ht)] =
                                        imgproc.PRELIST[i][new Rect(imgproc.INTF_OS_DIV - imgproc.CALCPOINT.X, imgproc.INTF_OS_DIV - imgproc.CALCPOINT.Y, mi_wd, mt_ht)].Clone();
                                }
                            }
                        }

                        if (!_isCancel)
                        {
                            // On a full ribbon count, reports 108 with "WAITING", then 107
                            // carrying the four stitched Mats. In inspection mode 2 it also
                            // reports 109; a mismatch reports through code 59 and gives -1.
                            if (imgproc.RIBBONLIST.Count == rows)
                            {
                                bgw.ReportProgress(108, "WAITING");
                                bgw.ReportProgress(107, fringes_i);
                                if (InspecCommon._inspection_mode == 2 && !_isCancel)
                                {
                                    if (imgproc.RIBBONLIST.Count == rows)
                                    {
                                        bgw.ReportProgress(109);
                                    }
                                    else
                                    {
                                        bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Fiber count mismatch"));
                                        res = -1;
                                    }
                                }     
                            } else
                            {
                                bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Fiber count mismatch"));
                                res = -1;
                            }
                        }
                    }

                    // Returns the stage to the inner-pass z value (2.5, or 3.5 for super-wide 16
                    // rows) using the second move command; this step runs even after a cancel.
                    switch (rows)
                    {
                        case 12:
                            stageCon.SendMoveCommand_6cenMPO2nd(2.5);
                            break;
                        case 16:
                            stageCon.SendMoveCommand_6cenMPO2nd(!InspecCommon._inspection_super_wide ? 2.5 : 3.5);
                            break;
                    }
                }
                else 
                {
                    // A failed inner move skips every pass and ends with -1.
                    bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Move fail"));
                    res = -1;
                }
            }
            else
            {
                // ROI is restored and _fringe_check is cleared so the failure is visible to code
                // reading that flag; result 0.
                SetImageROI(false);
                bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Fringe not found"));
                res = 0;
                _fringe_check = false;
            }

            // Paths that reach the end leave the shutter set to true and reset camera brightness
            // before returning.
            stageCon.SetBeamShutter(true);
            setCameraBrightness(false);

            // Cancel wins over any res value, including -1.
            if (_isCancel)
            {
                return 2;
            }
            return res;
        }

        /// <summary>
        /// Single-pass variant: it requires a found guide hole, approaches the measuring z in two
        /// moves, and sends the four PRELIST images as they are instead of stitching them. Return
        /// values follow the rules of PortIntfMPO2, with an extra early 0 for "Guidehole not
        /// found".
        /// </summary>
        private int PortIntfMPO3()
        {
            int res = 1;

            stageCon.SetBeamShutter(true);
            setCameraBrightness(false);
            Thread.Sleep(300);
            SetImageROI(true);
            if (runFindFringeStd() > 0)
            {
                DataList.productList[InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = (int)(stageCon.FOCUS);
                SetImageROI(false);
                stageCon.SetBeamShutter(false);
                setCameraBrightness(false);
                Thread.Sleep(300);

                imgproc.ALIGNLIST.Clear();
                imgproc.RIBBONLIST.Clear();
                imgproc.GUIDELIST.Clear();

                int rows = (int)(InspecCommon._sel_jig.dbl_spc);

                // 1st start opos
                _phase_rc = 7;
                PortAutoCenter(0);
                // An af_center of exactly (0,0) after auto-centring is taken as no guide hole
                // found. This return skips the shutter reset at the end.
                if (af_center.X == 0 && af_center.Y == 0)
                {
                    bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Guidehole not found"));
                    return 0;
                }
                Thread.Sleep(50);

                double z_pos = 0;
                // Two-step approach: 12 rows go to 3.7 then 5.5, and 16 rows go to 3.1 then 7.5.
                // For any other row count both moves target 0.
                switch (rows)
                {
                    case 12:
                        z_pos = 3.7;
                        break;
                    case 16:
                        z_pos = 3.1;
                        break;
                }

                // Only the second move's result is checked; this first move's return value is
                // ignored.
                stageCon.SendMoveCommand_6cenMPO(z_pos);
                Thread.Sleep(50);

                switch (rows)
                {
                    case 12:
                        z_pos = 5.5;
                        break;
                    case 16:
                        z_pos = 7.5;
                        break;
                }

                if (stageCon.SendMoveCommand_6cenMPO(z_pos) > 0)
                {
                    // Waits three times the usual port delay before the first frame.
                    Thread.Sleep(InspecCommon._delay_port2 * 3);
                    _capture_frame = true;
                    while (_capture_frame)
                    {
                        Thread.Sleep(10);
                        if (_isCancel)
                        {
                            break;
                        }
                    }
                    InspecCommon._interf_fringe_oversize = false;
                    // Detection parameters differ from PortIntfMPO2, and the ribbon count must
                    // match rows exactly, otherwise the method returns 0.
                    imgproc.findAfCircle(2, 850, false);
                    if (imgproc.RIBBONLIST.Count != rows)
                    {
                        bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Fiber count mismatch"));
                        return 0;
                    }

                    stageCon.SetBeamShutter(true);
                    setCameraBrightness(false);
                    Thread.Sleep(300);

                    _fringe_done = false;
                    for (int i = 0; i < InspecCommon._interf_image_count; i++)
                    {
                        stageCon.SetPiezo(2, i + 1); 
                        Thread.Sleep(_fringe_delay[1]);
                        _capture_frame = true;
                        _fringe_image = i;
                        while (_capture_frame)
                        {
                            Thread.Sleep(10);
                            if (_isCancel)
                            {
                                break;
                            }
                        }
                    }
                    while (!_fringe_done)
                    {
                        Thread.Sleep(10);
                        if (_isCancel)
                        {
                            break;
                        }
                    }
                    stageCon.SetPiezo(0, 0);

                    // Mats sized for the super-wide layout (twice the super width) are
                    // preallocated. If PreInterferometer does not pass, these uninitialised Mats
                    // are what code 107 carries.
                    List<Mat> fringes_i = new List<Mat>();
                    for (int i = 0; i < 4; i++)
                    {
                        Mat overlayedFringes = new Mat(new OpenCvSharp.Size(InspecCommon._interf_fringe_mt_super_size.Width * 2, InspecCommon._interf_fringe_mt_super_size.Height), MatType.CV_32FC1);
                        fringes_i.Add(overlayedFringes);
                    }
                    if (!_isCancel)
                    {
                        _meas_result = imgproc.PreInterferometer();
                        if (_meas_result == InspectionState.Passed)
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                // On Passed, each entry is replaced by a full copy of the PRELIST
                                // image, so the sent Mats take PRELIST's size rather than the
                                // preallocated one.
                                fringes_i[i] = imgproc.PRELIST[i].Clone();
                            }
                        }
                    }

                    if (!_isCancel)
                    {
                        if (imgproc.RIBBONLIST.Count == rows)
                        {
                            bgw.ReportProgress(108, "WAITING");
                            bgw.ReportProgress(107, fringes_i);
                            // In inspection mode 2 an extra 109 follows the 108/107 pair.
                            if (InspecCommon._inspection_mode == 2)
                            {
                                bgw.ReportProgress(109);
                            }
                        } else
                        {
                            bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Fiber count mismatch"));
                            res = -1;
                        }
                    }

                    // z_pos still holds the second approach value (5.5 or 7.5), so this repeats
                    // the measuring position instead of returning to the first step.
                    stageCon.SendMoveCommand_6cenMPO(z_pos);
                }
                else
                {
                    // A failed second move reports "Move fail" and gives -1.
                    bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Move fail"));
                    res = -1;
                }
            } else
            {
                // Same fringe-failure handling as PortIntfMPO2: ROI restored, result 0, and
                // _fringe_check cleared.
                SetImageROI(false);
                bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Fringe not found"));
                res = 0;
                _fringe_check = false;
            }

            stageCon.SetBeamShutter(true);
            setCameraBrightness(false);

            // Cancel overrides res here as well.
            if (_isCancel)
            {
                return 2;
            }
            return res;
        }
    }
}
