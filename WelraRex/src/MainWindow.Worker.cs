/*
 * Runs the main window's background worker: a polling loop that reads the requested mode string
 * and carries out one stage, camera, focus or inspection routine per request, then falls back to a
 * 10 ms idle wait. The routines coordinate with other threads only through shared fields used as
 * handshakes. The worker sets _capture_frame, _waiting or _inspection_frame_ns and polls until
 * those are cleared elsewhere or until _fringe_done or MEAS_END is set, while _isCancel aborts any
 * wait. Routines end by clearing SMODE, and many report numeric progress codes through
 * ReportProgress. The loop stops on a cancellation request, or earlier through a return on a
 * homing or move error in some modes.
 */
using WelraRex.Controls;
using SolvoDor;
using SolvoDor.Data;
using SolvoDor.Insp;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using SkiaSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Controls.Ribbon;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;

namespace WelraRex
{
    public partial class MainWindow : System.Windows.Window, INotifyPropertyChanged
    {

        #region ***   Functions   ***
        /// <summary>
        /// DoWork handler of the BackgroundWorker, so everything here runs off the UI thread.
        /// ReportProgress raises ProgressChanged, which is where each numeric code in this method
        /// is acted on. One pass of the outer loop handles whatever mode is pending and then clears
        /// the per-pass cancel flag.
        /// </summary>
        private void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Only checked between passes. CancellationPending becomes true after CancelAsync, but
            // no routine inside the switch reads it, so a running routine finishes, or is ended
            // through _isCancel, before the loop notices.
            while (!bgw.CancellationPending)
            {
                // Dispatches on the _smode field. An empty or unrecognised value falls into
                // default, which only sleeps, so the loop idles until a mode is requested.
                switch (_smode)
                {
                    // Runs imgproc.initTorchSharp on the worker thread, so the UI thread is not
                    // held while it executes, then clears the request.
                    case "INITML":
                        imgproc.initTorchSharp();
                        SMODE = string.Empty;
                        break;
                    // Waits _bgw_delay milliseconds only when it is positive, then reports code
                    // 10. The work this mode stands for beyond the delay is left to whatever
                    // handles that code.
                    case "DEVICE":
                        if (_bgw_delay > 0)
                        {
                            Thread.Sleep(_bgw_delay);
                        }
                        bgw.ReportProgress(10);
                        SMODE = string.Empty;
                        break;
                    // MakeExcelFile runs to completion on the worker thread before code 50 is
                    // reported.
                    case "EXCEL":
                        MakeExcelFile();
                        bgw.ReportProgress(50);
                        SMODE = string.Empty;
                        break;
                    // Finds the ribbon circle in one captured frame. When _inspection_mode is not
                    // 0, SetBeamShutter(false) and switchCamara run first with 500 ms to settle.
                    // At the end SetBeamShutter(true) and a second switchCamara run in every mode,
                    // so the start and end calls are not symmetric when the mode is 0.
                    case "FINDRIBCEN":
                        if (SolvoDor.Insp.InspecCommon._inspection_mode != 0)
                        {
                            stageCon.SetBeamShutter(false);
                            switchCamara();
                            Thread.Sleep(500);
                        }
                        // Previous ribbon results are cleared and the MIFBACK image released
                        // before capturing, so findAfCircle works only on data from this run.
                        imgproc.RIBBONLIST.Clear();
                        if (imgproc.MIFBACK != null)
                        {
                            imgproc.MIFBACK.Release();
                        }
                        // Frame handshake: setting _capture_frame asks for the next frame, and the
                        // worker polls every 10 ms until the flag is cleared elsewhere. A cancel
                        // ends the wait, but findAfCircle and the shutter and camera restore below
                        // still run.
                        _capture_frame = true;
                        while (_capture_frame)
                        {
                            Thread.Sleep(10);
                            if (_isCancel)
                            {
                                break;
                            }
                        }
                        imgproc.findAfCircle(1, 0, true);
                        stageCon.SetBeamShutter(true);
                        switchCamara();
                        SMODE = string.Empty;
                        break;
                    // Height check on the port in view. After SetBeamShutter(true) and a
                    // _delay_port2 settle, PortIntfHeight runs. Only result 1 has a visible effect
                    // here; 0 and 2 fall through unchanged.
                    case "CHKRIBHEI":
                        bgw.ReportProgress(71);
                        jigView.INSPECTION = true;
                        stageCon.SetBeamShutter(true);
                        Thread.Sleep(SolvoDor.Insp.InspecCommon._delay_port2);
                        // _system_error is reset before every inspection call in this method, so
                        // only a -1 result from the current call sets it to 1. CheckRibbonResume
                        // and later modes read it.
                        _system_error = 0;
                        int iret = PortIntfHeight();
                        switch (iret)
                        {
                            case -1: // IN_CANCEL
                                _system_error = 1;
                                break;
                            case 0: // IN_ON_GOING
                                break;
                            case 1: // IN_SUCCEED
                                // vmc is created once, on first success, and reused afterwards,
                                // each time given the current MIFBACK. Dispatcher.Invoke runs this
                                // on the UI thread and blocks the worker until Show has returned.
                                Dispatcher.Invoke(() =>
                                {
                                    if (vmc == null) { vmc = new ViewMultiCore(); }
                                    vmc.SetImage(imgproc.MIFBACK);
                                    vmc.Show();
                                });
                                break;
                            case 2: // IN_FAILED
                                break;
                        }
                        // INSPECTION stays true for the whole check plus 500 ms, whatever the
                        // result.
                        Thread.Sleep(500);
                        jigView.INSPECTION = false;
                        SMODE = string.Empty;
                        break;
                    // Captures frames at successive piezo positions. For each of
                    // _interf_image_count steps the piezo goes to step i+1, the worker waits the
                    // stage delay, requests one frame and stores its index in _fringe_image for
                    // the frame-handling code.
                    case "INTERF":
                        _fringe_done = false;
                        // Jig mode 0 uses piezo stage 1 with _fringe_delay[0]; every other jig
                        // mode uses stage 2 with _fringe_delay[1]. For example, 5 images in jig
                        // mode 0 give SetPiezo(1,1) through SetPiezo(1,5).
                        int _pz_stage = SolvoDor.Insp.InspecCommon._jig_mode == 0 ? 1 : 2;
                        for (int i = 0; i < SolvoDor.Insp.InspecCommon._interf_image_count; i++)
                        {
                            stageCon.SetPiezo(_pz_stage, i + 1);
                            Thread.Sleep(_pz_stage == 1 ? _fringe_delay[0] : _fringe_delay[1]);
                            _capture_frame = true;
                            _fringe_image = i;
                            while (_capture_frame)
                            {
                                Thread.Sleep(10);
                                // A cancel ends only this frame wait. The for loop still sets the
                                // remaining piezo positions, and each of those waits ends after
                                // one 10 ms sleep, because _isCancel stays true until the pass
                                // ends.
                                if (_isCancel)
                                {
                                    break;
                                }
                            }
                        }
                        // Polls every 100 ms for _fringe_done. This method only ever sets it to
                        // false, so the wait ends when the processing side sets it or when a
                        // cancel arrives.
                        while (!_fringe_done)
                        {
                            Thread.Sleep(100);
                            if (_isCancel)
                            {
                                break;
                            }
                        }
                        // SetPiezo(0, 0) runs after both success and cancel, so the piezo is
                        // returned to 0 before code 106 is reported.
                        stageCon.SetPiezo(0, 0);
                        bgw.ReportProgress(106);
                        SMODE = string.Empty;
                        break;
                    // Autofocus at the current position. Focus starts at _default_focus and waits
                    // _delay_focus2 ms in jig mode 1, otherwise _delay_focus1, before
                    // runAutoFocus2 runs with the image ROI enabled.
                    case "AFOCUS":
                        stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                        Thread.Sleep(SolvoDor.Insp.InspecCommon._jig_mode == 1 ? SolvoDor.Insp.InspecCommon._delay_focus2 : SolvoDor.Insp.InspecCommon._delay_focus1);
                        SetImageROI(true);
                        int retaf = runAutoFocus2();
                        // On cancel (-1) or incomplete (0), FOCUS goes back to _default_focus so a
                        // partial search does not leave it at an intermediate value. On 1 or any
                        // other value, the focus found by runAutoFocus2 is kept.
                        switch (retaf)
                        {
                            case -1: // AFAIL_CANCEL
                                stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                                break;
                            case 0: // AFAIL_INCOMPLETE
                                stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                                break;
                            case 1: // AFAIL_COMPLETE
                                break;
                            default:
                                break;
                        }
                        // _start_fc is cleared and the ROI turned off whatever the autofocus
                        // result was.
                        _start_fc = false;
                        SetImageROI(false);
                        SMODE = string.Empty;
                        break;
                    // Only raises START_CC. Nothing in this loop performs the centring itself.
                    case "ACENTER":
                        START_CC = true;
                        SMODE = string.Empty;
                        break;
                    // Focus preparation: homes the stage and waits for HOMING to drop, with a
                    // cancel reporting code 30 and ending the wait. It then runs a phase loop with
                    // focus at _default_focus.
                    case "FOCUS":
                        stageCon.itsHoming();
                        while (stageCon.HOMING)
                        {
                            Thread.Sleep(100);
                            if (_isCancel)
                            {
                                bgw.ReportProgress(30);
                                break;
                            }
                        }
                        stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                        _phase = 0;
                        // Phase loop: each pass runs one phase and sets the next. The loop exits
                        // only once _isCancel is true, either from an outside cancel or from phase
                        // 4 marking completion. Phase 9 only sleeps, so after phases 0, 1 and 8
                        // the loop rests there until _phase or _isCancel is changed from another
                        // thread.
                        while (!_isCancel)
                        {
                            switch (_phase)
                            {
                                case 0:
                                    // Phase 0 moves the live X/Y/Z corrections into the
                                    // _dir_correction fields and zeroes the live ones, so the port
                                    // move below runs with zero correction. A cancel later copies
                                    // them back; completion through phase 4 leaves them in the
                                    // _dir_correction fields.
                                    stageCon.PORT_ORDER = -1;
                                    StageCommon._dir_correction_x = StageCommon._correction_x;
                                    StageCommon._dir_correction_y = StageCommon._correction_y;
                                    StageCommon._dir_correction_z = StageCommon._correction_z;
                                    StageCommon._correction_x = 0;
                                    StageCommon._correction_y = 0;
                                    StageCommon._correction_z = 0;
                                    // Move-and-wait pattern used throughout: send the move, set
                                    // _waiting, then poll every 100 ms until _waiting is cleared
                                    // elsewhere, REQ_WAIT drops, or a cancel arrives. If REQ_WAIT
                                    // is already false, the wait ends after a single sleep.
                                    stageCon.SendMoveCommand_Port(false, true, false);
                                    _waiting = true;
                                    while (_waiting)
                                    {
                                        Thread.Sleep(100);
                                        if (!stageCon.REQ_WAIT || _isCancel)
                                        {
                                            break;
                                        }
                                    }
                                    _phase = 1;
                                    break;
                                case 1:
                                    // Only when homing has not completed is Z moved by the
                                    // negative of its current reading, with the same wait. Code 60
                                    // is reported and phase 8 follows either way.
                                    if (!stageCon.HOMING_COMPLETE)
                                    {
                                        stageCon.SendMoveCommand_LR(2, -stageCon.NOW_POSITION_Z, true);
                                        _waiting = true;
                                        while (_waiting)
                                        {
                                            Thread.Sleep(100);
                                            if (!stageCon.REQ_WAIT || _isCancel)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    bgw.ReportProgress(60);
                                    _phase = 8;
                                    break;
                                case 3:
                                    // Phase 3 calls SetMovePosition and hands over to phase 4,
                                    // which ends the routine.
                                    stageCon.SetMovePosition();
                                    _phase = 4;
                                    break;
                                case 4:
                                    // _pre_focus makes ALLM, ALLM2, ALLCHK, ALLIM and ALL23 skip
                                    // their own homing. Setting _isCancel is how this phase leaves
                                    // the loop, and the phase value 4 is what the block after the
                                    // loop uses to tell completion from an outside cancel.
                                    _pre_focus = true;
                                    _isCancel = true;
                                    break;
                                case 5:
                                    // Brightness sweep: BRIGHTNESS rises from 70 to at most 149.
                                    // Each value is reported with code 62 and given 200 ms, then a
                                    // frame is requested and the histogram computed 300 ms later.
                                    // This capture does not poll _capture_frame; only the fixed
                                    // sleep separates the request from CalcHistogram.
                                    for (int i = 70; i < 150; i++)
                                    {
                                        BRIGHTNESS = i;
                                        bgw.ReportProgress(62, BRIGHTNESS);
                                        Thread.Sleep(200);
                                        _capture_frame = true;
                                        Thread.Sleep(300);
                                        imgproc.CalcHistogram(0);
                                        // Stops at the first value whose mean exceeds 215, or on
                                        // cancel, and steps back one. If the mean first passes 215
                                        // at 96, BRIGHTNESS ends at 95 and is reported again. If
                                        // no value passes, 149 remains.
                                        if (_isCancel || imgproc.PCAL.mean > 215)
                                        {
                                            BRIGHTNESS = i - 1;
                                            bgw.ReportProgress(62, BRIGHTNESS);
                                            Thread.Sleep(200);
                                            break;
                                        }
                                    }
                                    _phase = 9;
                                    break;
                                case 8:
                                    // SendMoveCorrectionAPC is given ferrule_id - 2, so id 3 gives
                                    // index 1. Ids of 1 or less skip it, and phase 9 follows in
                                    // both cases.
                                    if (SELJIG.ferrule_id > 1)
                                    {
                                        Thread.Sleep(200);
                                        stageCon.SendMoveCorrectionAPC(SELJIG.ferrule_id - 2);
                                    }
                                    _phase++;
                                    break;
                                case 9:
                                    Thread.Sleep(300);
                                    break;
                            }
                        }
                        bgw.ReportProgress(61);
                        // The phase loop leaves only with _isCancel set, so this block runs on
                        // every exit and InitProcess is always called. The corrections are
                        // restored from the _dir_correction fields unless phase 4 ended the loop.
                        if (_isCancel)
                        {
                            if (_phase != 4)
                            {
                                StageCommon._correction_x = StageCommon._dir_correction_x;
                                StageCommon._correction_y = StageCommon._dir_correction_y;
                                StageCommon._correction_z = StageCommon._dir_correction_z;
                                StageCommon._dir_correction_x = 0;
                                StageCommon._dir_correction_y = 0;
                                StageCommon._dir_correction_z = 0;
                            }
                            stageCon.InitProcess();
                        }
                        jigView.INSPECTION = false;
                        bgw.ReportProgress(98);
                        SMODE = string.Empty;
                        break;
                    // Both home-position modes share this body and branch on _smode inside the
                    // phases. HPCORR uses the port move and zeroes Z. HPCORRN moves X/Y to the
                    // reference home and Z with a 3.54 offset, then later settles Z and rewrites
                    // the controller's Z position to zero.
                    case "HPCORR":
                    case "HPCORRN":
                        stageCon.itsHoming();
                        while (stageCon.HOMING)
                        {
                            Thread.Sleep(100);
                            if (_isCancel)
                            {
                                bgw.ReportProgress(30);
                                break;
                            }
                        }
                        stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                        _phase = 0;
                        while (!_isCancel)
                        {
                            switch (_phase)
                            {
                                case 0:
                                    if (_smode.Equals("HPCORR"))
                                    {
                                        stageCon.PORT_ORDER = -1;
                                        stageCon.SendMoveCommand_Port(false, true, false);
                                    }
                                    else if (_smode.Equals("HPCORRN"))
                                    {
                                        // Each requested X/Y amount is the reference minus the
                                        // current reading. With NOW_POSITION_X 12.0 and
                                        // _reference_home_x 10.5 the X amount is -1.5, and Y is
                                        // computed the same way.
                                        stageCon.SendMoveCommand_XY(-stageCon.NOW_POSITION_X + StageCommon._reference_home_x, -stageCon.NOW_POSITION_Y + StageCommon._reference_home_y, true);
                                    }
                                    _waiting = true;
                                    while (_waiting)
                                    {
                                        Thread.Sleep(100);
                                        if (!stageCon.REQ_WAIT || _isCancel)
                                        {
                                            break;
                                        }
                                    }
                                    _phase = 1;
                                    break;
                                case 1:
                                    // Phase 1 acts only once HOMING_COMPLETE is true. Until then
                                    // each pass of the phase loop re-enters phase 1 straight away,
                                    // without a sleep.
                                    if (stageCon.HOMING_COMPLETE)
                                    {
                                        if (_smode.Equals("HPCORR"))
                                        {
                                            stageCon.SendMoveCommand_LR(2, -stageCon.NOW_POSITION_Z, true);
                                        }
                                        else if (_smode.Equals("HPCORRN"))
                                        {
                                            // For HPCORRN this Z amount is -NOW_POSITION_Z + 3.54,
                                            // and phase 4 later moves -3.54, so the two Z amounts
                                            // sum to -NOW_POSITION_Z. From Z 2.0 they are 1.54 and
                                            // -3.54.
                                            stageCon.SendMoveCommand_LR(2, -stageCon.NOW_POSITION_Z + 3.54, true);
                                        }
                                        _waiting = true;
                                        while (_waiting)
                                        {
                                            Thread.Sleep(100);
                                            if (!stageCon.REQ_WAIT || _isCancel)
                                            {
                                                break;
                                            }
                                        }
                                        // Code 80 is reported, and the loop then rests in phase 9
                                        // until _phase or _isCancel is changed from another
                                        // thread.
                                        bgw.ReportProgress(80);
                                        _phase = 9;
                                    }
                                    break;
                                case 2:
                                    // Phases 2 and 3 differ only in the flag given to
                                    // SetHomePosition. HPCORRN then continues through phases 4 and
                                    // 5; HPCORR goes straight to phase 6.
                                    stageCon.SetHomePosition(false);
                                    _phase = _smode.Equals("HPCORRN") ? 4 : 6;
                                    break;
                                case 3:
                                    stageCon.SetHomePosition(true);
                                    _phase = _smode.Equals("HPCORRN") ? 4 : 6;
                                    break;
                                case 4:
                                    stageCon.SendMoveCommand_LR(2, -3.54, true);
                                    _waiting = true;
                                    while (_waiting)
                                    {
                                        Thread.Sleep(100);
                                        if (!stageCon.REQ_WAIT || _isCancel)
                                        {
                                            break;
                                        }
                                    }
                                    _phase = 5;
                                    break;
                                case 5:
                                    // Resets the tracked Z to 0.0 and sends it to the controller.
                                    // The format {0:F5} turns 0.0 into 0.00000, so the command
                                    // text is mot:dri:pos Z,0.00000 followed by a newline.
                                    // SetMoving and code 131 follow.
                                    stageCon.NOW_POSITION_Z = 0.0;
                                    stageCon.SendCommand(string.Format("mot:dri:pos Z,{0:F5}\n", stageCon.NOW_POSITION_Z), "Set Position Z", string.Empty, false);
                                    stageCon.SetMoving();
                                    bgw.ReportProgress(131);
                                    _phase = 6;
                                    break;
                                case 6:
                                    // Completion: after 300 ms, _pre_focus is cleared so later
                                    // batch modes home again, and _isCancel is set to leave the
                                    // phase loop.
                                    Thread.Sleep(300);
                                    _pre_focus = false;
                                    _isCancel = true;
                                    break;
                                case 9:
                                    Thread.Sleep(300);
                                    break;
                            }
                        }
                        bgw.ReportProgress(81);
                        // Always true at this point, so InitProcess runs after both completion and
                        // cancel.
                        if (_isCancel)
                        {
                            stageCon.InitProcess();
                        }
                        jigView.INSPECTION = false;
                        bgw.ReportProgress(98);
                        SMODE = string.Empty;
                        break;
                    // Height correction with focus at default. Phase 0 reports code 90 and rests
                    // in phase 9. Phases 1, 2 and 4 run only once _phase is set to 1 from another
                    // thread: they move Z by 1.46, zero the tracked Z, call SetMoving and end the
                    // loop, clearing _pre_focus.
                    case "HTCORR":
                        stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                        _phase = 0;
                        while (!_isCancel)
                        {
                            switch (_phase)
                            {
                                case 0:
                                    bgw.ReportProgress(90);
                                    _phase = 9;
                                    break;
                                case 1:
                                    stageCon.SendMoveCommand_LR(2, 1.46, true);
                                    _waiting = true;
                                    while (_waiting)
                                    {
                                        Thread.Sleep(100);
                                        if (!stageCon.REQ_WAIT || _isCancel)
                                        {
                                            break;
                                        }
                                    }
                                    _phase = 2;
                                    break;
                                case 2:
                                    stageCon.NOW_POSITION_Z = 0.0;
                                    stageCon.SetMoving();
                                    _phase = 4;
                                    break;
                                case 4:
                                    Thread.Sleep(300);
                                    _pre_focus = false;
                                    _isCancel = true;
                                    break;
                                case 9:
                                    Thread.Sleep(300);
                                    break;
                            }
                        }
                        bgw.ReportProgress(91);
                        // As in the other phase loops, _isCancel is always set here, so
                        // InitProcess runs on every exit.
                        if (_isCancel)
                        {
                            stageCon.InitProcess();
                        }
                        jigView.INSPECTION = false;
                        bgw.ReportProgress(98);
                        SMODE = string.Empty;
                        break;
                    // Moves to the next port with PortMoveForward. A return of 0 with no cancel
                    // pending leads to PortAutoCenter(0), but only in inspection mode 0 with the
                    // one-shot switch off.
                    case "PORTMOVE":
                        if (PortMoveForward() == 0 && !_isCancel)
                        {
                            if (SolvoDor.Insp.InspecCommon._inspection_mode == 0 && !SolvoDor.Insp.InspecCommon._inspection_sw_one_shot)
                            {
                                PortAutoCenter(0);
                            }
                        }
                        SMODE = string.Empty;
                        break;

                    // Same as PORTMOVE, but the move uses PortMoveForce.
                    case "PORTMOVEF":
                        if (PortMoveForce() == 0 && !_isCancel)
                        {
                            if (SolvoDor.Insp.InspecCommon._inspection_mode == 0 && !SolvoDor.Insp.InspecCommon._inspection_sw_one_shot)
                            {
                                PortAutoCenter(0);
                            }
                        }
                        SMODE = string.Empty;
                        break;

                    // Force-moves to a port and inspects it. Jig mode 0 does centring, autofocus
                    // and a frame inspection on that port; other jig modes run the MPO inspection
                    // for SEL_MPO. The ROI reset and code 401 follow only when the move returned
                    // 0.
                    case "PORTMOVEINS":
                        if (PortMoveForce() == 0)
                        {
                            if (SolvoDor.Insp.InspecCommon._jig_mode == 0)
                            {
                                if (SolvoDor.Insp.InspecCommon._inspection_mode == 0 && !SolvoDor.Insp.InspecCommon._inspection_sw_one_shot)
                                {
                                    PortAutoCenter(0);
                                }
                                SetImageROI(true);
                                int retaf2 = runAutoFocus2();
                                // On autofocus cancel (-1) or incomplete (0), the port's stored
                                // focus becomes 0 and code 120 or 121 is reported with the port
                                // index. SendMoveCommand_RE(_phase_mv) is sent when _phase_mv is
                                // positive, and _isCancel is set so the measurement below is
                                // skipped. PORT_ORDER indexes portList directly here, so it must
                                // already be a valid port index.
                                switch (retaf2)
                                {
                                    case -1: // AFAIL_CANCEL
                                        DataList.productList[SolvoDor.Insp.InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = 0;
                                        bgw.ReportProgress(120, stageCon.PORT_ORDER);
                                        if (_phase_mv > 0)
                                        {
                                            stageCon.SendMoveCommand_RE(_phase_mv);
                                            Thread.Sleep(200);
                                        }
                                        _isCancel = true;
                                        stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                                        break;
                                    case 0: // AFAIL_INCOMPLETE
                                        DataList.productList[SolvoDor.Insp.InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = 0;
                                        bgw.ReportProgress(121, stageCon.PORT_ORDER);
                                        if (_phase_mv > 0)
                                        {
                                            stageCon.SendMoveCommand_RE(_phase_mv);
                                            Thread.Sleep(200);
                                        }
                                        _isCancel = true;
                                        stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                                        break;
                                    default:
                                        break;
                                }
                                // Only a successful focus is written back as the port's focus
                                // value.
                                if (!_isCancel)
                                {
                                    DataList.productList[SolvoDor.Insp.InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = stageCon.FOCUS;
                                }
                                if (!_isCancel)
                                {
                                    // Inside this branch _jig_mode is 0, so the settle delay is
                                    // _delay_port1. _inspection_frame_ns then requests a frame
                                    // inspection, and the worker polls every 100 ms until MEAS_END
                                    // or a cancel before refreshing the view.
                                    Thread.Sleep(SolvoDor.Insp.InspecCommon._jig_mode == 1 ? SolvoDor.Insp.InspecCommon._delay_port2 : SolvoDor.Insp.InspecCommon._delay_port1);
                                    _inspection_frame_ns = true;
                                    _waiting = true;
                                    while (_waiting)
                                    {
                                        Thread.Sleep(100);
                                        if (MEAS_END || _isCancel)
                                        {
                                            break;
                                        }
                                    }
                                    DetailControl("REALONLY", 0, 0);
                                    if (_phase_mv > 0)
                                    {
                                        stageCon.SendMoveCommand_RE(_phase_mv);
                                        Thread.Sleep(200);
                                    }
                                }
                                else
                                {
                                    // After a failed focus, _isCancel and MEAS_END are cleared
                                    // here, so the failure does not carry into the rest of the
                                    // pass. This also clears a cancel requested from outside
                                    // during the focus.
                                    _isCancel = false;
                                    MEAS_END = false;
                                }
                            }
                            else
                            {
                                // MPO path: PORT_ORDER is set one below SEL_MPO, and MPO_INDEX one
                                // below SELJIG.dbl_spc truncated to int. SEL_MPO 3 with dbl_spc
                                // 2.0 gives PORT_ORDER 2 and MPO_INDEX 1.
                                stageCon.PORT_ORDER = stageCon.SEL_MPO - 1;
                                stageCon.MPO_INDEX = (int)SELJIG.dbl_spc - 1;
                                _system_error = 0;
                                // PortInspectMPO2 is used normally and PortInspectMPO3 when the
                                // one-shot switch is on; the same choice recurs in the later MPO
                                // modes. Only result -1 changes state here.
                                iret = !SolvoDor.Insp.InspecCommon._inspection_sw_one_shot ? PortInspectMPO2() : PortInspectMPO3();
                                switch (iret)
                                {
                                    case -1: // IN_CANCEL
                                        _system_error = 1;
                                        break;
                                    case 0: // IN_ON_GOING
                                        break;
                                    case 1: // IN_SUCCEED
                                        break;
                                    case 2: // IN_FAILED
                                        break;
                                }
                                stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                                Thread.Sleep(200);
                            }
                            SetImageROI(false);
                            bgw.ReportProgress(401);
                        }
                        SMODE = string.Empty;
                        break;

                    // Ribbon inspection: moves forward to the port, centres, clears RIBBONLIST,
                    // moves from the first to the last MPO index and centres again, then inspects
                    // each MPO from SEL_MPO down to 1.
                    case "RIBMOVEINS":
                        if (PortMoveForward() == 0)
                        {
                            Thread.Sleep(300);
                            PortAutoCenter(0);
                            Thread.Sleep(300);
                            imgproc.RIBBONLIST.Clear();
                            stageCon.SendMoveCommand_First2LastMPO_INDEX();
                            _waiting = true;
                            while (_waiting)
                            {
                                Thread.Sleep(100);
                                if (!stageCon.REQ_WAIT || _isCancel)
                                {
                                    break;
                                }
                            }
                            Thread.Sleep(SolvoDor.Insp.InspecCommon._delay_port2);
                            PortAutoCenter(0);
                            Thread.Sleep(300);
                            stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                            if (!_isCancel)
                            {
                                bgw.ReportProgress(70);
                                if (!_isCancel)
                                {
                                    _ac_x = 0.0;
                                    _ac_y = 0.0;
                                    // Counts down over MPO positions, writing SEL_MPO before each
                                    // inspection. With SEL_MPO 4, positions 4, 3, 2 and 1 are
                                    // inspected, and SEL_MPO ends at the last one reached. _ac_x
                                    // and _ac_y are zeroed before the first position.
                                    for (int i = stageCon.SEL_MPO - 1; i > -1; i--)
                                    {
                                        stageCon.SEL_MPO = (i + 1);
                                        bgw.ReportProgress(151);
                                        _system_error = 0;
                                        iret = !SolvoDor.Insp.InspecCommon._inspection_sw_one_shot ? PortInspectMPO2() : PortInspectMPO3();
                                        switch (iret)
                                        {
                                            case -1: // IN_CANCEL
                                                _system_error = 1;
                                                break;
                                            case 0: // IN_ON_GOING
                                                // A result of 0 jumps straight to the next position,
                                                // skipping the focus reset, the pause and the
                                                // cancel/error check below.
                                                continue;
                                            case 1: // IN_SUCCEED
                                                break;
                                            case 2: // IN_FAILED
                                                break;
                                        }
                                        stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                                        Thread.Sleep(200);
                                        if (_isCancel || _system_error > 0)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            // Success needs no cancel and no system error. Otherwise focus,
                            // process state, MEAS_END and REPEAT_CNT are reset.
                            if (!_isCancel && _system_error == 0)
                            {
                                jigView.INSP_COMPLETE = true;
                            }
                            else
                            {
                                stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                                stageCon.InitProcess();
                                MEAS_END = false;
                                REPEAT_CNT = 0;
                            }
                            Thread.Sleep(500);
                            jigView.INSPECTION = false;
                        }
                        SMODE = string.Empty;
                        // _system_error is reset only inside the move-success block. When
                        // PortMoveForward fails, this check sees the value left by an earlier
                        // mode. CheckRibbonResume runs unless an inspection returned -1.
                        if (_system_error <= 0)
                        {
                            CheckRibbonResume();
                        }
                        bgw.ReportProgress(401);
                        // The same _repeat_wait value of 30 is set at the end of the other batch
                        // inspection modes.
                        _repeat_wait = 30;
                        break;
                    // Single MPO inspection at a force-moved port. Completion handling is the same
                    // as RIBMOVEINS, but there is no centring and no countdown over positions.
                    case "RIBMOVEINSW":
                        if (PortMoveForce() == 0)
                        {
                            bgw.ReportProgress(70);
                            jigView.INSPECTION = true;
                            _system_error = 0;
                            int ret = !SolvoDor.Insp.InspecCommon._inspection_sw_one_shot ? PortInspectMPO2() : PortInspectMPO3();
                            switch (ret)
                            {
                                case -1: // IN_CANCEL
                                    _system_error = 1;
                                    break;
                                case 0: // IN_ON_GOING
                                    break;
                                case 1: // IN_SUCCEED
                                    break;
                                case 2: // IN_FAILED
                                    break;
                            }
                            stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                            Thread.Sleep(200);
                            if (!_isCancel && _system_error == 0)
                            {
                                jigView.INSP_COMPLETE = true;
                            }
                            else
                            {
                                stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                                stageCon.InitProcess();
                                MEAS_END = false;
                                REPEAT_CNT = 0;
                            }
                            jigView.INSPECTION = false;
                        }
                        SMODE = string.Empty;
                        if (_system_error <= 0)
                        {
                            CheckRibbonResume();
                        }
                        bgw.ReportProgress(401);
                        _repeat_wait = 30;
                        break;
                    // Measures the MPO in view without moving: SetBeamShutter(true), the
                    // _delay_port2 settle, then PortIntfMPO2 or PortIntfMPO3 depending on the
                    // one-shot switch. SendProcessComplete(1) and code 401 are sent whatever the
                    // result.
                    case "RIBMOVEINTF":
                        bgw.ReportProgress(71);
                        jigView.INSPECTION = true;
                        stageCon.SetBeamShutter(true);
                        Thread.Sleep(SolvoDor.Insp.InspecCommon._delay_port2);
                        _system_error = 0;
                        iret = !SolvoDor.Insp.InspecCommon._inspection_sw_one_shot ? PortIntfMPO2() : PortIntfMPO3();
                        switch (iret)
                        {
                            case -1: // IN_CANCEL
                                _system_error = 1;
                                break;
                            case 0: // IN_ON_GOING
                                break;
                            case 1: // IN_SUCCEED
                                break;
                            case 2: // IN_FAILED
                                break;
                        }
                        Thread.Sleep(500);
                        jigView.INSPECTION = false;
                        SMODE = string.Empty;
                        stageCon.SendProcessComplete(1);
                        bgw.ReportProgress(401);
                        break;
                    // Batch inspection of every port with PortInspectMPO, counting down from the
                    // last port. Homing is skipped when a FOCUS run left _pre_focus set. Unlike
                    // ALLM2, this mode ends without SendProcessComplete or code 401.
                    case "ALLM":
                        bgw.ReportProgress(71);
                        if (!_pre_focus)
                        {
                            stageCon.itsHoming();
                            while (stageCon.HOMING)
                            {
                                Thread.Sleep(100);
                                if (_isCancel)
                                {
                                    bgw.ReportProgress(30);
                                    break;
                                }
                                // A positive _error_code during homing reports code 24 and returns
                                // from DoWork itself. That ends the worker loop and skips both the
                                // _isCancel reset and the e.Cancel handling at the end; the other
                                // early returns in these modes behave the same way.
                                if (_error_code > 0)
                                {
                                    bgw.ReportProgress(24);
                                    SMODE = string.Empty;
                                    return;
                                }
                            }
                        }
                        stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                        if (!_isCancel)
                        {
                            bgw.ReportProgress(70);
                            if (!_isCancel)
                            {
                                // PORT_ORDER and PORT_LAST start at the port count and MPO_INDEX
                                // at 0. SEL_MPO is written as i+1, so with port_cnt 6 the ports
                                // are inspected as 6 down to 1.
                                stageCon.PORT_ORDER = SELJIG.port_cnt;
                                stageCon.PORT_LAST = stageCon.PORT_ORDER;
                                stageCon.MPO_INDEX = 0;
                                _ac_x = 0.0;
                                _ac_y = 0.0;
                                for (int i = SELJIG.port_cnt - 1; i > -1; i--)
                                {
                                    stageCon.SEL_MPO = (i + 1);
                                    bgw.ReportProgress(151);

                                    _system_error = 0;
                                    iret = PortInspectMPO();
                                    switch (iret)
                                    {
                                        case -1: // IN_CANCEL
                                            _system_error = 1;
                                            break;
                                        case 0: // IN_ON_GOING
                                            // A result of 0 moves to the next port without
                                            // resetting focus or MPO_INDEX and without checking
                                            // for cancel.
                                            continue;
                                        case 1: // IN_SUCCEED
                                            break;
                                        case 2: // IN_FAILED
                                            break;
                                    }
                                    stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                                    stageCon.MPO_INDEX = 0;
                                    Thread.Sleep(200);
                                    if (_isCancel || _system_error > 0)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        // On success, code 100 is reported, INSP_COMPLETE is set, and a _meas_stat
                        // of 1 moves to 2; other values are left as they are. Failure resets
                        // _meas_stat to 0 along with the rest of the run state.
                        if (!_isCancel && _system_error == 0)
                        {
                            bgw.ReportProgress(100);
                            jigView.INSP_COMPLETE = true;
                            if (_meas_stat == 1)
                            {
                                _meas_stat = 2;
                            }
                        }
                        else
                        {
                            stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                            stageCon.InitProcess();
                            MEAS_END = false;
                            REPEAT_CNT = 0;
                            _meas_stat = 0;
                        }
                        Thread.Sleep(500);
                        jigView.INSPECTION = false;
                        SMODE = string.Empty;
                        if (_system_error <= 0)
                        {
                            CheckRibbonResume();
                        }
                        _repeat_wait = 30;
                        break;
                    // Like ALLM, but each port is moved to explicitly before PortInspectMPO2 or
                    // PortInspectMPO3. A result of 0 leads to a forced move at the next index, and
                    // success waits for frmWideInspection before it is reported.
                    case "ALLM2":
                        bgw.ReportProgress(71);
                        if (!_pre_focus)
                        {
                            stageCon.itsHoming();
                            while (stageCon.HOMING)
                            {
                                Thread.Sleep(100);
                                if (_isCancel)
                                {
                                    bgw.ReportProgress(30);
                                    break;
                                }
                                if (_error_code > 0)
                                {
                                    bgw.ReportProgress(24);
                                    SMODE = string.Empty;
                                    stageCon.SendProcessComplete(1);
                                    bgw.ReportProgress(401);
                                    return;
                                }
                            }
                        }
                        if (!_isCancel)
                        {
                            bgw.ReportProgress(70);
                            if (!_isCancel)
                            {
                                stageCon.PORT_ORDER = SELJIG.port_cnt;
                                stageCon.PORT_LAST = stageCon.PORT_ORDER;
                                stageCon.MPO_INDEX = 0;
                                bool _retry = false;
                                for (int i = SELJIG.port_cnt - 1; i > -1; i--)
                                {
                                    // Retry handling: after a result of 0 at index i, the next
                                    // iteration sets PORT_ORDER to its own i and uses
                                    // SendMoveCommand_PortForce instead of the normal port move.
                                    // With port_cnt 4, a 0 at i = 2 (SEL_MPO 3) makes the next
                                    // pass force-move with PORT_ORDER 1 and SEL_MPO 2.
                                    if (_retry)
                                    {
                                        stageCon.PORT_ORDER = i;
                                    }
                                    // A move return of 0 or less skips the port entirely. Only the
                                    // MPO_INDEX reset and the cancel/error check run for it, and
                                    // _retry keeps its value.
                                    if (!_retry ? stageCon.SendMoveCommand_Port(false, true, true) > 0 : stageCon.SendMoveCommand_PortForce(true) > 0)
                                    {
                                        _retry = false;
                                        stageCon.SEL_MPO = (i + 1);
                                        bgw.ReportProgress(151);
                                        Thread.Sleep(100);
                                        // timer_wait runs only while the move is awaited and is
                                        // stopped however the wait ends.
                                        timer_wait.Start();
                                        _waiting = true;
                                        while (_waiting)
                                        {
                                            Thread.Sleep(10);
                                            if (!stageCon.REQ_WAIT || _isCancel)
                                            {
                                                break;
                                            }
                                            // A positive _error_code during the move wait reports
                                            // code 24, clears SMODE and marks a system error. The
                                            // inspection is then skipped, and the check after it
                                            // breaks out of the port loop.
                                            if (_error_code > 0)
                                            {
                                                bgw.ReportProgress(24);
                                                SMODE = string.Empty;
                                                _system_error = 1;
                                                break;
                                            }
                                        }
                                        timer_wait.Stop();
                                        Thread.Sleep(SolvoDor.Insp.InspecCommon._delay_port2);
                                        if (_error_code == 0)
                                        {
                                            _system_error = 0;
                                            iret = !SolvoDor.Insp.InspecCommon._inspection_sw_one_shot ? PortInspectMPO2() : PortInspectMPO3();
                                            switch (iret)
                                            {
                                                case -1: // IN_CANCEL
                                                    _system_error = 1;
                                                    break;
                                                case 0: // IN_ON_GOING
                                                    _retry = true;
                                                    break;
                                                case 1: // IN_SUCCEED
                                                    break;
                                                case 2: // IN_FAILED
                                                    break;
                                            }
                                        }
                                    }
                                    stageCon.MPO_INDEX = 0;
                                    if (_isCancel || _error_code > 0)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        if (!_isCancel && _system_error == 0)
                        {
                            // Before reporting success, the worker waits for frmWideInspection to
                            // stop running. Each empty Dispatcher.Invoke at Background priority
                            // blocks until the UI thread has handled its higher-priority work,
                            // then 20 ms pass before RUNNING is read again. A null form skips the
                            // wait.
                            if (frmWideInspection != null)
                            {
                                while (frmWideInspection.RUNNING)
                                {
                                    Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
                                    Thread.Sleep(20);
                                }
                            }
                            bgw.ReportProgress(100);
                            jigView.INSP_COMPLETE = true;
                            if (_meas_stat == 1)
                            {
                                _meas_stat = 2;
                            }
                        }
                        else
                        {
                            stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                            stageCon.InitProcess();
                            MEAS_END = false;
                            REPEAT_CNT = 0;
                            _meas_stat = 0;
                        }
                        Thread.Sleep(500);
                        jigView.INSPECTION = false;
                        SMODE = string.Empty;
                        stageCon.SendProcessComplete(1);
                        if (_system_error <= 0)
                        {
                            CheckRibbonResume();
                        }
                        bgw.ReportProgress(401);
                        _repeat_wait = 30;
                        break;
                    // Uses the same port-by-port move and retry logic as ALLM2, but each port gets
                    // PortOneShotCheck. Success sets INSP_COMPLETE without code 100 or a
                    // _meas_stat change, and no code 401 is reported at the end.
                    case "ALLCHK":
                        bgw.ReportProgress(71);
                        if (!_pre_focus)
                        {
                            stageCon.itsHoming();
                            while (stageCon.HOMING)
                            {
                                Thread.Sleep(100);
                                if (_isCancel)
                                {
                                    bgw.ReportProgress(30);
                                    break;
                                }
                                if (_error_code > 0)
                                {
                                    bgw.ReportProgress(24);
                                    SMODE = string.Empty;
                                    stageCon.SendProcessComplete(1);
                                    return;
                                }
                            }
                        }
                        if (!_isCancel)
                        {
                            bgw.ReportProgress(70);
                            if (!_isCancel)
                            {
                                stageCon.PORT_ORDER = SELJIG.port_cnt;
                                stageCon.PORT_LAST = stageCon.PORT_ORDER;
                                stageCon.MPO_INDEX = 0;
                                bool _retry = false;
                                for (int i = SELJIG.port_cnt - 1; i > -1; i--)
                                {
                                    if (_retry)
                                    {
                                        stageCon.PORT_ORDER = i;
                                    }
                                    if (!_retry ? stageCon.SendMoveCommand_Port(false, true, true) > 0 : stageCon.SendMoveCommand_PortForce(true) > 0)
                                    {
                                        _retry = false;
                                        stageCon.SEL_MPO = (i + 1);
                                        bgw.ReportProgress(151);
                                        timer_wait.Start();
                                        _waiting = true;
                                        while (_waiting)
                                        {
                                            Thread.Sleep(10);
                                            if (!stageCon.REQ_WAIT || _isCancel)
                                            {
                                                break;
                                            }
                                            if (_error_code > 0)
                                            {
                                                bgw.ReportProgress(24);
                                                SMODE = string.Empty;
                                                _system_error = 1;
                                                break;
                                            }
                                        }
                                        timer_wait.Stop();
                                        Thread.Sleep(SolvoDor.Insp.InspecCommon._delay_port2);
                                        if (_error_code == 0)
                                        {
                                            _system_error = 0;
                                            iret = PortOneShotCheck();
                                            switch (iret)
                                            {
                                                case -1: // IN_CANCEL
                                                    _system_error = 1;
                                                    break;
                                                case 0: // IN_ON_GOING
                                                    _retry = true;
                                                    break;
                                                case 1: // IN_SUCCEED
                                                    break;
                                                case 2: // IN_FAILED
                                                    break;
                                            }
                                        }
                                    }
                                    stageCon.MPO_INDEX = 0;
                                    if (_isCancel || _error_code > 0)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        if (!_isCancel && _system_error == 0)
                        {
                            jigView.INSP_COMPLETE = true;
                        }
                        else
                        {
                            stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                            stageCon.InitProcess();
                            MEAS_END = false;
                            REPEAT_CNT = 0;
                        }
                        Thread.Sleep(500);
                        jigView.INSPECTION = false;
                        SMODE = string.Empty;
                        stageCon.SendProcessComplete(1);
                        if (_system_error <= 0)
                        {
                            CheckRibbonResume();
                        }
                        _repeat_wait = 30;
                        break;
                    // Variant of ALLM2 that measures each port with PortIntfMPO2 or PortIntfMPO3,
                    // using a fixed 200 ms settle after each move and a Z shift after the first
                    // port. Success waits for frmWideChart rather than frmWideInspection.
                    case "ALLIM":
                        bgw.ReportProgress(71);
                        if (!_pre_focus)
                        {
                            stageCon.itsHoming();
                            while (stageCon.HOMING)
                            {
                                Thread.Sleep(100);
                                if (_isCancel)
                                {
                                    bgw.ReportProgress(30);
                                    break;
                                }
                                if (_error_code > 0)
                                {
                                    bgw.ReportProgress(24);
                                    SMODE = string.Empty;
                                    stageCon.SendProcessComplete(1);
                                    bgw.ReportProgress(401);
                                    return;
                                }
                            }
                        }
                        if (!_isCancel)
                        {
                            bgw.ReportProgress(70);
                            if (!_isCancel)
                            {
                                stageCon.PORT_ORDER = SELJIG.port_cnt;
                                stageCon.PORT_LAST = stageCon.PORT_ORDER;
                                stageCon.MPO_INDEX = 0;
                                // _z_shifted limits the 0.0381 Z move to once per run.
                                // NOW_FRINGE_Z is cleared first and then taken from NOW_POSITION_Z
                                // 100 ms after that move.
                                bool _z_shifted = false;
                                stageCon.NOW_FRINGE_Z = 0.0;
                                bool _retry = false;
                                for (int i = SELJIG.port_cnt - 1; i > -1; i--)
                                {
                                    if (_retry)
                                    {
                                        stageCon.PORT_ORDER = i;
                                    }
                                    if (!_retry ? stageCon.SendMoveCommand_Port(false, true, true) > 0 : stageCon.SendMoveCommand_PortForce(true) > 0)
                                    {
                                        _retry = false;
                                        stageCon.SEL_MPO = (i + 1);
                                        bgw.ReportProgress(151);
                                        Thread.Sleep(100);
                                        timer_wait.Start();
                                        _waiting = true;
                                        while (_waiting)
                                        {
                                            Thread.Sleep(10);
                                            if (!stageCon.REQ_WAIT || _isCancel)
                                            {
                                                break;
                                            }
                                            if (_error_code > 0)
                                            {
                                                bgw.ReportProgress(24);
                                                SMODE = string.Empty;
                                                _system_error = 1;
                                                break;
                                            }
                                        }
                                        timer_wait.Stop();
                                        Thread.Sleep(200);
                                        if (_error_code == 0)
                                        {
                                            _system_error = 0;
                                            iret = !SolvoDor.Insp.InspecCommon._inspection_sw_one_shot ? PortIntfMPO2() : PortIntfMPO3();
                                            switch (iret)
                                            {
                                                case -1: // IN_CANCEL
                                                    _system_error = 1;
                                                    break;
                                                case 0: // IN_ON_GOING
                                                    _retry = true;
                                                    break;
                                                case 1: // IN_SUCCEED
                                                    break;
                                                case 2: // IN_FAILED
                                                    break;
                                            }
                                        }
                                    }
                                    // Sits outside the move check, so it runs after the first
                                    // iteration even if that port's move failed or its result was
                                    // 0.
                                    if (!_z_shifted)
                                    {
                                        stageCon.SendMoveCommand_LR(2, 0.0381, false);
                                        _z_shifted = true;
                                        Thread.Sleep(100);
                                        stageCon.NOW_FRINGE_Z = stageCon.NOW_POSITION_Z;
                                    }
                                    Thread.Sleep(300);
                                    stageCon.MPO_INDEX = 0;
                                    if (_isCancel || _error_code > 0)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        if (!_isCancel && _system_error == 0)
                        {
                            // Waits for frmWideChart to stop running in the same way ALLM2 waits
                            // for frmWideInspection.
                            if (frmWideChart != null)
                            {
                                while (frmWideChart.RUNNING)
                                {
                                    Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
                                    Thread.Sleep(20);
                                }
                            }
                            bgw.ReportProgress(100);
                            jigView.INSP_COMPLETE = true;
                            if (_meas_stat == 1)
                            {
                                _meas_stat = 2;
                            }
                        }
                        else
                        {
                            stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                            stageCon.InitProcess();
                            MEAS_END = false;
                            REPEAT_CNT = 0;
                            _meas_stat = 0;
                        }
                        Thread.Sleep(500);
                        jigView.INSPECTION = false;
                        SMODE = string.Empty;
                        stageCon.SendProcessComplete(1);
                        if (_system_error <= 0)
                        {
                            CheckRibbonResume();
                        }
                        bgw.ReportProgress(401);
                        _repeat_wait = 30;
                        break;
                    // Fringe search at the current port without frame capture. After the jig-mode
                    // settle delay, jig mode 0 centres twice, 500 ms apart, and uses
                    // runFindFringeP2P. Other jig modes skip centring and use runFindFringeStd.
                    case "ALLIT":
                        bgw.ReportProgress(71);
                        jigView.INSPECTION = true;
                        Thread.Sleep(SolvoDor.Insp.InspecCommon._jig_mode == 1 ? SolvoDor.Insp.InspecCommon._delay_port2 : SolvoDor.Insp.InspecCommon._delay_port1);
                        if (SolvoDor.Insp.InspecCommon._jig_mode == 0)
                        {
                            PortAutoCenter(0);
                            Thread.Sleep(500);
                            PortAutoCenter(1);
                        }
                        SetImageROI(true);
                        if (SolvoDor.Insp.InspecCommon._jig_mode == 0)
                        {
                            runFindFringeP2P();
                        }
                        else
                        {
                            runFindFringeStd();
                        }
                        SetImageROI(false);
                        jigView.INSPECTION = false;
                        SMODE = string.Empty;
                        break;
                    // Single-port measurement: centres twice, searches with runFindFringeP2P, and
                    // only if that returns a positive value captures the piezo frame series and
                    // runs the interferometer processing.
                    case "SNGIT":
                        bgw.ReportProgress(71);
                        jigView.INSPECTION = true;
                        Thread.Sleep(SolvoDor.Insp.InspecCommon._jig_mode == 1 ? SolvoDor.Insp.InspecCommon._delay_port2 : SolvoDor.Insp.InspecCommon._delay_port1);
                        PortAutoCenter(0);
                        Thread.Sleep(500);
                        PortAutoCenter(1);

                        SetImageROI(true);

                        int retsng = runFindFringeP2P();

                        if (retsng > 0)
                        {
                            Thread.Sleep(500);
                            _fringe_done = false;
                            // Same piezo series as INTERF, with stage 1 in jig mode 0 and stage 2
                            // otherwise, and the same cancel behaviour.
                            int _stage = SolvoDor.Insp.InspecCommon._jig_mode == 0 ? 1 : 2;
                            for (int i = 0; i < SolvoDor.Insp.InspecCommon._interf_image_count; i++)
                            {
                                stageCon.SetPiezo(_stage, i + 1);
                                Thread.Sleep(_stage == 1 ? _fringe_delay[0] : _fringe_delay[1]);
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
                            // Code 105 carries "WAITING" as its user state while the frames are
                            // processed; _fringe_done ends the wait.
                            bgw.ReportProgress(105, "WAITING");
                            while (!_fringe_done)
                            {
                                Thread.Sleep(100);
                                if (_isCancel)
                                {
                                    break;
                                }
                            }
                            stageCon.SetPiezo(0, 0);
                            if (!_isCancel)
                            {
                                // Only when PreInterferometer returns InspectionState.Change does
                                // StartInterferometer run on PRELIST, followed by a wait for
                                // MEAS_END. Any other result stays in _meas_result. DetailControl
                                // refreshes the view in both cases unless a cancel is pending.
                                _meas_result = imgproc.PreInterferometer();
                                if (_meas_result == InspectionState.Change)
                                {
                                    _meas_result = imgproc.StartInterferometer(imgproc.PRELIST);
                                    bgw.ReportProgress(104);
                                    _waiting = true;
                                    while (_waiting)
                                    {
                                        Thread.Sleep(100);
                                        if (MEAS_END || _isCancel)
                                        {
                                            break;
                                        }
                                    }
                                }
                                DetailControl("REALONLY", 0, 0);
                            }
                        }

                        SetImageROI(false);
                        jigView.INSPECTION = false;
                        SMODE = string.Empty;
                        break;
                    // Combined inspection over all ports. Each port is centred, its position and
                    // height recorded, and autofocused. It then gets a frame inspection unless
                    // _inspection_mode is 1, and a fringe measurement unless the mode is 0. Mode 2
                    // with _interf_sample_ratio below 100 limits the fringe measurement to a
                    // sample of ports.
                    case "ALL23":
                        bgw.ReportProgress(71);
                        List<int> _insp_port = new List<int>();
                        List<int> _exc_port = new List<int>();
                        bool _recheck = false;
                        // Ports whose use_yn is false are collected as exclusions, and
                        // DATA.GetSampleWithExclusions picks the sample from port_cnt at the given
                        // ratio. The entries are compared later against the loop index i. With the
                        // ratio at 100 or above, or any mode other than 2, _recheck stays false
                        // and the list stays empty.
                        if (SolvoDor.Insp.InspecCommon._inspection_mode == 2 && SolvoDor.Insp.InspecCommon._interf_sample_ratio < 100)
                        {
                            for (int i = 0; i < SELJIG.port_cnt; i++)
                            {
                                if (!DataList.productList[SolvoDor.Insp.InspecCommon._product_idx].portList[i].use_yn)
                                {
                                    _exc_port.Add(i);
                                }
                            }
                            _recheck = true;
                            _insp_port = DATA.GetSampleWithExclusions(SELJIG.port_cnt, SolvoDor.Insp.InspecCommon._interf_sample_ratio, _exc_port, true);
                        }
                        // Homing is skipped after a FOCUS run. On an error the routine returns
                        // from DoWork after SendProcessComplete(1).
                        if (!_pre_focus)
                        {
                            stageCon.itsHoming();
                            while (stageCon.HOMING)
                            {
                                Thread.Sleep(100);
                                if (_isCancel)
                                {
                                    bgw.ReportProgress(30);
                                    break;
                                }
                                if (_error_code > 0)
                                {
                                    bgw.ReportProgress(24);
                                    SMODE = string.Empty;
                                    stageCon.SendProcessComplete(1);
                                    return;
                                }
                            }
                        }
                        // The frame pass starts with SetBeamShutter(false) and
                        // setCameraBrightness(false). Each port's fringe step switches the shutter
                        // to true and back again.
                        stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                        stageCon.SetBeamShutter(false);
                        setCameraBrightness(false);
                        if (!_isCancel)
                        {
                            bgw.ReportProgress(70);
                            if (!_isCancel)
                            {
                                stageCon.PORT_ORDER = SELJIG.port_cnt;
                                stageCon.PORT_LAST = stageCon.PORT_ORDER;
                                // _no_focus limits the Z correction derived from focus to the
                                // first port that reaches it.
                                bool _no_focus = false;
                                _ac_x = 0.0;
                                _ac_y = 0.0;
                                // i counts down only for the sampling and ROI decisions. The port
                                // whose data is written is stageCon.PORT_ORDER as it stands after
                                // SendMoveCommand_Port. Only a move return of exactly 0 skips the
                                // port.
                                for (int i = SELJIG.port_cnt - 1; i > -1; i--)
                                {
                                    if (stageCon.SendMoveCommand_Port(false, true, true) != 0)
                                    {
                                        Thread.Sleep(100);
                                        timer_wait.Start();
                                        _waiting = true;
                                        while (_waiting)
                                        {
                                            Thread.Sleep(10);
                                            if (!stageCon.REQ_WAIT || _isCancel)
                                            {
                                                break;
                                            }
                                            // Unlike ALLM2, an error during the move wait returns
                                            // from DoWork immediately, after
                                            // SendProcessComplete(1).
                                            if (_error_code > 0)
                                            {
                                                bgw.ReportProgress(24);
                                                SMODE = string.Empty;
                                                stageCon.SendProcessComplete(1);
                                                return;
                                            }
                                        }
                                        timer_wait.Stop();
                                        Thread.Sleep(SolvoDor.Insp.InspecCommon._delay_port1);
                                        // After _delay_port1 the port is centred. If no cancel is
                                        // pending, the resulting X/Y is stored as rapos and the Z
                                        // as raheight for the current PORT_ORDER.
                                        PortAutoCenter(0);
                                        if (!_isCancel)
                                        {
                                            DataList.productList[SolvoDor.Insp.InspecCommon._product_idx].portList[stageCon.PORT_ORDER].rapos = new System.Windows.Point(stageCon.NOW_POSITION_X, stageCon.NOW_POSITION_Y);
                                            DataList.productList[SolvoDor.Insp.InspecCommon._product_idx].portList[stageCon.PORT_ORDER].raheight = stageCon.NOW_POSITION_Z;
                                        }
                                        if (!_isCancel)
                                        {
                                            SetImageROI(true);
                                            int retaf2 = runAutoFocus2();

                                            // An autofocus cancel or incomplete result records
                                            // focus 0, reports 120 or 121 and sends the _phase_mv
                                            // move when it is positive. It then turns the ROI off,
                                            // resets focus and continues with the next port,
                                            // skipping the frame and fringe steps, the cancel
                                            // break and the first-port Z correction.
                                            switch (retaf2)
                                            {
                                                case -1: // AFAIL_CANCEL
                                                    DataList.productList[SolvoDor.Insp.InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = 0;
                                                    bgw.ReportProgress(120, stageCon.PORT_ORDER);
                                                    if (_phase_mv > 0)
                                                    {
                                                        stageCon.SendMoveCommand_RE(_phase_mv);
                                                        Thread.Sleep(200);
                                                    }
                                                    SetImageROI(false);
                                                    stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                                                    continue;
                                                case 0: // AFAIL_INCOMPLETE
                                                    DataList.productList[SolvoDor.Insp.InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = 0;
                                                    bgw.ReportProgress(121, stageCon.PORT_ORDER);
                                                    if (_phase_mv > 0)
                                                    {
                                                        stageCon.SendMoveCommand_RE(_phase_mv);
                                                        Thread.Sleep(200);
                                                    }
                                                    SetImageROI(false);
                                                    stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                                                    continue;
                                                default:
                                                    break;
                                            }

                                            if (!_isCancel && stageCon.PORT_ORDER > -1)
                                            {
                                                DataList.productList[SolvoDor.Insp.InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = stageCon.FOCUS;
                                            }
                                        }
                                        if (!_isCancel)
                                        {
                                            // Mode 1 skips the frame inspection and only centres
                                            // again. Any other mode sets _inspection_2d3d to 0,
                                            // requests the frame inspection and polls every 10 ms
                                            // for MEAS_END.
                                            if (SolvoDor.Insp.InspecCommon._inspection_mode != 1)
                                            {
                                                SolvoDor.Insp.InspecCommon._inspection_2d3d = 0;
                                                _inspection_frame_ns = true;
                                                _waiting = true;
                                                while (_waiting)
                                                {
                                                    Thread.Sleep(10);
                                                    if (MEAS_END || _isCancel)
                                                    {
                                                        break;
                                                    }
                                                }
                                                DetailControl("REALONLY", 0, 0);
                                                // The ROI is released when the mode is not 2, or
                                                // when sampling is on and port i is not in the
                                                // sample. So mode 2 without sampling keeps it, mode
                                                // 2 with i sampled keeps it, an unsampled port
                                                // releases it, and every other mode releases it.
                                                if ((SolvoDor.Insp.InspecCommon._inspection_mode != 2) || (_recheck && !(_recheck && _insp_port.Contains(i))))
                                                {
                                                    SetImageROI(false);
                                                }
                                                Thread.Sleep(100);
                                            }
                                            else
                                            {
                                                PortAutoCenter(0);
                                            }
                                        }

                                        if (_isCancel)
                                        {
                                            break;
                                        }

                                        // The fringe step runs when the mode is not 0 and either
                                        // sampling is off or port i is in the sample. _recheck is
                                        // only true in mode 2, so any mode other than 0 and 2
                                        // measures every port.
                                        if (SolvoDor.Insp.InspecCommon._inspection_mode != 0 && (!_recheck || (_recheck && _insp_port.Contains(i))))
                                        {
                                            stageCon.SetBeamShutter(true);
                                            setCameraBrightness(false);
                                            // The shutter and brightness are set for fringes, then
                                            // Z is moved by 0.0381 without waiting and given 500
                                            // ms before the search.
                                            stageCon.SendMoveCommand_LR(2, 0.0381, false);
                                            Thread.Sleep(500);

                                            // The same _roff, 55% of the active camera's width, is
                                            // subtracted from both width and height, and half of
                                            // each remainder is the offset. Width 1920 and height
                                            // 1080 give _roff 1056, _cx 432 and _cy 12. Camera 2's
                                            // resolution is used when _inspection_cam2 is set.
                                            int _roff, _cx, _cy;
                                            if (SolvoDor.Insp.InspecCommon._inspection_cam2)
                                            {
                                                _roff = SolvoDor.Insp.InspecCommon._res_width2 * 55 / 100;
                                                _cx = (SolvoDor.Insp.InspecCommon._res_width2 - _roff) / 2;
                                                _cy = (SolvoDor.Insp.InspecCommon._res_height2 - _roff) / 2;
                                            }
                                            else
                                            {
                                                _roff = SolvoDor.Insp.InspecCommon._res_width1 * 55 / 100;
                                                _cx = (SolvoDor.Insp.InspecCommon._res_width1 - _roff) / 2;
                                                _cy = (SolvoDor.Insp.InspecCommon._res_height1 - _roff) / 2;
                                            }
                                            // CENTERPOINT is shifted in place and not reset here,
                                            // so the offsets are added to whatever point it held
                                            // before.
                                            imgproc.CENTERPOINT.point.X += _cx;
                                            imgproc.CENTERPOINT.point.Y += _cy;

                                            int ret1 = runFindFringeP2P();

                                            if (ret1 > 0)
                                            {
                                                // Focus is lowered in proportion to
                                                // _fringe_move_dist. A distance of 0.5 gives
                                                // (int)(0.5 * 1000 * 3 / 50) = 30, which is
                                                // subtracted after a ushort cast.
                                                int _delta_z = (int)(_fringe_move_dist * 1000.0 * 3 / 50);
                                                stageCon.FOCUS -= (ushort)_delta_z;
                                                Thread.Sleep(500);
                                                _fringe_done = false;
                                                int _stage = SolvoDor.Insp.InspecCommon._jig_mode == 0 ? 1 : 2;
                                                for (int ifr = 0; ifr < SolvoDor.Insp.InspecCommon._interf_image_count; ifr++)
                                                {
                                                    stageCon.SetPiezo(_stage, ifr + 1);
                                                    Thread.Sleep(_stage == 1 ? _fringe_delay[0] : _fringe_delay[1]);
                                                    _capture_frame = true;
                                                    _fringe_image = ifr;
                                                    while (_capture_frame)
                                                    {
                                                        Thread.Sleep(10);
                                                        if (_isCancel)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                }
                                                bgw.ReportProgress(105, "WAITING");
                                                while (!_fringe_done)
                                                {
                                                    Thread.Sleep(100);
                                                    if (_isCancel)
                                                    {
                                                        break;
                                                    }
                                                }
                                                stageCon.SetPiezo(0, 0);
                                                if (!_isCancel)
                                                {
                                                    // _inspection_2d3d is 1 while the fringe result is
                                                    // processed, against 0 for the frame inspection
                                                    // above.
                                                    SolvoDor.Insp.InspecCommon._inspection_2d3d = 1;
                                                    _meas_result = imgproc.PreInterferometer();
                                                    if (_meas_result == InspectionState.Change)
                                                    {
                                                        _meas_result = imgproc.StartInterferometer(imgproc.PRELIST);
                                                        bgw.ReportProgress(104);
                                                        _waiting = true;
                                                        while (_waiting)
                                                        {
                                                            Thread.Sleep(10);
                                                            if (MEAS_END || _isCancel)
                                                            {
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    DetailControl("REALONLY", 0, 0);
                                                }
                                            }
                                            // The ROI, shutter and camera brightness are put back
                                            // for the next port's frame pass.
                                            SetImageROI(false);
                                            Thread.Sleep(100);
                                            stageCon.SetBeamShutter(false);
                                            setCameraBrightness(false);
                                        }

                                        if (_isCancel)
                                        {
                                            break;
                                        }

                                        // When positive, the _phase_mv move is sent after both
                                        // measurement steps, followed by 200 ms.
                                        if (_phase_mv > 0)
                                        {
                                            stageCon.SendMoveCommand_RE(_phase_mv);
                                            Thread.Sleep(200);
                                        }
                                        if (!_no_focus)
                                        {
                                            // The gap between default focus and current focus is
                                            // taken in whole thousands, truncated toward zero, and
                                            // each thousand becomes a 0.0127 Z step. Focus 2500
                                            // below default gives _dz 2 and a move of 0.0254; a
                                            // gap under 1000 gives 0 and no move.
                                            int _dz = ((int)(SolvoDor.Insp.InspecCommon._default_focus) - (int)(stageCon.FOCUS)) / 1000;
                                            if (_dz != 0)
                                            {
                                                stageCon.SendMoveCommand_LR(2, _dz * 0.0127, false);
                                            }
                                            _no_focus = true;
                                            Thread.Sleep(300);
                                        }
                                        // Focus returns to default before the next port, so each
                                        // port's autofocus starts from the same setting.
                                        stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                                        Thread.Sleep(100);
                                        if (_isCancel)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // Completion here looks only at _isCancel; a _system_error value does not
                        // change the outcome.
                        if (!_isCancel)
                        {
                            bgw.ReportProgress(100);
                            jigView.INSP_COMPLETE = true;
                            if (_meas_stat == 1)
                            {
                                _meas_stat = 2;
                            }
                        }
                        else
                        {
                            stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                            stageCon.InitProcess();
                            MEAS_END = false;
                            REPEAT_CNT = 0;
                            _meas_stat = 0;
                        }
                        Thread.Sleep(500);
                        jigView.INSPECTION = false;
                        SetImageROI(false);
                        // The final shutter state depends on the mode: SetBeamShutter(true) for
                        // mode 1 and false otherwise. Brightness is reset either way.
                        if (SolvoDor.Insp.InspecCommon._inspection_mode != 1)
                        {
                            stageCon.SetBeamShutter(false);
                        }
                        else
                        {
                            stageCon.SetBeamShutter(true);
                        }
                        setCameraBrightness(false);
                        SMODE = string.Empty;
                        stageCon.SendProcessComplete(1);
                        _repeat_wait = 30;
                        break;

                    // Inspects the next single port with the same frame and fringe steps as ALL23,
                    // but without sampling. Every step is gated by _isCancel, which this routine
                    // also sets itself on a failed move, centring or focus.
                    case "SNG23":
                        bgw.ReportProgress(71);
                        jigView.INSPECTION = true;
                        // PORT_ORDER advances by one but never past port_cnt. At 2 with port_cnt 8
                        // it becomes 3; at 8 or above it becomes 8. PORT_LAST follows it.
                        if (stageCon.PORT_ORDER < SELJIG.port_cnt)
                        {
                            stageCon.PORT_ORDER += 1;
                        }
                        else
                        {
                            stageCon.PORT_ORDER = SELJIG.port_cnt;
                        }
                        stageCon.PORT_LAST = stageCon.PORT_ORDER;
                        stageCon.SetBeamShutter(false);
                        setCameraBrightness(false);
                        // A move return of 0 cancels the rest of the routine, but the settle delay
                        // still runs.
                        if (stageCon.SendMoveCommand_Port(false, true, false) == 0)
                        {
                            _isCancel = true;
                        }

                        Thread.Sleep(SolvoDor.Insp.InspecCommon._jig_mode == 1 ? SolvoDor.Insp.InspecCommon._delay_port2 : SolvoDor.Insp.InspecCommon._delay_port1);
                        if (!_isCancel)
                        {
                            PortAutoCenter(0);
                            Thread.Sleep(50);
                            // Centring counts as failed when either af_center coordinate is 0
                            // after PortAutoCenter(0), or, if that passed, after
                            // PortAutoCenter(1). The port's focus is then stored as 0 and code 120
                            // reported.
                            if (af_center.X == 0 || af_center.Y == 0)
                            {
                                _isCancel = true;
                            }
                            else
                            {
                                PortAutoCenter(1);
                                if (af_center.X == 0 || af_center.Y == 0)
                                {
                                    _isCancel = true;
                                }
                            }
                            if (_isCancel)
                            {
                                DataList.productList[SolvoDor.Insp.InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = 0;
                                bgw.ReportProgress(120, stageCon.PORT_ORDER);
                            }
                        }

                        if (!_isCancel)
                        {
                            SetImageROI(true);
                            int retaf2 = runAutoFocus2();
                            switch (retaf2)
                            {
                                case -1: // AFAIL_CANCEL
                                    DataList.productList[SolvoDor.Insp.InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = 0;
                                    bgw.ReportProgress(120, stageCon.PORT_ORDER);
                                    if (_phase_mv > 0)
                                    {
                                        stageCon.SendMoveCommand_RE(_phase_mv);
                                        Thread.Sleep(200);
                                    }
                                    SetImageROI(false);
                                    stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                                    _isCancel = true;
                                    break;
                                case 0: // AFAIL_INCOMPLETE
                                    DataList.productList[SolvoDor.Insp.InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = 0;
                                    bgw.ReportProgress(121, stageCon.PORT_ORDER);
                                    if (_phase_mv > 0)
                                    {
                                        stageCon.SendMoveCommand_RE(_phase_mv);
                                        Thread.Sleep(200);
                                    }
                                    SetImageROI(false);
                                    stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                                    _isCancel = true;
                                    break;
                                default:
                                    break;
                            }

                            if (!_isCancel && stageCon.PORT_ORDER > -1)
                            {
                                DataList.productList[SolvoDor.Insp.InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = stageCon.FOCUS;
                            }
                        }

                        // Same frame inspection as ALL23, skipped in mode 1.
                        if (!_isCancel && SolvoDor.Insp.InspecCommon._inspection_mode != 1)
                        {
                            SolvoDor.Insp.InspecCommon._inspection_2d3d = 0;
                            _inspection_frame_ns = true;
                            _waiting = true;
                            while (_waiting)
                            {
                                Thread.Sleep(10);
                                if (MEAS_END || _isCancel)
                                {
                                    break;
                                }
                            }
                            DetailControl("REALONLY", 0, 0);
                            Thread.Sleep(100);
                        }

                        // Unlike ALL23, the fringe step runs in every mode, including mode 0.
                        if (!_isCancel)
                        {
                            stageCon.SetBeamShutter(true);
                            setCameraBrightness(false);
                            stageCon.SendMoveCommand_LR(2, 0.0381, false);
                            Thread.Sleep(500);

                            int _roff, _cx, _cy;
                            if (SolvoDor.Insp.InspecCommon._inspection_cam2)
                            {
                                _roff = SolvoDor.Insp.InspecCommon._res_width2 * 55 / 100;
                                _cx = (SolvoDor.Insp.InspecCommon._res_width2 - _roff) / 2;
                                _cy = (SolvoDor.Insp.InspecCommon._res_height2 - _roff) / 2;
                            }
                            else
                            {
                                _roff = SolvoDor.Insp.InspecCommon._res_width1 * 55 / 100;
                                _cx = (SolvoDor.Insp.InspecCommon._res_width1 - _roff) / 2;
                                _cy = (SolvoDor.Insp.InspecCommon._res_height1 - _roff) / 2;
                            }
                            imgproc.CENTERPOINT.point.X += _cx;
                            imgproc.CENTERPOINT.point.Y += _cy;

                            int ret1 = runFindFringeP2P();

                            if (ret1 > 0)
                            {
                                int _delta_z = (int)(_fringe_move_dist * 1000.0 * 3 / 50);
                                stageCon.FOCUS -= (ushort)_delta_z;
                                Thread.Sleep(500);
                                _fringe_done = false;
                                int _stage = SolvoDor.Insp.InspecCommon._jig_mode == 0 ? 1 : 2;
                                for (int i = 0; i < SolvoDor.Insp.InspecCommon._interf_image_count; i++)
                                {
                                    stageCon.SetPiezo(_stage, i + 1);
                                    Thread.Sleep(_stage == 1 ? _fringe_delay[0] : _fringe_delay[1]);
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
                                bgw.ReportProgress(105, "WAITING");
                                while (!_fringe_done)
                                {
                                    Thread.Sleep(100);
                                    if (_isCancel)
                                    {
                                        break;
                                    }
                                }
                                stageCon.SetPiezo(0, 0);
                                if (!_isCancel)
                                {
                                    SolvoDor.Insp.InspecCommon._inspection_2d3d = 1;
                                    _meas_result = imgproc.PreInterferometer();
                                    if (_meas_result == InspectionState.Change)
                                    {
                                        _meas_result = imgproc.StartInterferometer(imgproc.PRELIST);
                                        bgw.ReportProgress(104);
                                        _waiting = true;
                                        while (_waiting)
                                        {
                                            Thread.Sleep(10);
                                            if (MEAS_END || _isCancel)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    DetailControl("REALONLY", 0, 0);
                                }
                            }
                        }
                        // This cleanup runs whether or not the routine was cancelled.
                        SetImageROI(false);
                        stageCon.SetBeamShutter(false);
                        setCameraBrightness(false);
                        jigView.INSPECTION = false;
                        SMODE = string.Empty;
                        break;
                    // Stage warm-up: homes, then runs ten cycles of moves on axes 0 and 1 by 120
                    // and 100 and back, with axis 2 moved by -_start_height and back. Two XY moves
                    // follow. Each cancel check stops the remaining moves.
                    case "WARMUP":
                        stageCon.itsHoming();
                        while (stageCon.HOMING)
                        {
                            Thread.Sleep(100);
                            if (_isCancel)
                            {
                                bgw.ReportProgress(30);
                                break;
                            }
                        }
                        if (!_isCancel)
                        {
                            bgw.ReportProgress(57);
                            for (int i = 0; i < 10; i++)
                            {
                                // Axes 0 and 1 are sent without waiting. The zero-length axis 2
                                // call passes true, and the REQ_WAIT poll follows it.
                                stageCon.SendMoveCommand_LR(0, 120.0, false);
                                stageCon.SendMoveCommand_LR(1, 100.0, false);
                                stageCon.SendMoveCommand_LR(2, 0, true);
                                _waiting = true;
                                while (_waiting)
                                {
                                    Thread.Sleep(100);
                                    if (!stageCon.REQ_WAIT || _isCancel)
                                    {
                                        break;
                                    }
                                }
                                if (!_isCancel)
                                {
                                    stageCon.SendMoveCommand_LR(2, -StageCommon._start_height, true);
                                    _waiting = true;
                                    while (_waiting)
                                    {
                                        Thread.Sleep(100);
                                        if (!stageCon.REQ_WAIT || _isCancel)
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (!_isCancel)
                                {
                                    stageCon.SendMoveCommand_LR(0, -120.0, false);
                                    stageCon.SendMoveCommand_LR(1, -100.0, false);
                                    stageCon.SendMoveCommand_LR(2, 0, true);
                                    _waiting = true;
                                    while (_waiting)
                                    {
                                        Thread.Sleep(100);
                                        if (!stageCon.REQ_WAIT || _isCancel)
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (!_isCancel)
                                {
                                    stageCon.SendMoveCommand_LR(2, StageCommon._start_height, true);
                                    _waiting = true;
                                    while (_waiting)
                                    {
                                        Thread.Sleep(100);
                                        if (!stageCon.REQ_WAIT || _isCancel)
                                        {
                                            break;
                                        }
                                    }
                                }
                                // A cancel leaves the cycle loop here; within a cycle, each later
                                // move is already skipped by its own check.
                                if (_isCancel)
                                {
                                    break;
                                }
                            }
                            // After the cycles come SendMoveCommand_XY(120, 100.0) and then
                            // SendMoveCommand_XY(-120, 100.0), each followed by an axis 1 move of
                            // -100 and a waited axis 2 call.
                            if (!_isCancel)
                            {
                                stageCon.SendMoveCommand_XY(120, 100.0, false);
                                stageCon.SendMoveCommand_LR(1, -100.0, false);
                                stageCon.SendMoveCommand_LR(2, 0, true);
                                _waiting = true;
                                while (_waiting)
                                {
                                    Thread.Sleep(100);
                                    if (!stageCon.REQ_WAIT || _isCancel)
                                    {
                                        break;
                                    }
                                }
                            }
                            if (!_isCancel)
                            {
                                stageCon.SendMoveCommand_XY(-120, 100.0, false);
                                stageCon.SendMoveCommand_LR(1, -100.0, false);
                                stageCon.SendMoveCommand_LR(2, 0, true);
                                _waiting = true;
                                while (_waiting)
                                {
                                    Thread.Sleep(100);
                                    if (!stageCon.REQ_WAIT || _isCancel)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        // Code 50 is reported whether or not the warm-up completed; InitProcess
                        // runs only after a cancel.
                        bgw.ReportProgress(50);
                        if (_isCancel)
                        {
                            stageCon.InitProcess();
                        }
                        jigView.INSPECTION = false;
                        SMODE = string.Empty;
                        break;
                    // No request pending, so the loop sleeps 10 ms before reading _smode again.
                    default:
                        Thread.Sleep(10);
                        break;
                }

                // _isCancel applies to one pass only. It is cleared here after whatever mode ran,
                // including routines that set it themselves to end their phase loops, so the next
                // request starts uncancelled. The early returns above skip this reset.
                if (_isCancel)
                {
                    _isCancel = false;
                }

            }
            // Setting e.Cancel marks the run as cancelled for RunWorkerCompleted. The early
            // returns above bypass it.
            if (bgw.CancellationPending)
            {
                e.Cancel = true;
            }
        }
        #endregion
    }
}
