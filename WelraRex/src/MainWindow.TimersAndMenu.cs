/*
 * Runs the main window's periodic timer work, its menu and button handlers, and its start and
 * shutdown steps. Timer_time_Tick steps through a start-up sequence counted by _inter_phase. The
 * steps check the stage, build templates, open and set up the cameras, check standby, and finally
 * set up the interferometer and PLC. The same timer also drives a keep-alive check and the
 * repeat-inspection loop. Most actions do not move hardware here: they set SMODE to a mode string,
 * and a non-empty SMODE/_smode marks the machine as busy, so most handlers start a new mode only
 * while it is empty. Sub-windows are built on first use and then reused; closing asks for
 * confirmation, disables the motor and stops the camera before the Closed handler frees lists,
 * bitmaps and the timer.
 */
using DVPCameraType;
using SolvoDor;
using SolvoDor.Collections;
using SolvoDor.Data;
using SolvoDor.Insp;

using WelraRex.Controls;
using WelraRex.SubWindows;

using MaterialDesignThemes.Wpf;


using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

using static SolvoDor.Insp.InspecCommon;
using static SolvoDor.Insp.ImageProcess;

namespace WelraRex
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region Tick Timer MAIN

        private void Timer_time_Tick(object sender, EventArgs e)
        {
            // Status-bar clock with one-second text resolution, rewritten on every tick.
            stbar_time.Content = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // Start-up sequence: one step per tick until _inter_phase reaches 7. Phases 0 and 1
            // have no case, so the first two ticks only advance the counter and the real work
            // starts on the third tick.
            if(_inter_phase < 7)
            {
                // Post-increment: the case runs with the old value, and the counter has already
                // moved on. An assignment inside a case therefore overrides the step, e.g. setting
                // 6 in case 3 makes the next tick run case 6.
                switch (_inter_phase++)
                {
                    #region Region SAVE
                    case 2:
                        // Stage connected and at least one camera in state 1: report progress 23
                        // and let the sequence go on to case 3.
                        if ((cameraMan[0].state == 1 || cameraMan[1].state == 1) && stageCon.CON_STATE == true)
                        { bgw.ReportProgress(23); }
                        else if(stageCon.CON_STATE == false)
                        {
                            // Without a stage connection the sequence ends here, so none of the
                            // camera or interferometer setup below runs.
                            _inter_phase = 7;
                            bgw.ReportProgress(22);
                        }
                        else
                        {
                            // Stage connected but no camera in state 1: skip template and camera
                            // setup and jump to the final step.
                            _inter_phase = 6;
                        }
                        break;
                    #endregion
                    #region Region START
                    case 3:
                        // Templates and the gray palette are built before the cameras are opened.
                        // m_CamCount, set by InitDo3Camera, decides whether the menus are enabled
                        // or the sequence jumps to step 6.
                        InitTemplate();
                        MakeGrayPalette();
                        InitDo3Camera();
                        if (m_CamCount > 0)
                        {
                            setMenuState(0);
                        }
                        else
                        {
                            _inter_phase = 6;
                        }
                        break;
                    #endregion
                    #region Region CAM
                    case 4:
                        // A zero m_handle means no camera was opened, so camera settings and the
                        // brightness list are skipped.
                        if (m_handle > 0 )
                        {
                            do3CameraSetting();

                            DATA.LoadBrightnessList();
                        }
                        else
                        {
                            _inter_phase = 6;
                        }
                        break;
                    #endregion
                    #region Region STANDBY
                    case 5:
                        // Nothing is reported when the stage R position is already 0; any other
                        // value reports progress 202.
                        if (stageCon.NOW_POSITION_R == 0)
                        { }
                        else
                        { bgw.ReportProgress(202); }
                        break;
                    #endregion
                    case 6:
                        // The final step runs only with an open camera; without one it only
                        // reports progress 25.
                        if (m_handle > 0 )
                        {
                            // The wait message is hidden here only once the stage is connected.
                            if (SHOW_WAITMSG == true && stageCon.CON_STATE == true)
                            { SHOW_WAITMSG = false; }

                            InterferometerSetting();
                            imgproc.VERIFY = 18509;
                            jigView.INSPECTION = false;
                            // The PLC link is started, and PLC_MODE set, only when a port number
                            // above 0 is configured.
                            if(seCon.PORT_NO > 0)
                            {
                                seCon.Start(true);
                                PLC_MODE = true;
                            }
                        }
                        else
                        { bgw.ReportProgress(25); }
                        break;
                }
            }
            
            // Keep-alive counter, raised on every tick. The checks below fire only while it is
            // below 66: at 60 the stage state is queried, and at 65 the camera frame counter is
            // read.
            Appenv._keep_count++;
            if (Appenv._keep_count < 66)
            {
                // 65 초에 한번씩 상태 체크
                if (Appenv._keep_count % 60 == 0)
                {
                    // With the stage connected, an "S" status query is sent; otherwise the lens
                    // state is cleared at once.
                    if (stageCon.CON_STATE == true)
                    {
                        stageCon.SendCommand("S\n", "Check state.", string.Empty, false);
                    }
                    else 
                    {
                        LENS_STATE = false;
                    }
                }
                else if (Appenv._keep_count%65 == 0)
                {
                    // At count 65 the lens state is cleared first, and the camera is marked down
                    // when dvpRefresh reports zero frames.
                    LENS_STATE = false;
                    UInt32 dwFrameCount = 0U;
                    DVPCamera.dvpRefresh(ref dwFrameCount);

                    if (dwFrameCount == 0U)
                    {
                        CAM_STATE = false;
                    }
                }
            }
            // Repeat inspection: each further run starts only after the current mode has finished
            // and _repeat_wait has counted down to 0, one step per tick.
            if(REPEAT_MODE == true)
            {
                // A count of 1 or less means the last run is underway or done, so only the final
                // result is stored (else branch).
                if(REPEAT_CNT > 1)
                {
                    if(SMODE.Length == 0)
                    {
                        _repeat_wait--;
                        if(_repeat_wait == 0)
                        {
                            // One repeat is used up before the next run is set up; the serial
                            // number and time stamp are renewed only when auto-save is on.
                            REPEAT_CNT--;

                            if(InspecCommon._auto_save == true)
                            {
                                if(Appenv._auto_number == true) { tbx_serial.Text = SetAutoNumber(); }
                                SetMeasureDatetime();
                            }
                            
                            // The same per-run reset as in StartFullInspection: frame count 2,
                            // port states cleared, the jig view marked as inspecting, and the
                            // result view emptied.
                            InspecCommon._frameCount = 2;
                            jigView.ResetPortState();
                            jigView.INSPECTION = true;
                            rviewListReset();

                            // _pre_repeat_cnt above -1 means a previous run exists: its item is
                            // stored and summarised before a new one replaces it.
                            if (_pre_repeat_cnt > -1)
                            {
                                repeatList.Add(repeatItem);
                                MakeRepeatSummary();
                            }
                            repeatItem = new REPEAT_DATA();
                            repeatItem._msr_time = _msr_datetime.ToString("yyyyMMddHHmmss");
                            // One result slot per port, or per port and spacing in jig mode 1. For
                            // example, 4 ports with dbl_spc 2 give 8 slots.
                            repeatItem._result = (_jig_mode == 1) ? new int[SELJIG.port_cnt * (int)SELJIG.dbl_spc] : new int[SELJIG.port_cnt];
                            _pre_repeat_cnt = _repeat_cnt;
                            _pre_focus = true;
                            // The mode string is chosen as in StartFullInspection, but this path
                            // does not look at the one-shot check setting. Modes 1 and 2 share one
                            // choice.
                            switch (_inspection_mode)
                            {
                                case 0:
                                    SMODE = _jig_mode == 0 ? "ALL23" : (_inspection_cam2 == true ? "ALLM2" : "ALLM");
                                    break;
                                case 1:
                                case 2:
                                    SMODE = _jig_mode == 0 ? "ALL23" : "ALLIM";
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // After the last run, the final item is stored once: resetting _pre_repeat_cnt
                    // to -1 keeps later ticks from adding it again.
                    if(SMODE.Length == 0 && _pre_repeat_cnt > -1)
                    {
                        repeatList.Add(repeatItem);
                        _pre_repeat_cnt = -1;
                        MakeRepeatSummary();
                    }   
                }
            }            
        }

        private void Timer_test_Tick(object sender, EventArgs e)
        {
            // One-shot timer: it stops itself, so the lens phase is set to 9 and the focus run
            // flag is raised only once per start.
            timer_test.Stop();

            _lens_phase = 9;
            _sfocus_run = true;
        }

        private void Timer_wait_Tick(object sender, EventArgs e)
        {
            // One-shot timer. The check below only runs while _waiting is set, and _waiting is
            // cleared at the end either way.
            timer_wait.Stop();

            if (_waiting == true)
            {
                LOG.Write("CHECK LOOP...");
                // REQ_WAIT is cleared before the "s" query is sent. The loop below then ends as
                // soon as REQ_WAIT reads false again or _isCancel is set.
                stageCon.REQ_WAIT = false;
                stageCon.SendCommand("s\n", "Check System", string.Empty, true);
                int _dev = 0;
                // Blocks the calling thread for up to 20 × 100 ms. After a full timeout _dev ends
                // at 21, which triggers the error branch.
                while (_dev++ < 20) // waiting 2 sec   
                {
                    Thread.Sleep(100); // 0.1sec
                    if (stageCon.REQ_WAIT == false) { break; }
                    if (_isCancel) { break; }
                }
                if (_dev >= 20)
                {
                    stageCon.REQ_WAIT = false;
                    // A stage that gives no answer within the wait is recorded as system error 1.
                    _system_error = 1;
                    LOG.Write("EXIT LOOP... why?");
                }
                _waiting = false;
            }
        }

        #endregion          

        #region Window Event MAIN

        /// <summary>
        /// Closing the program
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Another handler has already cancelled the close, so nothing is done.
            if (e.Cancel == true) { return; }
            // Once _shutdown is set, the close is allowed through. Application.Shutdown closes
            // this window again, and that second Closing event passes here without the question.
            e.Cancel = !_shutdown;
            if (!_shutdown)
            {
                if (MessageBox.Show("Are you sure you want to exit the program?", "FAIS Windows Editions", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }

                _shutdown = true;
                // _access is cleared under _syncLock, the lock object it is guarded by.
                lock (_syncLock)
                {
                    _access = false;
                }
                if (stageCon.CON_STATE == true)
                {
                    // The motor is disabled only while the stage link is up, before the camera is
                    // stopped.
                    stageCon.SendCommand("E0\n", "DISABLE MOTOR", string.Empty, false);
                }
                // The camera is closed and the brightness list saved only when StopCamera reports
                // success.
                if (StopCamera()) { CloseCamera(); DATA.SaveBrightnessList(); }
                Application.Current.Shutdown();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The rendering callback is removed first so that no frame is drawn into the image or
            // bitmap being released below.
            CompositionTarget.Rendering -= OnRendering;
            mCaptureImage1.Source = null;
            _wBitmap = null;

            usbFilter.Clear();

            if (bgw.IsBusy) { } else { bgw.CancelAsync(); }

            if (imgproc != null) { imgproc.releaseObject(); }
            if (imgproc != null) { imgproc.releaseList(); }
            stageCon.StopModule(false);

            _isCancel = true;

            DataList.vendorList.Clear();
            DataList.deviceList.Clear();
            DataList.jigtypeList.Clear();
            DataList.connectorList.Clear();
            DataList.ferruleList.Clear();
            DataList.lenstypeList.Clear();
            DataList.fibertypeList.Clear();
            // Inner port and profile lists are cleared before the lists that hold them.
            for (int m = 0; m < DataList.productList.Count; m++)
            { DataList.productList[m].portList.Clear(); }
            DataList.productList.Clear();
            for (int i = 0; i < DataList.profileList.Count; i++)
            { DataList.profileList[i].ClearList(); }
            DataList.profileList.Clear();
            DataList.resolution1List.Clear();
            DataList.resolution2List.Clear();
            gridLine.Clear();
            
            focusList.Clear();
            pcalRoot.list.Clear();
            repeatList.Clear();
            briList.Clear();

            // Each bitmap is disposed and then set to null.
            if (_bitmap1 != null)
            {
                _bitmap1.Dispose();
                _bitmap1 = null;
            }

            if (_bitmap2 != null)
            {
                _bitmap2.Dispose();
                _bitmap2 = null;
            }

            if (_bittemp != null)
            {
                _bittemp.Dispose();
                _bittemp = null;
            }

            timer_time.Stop();
        }
        #endregion      
           
        public void ShowCameraSetting(int _cam_sel)
        {
            // Selection 0 uses camera 1 and any other value camera 2; a zero handle means that
            // camera is not open, so no dialog is shown.
            uint hcam = _cam_sel == 0 ? InspecCommon.cam1._handle : InspecCommon.cam2._handle;
            if(hcam > 0)
            {
                // Modal camera property dialog owned by this window's handle. The on-screen
                // controls are refreshed only when it returns OK.
                if(DVPCamera.dvpShowPropertyModalDialog(hcam,new WindowInteropHelper(this).Handle) == dvpStatus.DVP_STATUS_OK)
                {
                    updateDo3Controls(_cam_sel);
                }
            }
        }
        
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The case label is the menu item's Name without its first four characters. A Name
            // shorter than four characters would throw ArgumentOutOfRangeException.
            switch (((MenuItem)sender).Name.Substring(4))
            {
                #region Region FILE

                case "exit":
                    Close();
                    break;

                case "grid":
                    _grid_line = !_grid_line;
                    ShowGridLines();
                    break;

                case "fmkr" :
                    _fiber_marker = !_fiber_marker;
                    break;

                #endregion

                #region Region SETUP
                case "psetup":
                    {
                        // Each setup window is created on the first click, kept in its field and
                        // shown without blocking on later clicks.
                        if (frmPrefSetup == null) { frmPrefSetup = new FrmPrefSetup(); }
                        frmPrefSetup.Show();
                    }
                    break;

                case "warmup" : 
                    {
                        // Warm-up is offered only when the stage is connected, not homing, and no
                        // mode is running; it starts only after Yes.
                        if (!stageCon.HOMING && _smode.Length == 0 && stageCon.CON_STATE == true) 
                        {
                            if(MessageBox.Show("FAIS Warming-up.","Warming-up",MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                jigView.INSPECTION = true;
                                SMODE = "WARMUP"; 
                            }
                        }
                    }
                    break;

                case "ctrl":
                    {
                        // Control settings open only while the stage is connected and idle.
                        if (_smode.Length == 0 && stageCon.CON_STATE)
                        {
                            if (frmControlSetting == null) { frmControlSetting = new ControlSetting(); }
                            frmControlSetting.Show();
                        }
                    }
                    break;

                case "cam":
                    {
                        if (frmCameraSetting == null) { frmCameraSetting = new CameraSetting(); }
                        frmCameraSetting.Show();
                    }
                    break;

                case "barcode":
                    {
                        if (frmBarcode == null) { frmBarcode = new FrmBarcode(); }
                        frmBarcode.Show();
                        // Opening the barcode window also switches barcode use on.
                        _use_barcode = true;
                    }
                    break;

                case "profile":
                    {
                        if (frmProfileSetup == null) { frmProfileSetup = new FrmProfileSetup(); }
                        frmProfileSetup.Show();
                    }
                    break;

                case "interfe":
                    {
                        if (frmInterferometer == null) { frmInterferometer = new FrmInterferometer(); }
                        // The fringe size is refreshed and the page set to the jig mode before the
                        // interferometer window is shown.
                        imgproc.refreshFringeSize();
                        frmInterferometer.PAGE = _jig_mode;
                        frmInterferometer.Show();
                    }
                    break;

                case "jig":
                    {
                        if(frmHolderMain == null) { frmHolderMain = new FrmHolderMain(); }
                        frmHolderMain.Show();
                    }
                    break;

                case "jigarr":
                    {
                        if (frmJigArrangement == null) { frmJigArrangement = new FrmJigArrangement(); }
                        frmJigArrangement.Show();
                    }
                    break;

                case "vendor":
                    {
                        if (frmVendorMgmt == null) { frmVendorMgmt = new FrmVendorMgmt(); }
                        frmVendorMgmt.Show();
                    }
                    break;

                case "device":
                    {
                        if (frmDeviceMgmt == null) { frmDeviceMgmt = new FrmDeviceMgmt(); }
                        frmDeviceMgmt.Show();
                    }
                    break;

                case "data":
                    {
                        if (frmDataMgmt == null) { frmDataMgmt = new FrmDataMgmt(); }
                        frmDataMgmt.Show();
                    }
                    break;

                case "user":
                    {
                        if(frmUserMgmt == null) { frmUserMgmt = new FrmUserMgmt(); }
                        frmUserMgmt.Show();
                    }
                    break;

                case "history":
                    {
                        if(frmHistory == null) { frmHistory = new FrmHistory(); }
                        frmHistory.Show();
                    }
                    break;

                #endregion
                #region Region ABOUT
                case "about":
                    {
                        if (frmAbout == null) { frmAbout = new FrmAbout(); }
                        frmAbout.Show();
                    }
                    break;
                    #endregion

            }
        }


        #region Inspection Method

        /// <param name="_type">0 : all 재설정, 1 : 자동/수동 by position</param>
        private void setMenuState(int _type)
        {
            // Whether a camera is open decides every enabled state set here.
            bool _b = m_handle == 0 ? false : true;
            HAS_TEMP = _b;
            // Type 0 also sets the enabled state of the inspection, single, multi-fiber,
            // interferometer and capture buttons. Type 1 leaves those as they are, but both types
            // reset tooltips, icons and the focus, centering and invert buttons.
            if (_type == 0)
            {
                btn_inspection.IsEnabled = _b;
            }
            btn_inspection.ToolTip = "Full Inspection";
            picn_inspection.Kind = PackIconKind.TextureBox;

            if (_type == 0)
            {
                btn_snginsp.IsEnabled = _b;
            }
            btn_snginsp.ToolTip = "Single Inspection";
            picn_snginsp.Kind = PackIconKind.ImageTextOutline;

            if (_type == 0)
            {
                btn_ribinsp.IsEnabled = _b;
            }
            btn_ribinsp.ToolTip = "Multi Fiber Inspection";
            picn_ribinsp.Kind = PackIconKind.MenuDown;
            
            if (_type == 0)
            {
                btn_intf.IsEnabled = _b;
                btn_capture.IsEnabled = _b;
            }
            btn_invert.IsEnabled = _b;
            
            btn_focus.IsEnabled = _b;
            btn_afocus.IsEnabled = _b;
            btn_acenter.IsEnabled = _b;
            btn_saf.IsEnabled = _b;
            btn_sac.IsEnabled = _b;
            btn_sat.IsEnabled = _b;
        }

        /// <summary>
        /// 해상도 변경에 의한 이미지 크기 결정
        /// </summary>
        private void setCameraResolution(int _cam_sel, UInt32 _resolution_idx)
        {
            int iw = 0;
            int ih = 0;

            try
            {
                if (_cam_sel == 0)
                {
                    // An index outside the list returns at once for camera 1 and does nothing for
                    // camera 2. Any cast or parse exception is caught and written to the debug
                    // output.
                    if(DataList.resolution1List.Count > _resolution_idx)
                    {
                        // Columns 2 and 3 of the resolution entry give width and height as text.
                        // Both must parse, or the stored size is left unchanged.
                        if (Int32.TryParse((string)DataList.resolution1List[(int)_resolution_idx].getUserValue2, out iw)
                            && Int32.TryParse((string)DataList.resolution1List[(int)_resolution_idx].getUserValue3, out ih))
                        {
                            InspecCommon.cam1._width = iw;
                            InspecCommon.cam1._height = ih;
                            InspecCommon._res_width1 = iw;
                            InspecCommon._res_height1 = ih;
                        }
                        // The half sizes are recomputed even when parsing failed, from the size
                        // already stored. For example, 2048×1536 gives 1024 and 768.
                        _img_width1_div2 = InspecCommon.cam1._width / 2;
                        _img_height1_div2 = InspecCommon.cam1._height / 2;
                    }
                    else { return; }
                }
                else
                {
                    if(DataList.resolution2List.Count > _resolution_idx)
                    {
                        if (Int32.TryParse((string)DataList.resolution2List[(int)_resolution_idx].getUserValue2, out iw)
                            && Int32.TryParse((string)DataList.resolution2List[(int)_resolution_idx].getUserValue3, out ih))
                        {
                            InspecCommon.cam2._width = iw;
                            InspecCommon.cam2._height = ih;
                            InspecCommon._res_width2 = iw;
                            InspecCommon._res_height2 = ih;
                        }
                        _img_width2_div2 = InspecCommon.cam2._width / 2;
                        _img_height2_div2 = InspecCommon.cam2._height / 2;
                    }
                }
            }
            catch (Exception e)
            { System.Diagnostics.Debug.WriteLine("MAIN - setCameraResolution : " + e.Message); }
        }

        private void setCameraResolution(int w, int h)
        {
            // Applies a frame size to whichever camera is active for inspection. Unlike the
            // list-based overload, it leaves the _res_width/_res_height values untouched.
            if (InspecCommon._inspection_cam2)
            {
                // Width, height and their halves change only when the size differs from the stored
                // one.
                if (InspecCommon.cam2._width != w || InspecCommon.cam2._height != h)
                {
                    InspecCommon.cam2._width = w;
                    InspecCommon.cam2._height = h;
                    _img_width2_div2 = InspecCommon.cam2._width / 2;
                    _img_height2_div2 = InspecCommon.cam2._height / 2;
                }
            }
            else
            {
                if (InspecCommon.cam1._width != w || InspecCommon.cam1._height != h )
                {
                    InspecCommon.cam1._width = w;
                    InspecCommon.cam1._height = h;
                    _img_width1_div2 = InspecCommon.cam1._width / 2;
                    _img_height1_div2 = InspecCommon.cam1._height / 2;
                }
            }
        }

        public void SetFocusRange()
        {
            // Splits the focus bar into red, orange and green bands that add up to 100. The
            // boundary is threshold 1 for jig mode 0 and threshold 2 otherwise.
            if (_jig_mode == 0)
            {
                // A red band at or above the boundary is cut to half of it. For example, boundary
                // 40 with red 50 gives red 20, orange 20 and green 60.
                if (fbar_focus.IND_RED >= InspecCommon._af_boundry_thre1)
                { fbar_focus.IND_RED = InspecCommon._af_boundry_thre1 / 2; }
                fbar_focus.IND_ORANGE = InspecCommon._af_boundry_thre1 - fbar_focus.IND_RED;
            }
            else
            {
                if (fbar_focus.IND_RED >= InspecCommon._af_boundry_thre2)
                { fbar_focus.IND_RED = InspecCommon._af_boundry_thre2 / 2; }
                fbar_focus.IND_ORANGE = InspecCommon._af_boundry_thre2 - fbar_focus.IND_RED;
            }
            // Green takes what is left of 100 and is held at 0 when red and orange already exceed
            // it.
            int _x = 100 - fbar_focus.IND_ORANGE - fbar_focus.IND_RED;
            fbar_focus.IND_GREEN = _x < 0 ? 0 : _x;
        }

        #region Region INITILAIZE TEMPLATE

        private void InitTemplate()
        {
            // Templates are built only when a profile is selected; otherwise the current templates
            // stay as they are.
            if (_profile_idx > -1)
            {
                imgproc.makeTemplate(InspecCommon._default_focus,210);
                
                if (INTERFEROMETER)
                   imgproc.makeIfTemplate();

                #region Region MpP Calculation

                // Microns per pixel are set after the templates are built.
                imgproc.SetMicronsPerPixel();
                #endregion
            }
        }

        #endregion

        #region Region Interferometer

        public void SetShowHistogram()
        {
            // 히스토그램 보여주기 상태
            if (imgproc.SHOW_HIST == true)
            {
                // The histogram window is created on first use and reused; switching the option
                // off only closes it.
                if (vhisto == null) { vhisto = new ViewHistogram(); }
                vhisto.Show();
            }
            else
            {
                if (vhisto != null) { vhisto.Close(); }
            }
        }

        #endregion

        #region Region EXECUTION

        /// <summary>
        /// 홈 포지션 이동
        /// </summary>
        public bool StartHomePosition()
        {
            bool _b = false;
            // Homing starts only with a connected stage and no running mode; the return value
            // tells whether it was started.
            if (stageCon.CON_STATE == true && _smode.Length == 0)
            {
                // The completion flag is cleared before homing starts, so a later true value comes
                // from this run.
                stageCon.HOMING_COMPLETE = false;
                stageCon.ABORT_VIS = true;

                stageCon.itsHoming();
                Appenv._auto_origin = true;
                _b = true;
            }
            return _b;
        }

        /// <summary>
        /// 측정 시작
        /// </summary>
        public bool StartFullInspection()
        {
            bool _b = false;
            // _meas_stat stays 0 unless the start succeeds, and is then set to 1.
            _meas_stat = 0;
            if (MEAS_END == false && HAS_TEMP == true)
            {
                // A profile and a product must both be selected.
                if (_profile_idx == -1 || _product_idx == -1) { return _b; }
                // wait idle
                if (stageCon.CON_STATE == true && _smode.Length == 0)
                {
                    bool _chk_err = true;
                    // Invoke runs the work on the UI thread and waits for it, so _chk_err already
                    // holds the mode check when it is tested on the next line. This also lets the
                    // method be called from a non-UI thread.
                    base.Dispatcher.Invoke(new Action(() => { _chk_err = CheckMeasureMode() == true ? false : true; }));
                    if (_chk_err == true) { return _b; }
                    base.Dispatcher.Invoke(new Action(() =>
                    {
                        if (InspecCommon._auto_save == true)
                        {
                            // With auto-save on, the serial number (when auto numbering is on) and
                            // the measurement time are renewed for this run.
                            if (Appenv._auto_number == true) { tbx_serial.Text = SetAutoNumber(); }
                            SetMeasureDatetime();
                        }
                        TEST_MODE = 0;
                        RIBBON_RESUME = false;
                        imgproc.CAL_BACKGROUND = 0;
                        imgproc.CAL_CLADDING = 0;
                        InspecCommon._frameCount = 2;
                        jigView.ResetPortState();
                        jigView.INSPECTION = true;
                        rviewListReset();
                        if (_product_idx > -1)
                        {
                            if (_inspection_mode != 0)
                            {
                                DATA.LoadInterCalibration();
                            }

                            // Stored positions and heights of every port in the selected product
                            // are reset before the new run.
                            for (int v = 0; v < DataList.productList[_product_idx].portList.Count; v++)
                            {
                                DataList.productList[_product_idx].portList[v].rapos = new System.Windows.Point();
                                DataList.productList[_product_idx].portList[v].raheight = 0;
                            }
                        }

                        if (_jig_mode == 1)
                        {
                            // In jig mode 1 the port order is the selected MPO less one, and the
                            // MPO index is the spacing less 2. For example, SEL_MPO 1 and dbl_spc
                            // 2 give 0 and 0.
                            stageCon.PORT_ORDER = stageCon.SEL_MPO - 1;
                            stageCon.MPO_INDEX = (int)(SELJIG.dbl_spc) - 2;
                        }
                        InspecCommon._interf_fringe_oversize = false;
                        imgproc.refreshFringeSize();
                        STATE_MSG = string.Empty;
                        _pre_focus = true;
                        switch (_inspection_mode)
                        {
                            case 0:
                                // one-shot check setting (System/Rsv13 "C"): the MT ports are checked (ALLCHK) instead of inspected
                                SMODE = _jig_mode == 0 ? "ALL23" : (InspecCommon._inspection_sw_one_shot_check ? "ALLCHK" : (_inspection_cam2 == true ? "ALLM2" : "ALLM"));
                                break;
                            case 1:
                            case 2:
                                SMODE = _jig_mode == 0 ? "ALL23" : "ALLIM";
                                break;
                        }

                        // Wide 모드 화면 오픈
                        if (InspecCommon._inspection_cam2 == true)
                        {
                            // Second-camera runs open the chart window for modes 1 and 2 and the
                            // wide inspection window for modes 0 and 2, so mode 2 opens both.
                            if(_inspection_mode != 0)
                            {
                                if(frmWideChart == null) { frmWideChart = new FrmWideChart(); }
                                frmWideChart.Show();
                            }
                            if (_inspection_mode != 1)
                            {
                                if (frmWideInspection == null) { frmWideInspection = new FrmWideInspection(); }
                                frmWideInspection.Show();
                            }
                        }
                    }
                    ));
                    // Set only after the UI-thread setup above has finished.
                    Appenv._auto_inspection = true;
                    _meas_stat = 1;
                    _b = true;
                }
            }
            return _b;
        }

        /// <summary>
        /// 명령 버튼 (btn_*)
        /// </summary>
        private void btn_common_Click(object sender, RoutedEventArgs e)
        {
            // As with the menus, the case is the button Name minus its first four characters.
            string nam = (sender as Button).Name.Substring(4);
            switch (nam)
            {
                case "inspection":
                case "snginsp":
                case "ribinsp":
                    // results on screen: back to the live image; running: abort
                    if (MEAS_END)
                    {
                        DetailControl("REALTIME", 0, 0);
                        break;
                    }
                    if (jigView.INSPECTION)
                    {
                        DetailControl("ABORT", 0, 0);
                        break;
                    }
                    // The lot number is read from the text box before any inspection starts.
                    InspecCommon._lot_no = tbx_lotno.Text.Trim();
                    if (nam.Equals("inspection"))
                    {
                        // StartFullInspection makes its own checks and renews the serial number
                        // itself, so the full inspection does not go through ReadyToRun.
                        StartFullInspection();
                    }
                    else if (ReadyToRun(true))
                    {
                        if (nam.Equals("snginsp"))
                        {
                            // Single inspection in mode 0 only flags the live frame for
                            // inspection; modes 1 and 2 start their own single modes.
                            switch (_inspection_mode)
                            {
                                case 0:
                                    _inspection_frame = true;   // 2D on the live frame
                                    break;
                                case 1:
                                    SMODE = "SNGIT";
                                    break;
                                case 2:
                                    SMODE = "SNG23";
                                    break;
                            }
                        }
                        else if (RIBBON_MODE)
                        {
                            jigView.INSPECTION = true;
                            // Multi-fiber runs only in ribbon mode. Interferometer mode 1 has its
                            // own string; otherwise the resume flag chooses between the two
                            // inspection strings.
                            SMODE = _inspection_mode == 1 ? "RIBMOVEINTF" : (RIBBON_RESUME ? "RIBMOVEINSW" : "RIBMOVEINS");
                        }
                    }
                    break;

                case "afocus":
                    if (ReadyToRun(false)) { SMODE = "AFOCUS"; }
                    break;

                case "acenter":
                    if (ReadyToRun(false)) { SMODE = "ACENTER"; }
                    break;

                case "focus":
                    if (ReadyToRun(false) && SELJIG != null)
                    {
                        // Manual focus puts the stage in edit mode and clears _pre_focus, where
                        // the inspection paths set it.
                        stageCon.EDIT_MODE = true;
                        jigView.ResetPortState();
                        jigView.INSPECTION = true;
                        _pre_focus = false;
                        SMODE = "FOCUS";
                    }
                    break;

                case "sac":
                    // Port move needs a selected product besides the idle check.
                    if (ReadyToRun(false) && _product_idx > -1) { SMODE = "PORTMOVE"; }
                    break;

                case "saf":
                    InspecCommon._lot_no = tbx_lotno.Text.Trim();
                    if (ReadyToRun(true)) { SMODE = "PORTMOVEINS"; }
                    break;

                case "sat":
                    if (INTERFEROMETER && ReadyToRun(false) && SELJIG != null) { SMODE = "ALLIT"; }
                    break;

                case "intf":
                    if (INTERFEROMETER && ReadyToRun(false) && SELJIG != null)
                    {
                        // Interferometer check in jig mode 0; any other jig mode starts the ribbon
                        // height check.
                        SMODE = _jig_mode == 0 ? "INTERF" : "CHKRIBHEI";
                    }
                    break;

                case "invert":
                    _invert = !_invert;
                    break;

                case "capture":
                    {
                        if (frmCaptureDlg == null) { frmCaptureDlg = new CaptureDialogBox(); }
                        frmCaptureDlg.Show();
                    }
                    break;
            }
        }

        // the result view's buttons: their Tag is the DetailControl command
        private void btn_detail_Click(object sender, RoutedEventArgs e)
        {
            DetailControl((string)(sender as Button).Tag, 0, 0);
        }

        // WM_DEVICECHANGE: a USB device came or went, the DEVICE mode checks the cameras again
        private IntPtr UsbDeviceChanged(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Returns zero without setting handled, so the message still gets normal processing. A
            // device change is ignored while a mode runs.
            if (msg == 0x0219 && _smode.Length == 0) { SMODE = "DEVICE"; }
            return IntPtr.Zero;
        }

        /// <summary>
        /// 실행 조건 : 스테이지 연결, 대기 상태 (+ 검사 : 템플릿, 프로파일, 제품, 측정 모드)
        /// </summary>
        private bool ReadyToRun(bool _inspect)
        {
            // Every command needs a connected stage and no running mode.
            if (stageCon.CON_STATE == false || _smode.Length > 0) { return false; }
            if (_inspect)
            {
                // Inspections also need no results on screen, templates, a profile, a product and
                // a passing mode check. CheckMeasureMode runs only if the earlier tests pass.
                if (MEAS_END || HAS_TEMP == false || _profile_idx == -1 || _product_idx == -1 || CheckMeasureMode() == false) { return false; }
                // The serial number and time are renewed only after every check has passed, so a
                // refused start leaves them unchanged.
                if (InspecCommon._auto_save == true)
                {
                    if (Appenv._auto_number == true) { tbx_serial.Text = SetAutoNumber(); }
                    SetMeasureDatetime();
                }
            }
            return true;
        }

        #endregion

        #endregion
    }
}
