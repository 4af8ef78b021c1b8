/*
 * Holds the state of the main window: camera handles and image buffers, inspection and measurement
 * flags, focus, auto-center, repeat and interferometer settings, and references to the sub-windows
 * the window opens. Most public properties wrap a private field, and many of them raise
 * PropertyChanged. The constructor sets DataContext to the window itself, so XAML bindings read
 * these properties directly. Some setters do more than store a value: WAIT_MSG drives
 * SHOW_WAITMSG, TEST_CLADDING derives two rectangle sizes, START_CC resets the auto-center state
 * and runs it, and INTERFEROMETER resets the inspection mode. The constructor wires the background
 * worker's handlers, creates the helper objects and fills the menu array before any of them is
 * used.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using WelraRex.Controls;
using WelraRex.SubWindows;
using SolvoDor.Data;
using SolvoDor.Insp;
using Bitmap = System.Drawing.Bitmap;
using ColorPalette = System.Drawing.Imaging.ColorPalette;
using Point = System.Windows.Point;

namespace WelraRex;

public partial class MainWindow : Window, INotifyPropertyChanged
{
    /// <summary>
    /// Camera handle checked by CAM_TYPE and CAM_CNT, which treat zero as no open camera and return
    /// -1.
    /// </summary>
    private uint m_handle;
    protected string m_strUserID;
    protected bool m_b_start;
    protected double m_dfDisplayCount;
    private long m_ElapseTime;
    protected bool m_bTriggerMode;
    protected int m_CamCount;
    protected ColorPalette m_GrayPal;
    protected Stopwatch m_Stopwatch = new Stopwatch();
    /// <summary>
    /// Room for 16 camera info records.
    /// </summary>
    protected DVPCameraType.dvpCameraInfo[] m_info = new DVPCameraType.dvpCameraInfo[16];
    private readonly object _syncLock = new object();
    private Thread m_pThread;
    private bool _usb_3_0;
    /// <summary>
    /// Both image size pairs default to 1024 by 768 until something assigns them.
    /// </summary>
    private int _img_width1_div2 = 1024;
    private int _img_height1_div2 = 768;
    private int _img_width2_div2 = 1024;
    private int _img_height2_div2 = 768;
    private bool _invert;
    private bool _autosave;
    private bool _capture1;
    private uint _cam_handle;
    /// <summary>
    /// Starts true, unlike the other flags in this block.
    /// </summary>
    private bool _access = true;
    private Bitmap _bitmap1;
    private Bitmap _bitmap2;
    private Bitmap _bittemp;
    private string _cmode1 = string.Empty;
    private string _saveDirectory = string.Empty;
    private string _fileName = string.Empty;
    private DispatcherTimer timer_time;
    private DispatcherTimer timer_wait;
    private DispatcherTimer timer_test;
    private List<SolvoDor.Collections.UsbDeviceItem> usbFilter = new List<SolvoDor.Collections.UsbDeviceItem>();
    
    private bool _sfocus_run;
    public BackgroundWorker bgw;
    private int _bgw_delay;
    private bool _shutdown;
    private bool _isCancel;
    private bool _pre_focus;
    private int _one_shot_check_mode;
    private USBClassLibrary.USBClassF USBPort;
    private List<USBClassLibrary.USBClassF.DeviceProperties> ListOfUSBDeviceProperties;
    public ImageProcess imgproc;
    private bool _has_temp;
    private int _passes;
    private bool _find_critical;
    private bool _meas_end;
    private int _meas_stat;
    private bool _ribbon_resume;
    private InspectionState _meas_result;
    private int _brightness;
    private double _focus_move;
    private bool _cont_focus;
    private bool _inspection_frame;
    private bool _inspection_frame_ns;
    private bool _inspection_running;
    private int _error_code;
    /// <summary>
    /// Initialised to an empty string so that TEST_MODE's SMODE.Length check does not throw before
    /// a mode is assigned.
    /// </summary>
    private string _smode = string.Empty;
    private string _focus_digit = string.Empty;
    private string _resolution_text = string.Empty;
    /// <summary>
    /// Initialised to an empty string for the same reason: the WAIT_MSG setter reads its Length.
    /// </summary>
    private string _wait_msg = string.Empty;
    private string _error_msg = string.Empty;
    private string _login_msg = string.Empty;
    private string _state_msg = string.Empty;
    private bool _show_waitmsg;
    private bool _abort_vis;
    private Point _resize;
    private bool _ribbon_mode;
    private bool _edit_mode;
    private bool _plc_mode;
    private int _plc_state;
    private bool _isMpo;
    private int _sel_mpo;
    
    public WelraRex.Controls.StageControl stageCon;
    public SeControl seCon;
    public FrmAbout frmAbout;
    public MakeTemplate frmMakeTemplate;
    public CaptureDialogBox frmCaptureDlg;
    public SwitchUserDialogBox frmSwitchUserDlg;
    public FrmProfileSetup frmProfileSetup;
    public WelraRex.SubWindows.FrmInterferometer frmInterferometer;
    public WelraRex.SubWindows.FrmIntfCalibration frmIntfCalibration;
    public CalibrationDialogBox frmCalibrationDlg;
    public CorrectionHomeDialogBox frmCorrectionHomeDlg;
    public CorrectionHeightDialogBox frmCorrectionHeightDlg;
    public ControlBaseMat frmControlMat;
    public WelraRex.SubWindows.FrmPrefSetup frmPrefSetup;
    public WelraRex.SubWindows.ControlSetting frmControlSetting;
    public WelraRex.SubWindows.CameraSetting frmCameraSetting;
    public WelraRex.SubWindows.FrmHolderMain frmHolderMain;
    public WelraRex.SubWindows.FrmJigArrangement frmJigArrangement;
    public WelraRex.SubWindows.FrmVendorMgmt frmVendorMgmt;
    public WelraRex.SubWindows.FrmDeviceMgmt frmDeviceMgmt;
    public WelraRex.SubWindows.FrmDataMgmt frmDataMgmt;
    public WelraRex.SubWindows.FrmUserMgmt frmUserMgmt;
    public WelraRex.SubWindows.FrmHistory frmHistory;
    public WelraRex.SubWindows.FrmWideChart frmWideChart;
    public WelraRex.SubWindows.FrmWideInspection frmWideInspection;
    public ViewMultiCore vmc;
    public FrmIntfDetails frmIntfDetails;
    public WelraRex.SubWindows.FrmBarcode frmBarcode;
    public bool _use_barcode;
    private bool _grid_line;
    private List<Line> gridLine = new List<Line>();
    private string _excelPath = string.Empty;
    private int _inter_phase;
    private bool _capture_frame;
    private int _system_error;
    
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged with the given name. The check skips the call when there are no
    /// subscribers; a null name tells WPF bindings that every property may have changed.
    /// </summary>
    protected virtual void OnPropertyChanged(string propertyName = null)
    {
        if (this.PropertyChanged != null)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Returns 1 when _usb_3_0 is set and 0 when it is not, but only while m_handle is non-zero;
    /// otherwise it returns -1. It reads m_handle, not CAM_HANDLE.
    /// </summary>
    public int CAM_TYPE
    {
        get
        {
            if (this.m_handle > 0u)
            {
                return this._usb_3_0 ? 1 : 0;
            }

            return -1;
        }
    }

    /// <summary>
    /// Returns m_CamCount while m_handle is non-zero, otherwise -1. The -1 separates "no camera
    /// open" from a count of zero.
    /// </summary>
    public int CAM_CNT
    {
        get
        {
            if (this.m_handle > 0u)
            {
                return this.m_CamCount;
            }

            return -1;
        }
    }

    /// <summary>
    /// Raises a notification so that bound controls see a new camera handle. It is independent of
    /// m_handle, which CAM_TYPE and CAM_CNT test.
    /// </summary>
    public uint CAM_HANDLE
    {
        get
        {
            return this._cam_handle;
        }
        set
        {
            this._cam_handle = value;
            OnPropertyChanged("CAM_HANDLE");
        }
    }

    /// <summary>
    /// This setter raises no notification, so bound UI does not refresh when it changes.
    /// FIND_CRITICAL, MEAS_STAT, INSPECTION_RUNNING, SMODE and ISCANCEL behave the same way.
    /// </summary>
    public bool HAS_TEMP
    {
        get { return this._has_temp; }
        set { this._has_temp = value; }
    }

    public int PASSES
    {
        get { return this._passes; }
        set
        {
            this._passes = value;
            OnPropertyChanged("PASSES");
        }
    }

    public bool FIND_CRITICAL
    {
        get { return this._find_critical; }
        set { this._find_critical = value; }
    }

    public bool MEAS_END
    {
        get { return this._meas_end; }
        set
        {
            this._meas_end = value;
            OnPropertyChanged("MEAS_END");
        }
    }

    public int MEAS_STAT
    {
        get { return this._meas_stat; }
        set { this._meas_stat = value; }
    }

    public bool RIBBON_RESUME
    {
        get { return this._ribbon_resume; }
        set
        {
            this._ribbon_resume = value;
            OnPropertyChanged("RIBBON_RESUME");
        }
    }

    /// <summary>
    /// The raw value is stored as given, but the label shows negatives as 0; for example, -5 is
    /// kept and "0" is displayed. Dispatcher.Invoke marshals the label update to the UI thread and
    /// blocks the caller until it runs, so worker threads may set this. No PropertyChanged is
    /// raised.
    /// </summary>
    public int BRIGHTNESS
    {
        get { return this._brightness; }
        set
        {
            this._brightness = value;
            Dispatcher.Invoke(() => lbl_brightness.Text = string.Format("{0}", (_brightness > 0) ? _brightness : 0));
        }
    }

    public string FOCUS_DIGIT
    {
        get
        {
            return this._focus_digit;
        }
        set
        {
            this._focus_digit = value;
            OnPropertyChanged("FOCUS_DIGIT");
        }
    }

    public bool CONT_FOCUS
    {
        get
        {
            return this._cont_focus;
        }
        set
        {
            this._cont_focus = value;
            OnPropertyChanged("CONT_FOCUS");
        }
    }

    public string RESOLUTION_TEXT
    {
        get
        {
            return this._resolution_text;
        }
        set
        {
            this._resolution_text = value;
            OnPropertyChanged("RESOLUTION_TEXT");
        }
    }

    public bool INSPECTION_RUNNING
    {
        get { return this._inspection_running; }
        set { this._inspection_running = value; }
    }

    public string SMODE
    {
        get { return this._smode; }
        set { this._smode = value; }
    }

    public bool ISCANCEL
    {
        get { return this._isCancel; }
        set { this._isCancel = value; }
    }

    public int ERROR_CODE
    {
        get { return this._error_code; }
        set
        {
            _error_code = value;
            OnPropertyChanged("ERROR_CODE");
        }
    }

    public bool SHOW_WAITMSG
    {
        get { return this._show_waitmsg; }
        set
        {
            this._show_waitmsg = value;
            OnPropertyChanged("SHOW_WAITMSG");
        }
    }

    /// <summary>
    /// SHOW_WAITMSG is derived before WAIT_MSG is notified: a non-empty text shows the message, and
    /// an empty string hides it. The value must not be null, because its Length is read.
    /// </summary>
    public string WAIT_MSG
    {
        get
        {
            return this._wait_msg;
        }
        set
        {
            this._wait_msg = value;
            SHOW_WAITMSG = (_wait_msg.Length > 0);
            OnPropertyChanged("WAIT_MSG");
        }
    }

    public string ERROR_MSG
    {
        get
        {
            return this._error_msg;
        }
        set
        {
            this._error_msg = value;
            OnPropertyChanged("ERROR_MSG");
        }
    }

    public string LOGIN_MSG
    {
        get
        {
            return this._login_msg;
        }
        set
        {
            this._login_msg = value;
            OnPropertyChanged("LOGIN_MSG");
        }
    }

    public bool ABORT_VIS
    {
        get { return this._abort_vis; }
        set
        {
            this._abort_vis = value;
            OnPropertyChanged("ABORT_VIS");
        }
    }

    public string STATE_MSG
    {
        get
        {
            return this._state_msg;
        }
        set
        {
            this._state_msg = value;
            OnPropertyChanged("STATE_MSG");
        }
    }

    /// <summary>
    /// Notifies bindings first, then sizes mCaptureImage1 directly, with X as the width and Y as
    /// the height. Because it touches a control, it must be set on the UI thread.
    /// </summary>
    public Point RESIZE
    {
        get { return this._resize; }
        set
        {
            _resize = value;
            OnPropertyChanged("RESIZE");
            mCaptureImage1.Width = _resize.X;
            mCaptureImage1.Height = _resize.Y;
        }
    }

    /// <summary>
    /// Returns the shared selected jig only while InspecCommon._jig_idx lies in the range 0 to
    /// jigList.Count - 1. Otherwise the getter also resets the jig mode to 0 and clears the
    /// selection before returning null. For example, with 3 jigs and an index of 3, reading it
    /// returns null and clears the selection.
    /// </summary>
    public JigItem SELJIG
    {
        get
        {
            if (InspecCommon._jig_idx > -1 && InspecCommon._jig_idx < DataList.jigList.Count)
            {
                return InspecCommon._sel_jig;
            }

            InspecCommon._jig_mode = 0;
            InspecCommon._sel_jig = null;
            return null;
        }
    }

    public bool RIBBON_MODE
    {
        get { return this._ribbon_mode; }
        set
        {
            this._ribbon_mode = value;
            OnPropertyChanged("RIBBON_MODE");
        }
    }

    public bool EDIT_MODE
    {
        get { return this._edit_mode; }
        set
        {
            this._edit_mode = value;
            OnPropertyChanged("EDIT_MODE");
        }
    }

    public bool PLC_MODE
    {
        get { return this._plc_mode; }
        set
        {
            this._plc_mode = value;
            OnPropertyChanged("PLC_MODE");
        }
    }

    public int PLC_STATE
    {
        get { return this._plc_state; }
        set
        {
            this._plc_state = value;
            OnPropertyChanged("PLC_STATE");
        }
    }

    public bool IS_MPO
    {
        get { return this._isMpo; }
        set
        {
            this._isMpo = value;
            OnPropertyChanged("IS_MPO");
        }
    }

    public int SEL_MPO
    {
        get { return this._sel_mpo; }
        set
        {
            this._sel_mpo = value;
            OnPropertyChanged("SEL_MPO");
        }
    }

    /// <summary>
    /// Display mode starts at 3.
    /// </summary>
    private int _displayMode = 3;
    private string _lbl_port = string.Empty;
    private string _lbl_mpo = string.Empty;

    public string LBL_PORT
    {
        get
        {
            return this._lbl_port;
        }
        set
        {
            this._lbl_port = value;
            OnPropertyChanged("LBL_PORT");
        }
    }

    public string LBL_MPO
    {
        get
        {
            return this._lbl_mpo;
        }
        set
        {
            this._lbl_mpo = value;
            OnPropertyChanged("LBL_MPO");
        }
    }

    /// <summary>
    /// Two camera slots, both created in the constructor.
    /// </summary>
    public CAMERA_MAN[] cameraMan = new CAMERA_MAN[2];
    private bool _fiber_marker = true;
    /// <summary>
    /// Six entries each; they are allocated here, so index access needs no null check.
    /// </summary>
    private double[] _variance = new double[6];
    private int[] _varis3 = new int[6];
    private int[] _varis4 = new int[6];

    /// <summary>
    /// Eight menu entries, filled in a fixed order by the constructor.
    /// </summary>
    public MenuItem[] menuItems = new MenuItem[8];

    /// <summary>
    /// Setting true resets the focus offset, clears the calibration list and zeroes both phase
    /// counters, then calls runAutoCenter synchronously on the setter's thread. Setting false only
    /// stores the flag. pcalRoot.list must exist, which the constructor ensures.
    /// </summary>
    public bool START_CC
    {
        get { return this._start_cc; }
        set
        {
            this._start_cc = value;
            if (_start_cc == true)
            {
                _focus_move = 0;
                pcalRoot.list.Clear();
                _phase_cc = 0;
                _phase_mv = 0;
                runAutoCenter();
            }
        }
    }

    private double _ac_ratio;
    private double _ac_x;
    private double _ac_y;
    private int _phase_rc;
    private int _phase_cc;
    private double _phase_mv;
    private bool _start_cc;
    /// <summary>
    /// Starts at 20, unlike the other auto-center values, which start at zero.
    /// </summary>
    private int _start_cc_out = 20;

    private bool _start_ac;
    private int _ac_mode;

    private OpenCvSharp.Point af_center;
    private OpenCvSharp.Point af_margin;
    /// <summary>
    /// Fixed at 6 and shared by the autofocus code through focusList.
    /// </summary>
    private const int AF_COUNT = 6;
    private List<FOCUS_VAL> focusList;
    private bool _start_af;
    private int _af_result;
    private bool _start_fc;

    public bool START_AF
    {
        get { return this._start_af; }
        set
        {
            this._start_af = value;
            OnPropertyChanged("START_AF");
        }
    }

    public int AF_RESULT
    {
        get { return this._af_result; }
        set
        {
            this._af_result = value;
            OnPropertyChanged("AF_RESULT");
        }
    }

    public bool CAM_STATE
    {
        get { return this._cam_state; }
        set
        {
            this._cam_state = value;
            OnPropertyChanged("CAM_STATE");
        }
    }

    public bool LENS_STATE
    {
        get { return this._lens_state; }
        set
        {
            this._lens_state = value;
            OnPropertyChanged("LENS_STATE");
        }
    }

    public int LENS_PHASE
    {
        get { return this._lens_phase; }
        set { this._lens_phase = value; }
    }

    /// <summary>
    /// Write-only; the stored value is reachable inside the class only through _phase.
    /// </summary>
    public int PHASE
    {
        set { this._phase = value; }
    }

    private bool _cam_state;
    private bool _lens_state;
    private int _lens_phase;
    private int _phase;
    private bool _ctrl_setting;

    public bool CTRL_SETTING
    {
        get { return this._ctrl_setting; }
        set { this._ctrl_setting = value; }
    }

    private int _repeat_cnt;
    private int _repeat_wait;
    private bool _repeat_mode;

    public int REPEAT_CNT
    {
        get { return this._repeat_cnt; }
        set
        {
            this._repeat_cnt = value;
            OnPropertyChanged("REPEAT_CNT");
        }
    }

    public bool REPEAT_MODE
    {
        get { return this._repeat_mode; }
        set
        {
            this._repeat_mode = value;
            OnPropertyChanged("REPEAT_MODE");
        }
    }

    public List<REPEAT_DATA> repeatList;
    private REPEAT_DATA repeatItem;
    private int _pre_repeat_cnt = -1;

    /// <summary>
    /// Backed by the static InspecCommon._support_mode rather than a field, so any other code that
    /// sets that static changes this value too. lbl_focus is shown for values above 1 and collapsed
    /// otherwise, but only while SMODE is empty; in any other mode its visibility is left alone.
    /// </summary>
    public int TEST_MODE
    {
        get { return InspecCommon._support_mode; }
        set
        {
            InspecCommon._support_mode = value;
            if (SMODE.Length == 0)
            {
                lbl_focus.Visibility = InspecCommon._support_mode > 1 ? Visibility.Visible : Visibility.Collapsed;
            }

            OnPropertyChanged("TEST_MODE");
        }
    }

    private double _test_cladding_scale = 1;
    private double _test_cladding;
    private double _test_rect_width;
    private double _test_rect_height;

    /// <summary>
    /// Negative values are clamped to 0. The rectangle size is derived as 2.8 times by 2.4 times
    /// the cladding, so 100 gives 280 by 240. Each of the three properties raises its own
    /// notification.
    /// </summary>
    public double TEST_CLADDING
    {
        get { return this._test_cladding; }
        set
        {
            _test_cladding = (value >= 0) ? value : 0;
            TEST_RECT_WIDTH = _test_cladding * 2.8;
            TEST_RECT_HEIGHT = _test_cladding * 2.4;
            OnPropertyChanged("TEST_CLADDING");
        }
    }

    /// <summary>
    /// Clamped independently of the cladding, so a direct assignment here holds until TEST_CLADDING
    /// is set again.
    /// </summary>
    public double TEST_RECT_WIDTH
    {
        get { return this._test_rect_width; }
        set
        {
            _test_rect_width = (value >= 0) ? value : 0;
            OnPropertyChanged("TEST_RECT_WIDTH");
        }
    }

    public double TEST_RECT_HEIGHT
    {
        get { return this._test_rect_height; }
        set
        {
            _test_rect_height = (value >= 0) ? value : 0;
            OnPropertyChanged("TEST_RECT_HEIGHT");
        }
    }

    public XML_VALUE xmlValue = new XML_VALUE();

    private Point origin_point;
    private Point start_point;
    private ProductCalRoot pcalRoot;
    private bool _interferometer;
    private bool _chart3d_view;

    /// <summary>
    /// Turning this on forces InspecCommon._inspection_mode to 0 and turns off the 3D chart view
    /// before notifying. Turning it off changes neither.
    /// </summary>
    public bool INTERFEROMETER
    {
        get { return this._interferometer; }
        set
        {
            this._interferometer = value;
            if (_interferometer == true)
            {
                InspecCommon._inspection_mode = 0;
                CHART3D_VIEW = false;
            }

            OnPropertyChanged("INTERFEROMETER");
        }
    }

    public bool CHART3D_VIEW
    {
        get
        {
            return _chart3d_view;
        }
        set
        {
            _chart3d_view = value;
            OnPropertyChanged("CHART3D_VIEW");
        }
    }

    public bool MOVE_READY
    {
        get
        {
            return _move_ready;
        }
        set
        {
            _move_ready = value;
            OnPropertyChanged("MOVE_READY");
        }
    }

    public int[] _fringe_delay = new int[2];
    private bool _apc_type;
    private bool _fringe_done;
    /// <summary>
    /// The fringe and z-image frame indices start at -1 rather than 0.
    /// </summary>
    private int _fringe_image = -1;
    private bool _fringe_frame;
    private bool _fringe_check;
    public bool _fringe_cfp;
    private double _fringe_move_dist;
    private bool _interferometer_set;
    private bool _fringe_show_dist;
    public List<PeakItem> briList = new List<PeakItem>();
    private bool _zimage_done;
    private int _zimage_frame = -1;
    private bool _move_ready;
    public ViewHistogram vhisto;
    private WriteableBitmap _wBitmap;
    public GlobalData globalData = new GlobalData();
    private bool _waiting;
    
    /// <summary>
    /// InitializeComponent must run first, because the named controls used below (the menu items,
    /// mCaptureImage1, the labels) exist only after it. Appenv.main publishes this window to other
    /// code. DataContext = this makes the bindings resolve to the properties above.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
        Appenv.main = this;

        this.DataContext = this;
        // OnRendering is called once per rendered frame.
        CompositionTarget.Rendering += OnRendering;

        // The worker accepts cancellation requests and reports progress through
        // bgw_ProgressChanged. Its handlers are attached here, before any code can start it.
        bgw = new BackgroundWorker();
        bgw.WorkerSupportsCancellation = true;
        bgw.WorkerReportsProgress = true;
        bgw.DoWork += new DoWorkEventHandler(bgw_DoWork);
        bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
        bgw.ProgressChanged += new ProgressChangedEventHandler(bgw_ProgressChanged);

        USBPort = new USBClassLibrary.USBClassF();
        ListOfUSBDeviceProperties = new List<USBClassLibrary.USBClassF.DeviceProperties>();
        imgproc = new ImageProcess();

        cameraMan[0] = new CAMERA_MAN();
        cameraMan[1] = new CAMERA_MAN();

        focusList = new List<FOCUS_VAL>();

        // The list is created with its owner, so the START_CC setter can clear it without a null
        // check.
        pcalRoot = new ProductCalRoot();
        pcalRoot.list = new List<ProductCalModel>();

        repeatList = new List<REPEAT_DATA>();

        // Index positions are fixed here: 0 is the preference setup and 7 is the profile menu.
        menuItems[0] = mnu_psetup;
        menuItems[1] = mnu_ctrl;
        menuItems[2] = mnu_cam;
        menuItems[3] = mnu_jig;
        menuItems[4] = mnu_vendor;
        menuItems[5] = mnu_device;
        menuItems[6] = mnu_user;
        menuItems[7] = mnu_profile;

        // The scale comes before the translate in the group, so translation offsets are applied
        // after scaling and are not themselves scaled.
        TransformGroup transformGroup = new TransformGroup();
        ScaleTransform scaleTransform = new ScaleTransform();
        transformGroup.Children.Add(scaleTransform);
        TranslateTransform translateTransform = new TranslateTransform();
        transformGroup.Children.Add(translateTransform);
        mCaptureImage1.RenderTransform = transformGroup;

        // The value is null if the environment variable is not set.
        Appenv._architecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
        Appenv._is64bit = Environment.Is64BitOperatingSystem;
    }
}
