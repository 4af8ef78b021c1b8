/*
 * Runs the per-port inspection sequences for multi-fiber connectors on a motion stage. Most
 * routines first autofocus, then center the port, step the stage along the fiber row, capture
 * frames and check how many entries imgproc.RIBBONLIST holds after each findAfCircle pass. The
 * fiber count comes from InspecCommon._sel_jig.dbl_spc, and only 12 and 16 get explicit step
 * distances. Frame capture is a handshake on the shared _capture_frame flag, cancellation is
 * polled through _isCancel, and progress and failure texts go out through bgw.ReportProgress.
 * Results share one scheme: 1 on success, 0 or -1 on failure, and 2 when a routine reaches its end
 * with _isCancel set.
 */
using SolvoDor.Data;
using SolvoDor.Insp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace WelraRex
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Inspects the port in up to three stage positions, checking the ribbon count after each
        /// capture. For 12 fibers: step 2.5, expect 6, step 6, expect 12, final step 2.5. For 16
        /// without super-wide: step 2.5, expect 6, step 5, expect 10, step 5, expect 16, final step
        /// 2.5. For super-wide 16: step 3.5, expect 8, step 8, expect 16, final step 3.5. Returns 0
        /// on focus or fiber failures, -1 on a move failure, and 2 if cancelled.
        /// </summary>
        private int PortInspectMPO2()
        {
            // sleep holds the result code, not a delay; it leaves 1 only on a move failure or a
            // failed final count.
            int sleep = 1;
            bool failed = false;
            // The ROI is enabled only while autofocus runs and is switched off again before any
            // inspection move.
            SetImageROI(true);
            //메인 포커스 베스트 찾기
            int ret = runAutoFocus2();
            // Results 0 and -1 both store focus 0 for the port and report it under different
            // progress codes. They step back by _phase_mv when it is positive and restore the
            // default focus. Any other value, including 1, is treated as success.
            switch (ret)
            {
                case 0:
                    DataList.productList[InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = 0;
                    bgw.ReportProgress(121, stageCon.PORT_ORDER);
                    if (_phase_mv > 0d)
                    {
                        stageCon.SendMoveCommand_RE(_phase_mv);
                        Thread.Sleep(200);
                    }
                    stageCon.FOCUS = InspecCommon._default_focus;
                    failed = true;
                    break;
                case 1:
                    break;
                case -1:
                    DataList.productList[InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = 0;
                    bgw.ReportProgress(120, stageCon.PORT_ORDER);
                    if (_phase_mv > 0d)
                    {
                        stageCon.SendMoveCommand_RE(_phase_mv);
                        Thread.Sleep(200);
                    }
                    stageCon.FOCUS = InspecCommon._default_focus;
                    failed = true;
                    break;
            }
            //포커스 베스트 찾는 중 종료 명령이 들어오면...
            SetImageROI(false);
            // A failed focus returns 0 before any stage move. The measured focus is stored,
            // truncated to int, only when PORT_ORDER is a valid index. A cancel during focus also
            // returns 0.
            if (failed)
            {
                bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Focus fail"));
                return 0;
            }
            else if (!_isCancel)
            {
                if (stageCon.PORT_ORDER > -1) DataList.productList[InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = (int)stageCon.FOCUS;
            }
            else return 0;

            // Cleared so that every count checked after a findAfCircle pass starts from empty
            // lists.
            imgproc.ALIGNLIST.Clear();
            imgproc.RIBBONLIST.Clear();
            imgproc.GUIDELIST.Clear();

            // dbl_spc is truncated to the fiber count. With super-wide set, a count other than 12
            // or 16 leaves _mv_value at 0 and skips the per-count checks below.
            int _mpo_count = (int)InspecCommon._sel_jig.dbl_spc;
            int _mpo_target = 6;
            Thread.Sleep(50);
            //메인중심 범프 찾기 ************************************************************************************************
            _phase_rc = 0;
            PortAutoCenter(0);
            double _mv_value = 0d;
            if (!InspecCommon._inspection_super_wide)
            {
                _mv_value = 2.5;
            }
            else
            {
                switch (_mpo_count)
                {
                    case 12:
                        _mv_value = 2.5;
                        break;

                    case 16:
                        _mv_value = 3.5;
                        break;
                }
            }
            // Only a positive return from the first move starts the captures; otherwise "Move
            // fail" is reported and the result becomes -1.
            if (stageCon.SendMoveCommand_6cenMPO(_mv_value) > 0)
            {
                Thread.Sleep(InspecCommon._delay_port2);
                // Busy-waits in 10 ms steps until _capture_frame is reset to false or _isCancel is
                // set.
                _capture_frame = true; while (_capture_frame) { Thread.Sleep(10); if (_isCancel) break; }

                // _interf_fringe_oversize is set before every findAfCircle call: false for this
                // first frame, true for the later ones.
                InspecCommon._interf_fringe_oversize = false;
                imgproc.findAfCircle(12, 780, false);
                switch (_mpo_count)
                {
                    case 12:
                        if (imgproc.RIBBONLIST.Count != _mpo_target)
                        {
                            bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Fiber not found"));
                            return 0;
                        }
                        break;

                    case 16:
                        if (imgproc.RIBBONLIST.Count != (InspecCommon._inspection_super_wide ? 8 : _mpo_target))
                        {
                            bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Fiber not found"));
                            return 0;
                        }
                        break;
                }
                // The extra middle frame is taken only for 16 fibers without super-wide. The step
                // _mpo_target - 1 equals 5, and the count must then be 16 - 6 = 10.
                if (!_isCancel && _mpo_count == 16 && !InspecCommon._inspection_super_wide)
                {
                    stageCon.SendMoveCommand_6cenMPO2nd(_mpo_target - 1d); //5
                    Thread.Sleep(InspecCommon._delay_port2);
                    _capture_frame = true; while (_capture_frame) { Thread.Sleep(10); if (_isCancel) break; }

                    InspecCommon._interf_fringe_oversize = true;
                    imgproc.findAfCircle(13, 520, false);
                    if (imgproc.RIBBONLIST.Count != _mpo_count - 6)
                    {
                        bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Fiber not found"));
                        return 0;
                    }
                }

                if (!_isCancel)
                { // X축 6.0mm 이동 ==========================================================================
                    // The second step is 6 for 12 fibers, 5 for 16 without super-wide (following
                    // the 5 above) and 8 for super-wide 16. Afterwards the full fiber count must
                    // be present.
                    switch (_mpo_count)
                    {
                        case 12:
                            stageCon.SendMoveCommand_6cenMPO2nd(_mpo_target);
                            break;

                        case 16:
                            stageCon.SendMoveCommand_6cenMPO2nd(InspecCommon._inspection_super_wide ? 8d : 5d);
                            break;
                    }
                    Thread.Sleep(InspecCommon._delay_port2);
                    _capture_frame = true; while (_capture_frame) { Thread.Sleep(10); if (_isCancel) break; }

                    InspecCommon._interf_fringe_oversize = true;
                    imgproc.findAfCircle(11, 780, false);
                    if (imgproc.RIBBONLIST.Count != _mpo_count)
                    {
                        bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Fiber count mismatch"));
                        return 0;
                    }
                }
                // Reports code 109 when the full count is present; otherwise it reports "Fiber
                // count mismatch" and sets the result to -1.
                if (!_isCancel)
                {
                    if (imgproc.RIBBONLIST.Count == _mpo_count)
                    {
                        bgw.ReportProgress(109);
                    }
                    else
                    {
                        bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Fiber count mismatch"));
                        sleep = -1;
                    }
                }
                // The final step runs even after a cancel and uses the same size as the first
                // step.
                switch (_mpo_count)
                {
                    case 12:
                        stageCon.SendMoveCommand_6cenMPO2nd(2.5);
                        break;

                    case 16:
                        stageCon.SendMoveCommand_6cenMPO2nd(InspecCommon._inspection_super_wide ? 3.5 : 2.5);
                        break;
                }
            }
            else
            {
                bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Move fail"));
                sleep = -1;
            }

            // A cancel overrides any earlier result in this path, including -1.
            if (_isCancel) sleep = 2;
            return sleep;
        }
        //슈퍼텔레/울트라텔레
        private int PortInspectMPO3()
        {
            int sleep = 1;
            bool failed = false;
            SetImageROI(true);
            //메인 포커스 베스트 찾기
            int ret = runAutoFocus2();
            switch (ret)
            {
                case 0:
                    DataList.productList[InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = 0;
                    bgw.ReportProgress(121, stageCon.PORT_ORDER);
                    if (_phase_mv > 0d)
                    {
                        stageCon.SendMoveCommand_RE(_phase_mv);
                        Thread.Sleep(200);
                    }
                    stageCon.FOCUS = InspecCommon._default_focus;
                    failed = true;
                    break;
                case 1:
                    break;
                case -1:
                    DataList.productList[InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = 0;
                    bgw.ReportProgress(120, stageCon.PORT_ORDER);
                    if (_phase_mv > 0d)
                    {
                        stageCon.SendMoveCommand_RE(_phase_mv);
                        Thread.Sleep(200);
                    }
                    stageCon.FOCUS = InspecCommon._default_focus;
                    failed = true;
                    break;
            }
            //포커스 베스트 찾는 중 종료 명령이 들어오면...
            SetImageROI(false);
            if (failed)
            {
                bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Focus fail"));
                return 0;
            }
            else if (!_isCancel)
            {
                if (stageCon.PORT_ORDER > -1) DataList.productList[InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = (int)stageCon.FOCUS;
            }
            else return 0;

            imgproc.ALIGNLIST.Clear();
            imgproc.RIBBONLIST.Clear();
            imgproc.GUIDELIST.Clear();
            int _mpo_count = (int)InspecCommon._sel_jig.dbl_spc;
            // _phase_rc 7 here, unlike the 0 used by PortInspectMPO2.
            _phase_rc = 7;
            PortAutoCenter(0);
            double _mv_value = 0d;
            switch (_mpo_count)
            {
                case 12:
                    _mv_value = 3.7;
                    break;

                case 16:
                    _mv_value = 3.1;
                    break;
            }
            // The result of this first move is not checked; only the second move's result gates
            // the capture.
            stageCon.SendMoveCommand_6cenMPO(_mv_value);
            switch (_mpo_count)
            {
                case 12:
                    _mv_value = 5.5;
                    break;

                case 16:
                    _mv_value = 7.5;
                    break;
            }
            if (stageCon.SendMoveCommand_6cenMPO(_mv_value) > 0)
            {
                Thread.Sleep(InspecCommon._delay_port2);
                _capture_frame = true; while (_capture_frame) { Thread.Sleep(10); if (_isCancel) break; }

                InspecCommon._interf_fringe_oversize = false;
                imgproc.findAfCircle(2, 850, false);
                // A count mismatch returns 0 here, without a progress message.
                if (imgproc.RIBBONLIST.Count != _mpo_count) return 0;
                if (!_isCancel)
                {
                    if (imgproc.RIBBONLIST.Count == _mpo_count)
                    {
                        bgw.ReportProgress(109);
                    }
                    else
                    {
                        bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Fiber count mismatch"));
                        sleep = -1;
                    }
                }
                // After the capture, moves once more by the second step size (5.5 or 7.5).
                stageCon.SendMoveCommand_6cenMPO(_mv_value);
            }
            else
            {
                bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Move fail"));
                sleep = -1;
            }

            if (_isCancel) sleep = 2;
            return sleep;
        }

        /// <summary>
        /// Captures one frame after a single move and saves it as a check image. Autofocus is
        /// skipped when _one_shot_check_mode is 1; failed then stays false and the current FOCUS is
        /// stored as the port focus.
        /// </summary>
        private int PortOneShotCheck()
        {
            int sleep = 1;
            bool failed = false;
            if (_one_shot_check_mode != 1)
            {
                SetImageROI(true);
                //메인 포커스 베스트 찾기
                int ret = runAutoFocus2();
                switch (ret)
                {
                    case 0:
                        DataList.productList[InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = 0;
                        bgw.ReportProgress(121, stageCon.PORT_ORDER);

                        if (_phase_mv > 0d)
                        {
                            stageCon.SendMoveCommand_RE(_phase_mv);
                            Thread.Sleep(200);
                        }
                        stageCon.FOCUS = InspecCommon._default_focus;

                        failed = true;
                        break;
                    case 1:
                        break;
                    case -1:
                        DataList.productList[InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = 0;
                        bgw.ReportProgress(120, stageCon.PORT_ORDER);

                        if (_phase_mv > 0d)
                        {
                            stageCon.SendMoveCommand_RE(_phase_mv);
                            Thread.Sleep(200);
                        }
                        stageCon.FOCUS = InspecCommon._default_focus;

                        failed = true;
                        break;
                }
                //포커스 베스트 찾는 중 종료 명령이 들어오면...
                SetImageROI(false);
            }
            if (failed)
            {
                bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Focus fail"));
                return 0;
            }
            else if (!_isCancel)
            {
                if (stageCon.PORT_ORDER > -1) DataList.productList[InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = (int)stageCon.FOCUS;
            }
            else return 0;

            int _mpo_count = (int)InspecCommon._sel_jig.dbl_spc;
            double _mv_value = 0d;
            switch (_mpo_count)
            {
                case 12:
                    _mv_value = 5.5;
                    break;

                case 16:
                    _mv_value = 7.5;
                    break;
            }
            // The step is 5.5 for 12 fibers and 7.5 for 16; any other count moves by 0.
            if (stageCon.SendMoveCommand_6cenMPO(_mv_value) > 0)
            {
                // Waits twice the usual port delay before the capture.
                Thread.Sleep(InspecCommon._delay_port2 * 2);
                _capture_frame = true; while (_capture_frame) { Thread.Sleep(10); if (_isCancel) break; }

                // The path is _report_folder\image\<yyyyMMdd of
                // _msr_datetime>\<product>_<serial>_<port>_CHK.jpg, so port 3 yields a name ending
                // in _3_CHK.jpg. It holds the grayscale frame imgproc.MGRAY.
                OpenCvSharp.Cv2.ImWrite(string.Format("{0}\\image\\{1}\\{2}_{3}_{4}_CHK.jpg",
                    InspecCommon._report_folder,
                    InspecCommon._msr_datetime.ToString("yyyyMMdd"),
                    InspecCommon._product_name,
                    InspecCommon._serial_no,
                    stageCon.PORT_ORDER), imgproc.MGRAY);

                // Repeats the same step size after saving.
                stageCon.SendMoveCommand_6cenMPO(_mv_value);
            }
            else
            {
                bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Move fail"));
                sleep = -1;
            }

            if (_isCancel) sleep = 2;
            return sleep;
        }
        /// <summary>
        /// Autofocuses under the fringe camera with the beam shutter open, then centers twice,
        /// switches to the infinity camera and sweeps the fiber row four fibers per frame. Once all
        /// fibers are found, it runs StartMTInspection on the window thread, stores the results and
        /// sets each fiber's state in jigView. Returns 1 only when that inspection completes, -1 on
        /// a count mismatch or an incomplete inspection, 0 on focus or per-frame failures, and 2 if
        /// cancelled.
        /// </summary>
        private int PortInspectMPO4() //MPO 신규 검사 방식
        {
            // _ret becomes 1 only inside the dispatcher callback below; Dispatcher.Invoke is
            // synchronous, so the value is set before the method returns.
            int _ret = -1;
            // Camera switches run on the window's dispatcher thread, since this method runs on the
            // background worker.
            Dispatcher.Invoke(() =>
            {
                switchCamara(1, 1); //Fringe
            });
            stageCon.SetBeamShutter(true);
            setCameraBrightness(false);
            bool _focus_failed = false;
            double _mv_value = 0d; //stage 가 움직이는 값
            int _mpo_count, _mpo_half;

            //날라가는 이미지 보정을 위해 시작. ************************************************************************
            SetImageROI(true);
            //포커스 베스트 찾기
            int ret = runAutoFocus2();

            switch (ret)
            {
                case 0:
                    DataList.productList[InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = 0;
                    bgw.ReportProgress(121, stageCon.PORT_ORDER);

                    if (_phase_mv > 0d)
                    {
                        stageCon.SendMoveCommand_RE(_phase_mv);
                        Thread.Sleep(200);
                    }
                    stageCon.FOCUS = InspecCommon._default_focus;

                    _focus_failed = true;
                    break;
                case 1: break;
                case -1:
                    DataList.productList[InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = 0;
                    bgw.ReportProgress(120, stageCon.PORT_ORDER);

                    if (_phase_mv > 0d)
                    {
                        stageCon.SendMoveCommand_RE(_phase_mv);
                        Thread.Sleep(200);
                    }
                    stageCon.FOCUS = InspecCommon._default_focus;

                    _focus_failed = true;
                    break;
            }
            //포커스 베스트 찾는 중 종료 명령이 들어오면...
            SetImageROI(false);

            if (_focus_failed)
            {
                bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Focus fail"));
                return 0;
            }
            else if (!_isCancel)
            {
                if (stageCon.PORT_ORDER > -1) DataList.productList[InspecCommon._product_idx].portList[stageCon.PORT_ORDER].focus = (int)stageCon.FOCUS;
            }
            else
            {
                // On a cancel during focus, it restores the fringe camera and closes the shutter
                // before returning 0.
                Dispatcher.Invoke(() =>
                {
                    switchCamara(1, 1); //Fringe
                });
                stageCon.SetBeamShutter(false);
                setCameraBrightness(false);
                return 0;
            }
            // The shutter is closed after focusing, before the centering and sweep steps.
            stageCon.SetBeamShutter(false);
            setCameraBrightness(false);
            Thread.Sleep(InspecCommon._delay_port2);
            //날라가는 이미지 보정을 위해 끝 ***************************************************************************

            imgproc.ALIGNLIST.Clear();
            imgproc.RIBBONLIST.Clear();
            imgproc.GUIDELIST.Clear();
            _mpo_count = (int)InspecCommon._sel_jig.dbl_spc;
            Thread.Sleep(InspecCommon._delay_port2);

            //중심정렬
            _phase_rc = 7;
            PortAutoCenter(0); //x,y
            
            //INFINITY 화각/////////////////////////////////////////////////////////////////////////////
            Dispatcher.Invoke(() =>
            {
                switchCamara(0, 1); //Infinity
            });
            Thread.Sleep(300);

            _mv_value = 0d;
            switch (_mpo_count)
            {
                case 12:
                    _mv_value = 3.7;
                    break;

                case 16:
                    _mv_value = 3.1;
                    break;
            }
            stageCon.SendMoveCommand_6cenMPO(_mv_value); //MPO 촬영 시작위치로 이동
            Thread.Sleep(InspecCommon._delay_port2);

            _phase_rc = 0;
            PortAutoCenter(0); //x,y
            Thread.Sleep(50);
            // _mpo_half is the number of sweep frames, count / 4: 12 gives 3 frames and 16 gives
            // 4. After frame i the count must equal (i + 1) * 4, giving 4, 8, 12 and, for 16
            // fibers, 16.
            _mpo_half = _mpo_count / 4;
            for (int i = 0; i < _mpo_half; i++)
            {
                // The first frame steps 1.5 from the start position; every later frame steps 4.0.
                if (i == 0) { _mv_value = 1.5; }
                else { _mv_value = 4.0; }

                // A move that returns 0 or less skips that frame's capture; the total count check
                // after the loop then fails.
                if (stageCon.SendMoveCommand_6cenMPO(_mv_value) > 0)
                {
                    Thread.Sleep(InspecCommon._delay_port2);
                    _capture_frame = true; while (_capture_frame) { Thread.Sleep(10); if (_isCancel) break; }

                    // SUB_PHASE counts down to 0, so findAfCircle mode 22 is used until the last
                    // frame, which uses mode 21. For 12 fibers, SUB_PHASE runs 2, 1, 0 and the
                    // modes are 22, 22, 21.
                    InspecCommon._interf_fringe_oversize = (i != 0 ? true : false);
                    imgproc.SUB_PHASE = _mpo_half - i - 1;
                    imgproc.findAfCircle((imgproc.SUB_PHASE > 0 ? 22 : 21), 640, false);
                    switch (_mpo_count)
                    {
                        case 12:
                            if (imgproc.RIBBONLIST.Count != ((i + 1) * 4))
                            {
                                // Returns 0 at once, which skips the ROI, camera and shutter
                                // restore at the end of the method.
                                return 0; //위치가 맞지 않으면 문제.
                            }
                            break;

                        case 16:
                            if (imgproc.RIBBONLIST.Count != ((i + 1) * 4))
                            {
                                return 0;
                            }
                            break;

                    }
                    Thread.Sleep(100);
                    // A cancel ends the sweep early; the count check below is then skipped.
                    if (_isCancel) break;
                }

            }
            if (!_isCancel)
            {
                if (imgproc.RIBBONLIST.Count == _mpo_count)
                {
                    Dispatcher.Invoke(() =>
                    {
                        // Runs on the window thread, using the current profile and port.
                        if (imgproc.StartMTInspection(DataList.profileList[InspecCommon._profile_idx], stageCon.PORT_ORDER) == InspectionState.Complete)
                        {
                            imgproc.OVERLAY = true;
                            imgproc.CONTRAST = 0;
                            // Only when inspection completes are the overlay, contrast and 2D/3D
                            // mode reset and the results written to the database.
                            InspecCommon._inspection_2d3d = 0;
                            Insert2Database(stageCon.PORT_ORDER);
                            // rviewList holds all ports back to back: with 12 fibers, port 2
                            // covers indices 24 to 35.
                            int idx_st = stageCon.PORT_ORDER * _mpo_count;
                            for (int i = 0; i < _mpo_count; i++)
                            {
                                int _idx = idx_st + i;
                                // _defect is set only when both defects and scratches equal 1.
                                // _scratch is set when scratches is 0 or defects is 2.
                                bool _defect = (imgproc.rviewList[_idx].defects == 1 && imgproc.rviewList[_idx].scratches == 1 ? true : false);
                                bool _scratch = (imgproc.rviewList[_idx].scratches == 0 || imgproc.rviewList[_idx].defects == 2 ? true : false);
                                jigView.SetMTPortState(stageCon.PORT_ORDER, i, (int)(_defect ? 1 : 0), _scratch, 0);
                            }
                            // The fiber views are reset only after the last selected port, SEL_MPO
                            // - 1.
                            if (stageCon.PORT_ORDER == SEL_MPO - 1)
                            {
                                mviewListReset(0);
                            }
                            _ret = 1;

                        }
                    });
                }
                else
                {
                    bgw.ReportProgress(59, new KeyValuePair<int, string>(InspecCommon._port_order, "Fiber count mismatch"));
                    _ret = -1;
                }
            }
            // The common exit restores the ROI, the fringe camera and the closed shutter.
            SetImageROI(false);
            Dispatcher.Invoke(() =>
            {
                switchCamara(1, 1); //Fringe
            });
            stageCon.SetBeamShutter(false);
            setCameraBrightness(false);
            if (_isCancel) _ret = 2;
            return _ret;
        }
        /// <summary>
        /// Builds a double-width height image. A forward z-stack after a 2.5 step fills the right
        /// half of MIFBACK. Two 3.0 steps later, a reverse z-stack is cropped by the offset
        /// measured between ribbons and stitched to the first slice. Returns 1 by default, -1 on a
        /// failed first move or a count mismatch, and 2 if cancelled.
        /// </summary>
        private int PortIntfHeight()
        {
            int _ret = 1;

            stageCon.SetBeamShutter(false);
            setCameraBrightness(false);
            Thread.Sleep(InspecCommon._delay_port2);

            imgproc.ALIGNLIST.Clear();
            imgproc.RIBBONLIST.Clear();
            imgproc.GUIDELIST.Clear();

            int _mpo_count = (int)InspecCommon._sel_jig.dbl_spc;

            // Releases the previous Mat before replacing it. The new one is float, twice the
            // fringe width and one fringe height.
            if (imgproc.MIFBACK != null) imgproc.MIFBACK.Release();
            imgproc.MIFBACK = new OpenCvSharp.Mat(new OpenCvSharp.Size(InspecCommon._interf_fringe_mt_size.Width * 2, InspecCommon._interf_fringe_mt_size.Height), OpenCvSharp.MatType.CV_32FC1);
            OpenCvSharp.Mat _mslice = new OpenCvSharp.Mat();
            OpenCvSharp.Mat _lowslice = new OpenCvSharp.Mat();

            // Centers in x/y with _phase_rc 0, then in theta with _phase_rc 2.
            _phase_rc = 0;
            PortAutoCenter(0); //x,y
            Thread.Sleep(InspecCommon._delay_port2);
            _phase_rc = 2;
            PortAutoCenter(1); //theta
            Thread.Sleep(InspecCommon._delay_port2);

            if (stageCon.SendMoveCommand_6cenMPO(2.5) > 0) // X축 2.5mm 이동
            {
                Thread.Sleep(100);
                _capture_frame = true; while (_capture_frame) { Thread.Sleep(10); if (_isCancel) break; }

                InspecCommon._interf_fringe_oversize = false;
                imgproc.findAfCircle(2, 760, false);
                // The shutter opens only after the ribbon search, for the z-stack frames.
                stageCon.SetBeamShutter(true);
                setCameraBrightness(false);
                Thread.Sleep(InspecCommon._delay_port2);

                // _zimage_done is cleared before the stack. Each frame steps axis 2 by +0.0005,
                // and _zimage_frame gives the slot for that frame. The -0.002 move below equals
                // four such steps.
                _zimage_done = false;
                for (int i = 0; i < InspecCommon._interf_bimage_count; i++)
                {
                    stageCon.SendMoveCommand_LR(2, 0.0005, false);
                    Thread.Sleep(250);
                    _capture_frame = true;
                    _zimage_frame = i;
                    while (_capture_frame) { Thread.Sleep(10); if (_isCancel) break; }
                }
                // Waits until _zimage_done turns true or a cancel arrives.
                while (!_zimage_done)
                {
                    Thread.Sleep(100);
                    if (_isCancel) break;
                }
                // The processed stack is pasted into the right half of MIFBACK.
                _mslice = imgproc.ProcessZStack();
                imgproc.MIFBACK[new OpenCvSharp.Rect(
                    InspecCommon._interf_fringe_mt_size.Width,
                    0,
                    InspecCommon._interf_fringe_mt_size.Width,
                    InspecCommon._interf_fringe_mt_size.Height)] = _mslice;
                stageCon.SendMoveCommand_LR(2, -0.002, false);

                if (!_isCancel)
                {
                    stageCon.SetBeamShutter(false);
                    setCameraBrightness(false);
                    Thread.Sleep(InspecCommon._delay_port2);
                    // The first 3.0 step captures with mode 3 and width 520; the second captures
                    // with mode 4, width 760 and oversize on.
                    stageCon.SendMoveCommand_6cenMPO2nd(3.0);
                    Thread.Sleep(100);
                    _capture_frame = true; while (_capture_frame) { Thread.Sleep(10); if (_isCancel) break; }

                    imgproc.findAfCircle(3, 520, false);

                    Thread.Sleep(InspecCommon._delay_port2);
                }

                if (!_isCancel)
                {
                    stageCon.SendMoveCommand_6cenMPO2nd(3.0d);
                    Thread.Sleep(100);
                    _capture_frame = true; while (_capture_frame) { Thread.Sleep(10); if (_isCancel) break; }

                    InspecCommon._interf_fringe_oversize = true;
                    imgproc.findAfCircle(4, 760, false);
                    stageCon.SetBeamShutter(true);
                    setCameraBrightness(false);
                    Thread.Sleep(InspecCommon._delay_port2);

                    _zimage_done = false;
                    // This pass fills the slots in reverse order, from _interf_bimage_count - 1
                    // down to 0, stepping by -0.0005 each time.
                    for (int i = InspecCommon._interf_bimage_count - 1; i > -1; i--)
                    {
                        stageCon.SendMoveCommand_LR(2, -0.0005, false);
                        Thread.Sleep(250);
                        _capture_frame = true;
                        _zimage_frame = i;
                        while (_capture_frame) { Thread.Sleep(10); if (_isCancel) break; }
                    }
                    while (!_zimage_done)
                    {
                        Thread.Sleep(100);
                        if (_isCancel) break;
                    }
                    if (!_isCancel)
                    {
                        if (imgproc.RIBBONLIST.Count == _mpo_count)
                        {
                            // For 12 fibers, ribbons 5 and 6 are the pair used to align the two
                            // halves; for 16 fibers both indices stay 0.
                            int _low_idx = 0;
                            int _high_idx = 0;
                            switch (_mpo_count)
                            {
                                case 12:
                                    _low_idx = 5;
                                    _high_idx = 6;
                                    break;

                                case 16:
                                    break;
                            }
                            // Example: width 1000, ribbon 5 at X 1010, ribbon 6 at X 980 and
                            // ALIGNPOINT.X 25 give _low_x 10, _high_x 20 and _ofs_x 10 + 20 - 25 =
                            // 5. _ofs_y is built from the Y difference in the same way.
                            int _low_x = imgproc.RIBBONLIST[_low_idx].point.X - InspecCommon._interf_fringe_mt_size.Width;
                            int _low_y = imgproc.RIBBONLIST[_low_idx].point.Y;
                            int _high_x = InspecCommon._interf_fringe_mt_size.Width - imgproc.RIBBONLIST[_high_idx].point.X;
                            int _high_y = imgproc.RIBBONLIST[_high_idx].point.Y;
                            int _ofs_x = _low_x + _high_x - imgproc.ALIGNPOINT.X;
                            int _ofs_y = _low_y - _high_y - imgproc.ALIGNPOINT.Y;
                            // Stitching happens only when both offsets are within INTF_OS_DIV.
                            // Otherwise MIFBACK keeps only the first slice and _ret stays 1.
                            if (Math.Abs(_ofs_x) < imgproc.INTF_OS_DIV && Math.Abs(_ofs_y) < imgproc.INTF_OS_DIV)
                            {
                                // The crop shifts by INTF_OS_DIV minus the offset on each axis.
                                // Its width is the fringe width plus INTF_OS_DIV - _ofs_x.
                                _lowslice = imgproc.ProcessZStack()[new OpenCvSharp.Rect(imgproc.INTF_OS_DIV - _ofs_x, imgproc.INTF_OS_DIV - _ofs_y, InspecCommon._interf_fringe_mt_size.Width + imgproc.INTF_OS_DIV - _ofs_x, InspecCommon._interf_fringe_mt_size.Height)];
                                // The overlap passed is the column difference between the cropped
                                // slice and the first slice.
                                OpenCvSharp.Mat _lowslice2 = imgproc.StitchZIndex(_lowslice, _mslice, _lowslice.Cols - _mslice.Cols);
                                imgproc.MIFBACK = _lowslice2.Clone();
                                switch (_mpo_count)
                                {
                                    case 16:
                                        break;
                                    case 12:
                                        // Shifts ribbons 6 to 11 by the measured offset so their
                                        // positions match the stitched image.
                                        for (int i = 6; i < 12; i++)
                                        {
                                            imgproc.RIBBONLIST[i].point.X += _ofs_x;
                                            imgproc.RIBBONLIST[i].point.Y += _ofs_y;
                                        }
                                        break;
                                }
                            }
                        }
                        else
                        {
                            _ret = -1;
                        }
                    }
                }
            }
            else
            {
                _ret = -1;
            }
            if (_isCancel) _ret = 2;
            return _ret;
        }
    }
}
