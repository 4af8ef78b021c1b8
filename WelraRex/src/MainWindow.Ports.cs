/*
 * Runs a stage-and-camera inspection sequence through blocking, sleep-paced loops. It logs
 * calibration and focus samples, steps the stage while polling the shared
 * InspecCommon._interf_fringe_detect value, recenters the stage on a detected center point,
 * matches attached USB cameras to two slots, and walks through the ports of a multi-port jig. The
 * methods coordinate mostly through instance flags (_isCancel, _waiting, _phase_cc, _phase_mv,
 * _start_ac, _fringe_frame, _fringe_check) rather than return values, so each wait loop depends on
 * those flags or on stageCon.REQ_WAIT changing while it sleeps. PortInspectMPO is the top-level
 * sequence: it moves to each port, focuses and centers on the first one, measures, and reports
 * progress through bgw.
 */
using SolvoDor.Collections;
using SolvoDor.Comm;
using SolvoDor.Data;
using SolvoDor.Insp;
using WelraRex.Controls;
using OpenCvSharp;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Converters;
using System.Windows.Shell;
using System.Windows.Threading;
using static System.Net.Mime.MediaTypeNames;
using static USBClassLibrary.USBClassF;

namespace WelraRex
{
    public partial class MainWindow : System.Windows.Window, INotifyPropertyChanged, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Appends one calibration row that pairs the current stage Z height with the PCAL
        /// statistics imgproc holds at call time. The row only matches the height if imgproc's
        /// values were computed at this stage position.
        /// </summary>
        private void InsertProductCal()
        {
            ProductCalModel item = new ProductCalModel();
            item.height = stageCon.NOW_POSITION_Z;
            item.mean = imgproc.PCAL.mean;
            item.sd = imgproc.PCAL.sd;
            item.clad = imgproc.PCAL.clad;
            item.min = imgproc.PCAL.min;
            item.max = imgproc.PCAL.max;
            pcalRoot.list.Add(item);
        }

        /// <summary>
        /// Records one focus sample. _val must hold at least four entries, because _val[0] to
        /// _val[3] are copied into edgel, edger, edget and edgeb. The focus value is read from
        /// stageCon at the moment of the call.
        /// </summary>
        private void InsertFocusData(double _vali, int[] _val)
        {
            FOCUS_VAL fo = new FOCUS_VAL();
            fo.focus = stageCon.FOCUS;
            fo.variance = _vali;
            fo.edgel = _val[0];
            fo.edger = _val[1];
            fo.edget = _val[2];
            fo.edgeb = _val[3];
            // Jig mode 0 scores the sample by the largest entry of the whole array, e.g. {40, 55,
            // 30, 20} gives 55. Any other mode averages only the first two entries and only when
            // both are positive, e.g. {40, 55, ...} gives 47.5, while {0, 55, ...} gives 0.
            if (SolvoDor.Insp.InspecCommon._jig_mode == 0)
            {
                fo.edgemx = _val.Max();
            }
            else
            {
                fo.edgemx = ((_val[0] > 0 && _val[1] > 0) ? ((_val[0] + _val[1]) / 2d) : 0);
            }
            fo.size = imgproc.HIS_SIZE;
            // A sample whose score is 0 or less never enters focusList, so a frame with no usable
            // edges does not distort the list.
            if (fo.edgemx > 0d)
            {
                focusList.Add(fo);
            }
            // The indicator shows 100 minus the integer part of the score, clamped at 0 from
            // below: a score of 47.5 shows 53, and a score of 120 shows 0.
            int val = 100 - (int)fo.edgemx;
            fbar_focus.INDICATE = ((val < 0) ? 0 : val);
        }

        /// <summary>
        /// Keeps stepping the stage while _start_cc stays true and _isCancel stays false, acting on
        /// _phase_cc. When the loop ends and a centering move was requested through _start_ac, it
        /// converts the pixel offset between the image center and af_center into one XY stage move.
        /// </summary>
        private void runAutoCenter()
        {
            // Jig mode 1 uses _delay_focus2 and every other mode uses _delay_focus1. The same
            // delay paces each step in the loop.
            int temp_delay = (SolvoDor.Insp.InspecCommon._jig_mode == 1) ? SolvoDor.Insp.InspecCommon._delay_focus2 : SolvoDor.Insp.InspecCommon._delay_focus1;
            while (_start_cc)
            {
                // Phase 0 only waits. In inspection mode 0 with a selected jig and jig mode 0, it
                // also resets focus to the default first.
                if (_phase_cc == 0)
                {
                    if (SolvoDor.Insp.InspecCommon._inspection_mode == 0 && SELJIG != null && SolvoDor.Insp.InspecCommon._jig_mode == 0)
                    {
                        stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                        Thread.Sleep(temp_delay);
                    }
                    else
                    {
                        Thread.Sleep(temp_delay);
                    }
                }
                else if (_phase_cc % 2 == 1)
                {
                    // Phase 1 makes one 0.1 step. Later odd phases add 0.05 steps while the
                    // running total in _phase_mv stays below 0.9. For example, after phase 1 the
                    // total is 0.1 and each further odd phase adds 0.05. _focus_move grows by the
                    // same amounts but is not reset here.
                    if (_phase_cc == 1)
                    {
                        stageCon.SendMoveCommand_LR(2, -0.1);
                        Thread.Sleep(temp_delay);
                        _phase_mv += 0.1;
                        _focus_move += 0.1;
                    }
                    else if (_phase_mv < 0.9)
                    {
                        stageCon.SendMoveCommand_LR(2, -0.05);
                        Thread.Sleep(temp_delay);
                        _phase_mv += 0.05;
                        _focus_move += 0.05;
                    }
                    else if (_phase_mv > 0.0)
                    {
                        stageCon.SendMoveCommand_RE(_phase_mv);
                        Thread.Sleep(200);
                        _phase_mv = 0.0;
                    }
                    _phase_cc++;
                }
                // The 100 ms sleep and the cancel check run on every pass, whatever the phase, so
                // cancelling ends the loop even while _start_cc is still true.
                Thread.Sleep(100);
                if (_isCancel)
                {
                    break;
                }
            }
            // In C#, -1 % 2 is -1, so -1 matches neither the phase 0 branch nor the odd-phase
            // branch. A later run of this loop would only sleep until _phase_cc is set again.
            _phase_cc = -1;
            if (_start_ac && !_isCancel)
            {
                // The pixel offset is divided by 1000 and then by this ratio to get stage units.
                // Example: with a half width of 640, af_center.X of 600 and a ratio of 2, _ac_x is
                // 40 / 1000 / 2 = 0.02.
                _ac_ratio = InspecCommon._temp_width / InspecCommon._ref_cladding_diameter;
                if (!InspecCommon._inspection_cam2)
                {
                    _ac_x = (_img_width1_div2 - af_center.X) / 1000d / _ac_ratio;
                    _ac_y = (_img_height1_div2 - af_center.Y) / 1000d / _ac_ratio;
                    // For camera 1, mirror bit 1 flips the X correction and bit 2 flips the Y
                    // correction.
                    if ((InspecCommon.cam1._camera_mirror & 1) == 1)
                    {
                        _ac_x *= -1.0;
                    }
                    if ((InspecCommon.cam1._camera_mirror & 2) == 2)
                    {
                        _ac_y *= -1.0;
                    }
                }
                else
                {
                    _ac_x = (_img_width2_div2 - af_center.X) / 1000d / _ac_ratio;
                    _ac_y = (_img_height2_div2 - af_center.Y) / 1000d / _ac_ratio;
                    // For camera 2 outside one-shot mode, X flips when mirror bit 1 equals 1 on
                    // controller versions up to 1057 and equals 0 on later versions, or whenever
                    // super-wide is on. Y flips with bit 2. One-shot mode flips both axes
                    // regardless of the mirror bits.
                    if (!InspecCommon._inspection_sw_one_shot)
                    {
                        if ((InspecCommon.cam2._camera_mirror & 1) == (StageCommon._controller_ver <= 1057 ? 1 : 0) || InspecCommon._inspection_super_wide)
                        {
                            _ac_x *= -1.0;
                        }
                        if ((InspecCommon.cam2._camera_mirror & 2) == 2)
                        {
                            _ac_y *= -1.0;
                        }
                    }
                    else
                    {
                        _ac_x *= -1.0;
                        _ac_y *= -1.0;
                    }
                }
                // Both offsets are sent negated. Clearing _start_ac makes this move happen once
                // per request. The settle delay uses the port delay for the current jig mode, not
                // the focus delay.
                stageCon.SendMoveCommand_XY(-_ac_x, -_ac_y);
                _start_ac = false;
                Thread.Sleep((InspecCommon._jig_mode == 1) ? SolvoDor.Insp.InspecCommon._delay_port2 : SolvoDor.Insp.InspecCommon._delay_port1);
            }
        }

        /// <summary>
        /// Steps axis 2 up to _interf_step_per_fringe times. After each step it samples
        /// _interf_fringe_detect 30 times, about 5 ms apart, and grades from 0 to 3 how far the
        /// value has risen above a baseline or spread out. On the first nonzero grade in jig mode
        /// 0, it makes one correcting move chosen from the trend of that step's samples, then
        /// stops. It returns the grade, and returns 0 early when the signal stays below 10.
        /// _fringe_frame and _fringe_check are cleared on every return path.
        /// </summary>
        private int runFindFringeStd()
        {
            _fringe_frame = true;
            _fringe_check = true;
            _fringe_image = -1;
            int fringe_check_result = 0;
            int max_fringe_count = SolvoDor.Insp.InspecCommon._interf_step_per_fringe;
            double fringe_move = SolvoDor.Insp.InspecCommon._interf_fringe_move;
            _fringe_move_dist = 0.0;
            List<double> temp = new List<double>();
            // vmin starts at 999 so the first real minimum replaces it. vmin and vmax are never
            // reset between steps, so vdist is the spread of every evaluated sample since the
            // method started, not just the current step's.
            double vmin = 999.0;
            double vmax = 0.0;
            double vdist = 0.0;
            // With distance display off, the text is cleared once. With it on, each step shows the
            // running distance to five decimals.
            if (!_fringe_show_dist)
            {
                RESOLUTION_TEXT = string.Empty;
            }
            double fringe_value = 0.0;
            double fringe_value_diff = 0.0;
            // The shared detect value is reset only once here, before the first step, and not
            // before each step.
            SolvoDor.Insp.InspecCommon._interf_fringe_detect = 0;
            for (int j = 0; j < max_fringe_count; j++)
            {
                stageCon.SendMoveCommand_LR(2, fringe_move);
                _fringe_move_dist += fringe_move;
                if (_fringe_show_dist)
                {
                    RESOLUTION_TEXT = $"FUP: {_fringe_move_dist:F5}";
                }
                temp.Clear();
                fringe_check_result = 0;
                for (int i = 0; i < 30; i++)
                {
                    Thread.Sleep(5);
                    if (_isCancel)
                    {
                        break;
                    }
                    // Grading starts only after a baseline has been captured. A rise of more than
                    // 15 or a spread of more than 25 gives grade 3, more than 10 or 20 gives 2,
                    // and more than 5 or 15 gives 1. Within a step these three bands only raise
                    // the grade. Example: with a baseline of 40, a reading of 52 (rise 12) gives
                    // grade 2 unless the spread already exceeds 25.
                    if (fringe_value > 0.0)
                    {
                        fringe_value_diff = SolvoDor.Insp.InspecCommon._interf_fringe_detect - fringe_value;
                        if (fringe_value_diff > 15.0 || vdist > 25.0)
                        {
                            if (fringe_check_result < 3)
                            {
                                fringe_check_result = 3;
                            }
                        }
                        else if (fringe_value_diff > 10.0 || vdist > 20.0)
                        {
                            if (fringe_check_result < 2)
                            {
                                fringe_check_result = 2;
                            }
                        }
                        else if (fringe_value_diff > 5.0 || vdist > 15.0)
                        {
                            if (fringe_check_result < 1)
                            {
                                fringe_check_result = 1;
                            }
                        }
                        else if (fringe_value_diff > 2.0 || vdist > 10.0)
                        {
                            fringe_check_result = 0;
                            fringe_move = -0.001;
                        }
                        else
                        {
                            fringe_check_result = 0;
                            fringe_move = SolvoDor.Insp.InspecCommon._interf_fringe_move;
                        }
                    }
                    // Only positive readings are kept. Because temp is cleared for each step, the
                    // first 10 positive readings of every step are collected without being
                    // evaluated. The baseline comes from the 11th positive reading and is never
                    // replaced.
                    if (SolvoDor.Insp.InspecCommon._interf_fringe_detect > 0.0)
                    {
                        temp.Add(SolvoDor.Insp.InspecCommon._interf_fringe_detect);
                        if (temp.Count <= 10)
                        {
                            continue;
                        }
                        if (fringe_value == 0.0)
                        {
                            fringe_value = SolvoDor.Insp.InspecCommon._interf_fringe_detect;
                        }
                        vmin = Math.Min(temp.Min(), vmin);
                        vmax = Math.Max(temp.Max(), vmax);
                        vdist = vmax - vmin;
                        // Since vmin never exceeds vmax once both are set, this amounts to vmax <
                        // 10. It treats the signal as too weak and returns 0 without a correcting
                        // move.
                        if (vmax < 10.0 && vmin < 10.0)
                        {
                            _fringe_frame = false;
                            _fringe_check = false;
                            return 0;
                        }
                    }
                }
                // A nonzero grade ends the stepping. Jig modes other than 0 return the grade
                // without a correction. Jig mode 0 classifies this step's samples with
                // AdaptivePositioner and makes one move on axis 2, which is smaller the higher the
                // grade: Increasing moves -0.0015, -0.001 or -0.0005, and Decreasing moves 0.004,
                // 0.0035 or 0.0025 for grades 1, 2 and 3.
                if (!_isCancel && fringe_check_result > 0)
                {
                    if (SolvoDor.Insp.InspecCommon._jig_mode != 0)
                    {
                        break;
                    }
                    AdaptivePositioner temp_pos = new AdaptivePositioner();
                    switch (fringe_check_result)
                    {
                        case 1:
                            switch (temp_pos.DetermineOptimalHeightTrend(temp))
                            {
                                case FocusTrend.Increasing:
                                    stageCon.SendMoveCommand_LR(2, -0.0015);
                                    break;
                                case FocusTrend.Decreasing:
                                    stageCon.SendMoveCommand_LR(2, 0.004);
                                    break;
                                case FocusTrend.RiseRally:
                                    // For a RiseRally trend, the direction depends on
                                    // _interf_fringe_state: state 1 moves back slightly, and any
                                    // other state moves forward.
                                    if (SolvoDor.Insp.InspecCommon._interf_fringe_state == 1)
                                    {
                                        stageCon.SendMoveCommand_LR(2, -0.002);
                                    }
                                    else
                                    {
                                        stageCon.SendMoveCommand_LR(2, 0.0035);
                                    }
                                    break;
                                case FocusTrend.BellCurve:
                                    stageCon.SendMoveCommand_LR(2, 0.004);
                                    break;
                                case FocusTrend.Flat:
                                default:
                                    stageCon.SendMoveCommand_LR(2, -0.0015);
                                    break;
                            }
                            break;
                        case 2:
                            switch (temp_pos.DetermineOptimalHeightTrend(temp))
                            {
                                case FocusTrend.Increasing:
                                    stageCon.SendMoveCommand_LR(2, -0.001);
                                    break;
                                case FocusTrend.Decreasing:
                                    stageCon.SendMoveCommand_LR(2, 0.0035);
                                    break;
                                case FocusTrend.RiseRally:

                                    if (SolvoDor.Insp.InspecCommon._interf_fringe_state == 1)
                                    {
                                        stageCon.SendMoveCommand_LR(2, -0.0005);
                                    }
                                    else
                                    {
                                        stageCon.SendMoveCommand_LR(2, 0.003);
                                    }
                                    break;
                                case FocusTrend.BellCurve:
                                    stageCon.SendMoveCommand_LR(2, 0.0035);
                                    break;
                                case FocusTrend.Flat:
                                default:
                                    stageCon.SendMoveCommand_LR(2, -0.001);
                                    break;
                            }
                            break;
                        case 3:
                            switch (temp_pos.DetermineOptimalHeightTrend(temp))
                            {
                                case FocusTrend.Increasing:
                                    stageCon.SendMoveCommand_LR(2, -0.0005);
                                    break;
                                case FocusTrend.Decreasing:
                                    stageCon.SendMoveCommand_LR(2, 0.0025);
                                    break;
                                // At grade 3, RiseRally, BellCurve and Flat make no move. With no
                                // default case, any other trend value also makes no move.
                                case FocusTrend.RiseRally:
                                case FocusTrend.BellCurve:
                                case FocusTrend.Flat:
                                    break;
                            }
                            break;
                    }
                    break;
                }
                // A cancel during sampling skips the correction but still returns the grade
                // reached so far, which can be nonzero without any correcting move.
                if (_isCancel)
                {
                    break;
                }
            }
            _fringe_frame = false;
            _fringe_check = false;
            return fringe_check_result;
        }

        /// <summary>
        /// Checks light intensity first: if imgproc.LC_INTENSITY.Val0 is above the high threshold
        /// or below the low threshold for the current jig mode, it returns 0 without moving and
        /// without touching the fringe flags. Values equal to a threshold pass. It then steps like
        /// runFindFringeStd, but grades each raw detect value against fixed limits instead of a
        /// baseline.
        /// </summary>
        private int runFindFringeP2P()
        {
            int _af_intensity_thre_h = 0;
            int _af_intensity_thre_l = 0;
            if (SolvoDor.Insp.InspecCommon._jig_mode == 1)
            {
                _af_intensity_thre_h = SolvoDor.Insp.InspecCommon._af_intensity_thre_h2;
                _af_intensity_thre_l = SolvoDor.Insp.InspecCommon._af_intensity_thre_l2;
            }
            else
            {
                _af_intensity_thre_h = SolvoDor.Insp.InspecCommon._af_intensity_thre_h1;
                _af_intensity_thre_l = SolvoDor.Insp.InspecCommon._af_intensity_thre_l1;
            }
            bool _intensity_check = true;
            if (_intensity_check && imgproc.LC_INTENSITY.Val0 > _af_intensity_thre_h)
            {
                _intensity_check = false;
            }
            if (_intensity_check && imgproc.LC_INTENSITY.Val0 < _af_intensity_thre_l)
            {
                _intensity_check = false;
            }
            if (!_intensity_check)
            {
                return 0;
            }
            _fringe_frame = true;
            _fringe_check = true;
            _fringe_image = -1;
            int fringe_check_result = 0;
            int max_fringe_count = SolvoDor.Insp.InspecCommon._interf_step_per_fringe;
            double fringe_move = SolvoDor.Insp.InspecCommon._interf_fringe_move;
            _fringe_move_dist = 0.0;
            // The filter list in imgproc is emptied before stepping begins.
            imgproc.FRINGEFILTERLIST.Clear();
            List<double> temp = new List<double>();
            for (int j = 0; j < max_fringe_count; j++)
            {
                stageCon.SendMoveCommand_LR(2, fringe_move);
                _fringe_move_dist += fringe_move;
                // Unlike runFindFringeStd, the shared detect value is reset to 0 before each step,
                // so every step is graded only on readings taken after its own move.
                SolvoDor.Insp.InspecCommon._interf_fringe_detect = 0;
                temp.Clear();
                fringe_check_result = 0;
                for (int i = 0; i < 30; i++)
                {
                    Thread.Sleep(5);
                    if (_isCancel)
                    {
                        break;
                    }
                    // Above 130 gives grade 3, above 100 gives 2 and above 70 gives 1, and within
                    // a step these bands only raise the grade. A reading above 30 resets the grade
                    // to 0 and shrinks later steps to -0.001; lower readings reset the grade and
                    // restore the configured step. Example: a reading of 105 gives grade 2, and a
                    // later reading of 50 drops it back to 0.
                    if (SolvoDor.Insp.InspecCommon._interf_fringe_detect > 130.0)
                    {
                        if (fringe_check_result < 3)
                        {
                            fringe_check_result = 3;
                        }
                    }
                    else if (SolvoDor.Insp.InspecCommon._interf_fringe_detect > 100.0)
                    {
                        if (fringe_check_result < 2)
                        {
                            fringe_check_result = 2;
                        }
                    }
                    else if (SolvoDor.Insp.InspecCommon._interf_fringe_detect > 70.0)
                    {
                        if (fringe_check_result < 1)
                        {
                            fringe_check_result = 1;
                        }
                    }
                    else if (SolvoDor.Insp.InspecCommon._interf_fringe_detect > 30.0)
                    {
                        fringe_check_result = 0;
                        fringe_move = -0.001;
                    }
                    else
                    {
                        fringe_check_result = 0;
                        fringe_move = SolvoDor.Insp.InspecCommon._interf_fringe_move;
                    }
                    temp.Add(SolvoDor.Insp.InspecCommon._interf_fringe_detect);
                }
                // The correction depends on _interf_fringe_state: state 1, state 2, or any other
                // value. Grade 3 moves only in state 2. In jig modes other than 0 no move is made,
                // but the method still stops stepping and returns the grade.
                if (!_isCancel && fringe_check_result > 0)
                {
                    switch (fringe_check_result)
                    {
                        case 1:
                            if (SolvoDor.Insp.InspecCommon._jig_mode != 0)
                            {
                                break;
                            }
                            if (SolvoDor.Insp.InspecCommon._interf_fringe_state == 1)
                            {
                                stageCon.SendMoveCommand_LR(2, -0.003);
                            }
                            else if (SolvoDor.Insp.InspecCommon._interf_fringe_state == 2)
                            {
                                stageCon.SendMoveCommand_LR(2, 0.007);
                            }
                            else
                            {
                                stageCon.SendMoveCommand_LR(2, -0.002);
                            }
                            break;
                        case 2:
                            if (SolvoDor.Insp.InspecCommon._jig_mode != 0)
                            {
                                break;
                            }
                            if (SolvoDor.Insp.InspecCommon._interf_fringe_state == 1)
                            {
                                stageCon.SendMoveCommand_LR(2, -0.001);
                            }
                            else if (SolvoDor.Insp.InspecCommon._interf_fringe_state == 2)
                            {
                                stageCon.SendMoveCommand_LR(2, 0.003);
                            }
                            else
                            {
                                stageCon.SendMoveCommand_LR(2, -0.001);
                            }
                            break;
                        case 3:
                            if (SolvoDor.Insp.InspecCommon._jig_mode != 0)
                            {
                                break;
                            }
                            if (SolvoDor.Insp.InspecCommon._interf_fringe_state == 2)
                            {
                                stageCon.SendMoveCommand_LR(2, 0.0025);
                            }
                            break;
                    }
                    break;
                }
                if (_isCancel)
                {
                    break;
                }
            }
            _fringe_frame = false;
            _fringe_check = false;
            return fringe_check_result;
        }

        /// <summary>
        /// Appends the current fringe detect value as one text line to config\fringe_hist.txt under
        /// Appenv.HomeDir, creating the file if needed. Any exception is swallowed after closing
        /// whichever of the writer and stream were opened.
        /// </summary>
        private void setHistFile()
        {
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                fs = new FileStream($"{Appenv.HomeDir}\\config\\fringe_hist.txt", FileMode.Append, FileAccess.Write);
                sw = new StreamWriter(fs);
                sw.WriteLine($"{SolvoDor.Insp.InspecCommon._interf_fringe_detect}");
                sw.Close();
                fs.Close();
            }
            catch (Exception)
            {
                if (sw != null)
                {
                    sw.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Marks both camera slots as absent (-1), then scans every usbFilter entry with dtype 0
        /// whose vid and pid GetUSBDevice reports as found. Devices with one of three accepted pid
        /// values either confirm the slot that already holds their path or fill the first slot
        /// still at -1. Any third new device is ignored. Slots left at -1 are cleared to empty
        /// values at the end.
        /// </summary>
        private void CheckUsbDevice()
        {
            string device_path = string.Empty;
            cameraMan[0].state = -1;
            cameraMan[1].state = -1;
            bool b = true;
            foreach (UsbDeviceItem usbItem in usbFilter)
            {
                if (usbItem.dtype != 0 || !GetUSBDevice((uint)usbItem.vid, (uint)usbItem.pid, ref ListOfUSBDeviceProperties))
                {
                    continue;
                }

                for (int j = 0; j < ListOfUSBDeviceProperties.Count; j++)
                {
                    b = true;
                    device_path = ListOfUSBDeviceProperties[j].DevicePath;
                    // The outer filter accepts any pid, so this switch limits matching to the
                    // three listed values. In C#, continue inside a switch continues the enclosing
                    // for loop.
                    switch (usbItem.pid)
                    {
                        default:
                            continue;
                        case 53248:
                        case 53251:
                        case 57658:
                            break;
                    }
                    // Both slots' path must be non-null, because Equals is called on them. The
                    // reset at the end keeps them as empty strings rather than null.
                    if (cameraMan[0].path.Equals(device_path))
                    {
                        cameraMan[0].state = 1;
                        b = false;
                    }
                    else if (cameraMan[1].path.Equals(device_path))
                    {
                        cameraMan[1].state = 1;
                        b = false;
                    }
                    if (!b)
                    {
                        continue;
                    }
                    // Slot assignment follows enumeration order. A new path takes slot 0 whenever
                    // slot 0 has not yet been confirmed in this pass, even if the device it
                    // remembered appears later in the list.
                    switch (usbItem.pid)
                    {
                        case 53248:
                        case 53251:
                        case 57658:
                            if (cameraMan[0].state == -1)
                            {
                                cameraMan[0].state = 1;
                                cameraMan[0].path = device_path;
                                cameraMan[0].type = "JDSU";
                                cameraMan[0].pid = usbItem.pid;
                                cameraMan[0].name = string.Empty;
                            }
                            else if (cameraMan[1].state == -1)
                            {
                                cameraMan[1].state = 1;
                                cameraMan[1].path = device_path;
                                cameraMan[1].type = "JDSU";
                                cameraMan[1].pid = usbItem.pid;
                                cameraMan[1].name = string.Empty;
                            }
                            break;
                    }
                }
            }
            if (cameraMan[0].state == -1)
            {
                cameraMan[0].path = string.Empty;
                cameraMan[0].type = string.Empty;
                cameraMan[0].pid = 0;
                cameraMan[0].name = string.Empty;
            }
            if (cameraMan[1].state == -1)
            {
                cameraMan[1].path = string.Empty;
                cameraMan[1].type = string.Empty;
                cameraMan[1].pid = 0;
                cameraMan[1].name = string.Empty;
            }
        }

        /// <summary>
        /// Sends a port move whose first argument is true only in jig mode 0. If the send returns
        /// -1, it shows a message and returns -1. Otherwise it polls every 100 ms until
        /// stageCon.REQ_WAIT turns false or the run is cancelled, waits the jig-mode port delay,
        /// and returns 0 even after a cancel.
        /// </summary>
        private int PortMoveForward()
        {
            if (stageCon.SendMoveCommand_Port(SolvoDor.Insp.InspecCommon._jig_mode == 0, true, false) == -1)
            {
                MessageBox.Show("Error occured.", "Port Move");
                return -1;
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
            Thread.Sleep((InspecCommon._jig_mode == 1) ? SolvoDor.Insp.InspecCommon._delay_port2 : SolvoDor.Insp.InspecCommon._delay_port1);
            return 0;
        }

        /// <summary>
        /// Does the same wait-and-settle as PortMoveForward, but sends the forced port move
        /// command.
        /// </summary>
        private int PortMoveForce()
        {
            if (stageCon.SendMoveCommand_PortForce(true) == -1)
            {
                MessageBox.Show("Error occured.", "Port Move Force");
                return -1;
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
            Thread.Sleep((InspecCommon._jig_mode == 1) ? SolvoDor.Insp.InspecCommon._delay_port2 : SolvoDor.Insp.InspecCommon._delay_port1);
            return 0;
        }

        /// <summary>
        /// Only requests centering by setting _ac_mode and START_CC. It does so only when
        /// auto-centering is enabled, the run is not cancelled and m_handle is positive, and it
        /// does not wait for centering to finish.
        /// </summary>
        private void PortAutoCenter(int _mode)
        {
            if (SolvoDor.Insp.InspecCommon._auto_center && !_isCancel && m_handle > 0)
            {
                _ac_mode = _mode;
                START_CC = true;
            }
        }

        /// <summary>
        /// Visits the integer part of SELJIG.dbl_spc ports, counting the index down from the last
        /// one. Each pass moves to a port and waits. On the first pass, and only if the stage
        /// reports MPO_INDEX at the last index, it also focuses and centers. Then it measures and
        /// decides whether to stop. It returns -1 on a wait error, a system error or a Retry stop,
        /// 2 on cancel, and 1 otherwise, including when a port or check command returns 0.
        /// </summary>
        private int PortInspectMPO()
        {
            bool _stop = false;
            int _total_port = (int)SELJIG.dbl_spc;
            int _port_last = 0;
            int temp_delay = InspecCommon._delay_port2;
            for (int j = _total_port - 1; j > -1; j--)
            {
                if (stageCon.SendMoveCommand_Port(false, true, true) == 0)
                {
                    return 1;
                }
                timer_wait.Start();
                _waiting = true;
                while (_waiting)
                {
                    Thread.Sleep(100);
                    if (!stageCon.REQ_WAIT || _isCancel)
                    {
                        break;
                    }
                    // An error code seen while waiting reports progress 24, clears SMODE and
                    // abandons the whole sequence with -1.
                    if (_error_code > 0)
                    {
                        bgw.ReportProgress(24);
                        SMODE = string.Empty;
                        return -1;
                    }
                }
                timer_wait.Stop();
                Thread.Sleep(temp_delay);
                if (_system_error > 0)
                {
                    return -1;
                }
                // _port_last is the loop index minus one. It sets how many port commands are sent
                // after a stop. Example: with 4 ports, a stop on the first pass (j = 3) leaves
                // _port_last at 2.
                _port_last = j - 1;
                if (j == _total_port - 1 && stageCon.MPO_INDEX == _total_port - 1)
                {
                    Thread.Sleep(1000);
                    _stop = false;
                    if (!_isCancel)
                    {
                        // A focus result of -1 or 0 records focus 0 for the current port order,
                        // reports progress 120 or 121 respectively, sends back any accumulated
                        // _phase_mv, restores the default focus, and stops. Any other result
                        // stores the stage focus, truncated to int, only when PORT_ORDER is not
                        // negative.
                        int _cr = runAutoFocus2();
                        if (_cr != -1)
                        {
                            if (_cr == 0)
                            {
                                DataList.productList[InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = 0;
                                bgw.ReportProgress(121, stageCon.PORT_ORDER);
                                if (_phase_mv > 0.0)
                                {
                                    stageCon.SendMoveCommand_RE(_phase_mv);
                                    Thread.Sleep(200);
                                }
                                stageCon.FOCUS = InspecCommon._default_focus;
                                _stop = true;
                            }
                        }
                        else
                        {
                            DataList.productList[InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = 0;
                            bgw.ReportProgress(120, stageCon.PORT_ORDER);
                            if (_phase_mv > 0.0)
                            {
                                stageCon.SendMoveCommand_RE(_phase_mv);
                                Thread.Sleep(200);
                            }
                            stageCon.FOCUS = InspecCommon._default_focus;
                            _stop = true;
                        }
                        if (_stop || _isCancel)
                        {
                            break;
                        }
                        if (stageCon.PORT_ORDER > -1)
                        {
                            DataList.productList[InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = (int)stageCon.FOCUS;
                        }
                    }
                    // Centering runs in two requests: _phase_rc 0, then the MPO check command and
                    // its wait, then _phase_rc 1. If af_center is still (0, 0) afterwards, the
                    // stage is sent to the MPO origin. The resulting X, Y and Z are stored as the
                    // port's rapos and raheight.
                    _phase_rc = 0;
                    PortAutoCenter(0);
                    Thread.Sleep(500);
                    if (stageCon.SendMoveCommand_CheckMPO() == 0)
                    {
                        return 1;
                    }
                    timer_wait.Start();
                    _waiting = true;
                    while (_waiting)
                    {
                        Thread.Sleep(100);
                        if (!stageCon.REQ_WAIT || _isCancel)
                        {
                            break;
                        }
                        if (_error_code > 0)
                        {
                            bgw.ReportProgress(24);
                            SMODE = string.Empty;
                            return -1;
                        }
                    }
                    timer_wait.Stop();
                    Thread.Sleep(500);
                    _phase_rc = 1;
                    PortAutoCenter(0);
                    Thread.Sleep(200);
                    if (af_center.X == 0 && af_center.Y == 0)
                    {
                        stageCon.SendMoveCommand_OriginMPO();
                        timer_wait.Start();
                        _waiting = true;
                        while (_waiting)
                        {
                            Thread.Sleep(100);
                            if (!stageCon.REQ_WAIT || _isCancel)
                            {
                                break;
                            }
                            if (_error_code > 0)
                            {
                                bgw.ReportProgress(24);
                                SMODE = string.Empty;
                                return -1;
                            }
                        }
                        timer_wait.Stop();
                        Thread.Sleep(500);
                    }
                    else
                    {
                        Thread.Sleep(300);
                    }
                    if (!_isCancel)
                    {
                        DataList.productList[InspecCommon._product_idx].portList[stageCon.PORT_ORDER].rapos = new System.Windows.Point(stageCon.NOW_POSITION_X, stageCon.NOW_POSITION_Y);
                        DataList.productList[InspecCommon._product_idx].portList[stageCon.PORT_ORDER].raheight = stageCon.NOW_POSITION_Z;
                    }
                }
                // Starts a measurement through _inspection_frame_ns. Only MEAS_END ends this wait;
                // neither _isCancel nor REQ_WAIT is checked inside it.
                if (!_isCancel)
                {
                    Thread.Sleep(temp_delay);
                    _inspection_frame_ns = true;
                    _waiting = true;
                    while (_waiting)
                    {
                        Thread.Sleep(100);
                        if (MEAS_END)
                        {
                            break;
                        }
                    }
                    DetailControl("REALONLY", 0, 0);
                    Thread.Sleep(temp_delay);
                    // Fail and Abnormal stop the run only when _skip_at_fail is set. Retry always
                    // stops it. Any other result continues with the next port.
                    switch (_meas_result)
                    {
                        case InspectionState.Fail:
                        case InspectionState.Abnormal:
                            if (InspecCommon._skip_at_fail)
                            {
                                _stop = true;
                            }
                            break;
                        case InspectionState.Retry:
                            _stop = true;
                            break;
                    }
                }
                if (_isCancel || _stop)
                {
                    break;
                }
            }
            if (!_isCancel)
            {
                if (_stop)
                {
                    // A stop for any result except Retry sends _port_last + 1 port commands with
                    // the second and third arguments false, 500 ms apart. Example: a stop on pass
                    // j = 3 sends 3 commands. It then sends back _phase_mv and returns 1. A Retry
                    // stop returns -1 without these moves.
                    if (_meas_result != InspectionState.Retry)
                    {
                        for (int i = _port_last; i > -1; i--)
                        {
                            stageCon.SendMoveCommand_Port(false, false, false);
                            Thread.Sleep(500);
                        }
                        if (_phase_mv > 0.0)
                        {
                            stageCon.SendMoveCommand_RE(_phase_mv);
                            Thread.Sleep(200);
                        }
                        return 1;
                    }
                    return -1;
                }
                else if (_meas_result == InspectionState.Good)
                {
                    af_center.X = imgproc.CENTERLIST[0].point.X;
                    af_center.Y = imgproc.CENTERLIST[0].point.Y;
                    if (af_center.X > 0 && af_center.Y > 0)
                    {
                        if (af_center.X < _img_width1_div2 - _start_cc_out || af_center.X > _img_width1_div2 + _start_cc_out || af_center.Y < _img_height1_div2 - _start_cc_out || af_center.Y > _img_height1_div2 + _start_cc_out)
                        {
                            int w = 200;
                            if (af_center.X > _img_width1_div2 - w && af_center.X < _img_width1_div2 + w && af_center.Y > _img_height1_div2 - w && af_center.Y < _img_height1_div2 + w)
                            {
                                _start_ac = true;
                                // runAutoCenter is called directly here. If _start_cc is false,
                                // its stepping loop is skipped and only the XY correction
                                // requested through _start_ac is made.
                                runAutoCenter();
                            }
                        }
                    }
                }
                if (_phase_mv > 0.0)
                {
                    stageCon.SendMoveCommand_RE(_phase_mv);
                    Thread.Sleep(200);
                }
            }
            // A cancel at any point after the loop returns 2, and every other path that reaches
            // here returns 1.
            if (_isCancel)
            {
                return 2;
            }
            return 1;
        }
    }
}
