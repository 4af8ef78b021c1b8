/*
 * Drives the main window's inspection workflow from string commands given to DetailControl. That
 * method runs an inspection and shows its pass/fail outcome, toggles display options, sends stage
 * abort and error-clear commands, and starts report generation. Results reach the database through
 * the Insert2Database overloads, which check the shared PASSES value and then call Ready2Measure
 * and InsertResults. MEAS_END is set true when a measurement finishes and false on return to live
 * view, and MakeCaptureImage uses it to choose which image to save. The remaining helpers fill the
 * product list, stamp measurement times and numbers, and slide the result panels in or out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using BarcodeStandard;
using DVPCameraType;
using WelraRex.Controls;
using WelraRex.SubWindows;
using SolvoDor;
using SolvoDor.Data;
using SolvoDor.Insp;
using SolvoDor.Intf;
using MaterialDesignThemes.Wpf;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;

#pragma warning disable CS8600
#pragma warning disable CS8601
#pragma warning disable CS8602
#pragma warning disable CS8604
#pragma warning disable CS8618
#pragma warning disable CA1416

namespace WelraRex;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : System.Windows.Window, INotifyPropertyChanged
{
    /// <summary>
    /// Dispatches on the control string. val1 and val2 are read only by the "ASAVE" case. The MULTI
    /// and SINGLE cases call this method again with the result of an inspection, so the outcome
    /// cases below also run as inner calls.
    /// </summary>
    public void DetailControl(string control, int val1, int val2)
    {
        switch (control)
        {
            // Full outcome display: the pass/fail panel slides in, and the defects list also
            // slides in when TEST_MODE is 1. Focus and auto buttons are disabled, and the
            // inspection buttons are switched to offer a return to realtime.
            case "SHOWPF":
                Animation_PassFail(0, true);
                if (TEST_MODE == 1) //Testing
                {
                    Animation_DefectsList(0, true);
                }

                pfcon_1.SetPassFail(DataList.profileList[InspecCommon._profile_idx], imgproc.MULTILIST);
                jigView.SetPortState(stageCon.PORT_ORDER, PASSES, FIND_CRITICAL, InspecCommon._inspection_2d3d);

                btn_invert.IsEnabled = false;
                btn_focus.IsEnabled = false;
                btn_afocus.IsEnabled = false;
                btn_saf.IsEnabled = false;
                btn_sac.IsEnabled = false;
                btn_sat.IsEnabled = false;
                btn_inspection.ToolTip = "Realtime";
                picn_inspection.Kind = PackIconKind.CameraVideo;
                btn_snginsp.ToolTip = "Realtime";
                picn_snginsp.Kind = PackIconKind.CameraVideo;
                btn_ribinsp.ToolTip = "Realtime";
                picn_ribinsp.Kind = PackIconKind.CameraVideo;

                // With auto-save on, a result is stored only if one exists (PASSES > -1) and it
                // passed or failed results are also saved. A failed result without fail-save
                // leaves _success unchanged. With auto-save off, _success is reported as true.
                if (InspecCommon._auto_save)
                {
                    if (PASSES > -1)
                    {
                        if (PASSES == 1 || InspecCommon._fail_save)
                        {
                            InspecCommon._success = Insert2Database(stageCon.PORT_ORDER);
                            // The error box appears only when _frameCount is 1, so failures during
                            // multi-frame runs stay silent.
                            if (InspecCommon._frameCount == 1 && !InspecCommon._success)
                            {
                                MessageBox.Show("Error occurred during measurement.", "Inspection and save result", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                    else
                    {
                        InspecCommon._success = false;
                    }
                }
                else
                {
                    InspecCommon._success = true;
                }

                // Marks the measurement as finished. MakeCaptureImage then saves the processed
                // base image instead of the live frame, until "REALTIME" or "REALONLY" clears the
                // flag.
                MEAS_END = true;
                break;
            // Same result handling and saving as "SHOWPF", but without panel animations, button
            // changes or the single-frame error message.
            case "NSHOWPF":
                pfcon_1.SetPassFail(DataList.profileList[InspecCommon._profile_idx], imgproc.MULTILIST);
                jigView.SetPortState(stageCon.PORT_ORDER, PASSES, FIND_CRITICAL, InspecCommon._inspection_2d3d);

                if (InspecCommon._auto_save)
                {
                    if (PASSES > -1)
                    {
                        if (PASSES == 1 || InspecCommon._fail_save)
                        {
                            InspecCommon._success = Insert2Database(stageCon.PORT_ORDER);
                        }
                    }
                    else
                    {
                        InspecCommon._success = false;
                    }
                }
                else
                {
                    InspecCommon._success = true;
                }

                MEAS_END = true;
                break;
            // No target was found. The pass/fail control is cleared with nulls, and the jig view
            // uses the SetPortState overload without the critical-find argument.
            case "NNOTFOUND":
                pfcon_1.SetPassFail(null, null);
                jigView.SetPortState(stageCon.PORT_ORDER, PASSES, InspecCommon._inspection_2d3d);
                MEAS_END = true;
                break;
            // Animated form of "NNOTFOUND". It also disables btn_acenter, which the "SHOWPF" case
            // leaves as it is.
            case "NOTFOUND":
                Animation_PassFail(0, true);
                if (TEST_MODE == 1) //Testing
                {
                    Animation_DefectsList(0, true);
                }

                pfcon_1.SetPassFail(null, null);
                jigView.SetPortState(stageCon.PORT_ORDER, PASSES, InspecCommon._inspection_2d3d);

                btn_invert.IsEnabled = false;
                btn_focus.IsEnabled = false;
                btn_afocus.IsEnabled = false;
                btn_acenter.IsEnabled = false;
                btn_saf.IsEnabled = false;
                btn_sac.IsEnabled = false;
                btn_sat.IsEnabled = false;
                btn_inspection.ToolTip = "Realtime";
                picn_inspection.Kind = PackIconKind.CameraVideo;
                btn_snginsp.ToolTip = "Realtime";
                picn_snginsp.Kind = PackIconKind.CameraVideo;
                btn_ribinsp.ToolTip = "Realtime";
                picn_ribinsp.Kind = PackIconKind.CameraVideo;

                MEAS_END = true;
                break;
            // Each call flips _scratches_origin between 0 and 1 and redraws. Nothing happens while
            // no image is shown.
            case "SCRTEST":
                if (mCaptureImage1.Source == null)
                {
                    return;
                }

                InspecCommon._scratches_origin = InspecCommon._scratches_origin == 0 ? 1 : 0;
                // The redrawn frame is stored before the ready flag is raised, so a reader that
                // checks the flag finds the new Mat.
                globalData._mMat = imgproc.DisplayInspection(DataList.profileList[InspecCommon._profile_idx]);
                globalData._isMainFrameReady = true;
                break;
            // Returns to live view. It slides the panels out, restores the menu state and clears
            // both the running flag and MEAS_END.
            case "REALTIME":
                Animation_PassFail(0, false);
                if (TEST_MODE == 1) //Testing
                {
                    Animation_DefectsList(0, false);
                }
                setMenuState(1);
                INSPECTION_RUNNING = false;
                MEAS_END = false;
                break;
            case "REALONLY":
                MEAS_END = false;
                break;
            // Runs the inspection on the current profile and maps its state to an outcome case.
            // NOTFOUNDS is the only not-found state that uses the animated "NOTFOUND" case.
            // NOTFOUND, NNOTFOUND and NNNOTFOUND all use the quiet "NNOTFOUND" case.
            case "MULTI":
            case "SINGLE":
                if (mCaptureImage1.Source == null)
                {
                    return;
                }

                switch (imgproc.StartInspection(DataList.profileList[InspecCommon._profile_idx], true))
                {
                    case InspectionState.NOTFOUND:
                        DetailControl("NNOTFOUND", 0, 0);
                        break;
                    case InspectionState.SHOWPASSFAIL:
                        DetailControl("SHOWPF", 0, 0);
                        break;
                    case InspectionState.NSHOWPASSFAIL:
                        DetailControl("NSHOWPF", 0, 0);
                        break;
                    case InspectionState.NOTFOUNDS:
                        DetailControl("NOTFOUND", 0, 0);
                        break;
                    case InspectionState.NNOTFOUND:
                        DetailControl("NNOTFOUND", 0, 0);
                        break;
                    case InspectionState.NNNOTFOUND:
                        DetailControl("NNOTFOUND", 0, 0);
                        break;
                }

                // The inspection overlay is redrawn after any outcome, including not-found states.
                globalData._mMat = imgproc.DisplayInspection(DataList.profileList[InspecCommon._profile_idx]);
                globalData._isMainFrameReady = true;
                break;
            case "OVERLAY":
                if (mCaptureImage1.Source == null)
                {
                    return;
                }

                // Flips the overlay flag and redraws with the current profile.
                imgproc.OVERLAY = !imgproc.OVERLAY;
                globalData._mMat = imgproc.DisplayInspection(DataList.profileList[InspecCommon._profile_idx]);
                globalData._isMainFrameReady = true;
                break;
            case "CONTRAST":
                if (mCaptureImage1.Source == null)
                {
                    return;
                }

                // Cycles CONTRAST through 0, 1, 2 and back to 0. For example, 2 becomes 0.
                imgproc.CONTRAST = imgproc.CONTRAST < 2 ? imgproc.CONTRAST + 1 : 0;
                globalData._mMat = imgproc.DisplayInspection(DataList.profileList[InspecCommon._profile_idx]);
                globalData._isMainFrameReady = true;
                break;
            case "REPORTS":
                // Reports can be created only while _smode is empty, meaning no other mode is
                // active.
                if (!_smode.Equals("", StringComparison.Ordinal))
                {
                    return;
                }

                if (PASSES == -1)
                {
                    MessageBox.Show("No inspection results.", "No results", MessageBoxButton.OK, MessageBoxImage.Stop);
                }
                else if (MessageBox.Show(string.Format("Creating inspection result file. Would you like to continue?\n[Holder: {0}, SerialNo: {1}]", cbx_jig.SelectedIndex > 0 ? cbx_jig.Text : string.Empty, tbx_serial.Text.Trim().Length > 0 ? tbx_serial.Text.Trim() : string.Empty), "[EXCEL] Report file", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.No)
                {
                    // Progress value 51 is sent through the background worker before SMODE
                    // switches to "EXCEL".
                    bgw.ReportProgress(51);
                    SMODE = "EXCEL";
                }

                break;
            // Stops the stage when it is connected. REQ_WAIT is cleared before and after the "A"
            // command, so the send does not wait for a reply and no wait state remains afterwards.
            case "ZSTP":
                if (stageCon.CON_STATE)
                {
                    stageCon.InitProcess();
                    stageCon.REQ_WAIT = false;
                    stageCon.SendCommand("A\n", "Abort prosess", string.Empty, false);
                    stageCon.REQ_WAIT = false;
                }

                break;
            // Same stage abort as "ZSTP", but it also sets the cancel flag and clears both
            // frame-capture flags, so a running capture sequence stops too.
            case "ABORT":
                if (stageCon.CON_STATE)
                {
                    _isCancel = true;
                    stageCon.InitProcess();
                    stageCon.REQ_WAIT = false;
                    stageCon.SendCommand("A\n", "Abort prosess", string.Empty, false);
                    stageCon.REQ_WAIT = false;
                    _capture_frame = false;
                    _fringe_frame = false;
                }

                break;
            case "ASAVE":
                // val1 > 0 turns the label on, and val2 > 0 adds the fail-save note. For example,
                // (1, 1) shows "AUTOSAVE ON (+ FAIL)" and (0, 1) shows "AUTOSAVE OFF".
                lbl_asave.Content = val1 > 0 ? string.Format("AUTOSAVE ON{0}", val2 > 0 ? " (+ FAIL)" : string.Empty) : "AUTOSAVE OFF";
                break;
            case "ERRCLR":
                // Sends four stage commands in a fixed order: unlock, clear the error state,
                // enable the motors, then disable the R axis drive.
                if (stageCon.CON_STATE)
                {
                    stageCon.SendCommand("E0\n", "Unlock", string.Empty, false);
                    stageCon.SendCommand("*CLR\n", "Clear error state", string.Empty, false);
                    stageCon.SendCommand("E1\n", "Motor Enable.", string.Empty, false);
                    stageCon.SendCommand("mot:dri:enab R,0\n", "Motor Axis-R Disable.", string.Empty, false);
                }

                break;
            // Requests a capture by setting the capture mode before raising _capture1. "WORKONLY"
            // differs only in the mode string.
            case "WORKER":
                _cmode1 = "TEST";
                _capture1 = true;
                break;
            case "WORKONLY":
                _cmode1 = "ONLY";
                _capture1 = true;
                break;
            case "NSHOWIF": //3D Inspection
                // In jig mode 1, the port list is indexed by PORT_ORDER * spacing + MPO_INDEX. For
                // example, spacing 12, PORT_ORDER 2 and MPO_INDEX 5 give index 29. In any other
                // mode the index is PORT_ORDER itself.
                int _spacing = InspecCommon._jig_mode == 1 ? (int) SELJIG.dbl_spc : 0;
                int _order = InspecCommon._jig_mode == 1 ? stageCon.PORT_ORDER * _spacing + stageCon.MPO_INDEX : stageCon.PORT_ORDER;
                // The stored port number is 1-based. The subtraction makes it a 0-based index into
                // rviewList.
                int _port = SELJIG.portList[_order].port - 1;

                // PASSES starts as -1, which means no result. It stays -1 if the fit fails or no
                // profile is selected, and Insert2Database then refuses to save.
                PASSES = -1;
                // A ferrule_id above 1 passes ferrule_id - 2, and any other value passes 1. So
                // both 1 and 3 give 1.
                SphereFitResult _sfresult2 = imgproc.InterferometerAnalysis(SELJIG.ferrule_id > 1 ? SELJIG.ferrule_id - 2 : 1, _port, true);
                if (_sfresult2 != null)
                {
                    imgproc.rviewList[_port].roc = string.Format(
                        "{0:F2} mm",
                        _sfresult2.Result.ferrule_roc
                    );

                    imgproc.rviewList[_port].apex = string.Format(
                        "{0:F2} um",
                        _sfresult2.Result.apex_off
                    );

                    // Fiber height is scaled by 1000 for display in nm. The same scaled value is
                    // checked against the limits below.
                    imgproc.rviewList[_port].height = string.Format(
                        "{0:F2} nm",
                        _sfresult2.Result.fiber_ht * 1000
                    );

                    bool failflag = true;
                    if (InspecCommon._profile_idx > -1)
                    {
                        List<IntfItem> _intf = DataList.profileList[InspecCommon._profile_idx].intfList;
                        // The fiber maximum is written into item 3 of the profile before any
                        // limits are read, so the item 3 limits read below see that update.
                        DATA.setInterProfileMax(_intf, 3, _sfresult2.Result.fiber_max);

                        (double actmin, double actmax) = DATA.getInterProfileMinMax(_intf, 1);
                        // A limit pair of (0, 0) means no limit, so the result field keeps its
                        // earlier value. Otherwise a value inside [min, max] gives 1. For example,
                        // a ROC of 15.2 with limits 10 to 25 gives 1.
                        if (actmin != 0 || actmax != 0)
                        {
                            imgproc.rviewList[_port].roc_res = _sfresult2.Result.ferrule_roc < actmin || _sfresult2.Result.ferrule_roc > actmax ? 0 : 1;
                        }

                        (actmin, actmax) = DATA.getInterProfileMinMax(_intf, 2);
                        if (actmin != 0 || actmax != 0)
                        {
                            imgproc.rviewList[_port].apex_res = _sfresult2.Result.apex_off < actmin || _sfresult2.Result.apex_off > actmax ? 0 : 1;
                        }

                        (actmin, actmax) = DATA.getInterProfileMinMax(_intf, 3);
                        if (actmin != 0 || actmax != 0)
                        {
                            imgproc.rviewList[_port].height_res = _sfresult2.Result.fiber_ht * 1000d < actmin || _sfresult2.Result.fiber_ht * 1000d > actmax ? 0 : 1;
                        }

                        // Any result that was checked and failed (0) clears failflag. Results of
                        // -1 (not checked) are ignored, so failflag true means the port passed.
                        if (imgproc.rviewList[_port].roc_res > -1)
                        {
                            if (imgproc.rviewList[_port].roc_res == 0)
                            {
                                failflag = false;
                            }
                        }

                        if (imgproc.rviewList[_port].apex_res > -1)
                        {
                            if (imgproc.rviewList[_port].apex_res == 0)
                            {
                                failflag = false;
                            }
                        }

                        if (imgproc.rviewList[_port].height_res > -1)
                        {
                            if (imgproc.rviewList[_port].height_res == 0)
                            {
                                failflag = false;
                            }
                        }

                        // ipass and ifail are mutually exclusive: one is 1 and the other -1.
                        if (failflag)
                        {
                            imgproc.rviewList[_port].ipass = 1;
                            imgproc.rviewList[_port].ifail = -1;
                        }
                        else
                        {
                            imgproc.rviewList[_port].ipass = -1;
                            imgproc.rviewList[_port].ifail = 1;
                        }

                        PASSES = failflag ? 1 : 0;
                    }

                    // Angle and key error are filled only for the APC type. Otherwise they keep
                    // their earlier text.
                    if (_apc_type)
                    {
                        imgproc.rviewList[_port].angle = string.Format(
                            "{0:F2} °",
                            _sfresult2.Result.angle_err
                        );

                        imgproc.rviewList[_port].key_error = string.Format(
                            "{0:F2} °",
                            _sfresult2.Result.key_err
                        );
                    }
                }
                else
                {
                    // The fit failed, so every display field is reset to N/A or -1 and the save
                    // status becomes false.
                    imgproc.rviewList[_port].roc = "N/A";
                    imgproc.rviewList[_port].apex = "N/A";
                    imgproc.rviewList[_port].height = "N/A";
                    imgproc.rviewList[_port].roc_res = -1;
                    imgproc.rviewList[_port].apex_res = -1;
                    imgproc.rviewList[_port].height_res = -1;
                    imgproc.rviewList[_port].angle = "N/A";
                    imgproc.rviewList[_port].key_error = "N/A";
                    imgproc.rviewList[_port].ipass = -1;
                    imgproc.rviewList[_port].ifail = -1;

                    InspecCommon._success = false;
                }

                jigView.SetPortState(stageCon.PORT_ORDER, PASSES, InspecCommon._inspection_2d3d);
                // When an unwrapped phase map exists, the unwrapped window processes it first, and
                // then its bitmap is copied into the port's row. Without a map, that window's
                // image is cleared.
                if (imgproc.MUNWRAP != null)
                {
                    frmUnwrapped.TestPhaseMap();
                    imgproc.rviewList[_port].index = _port;
                    imgproc.rviewList[_port].unwrap = imgproc.MUNWRAP.ToWriteableBitmap();
                    imgproc.rviewList[_port].image_i = frmUnwrapped.BITMAPIMAGE;
                }
                else
                {
                    frmUnwrapped.BITMAPIMAGE = null;
                }

                if (InspecCommon._auto_save)
                {
                    // No PASSES > -1 check here. A missing result with fail-save on reaches
                    // Insert2Database, which returns false.
                    if (PASSES == 1 || InspecCommon._fail_save)
                    {
                        InspecCommon._success = Insert2Database(_sfresult2);
                    }
                }

                MEAS_END = true;
                break;
        }
    }

    /// <summary>
    /// Saves the result for the given port order. PASSES == -1 means there is no result and returns
    /// false. Messages appear only when auto-save is off, so auto-saved runs are silent. If
    /// Ready2Measure fails, it returns false without a message.
    /// </summary>
    public bool Insert2Database(int _port_order)
    {
        if (PASSES == -1)
        {
            if (!InspecCommon._auto_save)
            {
                MessageBox.Show("No inspection results.", "No results", MessageBoxButton.OK, MessageBoxImage.Stop);
            }

            return false;
        }

        if (Ready2Measure())
        {
            if (InsertResults(_port_order))
            {
                if (!InspecCommon._auto_save)
                {
                    MessageBox.Show("Results saved.", "Inspection results", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                return true;
            }

            if (!InspecCommon._auto_save)
            {
                MessageBox.Show("Save failed.", "Inspection results", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Interferometer form of the port-order overload, with the same PASSES check and messages. It
    /// stores the sphere-fit result through InsertResults.
    /// </summary>
    public bool Insert2Database(SphereFitResult sfr)
    {
        if (PASSES == -1)
        {
            if (!InspecCommon._auto_save)
            {
                MessageBox.Show("No inspection results.", "No results", MessageBoxButton.OK, MessageBoxImage.Stop);
            }

            return false;
        }

        if (Ready2Measure())
        {
            if (InsertResults(sfr))
            {
                if (!InspecCommon._auto_save)
                {
                    MessageBox.Show("Results saved.", "Interferometer results", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                return true;
            }

            if (!InspecCommon._auto_save)
            {
                MessageBox.Show("Save failed.", "Interferometer results", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Unlike the other overloads, it has no PASSES check, so it saves whatever MT ferrule result
    /// it is given once Ready2Measure succeeds.
    /// </summary>
    public bool Insert2Database(MTFerruleResult mtfr, int _port_order)
    {
        if (Ready2Measure())
        {
            if (InsertResults(mtfr, _port_order))
            {
                if (!InspecCommon._auto_save)
                {
                    MessageBox.Show("Results saved.", "Inspection results", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                return true;
            }

            if (!InspecCommon._auto_save)
            {
                MessageBox.Show("Save failed.", "Inspection results", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return false;
        }

        return false;
    }

    private void SetMeasureDatetime()
    {
        // The timestamps are reset only when the selected product id or the trimmed serial differs
        // from the stored ones. Repeated measurements of the same part therefore share one
        // measurement time.
        if (!((UserComboObject) cbx_product.SelectedItem).getUserValue1.ToString().Equals(InspecCommon._product_id) || !tbx_serial.Text.Trim().Equals(InspecCommon._serial_no))
        {
            // Spaces in the product name become underscores.
            InspecCommon._product_name = ((UserComboObject) cbx_product.SelectedItem).getUserDisplayName.Replace(" ", "_");
            InspecCommon._serial_no = tbx_serial.Text.Trim();
            InspecCommon._msr_datetime = DateTime.Now;
            // The second timestamp is always exactly one second after the first.
            InspecCommon._msr_datetime_2nd = InspecCommon._msr_datetime.AddSeconds(1);
        }
    }

    /// <summary>
    /// Builds a measurement number from a ten-digit minute stamp (yyMMddHHmm) and a sequence of at
    /// least three digits. The sequence continues the stored value only when that value's first ten
    /// characters match the current minute. Otherwise it restarts at 1. For example, a stored value
    /// of the current stamp followed by "007" yields that stamp followed by "008".
    /// </summary>
    private string SetAutoNumber()
    {
        InspecCommon._msr_number = 1;
        string _value = DBConnection.ExecuteQueryR1(string.Format(
            "SELECT POS_VAL AS RVAL1 FROM TB_POSITION WHERE DEVICE_ID = {0} AND CODE = 3;",
            Appenv._device_id
        ));

        // Values of ten characters or fewer, or a null value, leave the sequence at 1.
        if (_value != null && _value.Length > 10)
        {
            if (_value.Substring(0, 10).Equals(DateTime.Now.ToString("yyMMddHHmm")))
            {
                InspecCommon._msr_number = int.Parse(_value.Substring(10)) + 1;
            }
        }

        // D3 pads to three digits but does not cut longer values, so 1000 gives four digits.
        // Substring(10) still reads the whole sequence on the next call.
        string _msr_number = string.Format("{0}{1:D3}",
            DateTime.Now.ToString("yyMMddHHmm"), InspecCommon._msr_number);

        // Writes the new number back to position code 3, the row read above, so the next call
        // continues from it.
        DATA.UpdatePosition(3, _msr_number);

        return _msr_number;
    }

    /// <summary>
    /// Rebuilds the product combo. Index 0 is always a "SELECT" placeholder with a null value. Only
    /// products whose jig_id equals the selected jig's id are added, each labelled with a
    /// zero-padded jig id, such as "007 Name". With no jig selected, only the placeholder remains.
    /// The selection is reset to the placeholder.
    /// </summary>
    public void refreshProduct()
    {
        cbx_product.Items.Clear();
        _ = cbx_product.Items.Add(new UserComboObject("SELECT", null));

        if (InspecCommon._jig_idx > -1)
        {
            for (int i = 0; i < DataList.productList.Count; i++)
            {
                if (DataList.productList[i].jig_id == DataList.jigList[InspecCommon._jig_idx].id)
                {
                    _ = cbx_product.Items.Add(
                        new UserComboObject(
                            string.Format("{0:D3} {1}", DataList.productList[i].jig_id, DataList.productList[i].name),
                            DataList.productList[i].id));
                }
            }
        }

        cbx_product.SelectedIndex = 0;
    }

    private void CheckDefectsInfo()
    {
        // The defects list is told only whether any defect positions exist.
        dlcon_1.SetDefectsList((imgproc.POSLIST.Count > 0));
    }

    /// <summary>
    /// Saves a PNG under HomeDir\capture\yyyyMMdd, creating the folder when needed. The file name
    /// is a yyyyMMddHHmmss stamp, followed by an underscore and fileName when fileName is not
    /// empty.
    /// </summary>
    public void MakeCaptureImage(string fileName)
    {
        string _timeInfo = DateTime.Now.ToString("yyyyMMddHHmmss");
        _saveDirectory = string.Format(@"{0}\capture\{1}", Appenv.HomeDir, _timeInfo.Substring(0, 8));
        _ = Directory.CreateDirectory(_saveDirectory);

        if (fileName.Length > 0)
        {
            _fileName = string.Format("{0}_{1}", _timeInfo, fileName);
        }
        else
        {
            _fileName = _timeInfo;
        }

        // Before a measurement ends, the image on screen is saved. After it ends, the processed
        // base image from imgproc is saved instead.
        if (!MEAS_END)
        {
            _ = Cv2.ImWrite(string.Format(@"{0}\{1}.png", _saveDirectory, _fileName), ((WriteableBitmap) mCaptureImage1.Source).ToMat());
        }
        else
        {
            _ = Cv2.ImWrite(string.Format(@"{0}\{1}.png", _saveDirectory, _fileName), imgproc.MBASE);
        }
    }

    /// <summary>
    /// Slides the pass/fail grid in (_stat true) or out by moving its right margin between -140 and
    /// 0 over 300 ms. HoldEnd keeps the final margin after the animation ends. Only _side 0 has a
    /// target, and other values do nothing.
    /// </summary>
    private void Animation_PassFail(int _side, bool _stat)
    {
        ThicknessAnimation _tapf1 = new();
        _tapf1.AccelerationRatio = 1;
        _tapf1.Duration = new Duration(TimeSpan.FromMilliseconds(300));
        _tapf1.FillBehavior = FillBehavior.HoldEnd;
        if (_stat)
        {
            _tapf1.From = new Thickness(0, 0, -140, 0);
            _tapf1.To = new Thickness(0, 0, 0, 0);
        }
        else
        {
            _tapf1.From = new Thickness(0, 0, 0, 0);
            _tapf1.To = new Thickness(0, 0, -140, 0);
        }

        if (_side == 0)
        {
            grd_passfail1.BeginAnimation(MarginProperty, _tapf1);
        }
    }

    /// <summary>
    /// Same slide for the defects list, but along the left margin between -150 and 0. Only _side 0
    /// is animated.
    /// </summary>
    private void Animation_DefectsList(int _side, bool _stat)
    {
        ThicknessAnimation _tapf2 = new();
        _tapf2.AccelerationRatio = 1;
        _tapf2.Duration = new Duration(TimeSpan.FromMilliseconds(300));
        _tapf2.FillBehavior = FillBehavior.HoldEnd;
        if (_stat)
        {
            _tapf2.From = new Thickness(-150, 0, 0, 0);
            _tapf2.To = new Thickness(0, 0, 0, 0);
        }
        else
        {
            _tapf2.From = new Thickness(0, 0, 0, 0);
            _tapf2.To = new Thickness(-150, 0, 0, 0);
        }

        if (_side == 0)
        {
            grd_deflist1.BeginAnimation(MarginProperty, _tapf2);
        }
    }

    /// <summary>
    /// Widens the jig view's right margin from 36 to 266 when _stat is true, and narrows it back
    /// otherwise. The other three margins stay at 36.
    /// </summary>
    private void Animation_JigView(bool _stat)
    {
        ThicknessAnimation _taview = new();
        _taview.AccelerationRatio = 1;
        _taview.Duration = new Duration(TimeSpan.FromMilliseconds(300));
        _taview.FillBehavior = FillBehavior.HoldEnd;
        if (_stat)
        {
            _taview.From = new Thickness(36, 36, 36, 36);
            _taview.To = new Thickness(36, 36, 266, 36);
        }
        else
        {
            _taview.From = new Thickness(36, 36, 266, 36);
            _taview.To = new Thickness(36, 36, 36, 36);
        }

        vbx_jig.BeginAnimation(MarginProperty, _taview);
    }
}
