/*
 * Drives a serially connected motion-stage controller from a WPF tool window: buttons, keys and
 * other callers turn moves into text commands, and a background thread sends them one at a time.
 * Moves are relative for callers, but each command carries an absolute target made by adding the
 * delta to the tracked NOW_POSITION values, so those values must match the stage. Replies are
 * parsed into slot status, positions and a handshake that steps the string `_mode` through states
 * such as CONN, REQ_CONN, INIT, REQ_INIT, READY and WAITING. A command queued with its wait flag
 * set holds back every later send until a reply clears `_reqWait`. Port and MPO indices, focus and
 * calibration live in shared static InspecCommon and StageCommon fields and are mirrored onto
 * Appenv.main. Nothing queued is sent until InitControl has created the port wrapper and started
 * the sender thread.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO.Ports;
using System.Threading;

using System.Text.RegularExpressions;


using System.ComponentModel;
using SolvoDor.Comm;
using SolvoDor.Data;
using SolvoDor.Insp;

namespace WelraRex.Controls
{
    /// <summary>
    /// Interaction logic for StageControl.xaml
    /// </summary>
    public partial class StageControl : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing value for CON_STATE; it becomes true only when the port wrapper reports state 1
        /// and false on states 0 and -1.
        /// </summary>
        private bool _con_state = false;
        /// <summary>
        /// Kept from InitControl; when READY is reached it chooses progress code 30 if true and 29
        /// if false.
        /// </summary>
        private bool _manual;
        /// <summary>
        /// Created in InitControl and used from both the sender thread and the port event handlers,
        /// so it is marked volatile.
        /// </summary>
        private volatile SpControl spControl;
        /// <summary>
        /// Outgoing commands, filled by SendCommand from any thread and drained by stageProcess one
        /// item per loop pass. mQueueClear swaps in a new instance instead of dequeuing, so
        /// volatile lets the sender thread see the swap.
        /// </summary>
        private volatile ConcurrentQueue<SendMsg> mQueue = new ConcurrentQueue<SendMsg>();
        /// <summary>
        /// State of the connection and homing sequence. stageProcess acts on it only when the queue
        /// is empty and no reply is pending; ParseMessage moves it forward as replies arrive. Empty
        /// means nothing to do.
        /// </summary>
        private volatile string _mode = string.Empty;
        /// <summary>
        /// Counts 10 ms ticks while a reply is awaited; reset on each send and on a reply parsed as
        /// 0. Past 30 ticks stageProcess applies its timeout handling.
        /// </summary>
        private volatile int _retryCount = 0;
        /// <summary>
        /// True while a sent command awaits its reply. stageProcess sets it from SendMsg.wait right
        /// after sending; the data handler clears it for every parse result except 1 and 3.
        /// </summary>
        private volatile bool _reqWait = false;
        /// <summary>
        /// Request tag of the last command sent. ParseMessage uses it to interpret replies that
        /// carry fewer than two comma fields, and the timeout logic checks it for "IDN".
        /// </summary>
        private volatile string _reqMsg = string.Empty;

        /// <summary>
        /// Keeps the sender loop alive; while true, Window_Closing cancels the close, so StopModule
        /// must clear it before the window can close.
        /// </summary>
        private bool _stage_run = false;

        /// <summary>
        /// Per-slot data from controller replies: exist and label from "L", use from "E", limit and
        /// dist from "l" and "d" during REQ_INIT, and ms from "M".
        /// </summary>
        private struct SLOT_INFO
        {
            /// <summary>
            /// True when the "L" reply names an axis or reports ERR for this slot, false for BLK.
            /// </summary>
            public bool exist;
            /// <summary>
            /// First character of the slot's axis label from the "L" reply; 'X' is both the reset
            /// value and the blank-slot value.
            /// </summary>
            public char label;
            /// <summary>
            /// Raw per-slot text from the "M" reply; StartModule resets it to "2".
            /// </summary>
            public string ms; 
            /// <summary>
            /// Enable flag from the "E" reply ("1" means used); only used slots take part in
            /// home-position and limit parsing.
            /// </summary>
            public bool use;
            /// <summary>
            /// Limit enable flag from the "l" reply; the homing sequence checks it on the first
            /// slot labelled 'Z' to choose how Z is raised.
            /// </summary>
            public bool limit;
            /// <summary>
            /// Rebound distance in hundredths as sent by the controller; SetHomePosition divides it
            /// by 100, adjusts it and stores it back times 100.
            /// </summary>
            public int dist;
        }
        /// <summary>
        /// Four slots, indexed by reply column minus one; StartModule resets them on every start.
        /// </summary>
        private SLOT_INFO[] _slot_info = new SLOT_INFO[4];

        /// <summary>
        /// Also gates btn_common_Click: while set, every button is ignored except abort.
        /// </summary>
        private bool _isHoming = false; // It is doing homing

        /// <summary>
        /// Cleared when homing starts and set true only by the "Q" reply that ends homing phase 3.
        /// </summary>
        private bool _homing_complete;
        /// <summary>
        /// Set true when homing completes and cleared by any rotator move (axes 7 and 8) in
        /// SendMoveCommand_LR.
        /// </summary>
        private bool _homing_rotator = false;
        public bool HOMING_COMPLETE
        {
            get { return _homing_complete; }
            set { _homing_complete = value; }
        }

        /// <summary>
        /// Public view of `_reqWait`; the HSUB state polls it to hold the sender loop until a
        /// pending reply arrives.
        /// </summary>
        public bool REQ_WAIT
        {
            get { return _reqWait; }
            set { _reqWait = value; }
        }

        public bool HOMING
        {
            get { return _isHoming; }
            set { _isHoming = value; }
        }

        /// <summary>
        /// Raises PropertyChanged so bindings follow the link state. Either value reports progress
        /// codes 0 and then 21 to the main window's background worker.
        /// </summary>
        public bool CON_STATE
        {
            get { return _con_state; }
            set 
            { 
                _con_state = value;
                if (!_con_state)
                {
                    Appenv.main.bgw.ReportProgress(0);
                    Appenv.main.bgw.ReportProgress(21);
                }
                else
                {
                    Appenv.main.bgw.ReportProgress(0);
                    Appenv.main.bgw.ReportProgress(21);
                }
                
                OnPropertyChanged("CON_STATE");
            }
        }

        private bool _unlock_state = false;
        public bool UNLOCK_STATE
        {
            get { return _unlock_state; }
            set 
            {
                _unlock_state = value;
                OnPropertyChanged("UNLOCK_STATE");
            }
        }

        /// <summary>
        /// Stored in the shared InspecCommon field so other modules see the same index. The label
        /// shows it one-based, for example 2 gives "3", and any negative value gives an empty
        /// label.
        /// </summary>
        public int MPO_INDEX
        {
            set
            {
                InspecCommon._mpo_index = value;
                LBL_MPO = InspecCommon._mpo_index > -1 ? string.Format("{0}", InspecCommon._mpo_index + 1) : string.Empty;
            }
            get { return InspecCommon._mpo_index; }
        }

        /// <summary>
        /// Stored in the shared InspecCommon field. The label shows the port field of the jig's
        /// portList entry when the index is within 0 to port_cnt minus 1; -1 or an index past the
        /// end gives an empty label.
        /// </summary>
        public int PORT_ORDER
        {
            set 
            {
                InspecCommon._port_order = value;

                if (InspecCommon._port_order > -1)
                {
                    if (InspecCommon._port_order < Appenv.main.SELJIG.port_cnt)
                    {
                        LBL_PORT = string.Format("{0}", Appenv.main.SELJIG.portList[InspecCommon._port_order].port);
                    }
                    else
                    {
                        LBL_PORT = string.Empty;
                    }
                }
                else
                {
                    LBL_PORT = string.Empty;
                }
            }
            get { return InspecCommon._port_order; }
        }

        /// <summary>
        /// Port index of the last SendMoveCommand_Port or SendMoveCommand_PortForce that finished
        /// without exception; -1 until then. SendMoveCommand_Port uses it to decide wrap-around and
        /// to find the previous port's position in full-auto runs.
        /// </summary>
        private int _port_last = -1;
        public int PORT_LAST
        {
            set { _port_last = value; }
            get { return _port_last; }
        }
        private string _lbl_port = string.Empty;
        /// <summary>
        /// Setting it also copies the text to the main window so both displays show the same port.
        /// </summary>
        public string LBL_PORT
        {
            get { return _lbl_port; }
            set 
            {
                _lbl_port = value;
                Appenv.main.LBL_PORT = _lbl_port;

                OnPropertyChanged("LBL_PORT");
            }
        }
        private string _lbl_mpo = string.Empty;
        /// <summary>
        /// Setting it also copies the text to the main window so both displays show the same MPO
        /// index.
        /// </summary>
        public string LBL_MPO
        {
            get { return _lbl_mpo; }
            set
            {
                _lbl_mpo = value;
                Appenv.main.LBL_MPO = _lbl_mpo;

                OnPropertyChanged("LBL_MPO");
            }
        }

        private bool _is_mpo = false;
        /// <summary>
        /// Turning it on forces SEL_MPO to 1; turning it off leaves SEL_MPO as it was. The value is
        /// copied to the main window.
        /// </summary>
        public bool IS_MPO
        {
            get { return _is_mpo; }
            set 
            { 
                _is_mpo = value;

                if (_is_mpo)
                {
                    SEL_MPO = 1;
                }

                Appenv.main.IS_MPO = _is_mpo;

                OnPropertyChanged("IS_MPO");
            }
        }
        private int _sel_mpo = 0;

        /// <summary>
        /// Copied to the main window on every set, then announced through PropertyChanged.
        /// </summary>
        public int SEL_MPO
        {
            get { return _sel_mpo; }
            set 
            { 
                _sel_mpo = value;
                Appenv.main.SEL_MPO = _sel_mpo;

                OnPropertyChanged("SEL_MPO");
            }
        }

        /// <summary>
        /// Value that each NOW_POSITION setter held before its last assignment. The "k" reply
        /// writes the backing fields directly, so that path does not shift these.
        /// </summary>
        public double _pre_position_x = 0.0f;
        public double _pre_position_y = 0.0f;
        public double _pre_position_z = 0.0f;
        private double _pre_position_r = 0.0f;

        private double _now_position_x = 0.0f;
        /// <summary>
        /// Software record of the absolute X target. Moves add their delta here and send the sum,
        /// so it must match the stage; the setter saves the old value into `_pre_position_x` first.
        /// </summary>
        public double NOW_POSITION_X
        {
            set
            {
                _pre_position_x = _now_position_x;
                _now_position_x = value;
            }
            get { return _now_position_x; }
        }
        private double _now_position_y = 0.0f;
        public double NOW_POSITION_Y
        {
            set
            {
                _pre_position_y = _now_position_y;
                _now_position_y = value;
            }
            get { return _now_position_y; }
        }
        private double _now_position_z = 0.0f;
        public double NOW_POSITION_Z
        {
            set
            {
                _pre_position_z = _now_position_z;
                _now_position_z = value;
            }
            get { return _now_position_z; }
        }

        private double _now_position_r = 0.0f;
        /// <summary>
        /// Absolute rotator angle recorded by the rotator move paths; homing completion and
        /// SetMovePosition reset it to 0.
        /// </summary>
        public double NOW_POSITION_R
        {
            set
            {
                _pre_position_r = _now_position_r;
                _now_position_r = value;
            }
            get { return _now_position_r; }
        }

        private double _now_fringe_z = 0.0f;
        /// <summary>
        /// When non-zero, full-auto moves on default jig types use it as the absolute Z target
        /// instead of the margin-based height.
        /// </summary>
        public double NOW_FRINGE_Z
        {
            set
            {
                _now_fringe_z = value;
            }
            get { return _now_fringe_z; }
        }

        /// <summary>
        /// Acts only when the value changes. With a liquid lens the new value goes out as a "K"
        /// command; otherwise the focus difference becomes a relative Z move of 0.0002 per unit.
        /// LENS_PHASE 1 is advanced to 2 in both cases.
        /// </summary>
        public ushort FOCUS
        {
            set 
            { 
                if (InspecCommon._current_focus != value)
                {
                    InspecCommon._previous_focus = InspecCommon._current_focus;
                    InspecCommon._current_focus = value;

                    if (InspecCommon._liquid_lens_use == 1)
                    {
                        SendCommand(string.Format("K{0}\n", InspecCommon._current_focus), string.Format("Set Lens Focus {0}", InspecCommon._current_focus), string.Empty, false);
                    }
                    else
                    {
                        // Previous minus current: going from 1000 to 1010 gives -10, so Z moves by
                        // -0.002 (upward, by the Move Up label); lowering focus moves Z down.
                        int _adiff = InspecCommon._previous_focus - InspecCommon._current_focus;
                        if (_adiff != 0)
                        {
                            SendMoveCommand_LR(2, _adiff * 0.0002, false);
                        }
                    }

                    if (Appenv.main.LENS_PHASE == 1)
                    {
                        Appenv.main.LENS_PHASE = 2;
                    }
                }
            }
            get { return InspecCommon._current_focus; }
        }

        private bool _edit_mode = false;
        /// <summary>
        /// Showing or hiding the window follows the flag, and the main window receives the same
        /// value.
        /// </summary>
        public bool EDIT_MODE
        {
            get { return _edit_mode; }
            set 
            {
                _edit_mode = value;

                if (_edit_mode)
                {
                    Show();
                }
                else
                {
                    Hide();
                }

                Appenv.main.EDIT_MODE = _edit_mode;

                OnPropertyChanged("EDIT_MODE");
            }
        }

        private bool _abort_vis = false;
        /// <summary>
        /// Visibility flag for the abort control; homing sets it, while homing completion in idle
        /// mode and the ABORT cleanup clear it.
        /// </summary>
        public bool ABORT_VIS
        {
            get { return _abort_vis; }
            set 
            { 
                _abort_vis = value;
                OnPropertyChanged("ABORT_VIS");
            }
        }

        /// <summary>
        /// Filled by ParseMessage from the single-field reply to a request tagged "ESR".
        /// </summary>
        private int _esr = 0;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged so XAML bindings on this window refresh the named property.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        
        /// <summary>
        /// The main window becomes the owner, and the DataContext is the window itself so XAML
        /// binds to the properties above.
        /// </summary>
        public StageControl()
        {
            InitializeComponent();

            Owner = Appenv.main;
            
            MouseLeftButtonDown += new MouseButtonEventHandler(StageControl_MouseLeftButtonDown); // Required Left Button Down Method

            DataContext = this;
        }

        /// <summary>
        /// DragMove lets the window be dragged by a left press anywhere on it.
        /// </summary>
        private void StageControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Closing is refused while the sender loop runs; StopModule must clear `_stage_run` before
        /// the window can close.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_stage_run)
            {
                e.Cancel = true;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (_stage_run)
            {
                _stage_run = false;
            }
        }

        /// <summary>
        /// Keyboard jogging works only in edit mode with a live connection. Arrows map to the X/Y
        /// jog buttons and PageUp/PageDown to Z in/out through the same click handler, and focus
        /// then moves to a named control.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (EDIT_MODE && CON_STATE)
            {
                switch (e.Key)
                {
                    case Key.Up: buttonClick(btn_up); bge_port.Focus(); break;
                    case Key.Down: buttonClick(btn_down); bge_port.Focus(); break;
                    case Key.Left: buttonClick(btn_left); bge_port.Focus(); break;
                    case Key.Right: buttonClick(btn_right); bge_port.Focus(); break;
                    case Key.PageUp: buttonClick(btn_in); picn_tmp.Focus(); break;
                    case Key.PageDown: buttonClick(btn_out); picn_tmp.Focus(); break;
                }
            }
        }
        /// <summary>
        /// Order matters: the jog lists are filled first, then the port wrapper is created at
        /// 115200 baud and both handlers are attached before StartModule opens the port, so the
        /// first state change is not missed.
        /// </summary>
        public void InitControl(bool _manual)
        {
            this._manual = _manual;

            refreshMoveDist();

            spControl = new SpControl(Convert.ToInt32(115200), false);
            spControl.OnStateChangeHandler += SpControl_OnStateChangeHandler;
            spControl.OnDataReceivedHandler += SpControl_OnDataReceivedHandler;

            StartModule();
        }

        /// <summary>
        /// Returns the sequence to idle and drops every queued command; it does not clear
        /// `_reqWait`, so callers that need sending to resume must do that themselves.
        /// </summary>
        public void InitProcess()
        {
            _mode = string.Empty;

            mQueueClear();
        }

        /// <summary>
        /// Discards pending commands by swapping in a new queue rather than dequeuing them.
        /// </summary>
        private void mQueueClear()
        {
            mQueue = new ConcurrentQueue<SendMsg>();
        }

        /// <summary>
        /// Each entry pairs a display text with a distance in millimetres. The first default
        /// selection picks 100 ㎛ for X/Y and the second picks 12.7 ㎛ for Z;
        /// cbx_common_SelectionChanged turns selections into `_move_length` and `_move_length_z`.
        /// </summary>
        public void refreshMoveDist()
        {
            cbx_movelen.Items.Clear();
            cbx_movelen.Items.Add(new UserComboObject("7.94 ㎛", "0.00794"));
            cbx_movelen.Items.Add(new UserComboObject("12.7 ㎛", "0.0127"));
            cbx_movelen.Items.Add(new UserComboObject("50 ㎛", "0.05"));
            cbx_movelen.Items.Add(new UserComboObject("100 ㎛", "0.1"));
            cbx_movelen.Items.Add(new UserComboObject("125 ㎛", "0.125"));
            cbx_movelen.Items.Add(new UserComboObject("250 ㎛", "0.250"));
            cbx_movelen.Items.Add(new UserComboObject("500 ㎛", "0.5"));
            cbx_movelen.Items.Add(new UserComboObject("1 ㎜", "1.0"));
            cbx_movelen.Items.Add(new UserComboObject("10 ㎜", "10.0"));
            if (Appenv.main.SELJIG != null)
            {
                // Jig types other than 3 and 4 add pitch-plus-interval entries, for example pos.X
                // 5 with an interval of 0.5 gives "5.50 ㎜". Types 3 and 4 list the raw pitch
                // instead.
                if ((Appenv.main.SELJIG.jigtype_id < 3) || (Appenv.main.SELJIG.jigtype_id > 4))
                {
                    cbx_movelen.Items.Add(new UserComboObject(string.Format("{0:F2} ㎜", (Appenv.main.SELJIG.pos.X + StageCommon._interval_x)), string.Format("{0:F2}", (Appenv.main.SELJIG.pos.X + StageCommon._interval_x))));
                    cbx_movelen.Items.Add(new UserComboObject(string.Format("{0:F2} ㎜", (Appenv.main.SELJIG.pos.Y + StageCommon._interval_y)), string.Format("{0:F2}", (Appenv.main.SELJIG.pos.Y + StageCommon._interval_y))));
                }
                else
                {
                    cbx_movelen.Items.Add(new UserComboObject(string.Format("{0:F2} ㎜", Appenv.main.SELJIG.pos.X), string.Format("{0:F2}", Appenv.main.SELJIG.pos.X)));
                    cbx_movelen.Items.Add(new UserComboObject(string.Format("{0:F2} ㎜", Appenv.main.SELJIG.pos.Y), string.Format("{0:F2}", Appenv.main.SELJIG.pos.Y)));
                }
            }
            cbx_movelen.SelectedIndex = 3;
            
            cbx_movelenz.Items.Clear();
            cbx_movelenz.Items.Add(new UserComboObject("3.18 ㎛", "0.00318"));
            cbx_movelenz.Items.Add(new UserComboObject("12.7 ㎛", "0.0127"));
            cbx_movelenz.Items.Add(new UserComboObject("50 ㎛", "0.05"));
            cbx_movelenz.Items.Add(new UserComboObject("100 ㎛", "0.1"));
            cbx_movelenz.Items.Add(new UserComboObject("250 ㎛", "0.250"));
            cbx_movelenz.Items.Add(new UserComboObject("500 ㎛", "0.5"));
            cbx_movelenz.Items.Add(new UserComboObject("1 ㎜", "1.0"));
            cbx_movelenz.SelectedIndex = 1;
        }

        /// <summary>
        /// Axes 0, 1 and 2 add the delta to the tracked X, Y or Z and send the new absolute value
        /// with five decimals, so X at 10.0 with 0.1 sends "X10.10000 A1". Axes 7 and 8 drive the
        /// rotator. Any other axis sends nothing, but SetMoving still runs.
        /// </summary>
        public void SendMoveCommand_LR(int _axis, double _dist, bool _rwait = false)
        {
            string _cmd = string.Empty;

            // " Q1" is appended when the caller wants to block, and the same flag marks the queued
            // message as waiting, so no later command is sent until a reply arrives.
            string _rwait_str = _rwait ? " Q1" : string.Empty;

            switch (_axis)
            {
                case 0:
                    {
                        NOW_POSITION_X += _dist;

                        _cmd = string.Format("X{0:F5} A1{1}\n", NOW_POSITION_X, _rwait_str);
                        SendCommand(_cmd, _dist > 0d ? "Move Right" : "Move Left", string.Empty, _rwait);
                    }
                    break;
                case 1:
                    {
                        NOW_POSITION_Y += _dist;

                        _cmd = string.Format("Y{0:F5} A1{1}\n", NOW_POSITION_Y, _rwait_str);
                        SendCommand(_cmd, _dist > 0d ? "Move Front" : "Move Back", string.Empty, _rwait);
                    }
                    break;
                case 2:
                    {
                        NOW_POSITION_Z += _dist;

                        _cmd = string.Format("Z{0:F5} A1{1}\n", NOW_POSITION_Z, _rwait_str);
                        // For Z a negative delta is labelled Move Up, the opposite of the X and Y
                        // sign convention.
                        SendCommand(_cmd, _dist < 0d ? "Move Up" : "Move Down", string.Empty, _rwait);
                    }
                    break;

                // The angle is mirrored before sending: 90 becomes 270, which is sent times
                // `_rotator_ratio` as an absolute R target and recorded as the rotator position.
                case 7:
                    {
                        _dist = 360d - _dist;

                        double _rdist = _dist;
                        _cmd = string.Format("R{0:F5} A1{1}\n", _rdist * StageCommon._rotator_ratio, _rwait_str);
                        SendCommand(_cmd, _rdist > 0d ? "Rotate Right" : "Rotate Left", string.Empty, _rwait);

                        NOW_POSITION_R = _rdist;

                        _homing_rotator = false;
                    }
                    break;
                case 8:
                    {
                        // The value is sent times `_rotator_ratio` unchanged. While homing is in
                        // phase 6 the recorded angle is forced to 0 instead of the value sent.
                        _cmd = string.Format("R{0:F5} A1{1}\n", _dist * StageCommon._rotator_ratio, _rwait_str);
                        SendCommand(_cmd, _dist > 0d ? "Rotate Right" : "Rotate Left", string.Empty, _rwait);

                        if(_run_phase != 6)
                            NOW_POSITION_R = _dist;
                        else
                            NOW_POSITION_R = 0.0f;

                        _homing_rotator = false;
                    }
                    break;
            }

            SetMoving();
        }
        /// <summary>
        /// Relative Z move without waiting, always labelled Move Down whatever the sign.
        /// </summary>
        public void SendMoveCommand_RE(double _mv)
        {
            NOW_POSITION_Z += _mv;

            string _cmd = string.Format("Z{0:F5} A1\n", NOW_POSITION_Z);
            SendCommand(_cmd, "Move Down", string.Empty, false);

            SetMoving();
        }

        /// <summary>
        /// Both axes go in one command so they move together. Tracked X 10 and Y 20 with deltas 1
        /// and -2 send "X11.00000 Y18.00000 A1".
        /// </summary>
        public void SendMoveCommand_XY(double _x, double _y, bool _rwait = false)
        {
            string _cmd = string.Empty;

            string _rwait_str = _rwait ? " Q1" : string.Empty;

            NOW_POSITION_X += _x;
            NOW_POSITION_Y += _y;

            _cmd = string.Format("X{0:F5} Y{1:F5} A1{2}\n", NOW_POSITION_X, NOW_POSITION_Y, _rwait_str);
            SendCommand(_cmd, "Move XY", string.Empty, _rwait);

            SetMoving();

            Appenv.main.bgw.ReportProgress(201);
        }

        /// <summary>
        /// Same as SendMoveCommand_XY with Z added to the single command; the caller must always
        /// choose whether to wait.
        /// </summary>
        public void SendMoveCommand_XYZ(double _x, double _y, double _z, bool _rwait)
        {
            string _cmd = string.Empty;

            string _rwait_str = _rwait ? " Q1" : string.Empty;

            NOW_POSITION_X += _x;
            NOW_POSITION_Y += _y;
            NOW_POSITION_Z += _z;

            _cmd = string.Format("X{0:F5} Y{1:F5} Z{2:F5} A1{3}\n", NOW_POSITION_X, NOW_POSITION_Y, NOW_POSITION_Z, _rwait_str);
            SendCommand(_cmd, "Move XYZ", string.Empty, _rwait);

            SetMoving();

            Appenv.main.bgw.ReportProgress(201);
        }

        /// <summary>
        /// Shifts between neighbouring fibres inside one MPO group. The flat list index is
        /// PORT_ORDER times dbl_spc plus the MPO index, and each position is 174 minus (listed
        /// position plus margin) plus correction. Returns 0 when MPO_INDEX is 0 or less or when any
        /// exception occurs, such as an index past the list or a parse failure, and 1 otherwise.
        /// </summary>
        public int SendMoveCommand_CheckMPO()
        {
            try
            {
                Appenv.main.imgproc.AF_SIZE = 0;

                int _mpoIndex = MPO_INDEX;
                int _chkIndex = 0;
                int _portCnt = Appenv.main.SELJIG.port_cnt;
                int _dblSpc = (int)Appenv.main.SELJIG.dbl_spc;

                if (_mpoIndex > 0)
                {
                    _chkIndex = MPO_INDEX - 1;
                }
                else
                {
                    return 0;
                }

                _corr_position_x = 0.0f;
                _corr_position_y = 0.0f;

                // Example: PORT_ORDER 2, dbl_spc 12 and MPO_INDEX 5 give `_last_port` 28 and
                // `_actual_port` 29.
                int _last_port = PORT_ORDER * _dblSpc + _chkIndex;
                int _actual_port = PORT_ORDER * _dblSpc + _mpoIndex;

                double _x = 174F;
                double _y = 174F;
                double _x1_pos = 0f;
                double _y1_pos = 0f;
                double _x2_pos = 0f;
                double _y2_pos = 0f;

                // A non-empty correction list replaces the jig's port list as the source of
                // positions.
                bool _isPCorrNotNone = DataList.portcorrList.Count > 0;

                if (!_isPCorrNotNone)
                {
                    _x1_pos = (_x - (double.Parse(Appenv.main.SELJIG.portList[_last_port].pos_x) + StageCommon._margin)) + StageCommon._correction_x;
                    _y1_pos = (_y - (double.Parse(Appenv.main.SELJIG.portList[_last_port].pos_y) + StageCommon._margin)) + StageCommon._correction_y;
                }
                else
                {
                    _x1_pos = (_x - (double.Parse(DataList.portcorrList[_last_port].pos_x) + StageCommon._margin)) + StageCommon._correction_x;
                    _y1_pos = (_y - (double.Parse(DataList.portcorrList[_last_port].pos_y) + StageCommon._margin)) + StageCommon._correction_y;
                }

                // Fibre-array mode (except at the index port_cnt times dbl_spc) takes the
                // difference between the two fibre positions; otherwise the tracked current X/Y is
                // subtracted from the previous fibre's position.
                if (InspecCommon._jig_mode == 1 && _actual_port != _portCnt * _dblSpc)
                {   // fiber array
                    if (!_isPCorrNotNone)
                    {
                        _x2_pos = (_x - (double.Parse(Appenv.main.SELJIG.portList[_actual_port].pos_x) + StageCommon._margin)) + StageCommon._correction_x;
                        _y2_pos = (_y - (double.Parse(Appenv.main.SELJIG.portList[_actual_port].pos_y) + StageCommon._margin)) + StageCommon._correction_y;
                    }
                    else
                    {
                        _x2_pos = (_x - (double.Parse(DataList.portcorrList[_actual_port].pos_x) + StageCommon._margin)) + StageCommon._correction_x;
                        _y2_pos = (_y - (double.Parse(DataList.portcorrList[_actual_port].pos_y) + StageCommon._margin)) + StageCommon._correction_y;
                    }

                    _x1_pos -= _x2_pos;
                    _y1_pos -= _y2_pos;
                }
                else
                {   
                    _x1_pos -= _now_position_x;
                    _y1_pos -= _now_position_y;
                }

                // The offset is negated before sending and kept in `_origin` so
                // SendMoveCommand_OriginMPO can undo it. With X positions 10 and 10.25 the
                // difference is 0.25 and the stage moves -0.25. A zero offset sends nothing but
                // still returns 1.
                if (_x1_pos != 0f || _y1_pos != 0f)
                {
                    _x1_pos *= -1.0f;
                    _y1_pos *= -1.0f;

                    _origin.X = _x1_pos;
                    _origin.Y = _y1_pos;

                    SendMoveCommand_XY(_origin.X, _origin.Y, true);
                }

                Appenv.main.bgw.ReportProgress(201);

                return 1;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Sends the opposite of the last stored `_origin` shift and waits, returning the stage to
        /// where it was before that shift.
        /// </summary>
        public void SendMoveCommand_OriginMPO()
        {
            SendMoveCommand_XY(-_origin.X, -_origin.Y, true);

            Appenv.main.bgw.ReportProgress(201);
        }

        /// <summary>
        /// Scale factor used by the last SendMoveCommand_6cenMPO, kept so the follow-up call can
        /// rescale the same shift.
        /// </summary>
        private double _pre_jump = 0.0f;

        /// <summary>
        /// Computes the same inter-fibre offset as SendMoveCommand_CheckMPO, but multiplies it by
        /// `_jump` instead of negating it. After sending, the calling thread polls every 30 ms
        /// while a reply is pending and no cancel is flagged. Returns 0 for MPO_INDEX 0 or less or
        /// on exception, and 1 otherwise.
        /// </summary>
        public int SendMoveCommand_6cenMPO(double _jump)
        {
            try
            {
                Appenv.main.imgproc.AF_SIZE = 0;

                int _mpoIndex = MPO_INDEX;
                int _chkIndex = 0;
                int _portCnt = Appenv.main.SELJIG.port_cnt;
                int _dblSpc = (int)Appenv.main.SELJIG.dbl_spc;

                if (_mpoIndex > 0)
                {
                    _chkIndex = MPO_INDEX - 1;
                }
                else
                {
                    return 0;
                }

                _corr_position_x = 0.0f;
                _corr_position_y = 0.0f;

                int _last_port = PORT_ORDER * _dblSpc + _chkIndex;
                int _actual_port = PORT_ORDER * _dblSpc + _mpoIndex;

                double _x = 174F;
                double _y = 174F;
                double _x1_pos = 0f;
                double _y1_pos = 0f;
                double _x2_pos = 0f;
                double _y2_pos = 0f;

                bool _isPCorrNotNone = DataList.portcorrList.Count > 0;

                if (!_isPCorrNotNone)
                {
                    _x1_pos = (_x - (double.Parse(Appenv.main.SELJIG.portList[_last_port].pos_x) + StageCommon._margin)) + StageCommon._correction_x;
                    _y1_pos = (_y - (double.Parse(Appenv.main.SELJIG.portList[_last_port].pos_y) + StageCommon._margin)) + StageCommon._correction_y;
                }
                else
                {
                    _x1_pos = (_x - (double.Parse(DataList.portcorrList[_last_port].pos_x) + StageCommon._margin)) + StageCommon._correction_x;
                    _y1_pos = (_y - (double.Parse(DataList.portcorrList[_last_port].pos_y) + StageCommon._margin)) + StageCommon._correction_y;
                }

                if (InspecCommon._jig_mode == 1 && _actual_port != _portCnt * _dblSpc)
                {   // fiber array
                    if (!_isPCorrNotNone)
                    {
                        _x2_pos = (_x - (double.Parse(Appenv.main.SELJIG.portList[_actual_port].pos_x) + StageCommon._margin)) + StageCommon._correction_x;
                        _y2_pos = (_y - (double.Parse(Appenv.main.SELJIG.portList[_actual_port].pos_y) + StageCommon._margin)) + StageCommon._correction_y;
                    }
                    else
                    {
                        _x2_pos = (_x - (double.Parse(DataList.portcorrList[_actual_port].pos_x) + StageCommon._margin)) + StageCommon._correction_x;
                        _y2_pos = (_y - (double.Parse(DataList.portcorrList[_actual_port].pos_y) + StageCommon._margin)) + StageCommon._correction_y;
                    }

                    _x1_pos -= _x2_pos;
                    _y1_pos -= _y2_pos;
                }
                else
                {
                    _x1_pos -= _now_position_x;
                    _y1_pos -= _now_position_y;
                }

                if (_x1_pos != 0f || _y1_pos != 0f)
                {
                    // `_jump` is stored before the multiply so SendMoveCommand_6cenMPO2nd can
                    // divide it back out.
                    _pre_jump = _jump;

                    _x1_pos *= _pre_jump;
                    _y1_pos *= _pre_jump;

                    _origin.X = _x1_pos;
                    _origin.Y = _y1_pos;

                    SendMoveCommand_XY(_origin.X, _origin.Y, true);

                    // Blocks the caller until the sender thread reports the waited move's reply or
                    // the main window flags a cancel.
                    do
                    {
                        Thread.Sleep(30);
                    }
                    while (_reqWait && !Appenv.main.ISCANCEL);
                }

                Appenv.main.bgw.ReportProgress(201);

                return 1;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Rescales the last stored shift from the old factor to the new one: an `_origin` X of 0.5
        /// stored with factor 2 and a new factor 3 sends 0.75. This moves by the full new shift
        /// without first undoing the old one, and `_origin` itself is left unchanged.
        /// </summary>
        public void SendMoveCommand_6cenMPO2nd(double _jump)
        {
            if (_origin.X != 0f || _origin.Y != 0f)
            {
                Point _origin_ = new Point();

                _origin_.X = _origin.X;
                _origin_.Y = _origin.Y;

                _origin_.X /= _pre_jump;
                _origin_.Y /= _pre_jump;

                _origin_.X *= _jump;
                _origin_.Y *= _jump;

                SendMoveCommand_XY(_origin_.X, _origin_.Y, true);

                do
                {
                    Thread.Sleep(30);
                }
                while (_reqWait && !Appenv.main.ISCANCEL);
            }

            Appenv.main.bgw.ReportProgress(201);
        }

        /// <summary>
        /// Moves from the first fibre of the group to the last one: the spacing between fibres
        /// dbl_spc-2 and dbl_spc-1 is multiplied by dbl_spc-1. With dbl_spc 12 the spacing between
        /// indices 10 and 11 is applied 11 times. After the move MPO_INDEX is set to 0. Exceptions
        /// are swallowed with no return code.
        /// </summary>
        public void SendMoveCommand_First2LastMPO_INDEX()
        {
            try
            {
                int _portCnt = Appenv.main.SELJIG.port_cnt;
                int _dblSpc = (int)Appenv.main.SELJIG.dbl_spc;

                int _chkIndex = _dblSpc - 1;
                int _mpoIndex = _chkIndex - 1;

                _corr_position_x = 0.0f;
                _corr_position_y = 0.0f;

                int _last_port = PORT_ORDER * _dblSpc + _mpoIndex;
                int _actual_port = PORT_ORDER * _dblSpc + _chkIndex;

                double _x = 174F;
                double _y = 174F;
                double _x1_pos = 0f;
                double _y1_pos = 0f;
                double _x2_pos = 0f;
                double _y2_pos = 0f;

                bool _isPCorrNotNone = DataList.portcorrList.Count > 0;

                if (!_isPCorrNotNone)
                {
                    _x1_pos = (_x - (double.Parse(Appenv.main.SELJIG.portList[_last_port].pos_x) + StageCommon._margin)) + StageCommon._correction_x;
                    _y1_pos = (_y - (double.Parse(Appenv.main.SELJIG.portList[_last_port].pos_y) + StageCommon._margin)) + StageCommon._correction_y;
                }
                else
                {
                    _x1_pos = (_x - (double.Parse(DataList.portcorrList[_last_port].pos_x) + StageCommon._margin)) + StageCommon._correction_x;
                    _y1_pos = (_y - (double.Parse(DataList.portcorrList[_last_port].pos_y) + StageCommon._margin)) + StageCommon._correction_y;
                }

                if (InspecCommon._jig_mode == 1 && _actual_port != _portCnt * _dblSpc)
                {   // fiber array
                    if (!_isPCorrNotNone)
                    {
                        _x2_pos = (_x - (double.Parse(Appenv.main.SELJIG.portList[_actual_port].pos_x) + StageCommon._margin)) + StageCommon._correction_x;
                        _y2_pos = (_y - (double.Parse(Appenv.main.SELJIG.portList[_actual_port].pos_y) + StageCommon._margin)) + StageCommon._correction_y;
                    }
                    else
                    {
                        _x2_pos = (_x - (double.Parse(DataList.portcorrList[_actual_port].pos_x) + StageCommon._margin)) + StageCommon._correction_x;
                        _y2_pos = (_y - (double.Parse(DataList.portcorrList[_actual_port].pos_y) + StageCommon._margin)) + StageCommon._correction_y;
                    }

                    _x1_pos -= _x2_pos;
                    _y1_pos -= _y2_pos;
                }
                else
                {
                    _x1_pos -= _now_position_x;
                    _y1_pos -= _now_position_y;
                }

                // Unlike the other MPO helpers the offset is sent without negation; MPO_INDEX is
                // reset only when a move was actually sent.
                if (_x1_pos != 0f || _y1_pos != 0f)
                {
                    _x1_pos *= (_dblSpc - 1);
                    _y1_pos *= (_dblSpc - 1);

                    SendMoveCommand_XY(_x1_pos, _y1_pos, true);

                    MPO_INDEX = 0;
                }

                Appenv.main.bgw.ReportProgress(201);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Steps to the next or previous port (or fibre), optionally skips unused ports, applies
        /// product focus, computes the absolute target for the jig type and sends relative moves.
        /// Returns 1 on success, 0 when a full-auto run skips an unused port, and -1 on any
        /// exception.
        /// </summary>
        public int SendMoveCommand_Port(bool _previous, bool _rwait, bool _full_auto = false)
        {
            try
            {
                Appenv.main.imgproc.AF_SIZE = 0;

                LBL_MPO = string.Empty;

                int _lastPort = PORT_LAST;
                int _mpoIndex = MPO_INDEX;
                int _portCnt = Appenv.main.SELJIG.port_cnt;
                // Outside fibre-array mode dbl_spc is treated as 0, so the flat index reduces to
                // PORT_ORDER.
                int _dblSpc = InspecCommon._jig_mode == 1 ? (int)Appenv.main.SELJIG.dbl_spc : 0;

                // When `_previous` is true the indices are increased, and the else branch
                // decreases them.
                if (_previous)
                {   // -
                    if (InspecCommon._jig_mode == 0)
                    {
                        // Port mode wraps forward: with 8 ports, PORT_ORDER 7 and PORT_LAST 7 give
                        // 0. Otherwise the index goes up by one.
                        if (_lastPort < _portCnt - 1 || PORT_ORDER < _portCnt - 1)
                        {
                            PORT_ORDER++;
                        }
                        else
                        {
                            PORT_ORDER = 0;
                        }
                    }
                    else
                    {
                        // Fibre-array mode steps the MPO index first and advances the port only
                        // when the group wraps. On the very first call (PORT_LAST -1) the port
                        // also goes from -1 to 0, so -1/-1 becomes port 0, fibre 0.
                        if (_mpoIndex < _dblSpc - 1)
                        {
                            MPO_INDEX++;

                            if(_lastPort < 0)
                            {
                                PORT_ORDER++;
                            }
                        }
                        else
                        {
                            MPO_INDEX = 0;

                            if (_lastPort < _portCnt - 1)
                            {
                                PORT_ORDER++;
                            }
                            else
                            {
                                PORT_ORDER = 0;
                            }
                        }
                    }
                }
                else
                {   // +
                    // Port mode wraps backward to the last port when either the previous or the
                    // current port is 0.
                    if (InspecCommon._jig_mode == 0)
                    {
                        if (_lastPort > 0 && PORT_ORDER > 0)
                        {
                            PORT_ORDER--;
                        }
                        else
                        {
                            PORT_ORDER = _portCnt - 1;
                        }
                    }
                    else
                    {
                        // Fibre-array mode counts the MPO index down; from 0 it wraps to dbl_spc-1
                        // and moves back one port, wrapping to the last port from port 0.
                        if (_mpoIndex > 0)
                        {
                            MPO_INDEX--;
                        }
                        else
                        {
                            MPO_INDEX = _dblSpc - 1;

                            if (_lastPort > 0 && PORT_ORDER > 0)
                            {
                                PORT_ORDER--;
                            }
                            else
                            {
                                PORT_ORDER = _portCnt - 1;
                            }
                        }
                    }
                }

                // In full-auto runs a port flagged unused in the selected product stops the call
                // before any move. PORT_LAST is not updated, but the new PORT_ORDER and MPO_INDEX
                // remain.
                if(_full_auto)
                {
                    // IsUse Check
                    if (InspecCommon._product_idx > -1 && !DataList.productList[InspecCommon._product_idx].portList[PORT_ORDER].use_yn)
                    {
                        return 0;
                    }
                }
                
                // Jog offsets collected by the arrow buttons belong to the previous port, so they
                // start again from zero here.
                _corr_position_x = 0.0f;
                _corr_position_y = 0.0f;
                _corr_position_z = 0.0f;

                // Flat indices into the jig's list: fibre mode 1 with dbl_spc 12, PORT_ORDER 3 and
                // MPO_INDEX 11 gives 47. The previous index uses PORT_LAST and the MPO index from
                // before the step.
                int _mdblSpc = InspecCommon._jig_mode == 1 ? PORT_ORDER * _dblSpc + MPO_INDEX : PORT_ORDER;
                int _lstdblSpc = InspecCommon._jig_mode == 1 ? _lastPort * _dblSpc + _mpoIndex : _lastPort;

                // Product focus is applied only in inspection mode 0, and in fibre-array mode only
                // on the last fibre of a group. A stored focus above 0 is used, otherwise the
                // default; the FOCUS setter then sends a lens command or a Z move.
                if (InspecCommon._product_idx > -1)
                {
                    if (InspecCommon._jig_mode == 0 || InspecCommon._jig_mode == 1 && _dblSpc == MPO_INDEX + 1)
                    {
                        if (InspecCommon._inspection_mode == 0)
                        {
                            int _product_focus = DataList.productList[InspecCommon._product_idx].portList[PORT_ORDER].focus;

                            if (_product_focus > 0)
                            {
                                if (FOCUS != (ushort)_product_focus)
                                {
                                    FOCUS = (ushort)_product_focus;
                                }
                            }
                            else
                            {
                                if (FOCUS != InspecCommon._default_focus)
                                {
                                    FOCUS = InspecCommon._default_focus;
                                }
                            }
                        }
                    }
                }

                double _x = 174F;
                double _y = 174F;
                double _x_pos = 0f;
                double _y_pos = 0f;
                double _z_pos = 0f;
                // Z target height: jig margin minus 1.46, then 1 less with the holder mount
                // offset, 0.2 less with holder protection, 0.5 less on controller versions above
                // 1055, and 1.25 more for super-wide fibre-array work. A margin of 10 with offset
                // and a newer controller gives 7.04.
                double _mt = Appenv.main.SELJIG.margin - 1.46;

                if (InspecCommon._af_holder_mount_offset)
                    --_mt;

                if (InspecCommon._with_holder_protection)
                    _mt -= 0.2;

                if(StageCommon._controller_ver > 1055)
                {
                    _mt -= 0.5;
                }

                if(InspecCommon._inspection_super_wide && InspecCommon._jig_mode == 1)
                {
                    _mt += 1.25;
                }

                double _x1_pos = 0f;
                double _y1_pos = 0f;
                int _ref_val = 0;

                bool _isPCorrNotNone = DataList.portcorrList.Count > 0;

                // Jig type 1 is a grid: X is 174 minus (pitch plus interval, times the column,
                // plus a reference offset chosen by ref_val 0 to 3) plus correction, and Y is
                // pitch plus interval times the row plus pos_y1f plus correction. Pitch 5,
                // interval 0.5, column 2 and pos_x1f 3 give 174 minus 14 = 160. Other ref_val
                // values leave X at 0.
                switch (Appenv.main.SELJIG.jigtype_id)
                {
                    case 1:
                        _ref_val = int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].ref_val);
                        switch (_ref_val)
                        {
                            case 0:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                       + Appenv.main.SELJIG.pos_x1f)) + StageCommon._correction_x;
                                }
                                break;
                            case 1:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.pos_x2f)) + StageCommon._correction_x;
                                }
                                break;
                            case 2:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.dbl_spc)) + StageCommon._correction_x;
                                }
                                break;
                            case 3:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                      + Appenv.main.SELJIG.out_diam)) + StageCommon._correction_x;
                                }
                                break;
                        }

                        _y_pos = ((Appenv.main.SELJIG.pos.Y + StageCommon._interval_y) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_y) + Appenv.main.SELJIG.pos_y1f) + StageCommon._correction_y;
                        _z_pos = _mt + StageCommon._correction_z;

                        // Manual steps move relative to the tracked position. Full-auto steps take
                        // X/Y deltas from the previous port's computed target, unless that index
                        // equals port_cnt, in which case the tracked position is used; Z always
                        // comes from the tracked position.
                        if (!_full_auto)
                        {
                            _x_pos -= _now_position_x;
                            _y_pos -= _now_position_y;
                            _z_pos -= _now_position_z;
                        }
                        else
                        {
                            if (_lstdblSpc != _portCnt)
                            {
                                _ref_val = int.Parse(Appenv.main.SELJIG.portList[_lstdblSpc].ref_val);
                                switch (_ref_val)
                                {
                                    case 0:
                                        {
                                            _x1_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_lstdblSpc].pos_x)
                                           + Appenv.main.SELJIG.pos_x1f)) + StageCommon._correction_x;
                                        }
                                        break;
                                    case 1:
                                        {
                                            _x1_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_lstdblSpc].pos_x)
                                      + Appenv.main.SELJIG.pos_x2f)) + StageCommon._correction_x;
                                        }
                                        break;
                                    case 2:
                                        {
                                            _x1_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_lstdblSpc].pos_x)
                                      + Appenv.main.SELJIG.dbl_spc)) + StageCommon._correction_x;
                                        }
                                        break;
                                    case 3:
                                        {
                                            _x1_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_lstdblSpc].pos_x)
                                          + Appenv.main.SELJIG.out_diam)) + StageCommon._correction_x;
                                        }
                                        break;
                                }

                                _y1_pos = ((Appenv.main.SELJIG.pos.Y + StageCommon._interval_y) * int.Parse(Appenv.main.SELJIG.portList[_lstdblSpc].pos_y) + Appenv.main.SELJIG.pos_y1f) + StageCommon._correction_y;

                                _x_pos -= _x1_pos;
                                _y_pos -= _y1_pos;
                            }
                            else
                            {
                                _x_pos -= _now_position_x;
                                _y_pos -= _now_position_y;
                            }

                            _z_pos -= _now_position_z;
                        }

                        // X/Y go first and Z second, both using the caller's wait flag, and a zero
                        // delta sends nothing for that move.
                        if (_x_pos != 0f || _y_pos != 0f)
                        {
                            SendMoveCommand_XY(_x_pos, _y_pos, _rwait);
                        }

                        if(_z_pos != 0f)
                        {
                            SendMoveCommand_LR(2, _z_pos, _rwait);
                        }

                        break;

                    // Jig type 2 uses the same grid formula, but ref_val 0 to 3 pick pos_x1f,
                    // pos_x2f, out_diam or out_aoff, and 10 to 13 add dbl_spc to the same four
                    // offsets.
                    case 2:
                        _ref_val = int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].ref_val);
                        switch (_ref_val)
                        {
                            case 0:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.pos_x1f)) + StageCommon._correction_x;
                                }
                                break;
                            case 1:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.pos_x2f)) + StageCommon._correction_x;
                                }
                                break;
                            case 2:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.out_diam)) + StageCommon._correction_x;
                                }
                                break;
                            case 3:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.out_aoff)) + StageCommon._correction_x;
                                }
                                break;

                            case 10:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.pos_x1f + Appenv.main.SELJIG.dbl_spc)) + StageCommon._correction_x;
                                }
                                break;
                            case 11:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.pos_x2f + Appenv.main.SELJIG.dbl_spc)) + StageCommon._correction_x;
                                }
                                break;
                            case 12:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.out_diam + Appenv.main.SELJIG.dbl_spc)) + StageCommon._correction_x;
                                }
                                break;
                            case 13:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.out_aoff + Appenv.main.SELJIG.dbl_spc)) + StageCommon._correction_x;
                                }
                                break;
                        }

                        _y_pos = ((Appenv.main.SELJIG.pos.Y + StageCommon._interval_y) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_y) + Appenv.main.SELJIG.pos_y1f) + StageCommon._correction_y;
                        _z_pos = _mt + StageCommon._correction_z;

                        if (!_full_auto)
                        {
                            _x_pos -= _now_position_x;
                            _y_pos -= _now_position_y;
                            _z_pos -= _now_position_z;
                        }
                        else
                        {
                            // Full-auto X/Y deltas are measured from the previous port's grid
                            // target unless the previous index equals port_cnt.
                            if (_lstdblSpc != _portCnt)
                            {
                                _ref_val = int.Parse(Appenv.main.SELJIG.portList[_lstdblSpc].ref_val);
                                switch (_ref_val)
                                {
                                    case 0:
                                        {
                                            _x1_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_lstdblSpc].pos_x)
                                          + Appenv.main.SELJIG.pos_x1f)) + StageCommon._correction_x;
                                        }
                                        break;
                                    case 1:
                                        {
                                            _x1_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_lstdblSpc].pos_x)
                                  + Appenv.main.SELJIG.pos_x2f)) + StageCommon._correction_x;
                                        }
                                        break;
                                    case 2:
                                        {
                                            _x1_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_lstdblSpc].pos_x)
                                  + Appenv.main.SELJIG.out_diam)) + StageCommon._correction_x;
                                        }
                                        break;
                                    case 3:
                                        {
                                            _x1_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_lstdblSpc].pos_x)
                                  + Appenv.main.SELJIG.out_aoff)) + StageCommon._correction_x;
                                        }
                                        break;

                                    case 10:
                                        {
                                            _x1_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_lstdblSpc].pos_x)
                                  + Appenv.main.SELJIG.pos_x1f + Appenv.main.SELJIG.dbl_spc)) + StageCommon._correction_x;
                                        }
                                        break;
                                    case 11:
                                        {
                                            _x1_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_lstdblSpc].pos_x)
                                  + Appenv.main.SELJIG.pos_x2f + Appenv.main.SELJIG.dbl_spc)) + StageCommon._correction_x;
                                        }
                                        break;
                                    case 12:
                                        {
                                            _x1_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_lstdblSpc].pos_x)
                                  + Appenv.main.SELJIG.out_diam + Appenv.main.SELJIG.dbl_spc)) + StageCommon._correction_x;
                                        }
                                        break;
                                    case 13:
                                        {
                                            _x1_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_lstdblSpc].pos_x)
                                  + Appenv.main.SELJIG.out_aoff + Appenv.main.SELJIG.dbl_spc)) + StageCommon._correction_x;
                                        }
                                        break;
                                }

                                _y1_pos = ((Appenv.main.SELJIG.pos.Y + StageCommon._interval_y) * int.Parse(Appenv.main.SELJIG.portList[_lstdblSpc].pos_y) + Appenv.main.SELJIG.pos_y1f) + StageCommon._correction_y;

                                _x_pos -= _x1_pos;
                                _y_pos -= _y1_pos;
                            }
                            else
                            {
                                _x_pos -= _now_position_x;
                                _y_pos -= _now_position_y;
                            }

                            _z_pos -= _now_position_z;
                        }

                        if (_x_pos != 0f || _y_pos != 0f)
                        {
                            SendMoveCommand_XY(_x_pos, _y_pos, _rwait);
                        }

                        if (_z_pos != 0f)
                        {
                            SendMoveCommand_LR(2, _z_pos, _rwait);
                        }

                        break;
                    // Other jig types read listed coordinates: each target is 174 minus (listed
                    // position plus margin) plus correction, and a non-empty correction list
                    // replaces the jig's own list.
                    default:
                        {
                            if (!_isPCorrNotNone)
                            {
                                _x_pos = (_x - (double.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x) + StageCommon._margin)) + StageCommon._correction_x;
                                _y_pos = (_y - (double.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_y) + StageCommon._margin)) + StageCommon._correction_y;
                            }
                            else
                            {
                                _x_pos = (_x - (double.Parse(DataList.portcorrList[_mdblSpc].pos_x) + StageCommon._margin)) + StageCommon._correction_x;
                                _y_pos = (_y - (double.Parse(DataList.portcorrList[_mdblSpc].pos_y) + StageCommon._margin)) + StageCommon._correction_y;
                            }

                            _z_pos = _mt + StageCommon._correction_z;

                            if (!_full_auto)
                            {
                                _x_pos -= _now_position_x;
                                _y_pos -= _now_position_y;
                                _z_pos -= _now_position_z;
                            }
                            else
                            {   
                                // The previous target is used unless the previous index is the end
                                // value (port_cnt, or port_cnt times dbl_spc in fibre mode). In
                                // the "ALLM2" mode the tracked position is used even then.
                                if (InspecCommon._jig_mode == 0 && _lstdblSpc != _portCnt || InspecCommon._jig_mode == 1 && _lstdblSpc != _portCnt * _dblSpc)
                                {
                                    if(!Appenv.main.SMODE.Equals("ALLM2"))
                                    {
                                        if (!_isPCorrNotNone)
                                        {
                                            _x1_pos = (_x - (double.Parse(Appenv.main.SELJIG.portList[_lstdblSpc].pos_x) + StageCommon._margin)) + StageCommon._correction_x;
                                            _y1_pos = (_y - (double.Parse(Appenv.main.SELJIG.portList[_lstdblSpc].pos_y) + StageCommon._margin)) + StageCommon._correction_y;
                                        }
                                        else
                                        {
                                            _x1_pos = (_x - (double.Parse(DataList.portcorrList[_lstdblSpc].pos_x) + StageCommon._margin)) + StageCommon._correction_x;
                                            _y1_pos = (_y - (double.Parse(DataList.portcorrList[_lstdblSpc].pos_y) + StageCommon._margin)) + StageCommon._correction_y;
                                        }
                                    }
                                    else
                                    {
                                        _x1_pos = _now_position_x;
                                        _y1_pos = _now_position_y;
                                    }

                                    _x_pos -= _x1_pos;
                                    _y_pos -= _y1_pos;
                                }
                                else
                                {
                                    _x_pos -= _now_position_x;
                                    _y_pos -= _now_position_y;
                                }

                                // A non-zero fringe height replaces the margin-based Z target
                                // before the tracked Z is subtracted.
                                if (_now_fringe_z != 0)
                                {
                                    _z_pos = _now_fringe_z;
                                }

                                _z_pos -= _now_position_z;
                            }

                            if (_x_pos != 0f || _y_pos != 0f)
                            {
                                SendMoveCommand_XY(_x_pos, _y_pos, _rwait);
                            }

                            // Z is sent in port mode, or in fibre mode only on the last fibre of a
                            // group when stepping with `_previous` false; this branch sends it
                            // even when the delta is zero.
                            if (InspecCommon._jig_mode == 0  || InspecCommon._jig_mode == 1 && MPO_INDEX == _dblSpc - 1 && !_previous)
                            {
                                SendMoveCommand_LR(2, _z_pos, _rwait);
                            }
                        }
                        break;
                }

                // In edit mode the main window shows the X/Y deltas just computed, not the
                // absolute targets.
                if (Appenv.main.EDIT_MODE)
                {
                    Appenv.main.FOCUS_DIGIT = string.Format("[X: {0:F4}] [Y: {1:F4}]", _x_pos, _y_pos);
                }

                Appenv.main.bgw.ReportProgress(201);

                // Reached only when no exception occurred, so a failed move leaves PORT_LAST at
                // the earlier port.
                PORT_LAST = PORT_ORDER;
            }
            catch
            {
                return -1;
            }

            return 1;
        }

        /// <summary>
        /// Moves again to the current PORT_ORDER without stepping; fibre mode is forced to the last
        /// fibre of the group. Deltas are always taken from the tracked position, and non-zero
        /// product alignment values replace the computed targets. Returns 1 on success and -1 on
        /// exception.
        /// </summary>
        public int SendMoveCommand_PortForce(bool _rwait)
        {
            try
            {
                Appenv.main.imgproc.AF_SIZE = 0;

                LBL_MPO = string.Empty;

                int _portCnt = Appenv.main.SELJIG.port_cnt;
                int _dblSpc = InspecCommon._jig_mode == 1 ? (int)Appenv.main.SELJIG.dbl_spc : 0;

                if (InspecCommon._jig_mode == 1)
                {
                    MPO_INDEX = _dblSpc - 1;
                }

                _corr_position_x = 0.0f;
                _corr_position_y = 0.0f;
                _corr_position_z = 0.0f;

                int _mdblSpc = InspecCommon._jig_mode == 1 ? PORT_ORDER * _dblSpc + MPO_INDEX : PORT_ORDER;

                if (InspecCommon._product_idx > -1)
                {
                    if (InspecCommon._jig_mode == 0 || InspecCommon._jig_mode == 1 && _dblSpc == MPO_INDEX + 1)
                    {
                        if (InspecCommon._inspection_mode == 0)
                        {
                            int _product_focus = DataList.productList[InspecCommon._product_idx].portList[PORT_ORDER].focus;

                            if (_product_focus > 0)
                            {
                                if (FOCUS != (ushort)_product_focus)
                                {
                                    FOCUS = (ushort)_product_focus;
                                }
                            }
                            else
                            {
                                if (FOCUS != InspecCommon._default_focus)
                                {
                                    FOCUS = InspecCommon._default_focus;
                                }
                            }
                        }
                    }
                }

                double _x = 174F;
                double _y = 174F;
                double _x_pos = 0f;
                double _y_pos = 0f;
                double _z_pos = 0f;
                double _mt = Appenv.main.SELJIG.margin - 1.46;

                if (InspecCommon._af_holder_mount_offset)
                    --_mt;

                if (InspecCommon._with_holder_protection)
                    _mt -= 0.2;

                if (StageCommon._controller_ver > 1055)
                {
                    _mt -= 0.5;
                }

                if (InspecCommon._inspection_super_wide && InspecCommon._jig_mode == 1)
                {
                    _mt += 1.25;
                }

                int _ref_val = 0;

                bool _isPCorrNotNone = DataList.portcorrList.Count > 0;

                switch (Appenv.main.SELJIG.jigtype_id)
                {
                    case 1:
                        _ref_val = int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].ref_val);
                        switch (_ref_val)
                        {
                            case 0:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                       + Appenv.main.SELJIG.pos_x1f)) + StageCommon._correction_x;
                                }
                                break;
                            case 1:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.pos_x2f)) + StageCommon._correction_x;
                                }
                                break;
                            case 2:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.dbl_spc)) + StageCommon._correction_x;
                                }
                                break;
                            case 3:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                      + Appenv.main.SELJIG.out_diam)) + StageCommon._correction_x;
                                }
                                break;
                        }

                        _y_pos = ((Appenv.main.SELJIG.pos.Y + StageCommon._interval_y) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_y) + Appenv.main.SELJIG.pos_y1f) + StageCommon._correction_y;
                        _z_pos = _mt + StageCommon._correction_z;

                        // Stored alignment X/Y replace both grid targets when the stored X is
                        // non-zero, and a non-zero stored height replaces the Z target; these are
                        // indexed by the flat index here.
                        if (InspecCommon._product_idx > -1)
                        {
                            if (DataList.productList[InspecCommon._product_idx].portList[_mdblSpc].rapos.X != 0f)
                            {
                                _x_pos = DataList.productList[InspecCommon._product_idx].portList[_mdblSpc].rapos.X;
                                _y_pos = DataList.productList[InspecCommon._product_idx].portList[_mdblSpc].rapos.Y;
                            }

                            if (DataList.productList[InspecCommon._product_idx].portList[_mdblSpc].raheight != 0f)
                            {
                                _z_pos = DataList.productList[InspecCommon._product_idx].portList[_mdblSpc].raheight;
                            }
                        }

                        _x_pos -= _now_position_x;
                        _y_pos -= _now_position_y;
                        _z_pos -= _now_position_z;

                        if (_x_pos != 0f || _y_pos != 0f)
                        {
                            SendMoveCommand_XY(_x_pos, _y_pos, _rwait);
                        }

                        if (_z_pos != 0f)
                        {
                            SendMoveCommand_LR(2, _z_pos, _rwait);
                        }

                        break;

                    case 2:
                        _ref_val = int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].ref_val);
                        switch (_ref_val)
                        {
                            case 0:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.pos_x1f)) + StageCommon._correction_x;
                                }
                                break;
                            case 1:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.pos_x2f)) + StageCommon._correction_x;
                                }
                                break;
                            case 2:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.out_diam)) + StageCommon._correction_x;
                                }
                                break;
                            case 3:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.out_aoff)) + StageCommon._correction_x;
                                }
                                break;

                            case 10:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.pos_x1f + Appenv.main.SELJIG.dbl_spc)) + StageCommon._correction_x;
                                }
                                break;
                            case 11:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.pos_x2f + Appenv.main.SELJIG.dbl_spc)) + StageCommon._correction_x;
                                }
                                break;
                            case 12:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.out_diam + Appenv.main.SELJIG.dbl_spc)) + StageCommon._correction_x;
                                }
                                break;
                            case 13:
                                {
                                    _x_pos = (_x - ((Appenv.main.SELJIG.pos.X + StageCommon._interval_x) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x)
                                  + Appenv.main.SELJIG.out_aoff + Appenv.main.SELJIG.dbl_spc)) + StageCommon._correction_x;
                                }
                                break;
                        }

                        _y_pos = ((Appenv.main.SELJIG.pos.Y + StageCommon._interval_y) * int.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_y) + Appenv.main.SELJIG.pos_y1f) + StageCommon._correction_y;
                        _z_pos = _mt + StageCommon._correction_z;

                        _x_pos -= _now_position_x;
                        _y_pos -= _now_position_y;
                        _z_pos -= _now_position_z;

                        if (_x_pos != 0f || _y_pos != 0f)
                        {
                            SendMoveCommand_XY(_x_pos, _y_pos, _rwait);
                        }

                        if (_z_pos != 0f)
                        {
                            SendMoveCommand_LR(2, _z_pos, _rwait);
                        }

                        break;
                    default:
                        {
                            if (!_isPCorrNotNone)
                            {
                                _x_pos = (_x - (double.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_x) + StageCommon._margin)) + StageCommon._correction_x;
                                _y_pos = (_y - (double.Parse(Appenv.main.SELJIG.portList[_mdblSpc].pos_y) + StageCommon._margin)) + StageCommon._correction_y;
                            }
                            else
                            {
                                _x_pos = (_x - (double.Parse(DataList.portcorrList[_mdblSpc].pos_x) + StageCommon._margin)) + StageCommon._correction_x;
                                _y_pos = (_y - (double.Parse(DataList.portcorrList[_mdblSpc].pos_y) + StageCommon._margin)) + StageCommon._correction_y;
                            }

                            _z_pos = _mt + StageCommon._correction_z;

                            // On default jig types the stored alignment values are indexed by
                            // PORT_ORDER rather than by the flat index.
                            if (InspecCommon._product_idx > -1)
                            {
                                if (DataList.productList[InspecCommon._product_idx].portList[PORT_ORDER].rapos.X != 0f)
                                {
                                    _x_pos = DataList.productList[InspecCommon._product_idx].portList[PORT_ORDER].rapos.X;
                                    _y_pos = DataList.productList[InspecCommon._product_idx].portList[PORT_ORDER].rapos.Y;
                                }

                                if (DataList.productList[InspecCommon._product_idx].portList[PORT_ORDER].raheight != 0f)
                                {
                                    _z_pos = DataList.productList[InspecCommon._product_idx].portList[PORT_ORDER].raheight;
                                }
                            }

                            _x_pos -= _now_position_x;
                            _y_pos -= _now_position_y;
                            _z_pos -= _now_position_z;

                            if (_x_pos != 0f || _y_pos != 0f)
                            {
                                SendMoveCommand_XY(_x_pos, _y_pos, _rwait);
                            }

                            // Z moves only in port mode or on the last fibre of a group, and only
                            // for a non-zero delta.
                            if (InspecCommon._jig_mode == 0 || InspecCommon._jig_mode == 1 && MPO_INDEX == _dblSpc - 1)
                            {
                                if (_z_pos != 0f)
                                {
                                    SendMoveCommand_LR(2, _z_pos, _rwait);
                                }
                            }
                        }
                        break;
                }

                if (Appenv.main.EDIT_MODE)
                {
                    Appenv.main.FOCUS_DIGIT = string.Format("[X: {0:F4}] [Y: {1:F4}]", _x_pos, _y_pos);
                }

                Appenv.main.bgw.ReportProgress(201);

                PORT_LAST = PORT_ORDER;
            }
            catch
            {
                return -1;
            }

            return 1;
        }

        /// <summary>
        /// Homing step counter: 0 moves Z, 2 moves X/Y, 3 waits for the "Q" OK, after which it
        /// becomes 7 and then -1. Rotator axis 8 also checks for 6.
        /// </summary>
        private int _run_phase;

        /// <summary>
        /// Starts homing by clearing port and MPO indices and dropping queued commands, then
        /// switching to HOME; the sender loop runs the phases once nothing is waiting.
        /// </summary>
        public void itsHoming()
        {
            Appenv.main.bgw.ReportProgress(31);

            _isHoming = true;
            _run_phase = 0;

            PORT_ORDER = -1;
            MPO_INDEX = -1;

            mQueueClear();

            _mode = "HOME";
        }

        /// <summary>
        /// Passes the tracked X/Y/Z as "x,y,z" with five decimals to DATA.UpdatePosition under slot
        /// 1; callers invoke it after each move is queued.
        /// </summary>
        public void SetMoving()
        {
            DATA.UpdatePosition(1, string.Format("{0:F5},{1:F5},{2:F5}", _now_position_x, _now_position_y, _now_position_z));
        }

        /// <summary>
        /// Adds the jog offsets to the shared X/Y correction and zeroes the Z correction: a
        /// correction of 0.3 plus a jog of 0.1 gives 0.4. With a product and device selected, the
        /// values go to the insert_product_cor procedure, and "PRC" data is refreshed when the
        /// parsed result is 0 or more.
        /// </summary>
        private void SetMoveCorrection()
        {
            StageCommon._correction_x += _corr_position_x;
            StageCommon._correction_y += _corr_position_y;
            StageCommon._correction_z = 0f;

            _corr_position_x = 0.0f;
            _corr_position_y = 0.0f;
            _corr_position_z = 0.0f;
            
            if(InspecCommon._product_id > 0 && Appenv._device_id > 0)
            {
                MySqlConnector.MySqlCommand _sql_common = new MySqlConnector.MySqlCommand();

                _sql_common.Parameters.Clear();

                _sql_common.CommandText = "CALL insert_product_cor(@PRODUCT_ID, @DEVICE_ID, @CORR_X, @CORR_Y, @CORR_Z, @LED); ";

                _sql_common.Parameters.AddWithValue("PRODUCT_ID", InspecCommon._product_id);
                _sql_common.Parameters.AddWithValue("DEVICE_ID", Appenv._device_id);
                _sql_common.Parameters.AddWithValue("CORR_X", string.Format("{0:F5}", StageCommon._correction_x));
                _sql_common.Parameters.AddWithValue("CORR_Y", string.Format("{0:F5}", StageCommon._correction_y));
                _sql_common.Parameters.AddWithValue("CORR_Z", string.Format("{0:F5}", StageCommon._correction_z));
                _sql_common.Parameters.AddWithValue("LED", string.Format("{0}", Appenv.main.BRIGHTNESS));

                if (int.Parse(DBConnection.ExecuteQueryR1(_sql_common)) > -1)
                {
                    DATA.refreshData("PRC");
                }
            }
        }

        /// <summary>
        /// Saves the jog correction, and resets the recorded rotator angle unless the jig type is
        /// 3.
        /// </summary>
        public void SetMovePosition()
        {
            SetMoveCorrection();

            if(Appenv.main.SELJIG.jigtype_id != 3)
            {
                NOW_POSITION_R = 0.0f;
            }
        }

        /// <summary>
        /// Without `_default` the jog offsets are taken off the home X/Y and home Z becomes 0; with
        /// `_default` the reference home is restored. Offsets are then cleared, and the home is
        /// written to local config below version 1011, as one command below 1020, and per axis from
        /// 1020.
        /// </summary>
        public void SetHomePosition(bool _default)
        {
            if(!_default)
            {
                StageCommon._home_x -= _corr_position_x;
                StageCommon._home_y -= _corr_position_y;
                StageCommon._home_z = 0.0f;

                // Newer controllers store Z calibration as the rebound distance of the first used
                // slot labelled 'Z': a distance of 150 becomes 1.50, a Z jog of -0.2 makes it
                // 1.70, which is sent and stored as 170.
                if(StageCommon._controller_ver > 1055)
                {
                    for(int i = 0; i < 4; i++)
                    {
                        if(_slot_info[i].use && _slot_info[i].label == 'Z')
                        {
                            double _dist = _slot_info[i].dist / 100.0;

                            _dist -= _corr_position_z;

                            SendCommand(string.Format("syst:lim:dist {0},{1:F2}\n", i + 1, _dist), "Modifying slot limit switch rebound distance", string.Empty, false);

                            _slot_info[i].dist = (int)(_dist * 100);

                            break;
                        }
                    }
                }
            }
            else
            {
                StageCommon._home_x = StageCommon._reference_home_x;
                StageCommon._home_y = StageCommon._reference_home_y;
                StageCommon._home_z = StageCommon._reference_home_z;
            }

            _corr_position_x = 0.0f;
            _corr_position_y = 0.0f;
            _corr_position_z = 0.0f;

            if (StageCommon._controller_ver < 1011)
            {
                XMLControl _xmlctrl = new XMLControl();
                _xmlctrl.WriteConfig("AutoStage", "Home", string.Format("{0:F2},{1:F2},0.0", StageCommon._home_x, StageCommon._home_y));
            }
            else if(StageCommon._controller_ver < 1020)
            {
                SendCommand(string.Format("syst:dev:hom {0:F2},{1:F2},0.0\n", StageCommon._home_x, StageCommon._home_y), "Update Home Position", string.Empty, false);
            }
            else
            {
                SendCommand(string.Format("syst:dev:hom X,{0:F2}\n", StageCommon._home_x), "Update Home Position X", string.Empty, false);
                SendCommand(string.Format("syst:dev:hom Y,{0:F2}\n", StageCommon._home_y), "Update Home Position Y", string.Empty, false);
                SendCommand(string.Format("syst:dev:hom Z,{0:F2}\n", StageCommon._home_z), "Update Home Position Z", string.Empty, false);
            }
        }

        /// <summary>
        /// Fixed 0.8 mm correction steps: direction 0 is +Y, 1 is -X, 2 is -Y and 3 is +X; each
        /// also adds to the jog offsets, and other values do nothing.
        /// </summary>
        public void SendMoveCorrectionAPC(int _dir)
        {
            double _dist = 0.8;

            switch(_dir)
            {
                case 0: SendMoveCommand_LR(1, _dist, false); _corr_position_y += _dist; break;
                case 1: SendMoveCommand_LR(0, -_dist, false); _corr_position_x += -_dist; break;
                case 2: SendMoveCommand_LR(1, -_dist, false); _corr_position_y += -_dist; break;
                case 3: SendMoveCommand_LR(0, _dist, false); _corr_position_x += _dist; break;
            }
        }

        /// <summary>
        /// Sets the tracked position to home first, then queues Z before X/Y, both waiting, so X/Y
        /// are sent only after the Z move's reply arrives.
        /// </summary>
        public void Move2HomePosition()
        {
            NOW_POSITION_X = StageCommon._home_x;
            NOW_POSITION_Y = StageCommon._home_y;
            NOW_POSITION_Z = StageCommon._home_z;

            string _cmd = string.Format("Z{0:F5} A1 Q1\n", NOW_POSITION_Z);
            SendCommand(_cmd, "Move Z to Home", string.Empty, true);

            _cmd = string.Format("X{0:F5} Y{1:F5} A1 Q1\n", NOW_POSITION_X, NOW_POSITION_Y);
            SendCommand(_cmd, "Move XY to Home", string.Empty, true);

            Appenv.main.bgw.ReportProgress(201);
        }

        /// <summary>
        /// Same start as itsHoming, but MPO_INDEX is kept and no progress code is reported.
        /// </summary>
        public void Move2HomePosition2nd()
        {
            _isHoming = true;
            _run_phase = 0;

            PORT_ORDER = -1;

            mQueueClear();

            _mode = "HOME";
        }

        private void img_common_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Control names carry a four-character prefix, so only the rest is compared; "setup"
            // takes no action.
            string _name = ((sender as Image).Name).Substring(4);

            if (_name == "setup")
            {

            }
        }

        /// <summary>
        /// Runs the shared click handler with no event arguments so key presses use the same logic
        /// as the buttons.
        /// </summary>
        public void buttonClick(System.Windows.Controls.Button btn)
        {
            btn_common_Click(btn, null);
        }

        /// <summary>
        /// Clicks are ignored after measurement end and while homing, except abort during homing,
        /// and also in the "ALL" and "ALLM" modes. A typed length that parses is used as is; text
        /// that does not parse selects the first list entry.
        /// </summary>
        private void btn_common_Click(object sender, RoutedEventArgs e)
        {
            if (Appenv.main.MEAS_END || _isHoming)
            {
                if (_isHoming && ((sender as Button).Name).Substring(4) == "abort")
                {
                    _isHoming = false;
                    Appenv.main.DetailControl("ABORT", 0, 0); 
                }

                return;
            }

            if (Appenv.main.SMODE.Equals("ALL") || Appenv.main.SMODE.Equals("ALLM"))
                return;

            if (cbx_movelen.SelectedIndex == -1)
            {
                // Typing "0.3" leaves SelectedIndex at -1 and sets `_move_length` to 0.3.
                if (!double.TryParse(cbx_movelen.Text.Trim(), out _move_length))
                {
                    cbx_movelen.SelectedIndex = 0;
                }
            }

            if (cbx_movelenz.SelectedIndex == -1)
            {
                if (!double.TryParse(cbx_movelenz.Text.Trim(), out _move_length_z))
                {
                    cbx_movelenz.SelectedIndex = 0;
                }
            }

            // Button names carry a four-character prefix; the rest picks the action.
            string _name = ((sender as Button).Name).Substring(4);

            switch (_name)
            {
                // Left sends +X and right sends -X; each adds to the X jog offset, and during
                // home-position correction the dialog shows the offsets, with Z included from
                // controller version 1056.
                case "left":
                    {
                        SendMoveCommand_LR(0, _move_length, false);

                        _corr_position_x += _move_length;

                        if (Appenv.main.SMODE.Equals("HPCORR") || Appenv.main.SMODE.Equals("HPCORRN"))
                        {
                            if (Appenv.main.frmCorrectionHomeDlg != null)
                            {
                                if (StageCommon._controller_ver < 1056)
                                {
                                    Appenv.main.frmCorrectionHomeDlg.CorrectionString(_corr_position_x, _corr_position_y);
                                }
                                else
                                {
                                    Appenv.main.frmCorrectionHomeDlg.CorrectionString(_corr_position_x, _corr_position_y, _corr_position_z);
                                }
                            }
                        }

                        Appenv.main.bgw.ReportProgress(201);
                    }
                    break;

                case "right":
                    {
                        SendMoveCommand_LR(0, -_move_length, false);

                        _corr_position_x += -_move_length;

                        if (Appenv.main.SMODE.Equals("HPCORR") || Appenv.main.SMODE.Equals("HPCORRN"))
                        {
                            if (Appenv.main.frmCorrectionHomeDlg != null)
                            {
                                if (StageCommon._controller_ver < 1056)
                                {
                                    Appenv.main.frmCorrectionHomeDlg.CorrectionString(_corr_position_x, _corr_position_y);
                                }
                                else
                                {
                                    Appenv.main.frmCorrectionHomeDlg.CorrectionString(_corr_position_x, _corr_position_y, _corr_position_z);
                                }
                            }
                        }

						Appenv.main.bgw.ReportProgress(201);
					}
                    break;

                // Up sends +Y and down sends -Y, adding to the Y jog offset the same way.
                case "up":
                    {
                        SendMoveCommand_LR(1, _move_length, false);

                        _corr_position_y += _move_length;

                        if (Appenv.main.SMODE.Equals("HPCORR") || Appenv.main.SMODE.Equals("HPCORRN"))
                        {
                            if (Appenv.main.frmCorrectionHomeDlg != null)
                            {
                                if (StageCommon._controller_ver < 1056)
                                {
                                    Appenv.main.frmCorrectionHomeDlg.CorrectionString(_corr_position_x, _corr_position_y);
                                }
                                else
                                {
                                    Appenv.main.frmCorrectionHomeDlg.CorrectionString(_corr_position_x, _corr_position_y, _corr_position_z);
                                }
                            }
                        }

                        Appenv.main.bgw.ReportProgress(201);
                    }
                    break;

                case "down":
                    {
                        SendMoveCommand_LR(1, -_move_length, false);

                        _corr_position_y += -_move_length;

                        if (Appenv.main.SMODE.Equals("HPCORR") || Appenv.main.SMODE.Equals("HPCORRN"))
                        {
                            if (Appenv.main.frmCorrectionHomeDlg != null)
                            {
                                if (StageCommon._controller_ver < 1056)
                                {
                                    Appenv.main.frmCorrectionHomeDlg.CorrectionString(_corr_position_x, _corr_position_y);
                                }
                                else
                                {
                                    Appenv.main.frmCorrectionHomeDlg.CorrectionString(_corr_position_x, _corr_position_y, _corr_position_z);
                                }
                            }
                        }

						Appenv.main.bgw.ReportProgress(201);
					}
                    break;

                // In sends a negative Z step and out a positive one, using the Z length, and the Z
                // jog offset follows; these two do not report progress code 201.
                case "in":
                    {
                        SendMoveCommand_LR(2, -_move_length_z, false);

                        _corr_position_z += -_move_length_z;

                        if (Appenv.main.SMODE.Equals("HPCORR") || Appenv.main.SMODE.Equals("HPCORRN"))
                        {
                            if (Appenv.main.frmCorrectionHomeDlg != null)
                            {
                                if (StageCommon._controller_ver < 1056)
                                {
                                    Appenv.main.frmCorrectionHomeDlg.CorrectionString(_corr_position_x, _corr_position_y);
                                }
                                else
                                {
                                    Appenv.main.frmCorrectionHomeDlg.CorrectionString(_corr_position_x, _corr_position_y, _corr_position_z);
                                }
                            }
                        }
					}
                    break;

                case "out":
                    {
                        SendMoveCommand_LR(2, _move_length_z, false);

                        _corr_position_z += _move_length_z;

                        if (Appenv.main.SMODE.Equals("HPCORR") || Appenv.main.SMODE.Equals("HPCORRN"))
                        {
                            if (Appenv.main.frmCorrectionHomeDlg != null)
                            {
                                if (StageCommon._controller_ver < 1056)
                                {
                                    Appenv.main.frmCorrectionHomeDlg.CorrectionString(_corr_position_x, _corr_position_y);
                                }
                                else
                                {
                                    Appenv.main.frmCorrectionHomeDlg.CorrectionString(_corr_position_x, _corr_position_y, _corr_position_z);
                                }
                            }
                        }
					}
                    break;

                // Rotator buttons pass `_move_length_r` through axis 8 of SendMoveCommand_LR,
                // negated for left.
                case "leftside":
                    {
                        SendMoveCommand_LR(8, -_move_length_r, false);
                    }
                    break;

                case "rightside":
                    {
                        SendMoveCommand_LR(8, _move_length_r, false);
                    }
                    break;

                // Homing needs a live connection; it clears the completion flag and shows abort
                // before starting the sequence.
                case "home":
                    {
                        if (CON_STATE)
                        {
                            HOMING_COMPLETE = false;
                            ABORT_VIS = true;
							
                            itsHoming();
                        }
                        else
                        {
                            MessageBox.Show("No connection.", "ORIGIN POSITION", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    break;
                    
                // Storing the product reference needs a connection, a selected device and product,
                // and a confirmation, and then saves the jog correction.
                case "setpos":
                    {
                        if (CON_STATE)
                        {
                            if (Appenv._device_id > 0)
                            {
                                if (InspecCommon._product_id > 0)
                                {
                                    if (MessageBox.Show("[PRODUCT] Set reference position?", "PRODUCT POSITION", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                    {
                                        SetMoveCorrection();
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("No seleted product.", "NO PRODUCT SELECTED", MessageBoxButton.OK, MessageBoxImage.Warning);
                                }
                            }
                            else
                            {
                                MessageBox.Show("No selected device.", "NO DEVICE SELECTED", MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                        }
                        else
                        {
                            MessageBox.Show("No connection.", "PRODUCT POSITION", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    break;

                case "refpos":
                    {
                        if (CON_STATE)
                        {
                            Appenv.main.RunReferencePosition();
                        }
                        else
                        {
                            MessageBox.Show("No connection.", "REFERENCE POSITION", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    break;
                    
                // Moves to the absolute point 120, 120 by delta: tracked 100 and 130 send +20 and
                // -10.
                case "cen":
                    {
                        if (CON_STATE)
                        {
                            double _dist_x = 120.0 - NOW_POSITION_X;
                            double _dist_y = 120.0 - NOW_POSITION_Y;

                            SendMoveCommand_XY(_dist_x, _dist_y, false);
                        }
                    }
                    break;

                // Abort and error clear are forwarded to the main window as detail commands, only
                // while connected.
                case "abort":
                    {
                        if (CON_STATE)
                        {
                            Appenv.main.DetailControl("ABORT", 0, 0);
                        }
                    }
                    break;

                case "errclr":
                    {
                        if (CON_STATE)
                        {
                            Appenv.main.DetailControl("ERRCLR", 0, 0);
                        }
                    }
                    break;
            }
        }

        private void tgbtn_common_Click(object sender, RoutedEventArgs e)
        {
            // Toggle names carry a six-character prefix; "lock" takes no action.
            string _name = ((sender as System.Windows.Controls.Primitives.ToggleButton).Name).Substring(6);

            if(_name == "lock")
            {

            }
        }

        /// <summary>
        /// Reads the second value of the selected UserComboObject as the jog length; a value that
        /// does not parse sets the length to 0.
        /// </summary>
        private void cbx_common_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string _name = ((sender as ComboBox).Name).Substring(4);

            switch(_name)
            {
                case "movelen": 
                    {
                        if (cbx_movelen.SelectedItem != null)
                        {
                            double.TryParse(((UserComboObject)cbx_movelen.SelectedItem).getUserValue1.ToString(), out _move_length);
                        }
                        break;
                    }
                case "movelenz": 
                    {
                        if (cbx_movelenz.SelectedItem != null)
                        {
                            double.TryParse(((UserComboObject)cbx_movelenz.SelectedItem).getUserValue1.ToString(), out _move_length_z);
                        }
                        break;
                    }
            }
        }

        #region SOCKET PROTOCOL

        /// <summary>
        /// Jog lengths in millimetres for X/Y, Z and the rotator.
        /// </summary>
        private double _move_length;
        private double _move_length_z;
        private double _move_length_r;

        /// <summary>
        /// Jog offsets collected by manual moves since the last reset; SetMoveCorrection and
        /// SetHomePosition use them, and port moves, READY and homing completion reset them.
        /// </summary>
        private double _corr_position_x = 0.0f;
        private double _corr_position_y = 0.0f;
        private double _corr_position_z = 0.0f;

        /// <summary>
        /// Last MPO shift sent, kept so it can be undone or rescaled.
        /// </summary>
        private Point _origin = new Point();

        #endregion

        /// <summary>
        /// Code 0 clears errors and shows each slot as 0 if used or 4 if unused. Any other code is
        /// read as four 2-bit fields in bits 0–7; the master state becomes the highest level
        /// present, since levels 1, 2 and 3 are checked in that order.
        /// </summary>
        private void SetMasterState(int _code)
        {
            if (_code == 0)
            {
                Appenv.main.sta_a1.STATE = _slot_info[0].use ? 0 : 4;
                Appenv.main.sta_a2.STATE = _slot_info[1].use ? 0 : 4;
                Appenv.main.sta_a3.STATE = _slot_info[2].use ? 0 : 4;
                Appenv.main.sta_a4.STATE = _slot_info[3].use ? 0 : 4;
                Appenv.main.sta_a0.STATE = 0;

                Appenv.main.ERROR_MSG = string.Empty;
                Appenv.main.ERROR_CODE = 0;
            }
            else
            {
                if ((_code & 0x03) == 0x01 || (_code & 0x0C) == 0x04 || (_code & 0x30) == 0x10 || (_code & 0xC0) == 0x40)
                {
                    Appenv.main.sta_a0.STATE = 1;
                }

                if ((_code & 0x03) == 0x02 || (_code & 0x0C) == 0x08 || (_code & 0x30) == 0x20 || (_code & 0xC0) == 0x80)
                {
                    Appenv.main.sta_a0.STATE = 2;
                }

                if ((_code & 0x03) == 0x03 || (_code & 0x0C) == 0x0C || (_code & 0x30) == 0x30 || (_code & 0xC0) == 0xC0)
                {
                    Appenv.main.sta_a0.STATE = 3;
                }

                // Any bit in the second field (bits 2–3) sets the liquid lens message.
                if ((_code & 0x0C) > 0x00)
                {
                    Appenv.main.ERROR_MSG = "LIQUID LENS ERROR";
                }

                // The third field's level goes to slots flagged in bits 8–11, and it chooses the
                // message. Code 0x123 has fields 3, 0, 2 and 0 with bit 8 set: master 3, slot 1
                // gets 2, and the message is UNDERVOLTAGE.
                if ((_code & 0x30) > 0x00)
                {
                    int _opt = (_code & 0x30) >> 0x04;
                    Appenv.main.sta_a1.STATE = (_code & 0x100) > 0 ? _opt : 0;
                    Appenv.main.sta_a2.STATE = (_code & 0x200) > 0 ? _opt : 0;
                    Appenv.main.sta_a3.STATE = (_code & 0x400) > 0 ? _opt : 0;
                    Appenv.main.sta_a4.STATE = (_code & 0x800) > 0 ? _opt : 0;

                    switch (_opt)
                    {
                        case 0x01: Appenv.main.ERROR_MSG = "CHECK LIMIT POSITION"; break;
                        case 0x02: Appenv.main.ERROR_MSG = "UNDERVOLTAGE"; break;
                        case 0x03: Appenv.main.ERROR_MSG = "DRIVER ERROR"; break;
                    }
                }
                else
                {
                    Appenv.main.sta_a1.STATE = _slot_info[0].use ? 0 : 4;
                    Appenv.main.sta_a2.STATE = _slot_info[1].use ? 0 : 4;
                    Appenv.main.sta_a3.STATE = _slot_info[2].use ? 0 : 4;
                    Appenv.main.sta_a4.STATE = _slot_info[3].use ? 0 : 4;
                }
            }

            Appenv.main.ERROR_CODE = _code;
        }

        /// <summary>
        /// Adds the step to the current focus and clamps it by lens type, 400 to 45967 for type 0
        /// and 0 to 1023 otherwise; 45900 plus 100 gives 45967. The FOCUS setter sends only when
        /// the value changes.
        /// </summary>
        public void SendLensFocus(int val)
        {
            int _val = InspecCommon._current_focus + val;

            if(InspecCommon._liquid_lens_type == 0)
            {
                if (_val > 45967)
                {
                    _val = 45967;
                }
                else if (_val < 400)
                {
                    _val = 400;
                }
            }
            else
            {
                if (_val > 1023)
                {
                    _val = 1023;
                }
                else if (_val < 0)
                {
                    _val = 0;
                }
            }

            FOCUS = (ushort)_val;
        }

        /// <summary>
        /// Opens or closes the shutter by slider position when the piezo uses gpdac, otherwise
        /// through the LED beam command with 1 to open and 2 to close; the new state is recorded in
        /// the shared inspection flag.
        /// </summary>
        public void SetBeamShutter(bool _open)
        {
            if (_open)
            {
                if(Appenv._piezo_gpdac)
                {
                    SendCommand("S0.008 A1\n", "Slider Open", string.Empty, false);
                }
                else
                {
                    SendCommand("syst:led:beam 1\n", "Slider Open", string.Empty, false);
                }
            }
            else
            {
                if (Appenv._piezo_gpdac)
                {
                    SendCommand("S0 A1\n", "Slider Close", string.Empty, false);
                }
                else
                {
                    SendCommand("syst:led:beam 2\n", "Slider Close", string.Empty, false);
                }
            }

            InspecCommon._inspection_bss = _open;
        }

        /// <summary>
        /// With gpdac, -1 initialises the driver and any other value is sent directly, with `_sel`
        /// ignored. Otherwise negatives become 0; selector 0 writes DAC channel 3, and other
        /// selectors use pzrun, labelled SM for 1 and MM for any other.
        /// </summary>
        public void SetPiezo(int _sel, int _value)
        {
            if(Appenv._piezo_gpdac)
            {
                if (_value == -1)
                {
                    SendCommand("syst:led:gpdac 0,0\n", "Init Piezo Driver", string.Empty, false);
                }
                else
                {
                    SendCommand(string.Format("syst:led:gpdac 1,{0}\n", _value), string.Format("Set Piezo [gpdac {0}]", _value), string.Empty, false);
                }
            }
            else
            {
                if (_value < 0) _value = 0;

                if (_sel == 0)
                {
                    SendCommand(string.Format("syst:led:dac 3,{0}\n", _value), string.Format("Set Piezo [dac {0}]", _value), string.Empty, false);
                }
                else
                {
                    SendCommand(string.Format("syst:led:pzrun {0},{1}\n", _sel, _value), string.Format("Set Piezo {0} [dac {1}]", _sel == 1 ? "SM" : "MM", _value), string.Empty, false);
                }
            }
        }

        /// <summary>
        /// Reports completion only for runs that the controller itself started (auto origin for 0,
        /// auto inspection for 1); the flag is cleared so the report goes out once.
        /// </summary>
        public void SendProcessComplete(int _proc)
        {
            switch(_proc)
            {
                case 0:
                    if(Appenv._auto_origin)
                    {
                        SendCommand("syst:dev:rstat 1,0\n", "Origin Move Complete.", string.Empty, false);
                        Appenv._auto_origin = false;
                    }
                    break;

                case 1:
                    if(Appenv._auto_inspection)
                    {
                        SendCommand("syst:dev:rstat 2,0\n", "Full Inspection Complete.", string.Empty, false);
                        Appenv._auto_inspection = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// State -1 only marks the link as down. State 0 also clears mode and queue. State 1 clears
        /// the queue and sets CONN so the sender loop starts the handshake.
        /// </summary>
        private void SpControl_OnStateChangeHandler(object sender, SlmEventArgs e)
        {
            switch (e.State)
            {
                case -1:
                    CON_STATE = false;
                    break;

                case 0:
                    _mode = string.Empty;
                    mQueueClear();
                    CON_STATE = false;
                    break;

                case 1:
                    _mode = "CONN";
                    mQueueClear();
                    CON_STATE = true;
                    break;
            }
        }

        /// <summary>
        /// Result 0 resets the retry count and hands the raw reply to the settings window for an
        /// "ILC" request. Every result except 1 resets the keep-alive count, and every result
        /// except 1 and 3 releases the pending wait, so unsolicited "F" requests do not release it.
        /// </summary>
        private void SpControl_OnDataReceivedHandler(object sender, SlmEventArgs e)
        {
            int _parse = ParseMessage(e.Msg);

            switch (_parse)
            {
                case 0:
                    {
                        if (_reqMsg.Equals("ILC") && Appenv.main.frmControlSetting != null)
                        {
                            Appenv.main.frmControlSetting.COMMAND_RES = e.Msg;
                        }

                        _retryCount = 0;
                    }
                    // Jumps to the default block so a successful reply also gets the keep-alive
                    // reset and wait release.
                    goto default;
                case 1:
                    break;
                default:
                    {
                        Appenv._keep_count = 0;

                        switch (_parse)
                        {
                            case 3:
                                break;
                            default:
                                _reqWait = false;
                                break;
                        }
                    }
                    break;
            }
        }

        #region Threading

        /// <summary>
        /// Resets the four slots, then starts the sender thread before opening the port, so the
        /// loop is already running when the connect event sets CONN. The thread is STA and
        /// background.
        /// </summary>
        public void StartModule()
        {
            for(int i = 0; i < 4; i++)
            {
                _slot_info[i].exist = false;
                _slot_info[i].use = false;
                _slot_info[i].label = 'X';
                _slot_info[i].ms = "2";
            }

            _stage_run = true;
            var readThread = new Thread(stageProcess);
            readThread.SetApartmentState(ApartmentState.STA);
            readThread.IsBackground = true;
            readThread.Start();

            spControl.Start(StageCommon._port, true);
        }

        /// <summary>
        /// Stops the port first, then ends the sender loop; clearing `_stage_run` also allows the
        /// window to close.
        /// </summary>
        public void StopModule(bool _req)
        {
            spControl.Stop(_req);

            _stage_run = false;
        }

        /// <summary>
        /// Queues one command; `req` is the tag used to read its reply and `wait` holds back later
        /// sends until a reply arrives. Enqueueing is thread-safe.
        /// </summary>
        public void SendCommand(string cmd, string msg, string req, bool wait)
        {
            SendMsg _sMsg = new SendMsg();
            _sMsg.command = cmd;
            _sMsg.message = msg;
            _sMsg.request = req;
            _sMsg.wait = wait;
            mQueue.Enqueue(_sMsg);
        }

        /// <summary>
        /// Only the last line of a reply is read: it is trimmed and split on commas. Fewer than two
        /// fields are read by the request tag, otherwise by the first field. Returns 0 when
        /// handled, 3 for unsolicited requests, 9 when no tag is pending, 2 for no rows and -1 for
        /// unexpected replies.
        /// </summary>
        private int ParseMessage(string msg)
        {
            int _tmp = 0;

            string[] _strRows = Regex.Split(msg, "\n");

            if (_strRows.Length == 0)
                return 2;

            // A reply "P\nI,a,b,c,d,e" is read only as "I,a,b,c,d,e".
            string _strRow = _strRows[_strRows.Length - 1].Trim();

            string[] _strCol = _strRow.Split(',');

            // Single-value replies make sense only for the tag of the request that is still
            // pending.
            if (_strCol.Length < 2)
            {
                if (_reqMsg.Length == 0)
                {
                    return 9;
                }
                else
                {
                    if (_reqMsg.Equals("ILC"))
                    {
                        return 0;
                    }

                    // With the settings window active, network replies must have four
                    // dot-separated parts and are passed on; "LIQ" is passed on as is, and other
                    // tags return -1.
                    if (Appenv.main.CTRL_SETTING)
                    {
                        switch (_reqMsg)
                        {
                            case "IP":
                                {
                                    _strCol = _strRow.Split('.');
                                    if (_strCol.Length == 4)
                                    {
                                        Dispatcher.Invoke(() =>
                                        {
                                            if (Appenv.main.frmControlSetting != null)
                                            {
                                                Appenv.main.frmControlSetting.MulticastMessage(_reqMsg, _strRow);
                                            }
                                        });
                                    }
                                    else
                                    {
                                        return -1;
                                    }
                                }
                                return 0;

                            case "GW":
                                {
                                    _strCol = _strRow.Split('.');
                                    if (_strCol.Length == 4)
                                    {
                                        Dispatcher.Invoke(() =>
                                        {
                                            if (Appenv.main.frmControlSetting != null)
                                            {
                                                Appenv.main.frmControlSetting.MulticastMessage(_reqMsg, _strRow);
                                            }
                                        });
                                    }
                                    else
                                    {
                                        return -1;
                                    }
                                }
                                return 0;

                            case "DNS":
                                {
                                    _strCol = _strRow.Split('.');
                                    if (_strCol.Length == 4)
                                    {
                                        Dispatcher.Invoke(() =>
                                        {
                                            if (Appenv.main.frmControlSetting != null)
                                            {
                                                Appenv.main.frmControlSetting.MulticastMessage(_reqMsg, _strRow);
                                            }
                                        });
                                    }
                                    else
                                    {
                                        return -1;
                                    }
                                }
                                return 0;

                            case "SUB":
                                {
                                    _strCol = _strRow.Split('.');
                                    if (_strCol.Length == 4)
                                    {
                                        Dispatcher.Invoke(() =>
                                        {
                                            if (Appenv.main.frmControlSetting != null)
                                            {
                                                Appenv.main.frmControlSetting.MulticastMessage(_reqMsg, _strRow);
                                            }
                                        });
                                    }
                                    else
                                    {
                                        return -1;
                                    }
                                }
                                return 0;

                            case "LIQ":
                                {
                                    Dispatcher.Invoke(() =>
                                    {
                                        if (Appenv.main.frmControlSetting != null)
                                        {
                                            Appenv.main.frmControlSetting.MulticastMessage(_reqMsg, _strRow);
                                        }
                                    });
                                }
                                return 0;
                        }

                        return -1;
                    }
                    else
                    {
                        switch (_reqMsg)
                        {
                            case "ESR":
                                {
                                    // Stores the reply as an integer; text that does not parse
                                    // gives 0.
                                    int.TryParse(_strCol[0], out _esr);
                                    return 0;
                                }

                            // Accepted only during REQ_PARAM: lens use 0 goes straight to INIT,
                            // while any other value goes to PARAM2 to ask for the lens type.
                            case "LLU":
                                if (_mode.Equals("REQ_PARAM"))
                                {
                                    _tmp = 0;
                                    int.TryParse(_strCol[0], out _tmp);

                                    if (InspecCommon._liquid_lens_use != _tmp)
                                    {
                                        InspecCommon._liquid_lens_use = _tmp;
                                    }

                                    _mode = _tmp == 0 ? "INIT" : "PARAM2";

                                    return 0;
                                }

                                return -1;

                            // Accepted during REQ_PARAM2: a changed type reports progress code
                            // 501, then INIT follows. Outside that state it returns -1 only when a
                            // liquid lens is in use.
                            case "LLT":
                                {
                                    if (_mode.Equals("REQ_PARAM2"))
                                    {
                                        _tmp = 0;
                                        int.TryParse(_strCol[0], out _tmp);

                                        if (InspecCommon._liquid_lens_type != _tmp)
                                        {
                                            InspecCommon._liquid_lens_type = _tmp;

                                            Appenv.main.bgw.ReportProgress(501);
                                        }

                                        _mode = "INIT";

                                        return 0;
                                    }

                                    if (InspecCommon._liquid_lens_use == 1)
                                    {
                                        return -1;
                                    }
                                }

                                return 0;

                        }

                        return -1;
                    }
                }
            }
            else
            {
                switch (_strCol[0])
                {
                    // During REQ_CONN the identity must have six fields with "MCTRL" third. A
                    // fifth field of seven characters with the expected prefix sets serial and
                    // model; model 300 enables super-wide and 310 one-shot, and others set
                    // neither.
                    case "I":
                        {
                            if (_mode.Equals("REQ_CONN"))
                            {
                                if (_strCol.Length == 6)
                                {
                                    if (_strCol[2].Equals("MCTRL"))
                                    {
                                        if (_strCol[4].Length == 7 && _strCol[4].Substring(0, 3).Equals("AIM"))
                                        {
                                            Appenv.SerialNo = _strCol[4].Trim();
                                            Appenv.Model = _strCol[4].Substring(4).Trim();

                                            InspecCommon._inspection_super_wide = false;
                                            InspecCommon._inspection_sw_one_shot = false;

                                            switch (Appenv.Model)
                                            {
                                                case "200": break;
                                                case "210": break;
                                                case "220": break;

                                                case "300":
                                                    InspecCommon._inspection_super_wide = true;
                                                    break;

                                                case "310":
                                                    {
                                                        InspecCommon._inspection_sw_one_shot = true;
                                                    }
                                                    break;
                                            }
                                        }

                                        if (Appenv.main.SMODE.Length == 0)
                                        {
                                            Appenv.main.SMODE = "INITML";
                                        }

                                        // Dots are removed from the sixth field, so "10.56" gives
                                        // 1056, which is above 1052 and leads to PARAM; lower
                                        // versions go straight to INIT.
                                        int.TryParse(_strCol[5].Replace(".", string.Empty), out StageCommon._controller_ver);

                                        Appenv.main.LENS_STATE = true;  // serial port type
                                        _mode = StageCommon._controller_ver > 1052 ? "PARAM" : "INIT";

                                        return 0;
                                    }
                                }

                                return -1;
                            }
                            else
                            {
                                // Outside the handshake, the settings window receives serial and
                                // firmware from a six-field identity.
                                if (Appenv.main.CTRL_SETTING)
                                {
                                    if (_strCol.Length == 6)
                                    {
                                        Dispatcher.Invoke(() =>
                                        {
                                            if (Appenv.main.frmControlSetting != null)
                                            {
                                                Appenv.main.frmControlSetting.MulticastMessage("SN", _strCol[4]);
                                                Appenv.main.frmControlSetting.MulticastMessage("FW", _strCol[5]);
                                            }
                                        });

                                        return 0;
                                    }

                                    return -1;
                                }
                            }
                        }

                        return -1;

                    // Column i describes slot i-1: BLK marks an empty slot, ERR an errored but
                    // present slot, and anything else gives its first letter as the axis label.
                    // While settings are active the row is forwarded instead; either way 0 is
                    // returned.
                    case "L":
                        {
                            Dispatcher.Invoke(() =>
                            {
                                if (!Appenv.main.CTRL_SETTING)
                                {
                                    Appenv.main.sta_a0.STATE = 0;
                                    for (int i = 1; i < _strCol.Length; i++)
                                    {
                                        TestSlot tSlot = (TestSlot)Appenv.main.spnl_state.FindName(string.Format("sta_a{0}", i));
                                        
                                        if (!_strCol[i].Equals("BLK") && !_strCol[i].Equals("ERR"))
                                        {
                                            tSlot.LABEL = _strCol[i];
                                            tSlot.STATE = 0; 

                                            _slot_info[i - 1].label = _strCol[i][0];
                                            _slot_info[i - 1].exist = true;
                                        }
                                        else if(_strCol[i].Equals("BLK"))
                                        {
                                            tSlot.LABEL = "BK";
                                            tSlot.STATE = -1;

                                            _slot_info[i - 1].label = 'X';
                                            _slot_info[i - 1].exist = false;
                                        }
                                        else
                                        {
                                            tSlot.LABEL = "ER";
                                            tSlot.STATE = 2;

                                            _slot_info[i - 1].exist = true;
                                        }
                                    }
                                    return;
                                }
                                
                                if (Appenv.main.frmControlSetting != null)
                                {
                                    Appenv.main.frmControlSetting.MulticastMessage(_strCol);
                                }
                            });
                        }
                        return 0;

                    // Four fields carry one status item: an ENC value other than OK sets master
                    // state 3, and LLE sets the lens state. A row with one column per slot marks
                    // ERR on existing slots.
                    case "S":
                        {
                            if (_strCol.Length == 4)
                            {
                                switch (_strCol[2])
                                {
                                    case "ENC":
                                        {
                                            if (!_strCol[3].Equals("OK"))
                                            {
                                                Dispatcher.Invoke(() =>
                                                {
                                                    Appenv.main.sta_a0.STATE = 3;
                                                });
                                            }
                                        }
                                        break;

                                    case "LLE":
                                        {
                                            Dispatcher.Invoke(() =>
                                            {
                                                Appenv.main.LENS_STATE = _strCol[3].Equals("OK") ? true : false;
                                            });
                                        }
                                        break;
                                }

                                return 0;
                            }
                            else if (_strCol.Length == StageCommon._maximum_slot + 1)
                            {
                                Dispatcher.Invoke(() =>
                                {
                                    for (int i = 1; i < StageCommon._maximum_slot + 1; i++)
                                    {
                                        if (_strCol[i].Equals("ERR") && _slot_info[i - 1].exist)
                                        {
                                            TestSlot tSlot = (TestSlot)Appenv.main.spnl_state.FindName(string.Format("sta_a{0}", i));
                                            tSlot.STATE = 2;
                                        }
                                    }
                                });

                                return 0;
                            }
                        }
                        return -1;

                    // Controller-side requests start homing ("OM") or full inspection ("FI") only
                    // when no mode is active; returning 3 keeps any pending wait in place.
                    case "F":
                        {
                            if (_strCol.Length == 2)
                            {
                                switch (_strCol[1])
                                {
                                    case "OM":
                                        if (Appenv.main.SMODE.Length == 0)
                                        {
                                            Appenv.main.StartHomePosition();
                                        }
                                        break;

                                    case "FI":
                                        if (Appenv.main.SMODE.Length == 0)
                                        {
                                            Appenv.main.StartFullInspection();
                                        }
                                        break;
                                }
                            }
                        }
                        return 3;

                    // One column per slot: "1" marks the slot used (state 0), and anything else
                    // unused (state 4).
                    case "E":
                        {
                            if (_strCol.Length == StageCommon._maximum_slot + 1)   // master + slot
                            {
                                Dispatcher.Invoke(() =>
                                {
                                    for (int i = 1; i < StageCommon._maximum_slot + 1; i++)
                                    {
                                        TestSlot tSlot = (TestSlot)Appenv.main.spnl_state.FindName(string.Format("sta_a{0}", i));
                                        tSlot.STATE = _strCol[i].Equals("1") ? 0 : 4;
                                        _slot_info[i - 1].use = _strCol[i].Equals("1") ? true : false;
                                    }
                                });

                                return 0;
                            }
                        }
                        return -1;

                    // Only the master entry ("0") is applied through SetMasterState; a numeric
                    // code that does not parse returns -1.
                    case "e":
                        {
                            if (_strCol.Length == 3)
                            {
                                if (_strCol[1].Equals("0"))
                                {
                                    if (int.TryParse(_strCol[2], out _tmp))
                                    {
                                        Dispatcher.Invoke(() =>
                                        {
                                            SetMasterState(_tmp);
                                        });
                                    }
                                    else
                                    {
                                        return -1;
                                    }
                                }
                            }
                            else
                            {
                                return -1;
                            }
                        }
                        return 0;

                    case "Q":
                        {
                            // An OK while homing waits in phase 3 ends homing: tracked X/Y/Z take
                            // the home values and the angle becomes 0, offsets clear, the sequence
                            // goes to WAITING and the controller is told if it started the run.
                            if (_mode.Equals("HOME") && _strCol[1].Trim().Equals("OK") && _run_phase == 3)
                            {
                                _run_phase = 7;

                                _corr_position_x = 0.0f;
                                _corr_position_y = 0.0f;
                                _corr_position_z = 0.0f;

                                NOW_POSITION_X = StageCommon._home_x;
                                NOW_POSITION_Y = StageCommon._home_y;
                                NOW_POSITION_Z = StageCommon._home_z;

                                NOW_POSITION_R = 0.0f;

                                SetMoving();

                                Appenv.main.bgw.ReportProgress(30);

                                _isHoming = false;

                                HOMING_COMPLETE = true;
                                _homing_rotator = true;
                                _mode = "WAITING";

                                if (Appenv.main.SMODE.Length == 0)
                                    ABORT_VIS = false;

                                _run_phase = -1;

                                SendProcessComplete(0);
                            }

                            // Any completion other than OK returns -1, which still releases the
                            // pending wait.
                            if (!_strCol[1].Equals("OK"))
                            {
                                return -1;
                            }
                        }

                        return 0;

                    case "A":
                        {
                            // The first abort report sets cancel, clears mode and queue and
                            // releases the wait; every report then sets ABORT so the sender loop
                            // runs its cleanup.
                            if (_strCol.Length == 3)
                            {
                                switch (_strCol[2])
                                {
                                    case "ABT":
                                        if (!Appenv.main.ISCANCEL)
                                        {
                                            Appenv.main.ISCANCEL = true;
                                            InitProcess();

                                            _reqWait = false;
                                            _retryCount = 0;
                                        }

                                        _mode = "ABORT";
                                        break;
                                }

                                return 0;
                            }
                        }

                        return -1;

                    case "H":
                        return 0;

                    case "J":
                        {
                            // During REQ_INIT each used slot's column sets the home of its axis.
                            // Counts below 30,000,000 are divided by 100,000, so 12,000,000 gives
                            // 120.0; larger ones are first reduced by 60,000,000, so 59,900,000
                            // gives -1.0. A wrong column count restores and sends the reference
                            // home; READY follows.
                            if (_mode.Equals("REQ_INIT"))
                            {
                                if (_strCol.Length == StageCommon._maximum_slot + 1)
                                {
                                    for (int i = 1; i < _slot_info.Length + 1; i++)
                                    {
                                        if (_slot_info[i - 1].use)
                                        {
                                            switch (_slot_info[i - 1].label)
                                            {
                                                case 'X':
                                                    {
                                                        if (double.TryParse(_strCol[i], out StageCommon._home_x))
                                                        {
                                                            if (StageCommon._home_x < 30000000)
                                                            {
                                                                StageCommon._home_x /= 100000.0f;
                                                            }
                                                            else
                                                            {
                                                                StageCommon._home_x = (StageCommon._home_x - 6e+7) / 100000.0f;
                                                            }
                                                        }
                                                    }
                                                    break;
                                                case 'Y':
                                                    {
                                                        if (double.TryParse(_strCol[i], out StageCommon._home_y))
                                                        {
                                                            if (StageCommon._home_y < 30000000)
                                                            {
                                                                StageCommon._home_y /= 100000.0f;
                                                            }
                                                            else
                                                            {
                                                                StageCommon._home_y = (StageCommon._home_y - 6e+7) / 100000.0f;
                                                            }
                                                        }
                                                    }
                                                    break;
                                                case 'Z':
                                                    {
                                                        if (double.TryParse(_strCol[i], out StageCommon._home_z))
                                                        {
                                                            if (StageCommon._home_z < 30000000)
                                                            {
                                                                StageCommon._home_z /= 100000.0f;
                                                            }
                                                            else
                                                            {
                                                                StageCommon._home_z = (StageCommon._home_z - 6e+7) / 100000.0f;
                                                            }
                                                        }
                                                    }
                                                    break;
                                                case 'R':
                                                    {
                                                        if (double.TryParse(_strCol[i], out StageCommon._home_r))
                                                        {
                                                            if (StageCommon._home_r < 30000000)
                                                            {
                                                                StageCommon._home_r /= 100000.0f;
                                                            }
                                                            else
                                                            {
                                                                StageCommon._home_r = (StageCommon._home_r - 6e+7) / 100000.0f;
                                                            }
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    StageCommon._home_x = StageCommon._reference_home_x;
                                    StageCommon._home_y = StageCommon._reference_home_y;
                                    StageCommon._home_z = StageCommon._reference_home_z;

                                    SendCommand(string.Format("syst:dev:hom {0:F2},{1:F2},0.0\n", StageCommon._home_x, StageCommon._home_y), "Update Home Position", string.Empty, false);
                                }

                                _mode = "READY";
                            }
                        }

                        return 0;
                    // When all four position columns are shorter than four characters, the tracked
                    // X/Y/Z are pushed to the controller. Otherwise they are decoded like the home
                    // values into the backing fields, without shifting previous values or calling
                    // SetMoving.
                    case "k":
                        {
                            if (_strCol.Length == StageCommon._maximum_slot + 1)
                            {
                                if (_strCol[1].Length < 4 && _strCol[2].Length < 4 && _strCol[3].Length < 4 && _strCol[4].Length < 4)
                                {
                                    SendCommand(string.Format("mot:dri:pos X,{0:F5}\n", NOW_POSITION_X), "Set Position X", string.Empty, false);
                                    SendCommand(string.Format("mot:dri:pos Y,{0:F5}\n", NOW_POSITION_Y), "Set Position Y", string.Empty, false);
                                    SendCommand(string.Format("mot:dri:pos Z,{0:F5}\n", NOW_POSITION_Z), "Set Position Z", string.Empty, false);
                                }
                                else
                                {
                                    _tmp = 0;
                                    if (int.TryParse(_strCol[1], out _tmp))
                                    {
                                        if (_tmp < 30000000)
                                        {
                                            _now_position_x = _tmp / 100000.0;
                                        }
                                        else
                                        {
                                            _now_position_x = (_tmp - 6e+7) / 100000.0;
                                        }
                                    }

                                    _tmp = 0;
                                    if (int.TryParse(_strCol[2], out _tmp))
                                    {
                                        if (_tmp < 30000000)
                                        {
                                            _now_position_y = _tmp / 100000.0;
                                        }
                                        else
                                        {
                                            _now_position_y = (_tmp - 6e+7) / 100000.0;
                                        }
                                    }

                                    _tmp = 0;
                                    if (int.TryParse(_strCol[3], out _tmp))
                                    {
                                        if (_tmp < 30000000)
                                        {
                                            _now_position_z = _tmp / 100000.0;
                                        }
                                        else
                                        {
                                            _now_position_z = (_tmp - 6e+7) / 100000.0;
                                        }
                                    }
                                }
                            }
                        }
                        return 0;

                    // Parameter tables: while settings are active each row is forwarded, and the
                    // last row for the controller version ends editing mode ("r" above 1030, "x"
                    // above 1019, "d" above 1009, else "n"). Otherwise, during REQ_INIT, "l" sets
                    // limit flags and "d" rebound distances for used slots.
                    case "C":
                    case "T":
                    case "V":
                    case "a":
                    case "b":
                    case "d":
                    case "l":
                    case "n":
                    case "r":
                    case "t":
                    case "u":
                    case "x":
                        {
                            if (_strCol.Length == StageCommon._maximum_slot + 1)
                            {
                                if (Appenv.main.CTRL_SETTING)
                                {
                                    Dispatcher.Invoke(() =>
                                    {
                                        if (Appenv.main.frmControlSetting != null)
                                        {
                                            Appenv.main.frmControlSetting.MulticastMessage(_strCol);

                                            bool _chk_end = false;

                                            if (StageCommon._controller_ver > 1030)
                                            {
                                                if (_strCol[0].Equals("r"))
                                                {
                                                    _chk_end = true;
                                                }
                                            }
                                            else if (StageCommon._controller_ver > 1019)
                                            {
                                                if (_strCol[0].Equals("x"))
                                                {
                                                    _chk_end = true;
                                                }
                                            }
                                            else if (StageCommon._controller_ver > 1009)
                                            {
                                                if (_strCol[0].Equals("d"))
                                                {
                                                    _chk_end = true;
                                                }
                                            }
                                            else
                                            {
                                                if (_strCol[0].Equals("n"))
                                                {
                                                    _chk_end = true;
                                                }
                                            }

                                            if (_chk_end)
                                            {
                                                Appenv.main.frmControlSetting.CTRL_SETTING = false;
                                                Appenv.main.frmControlSetting.ready4Modifying(true);
                                            }
                                        }
                                    });
                                }
                                else
                                {
                                    if (_mode.Equals("REQ_INIT"))
                                    {
                                        for (int i = 1; i < _slot_info.Length + 1; i++)
                                        {
                                            if (_slot_info[i - 1].use)
                                            {
                                                switch (_strCol[0])
                                                {
                                                    case "l":
                                                        {
                                                            _slot_info[i - 1].limit = _strCol[i].Equals("1") ? true : false;
                                                        }
                                                        break;

                                                    case "d":
                                                        {
                                                            int.TryParse(_strCol[i], out _slot_info[i - 1].dist);
                                                        }
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                }

                                return 0;
                            }
                        }

                        return -1;

                    case "M":
                        {
                            if (_strCol.Length == StageCommon._maximum_slot + 1)
                            {
                                if (Appenv.main.CTRL_SETTING)
                                {
                                    Dispatcher.Invoke(() =>
                                    {
                                        if (Appenv.main.frmControlSetting != null)
                                        {
                                            Appenv.main.frmControlSetting.MulticastMessage(_strCol);

                                            if (_strCol[0].Equals("n"))
                                            {
                                                Appenv.main.frmControlSetting.CTRL_SETTING = false;
                                                Appenv.main.frmControlSetting.ready4Modifying(true);
                                            }
                                        }
                                    });
                                }
                                else
                                {
                                    // Outside settings mode each slot's text is copied from
                                    // columns 1 to 4.
                                    for (int i = 0; i < StageCommon._maximum_slot && i < _slot_info.Length; i++)
                                    {
                                        _slot_info[i].ms = _strCol[i + 1];
                                    }
                                }

                                return 0;
                            }

                            return -1;
                        }

                    // Any other four-field reply is passed, with the pending tag, to the
                    // interferometer window if it is open.
                    default:
                        if(_strCol.Length == 4)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                if(Appenv.main.frmInterferometer != null)
                                {
                                    Appenv.main.frmInterferometer.SetFringePhase(_reqMsg, _strCol);
                                }
                            });
                        }

                        return 0;
                }
            }
        }

        /// <summary>
        /// Each pass does one of three things: counting retry ticks while a reply is pending,
        /// running one step of the `_mode` sequence when the queue is empty, or sending one queued
        /// command. Because a waiting command sets `_reqWait` on send, sequence steps run only
        /// after earlier waited replies arrived.
        /// </summary>
        private void stageProcess()
        {
            SendMsg _sMsg = null;

            while (_stage_run)
            {
                if (!_reqWait)
                {
                    if (mQueue.Count == 0)
                    {
                        switch (_mode)
                        {
                            // Allows 3 seconds after connecting, then queues a prepare command and
                            // an identity request tagged "IDN" that waits; the identity reply
                            // moves REQ_CONN on.
                            case "CONN":
                                {
                                    Thread.Sleep(3000);

                                    SendCommand("P\n", "Ready to initializing.", string.Empty, false);
                                    SendCommand("I\n", "Check identify character.", "IDN", true);

                                    _mode = "REQ_CONN";
                                }
                                break;

                            // Asks whether a liquid lens is used; the "LLU" reply picks INIT or
                            // PARAM2.
                            case "PARAM":
                                {
                                    SendCommand("\nsyst:liq:enab?\n", "Request Liquid Lens Using.", "LLU", true);

                                    _mode = "REQ_PARAM";
                                }
                                break;

                            // Asks for the liquid lens type; the "LLT" reply moves to INIT.
                            case "PARAM2":
                                {
                                    SendCommand("\nsyst:liq:type?\n", "Request Liquid Lens Type.", "LLT", true);

                                    _mode = "REQ_PARAM2";
                                }
                                break;

                            // Queues slot labels, motor enable and its check, LED brightness and
                            // default focus, then pauses 500 ms. On controllers above 1010 limits,
                            // rebound distances, home and position are read and absolute
                            // coordinates set; REQ_INIT then waits for the "J" reply to reach
                            // READY.
                            case "INIT":
                                {
                                    if (InspecCommon._liquid_lens_use == 1)
                                    {
                                        SendCommand("F\n", "Liquid Lens init.", string.Empty, false);
                                    }

                                    SendCommand("syst:slo:lab?\n", "Check Motor Axis.", string.Empty, true);

                                    SendCommand("E1\n", "Motor Enable.", string.Empty, false);

                                    SendCommand("mot:dri:enab?\n", "Check Motor Axis Enable.", string.Empty, true);

                                    if (InspecCommon._liquid_lens_type == 0)
                                    {
                                        SendCommand(string.Format("L{0}\n", InspecCommon.calcBrightness(Appenv.main.BRIGHTNESS)), "LED Brightness init.", string.Empty, false);
                                    }
                                    else
                                    {
                                        SendCommand(string.Format("syst:led:dac 1,{0}\n", InspecCommon.calcBrightnessPer(Appenv.main.BRIGHTNESS)), "LED Brightness init.", string.Empty, false);
                                    }

                                    FOCUS = InspecCommon._default_focus;
                                    Thread.Sleep(500);

                                    if (Appenv.main.INTERFEROMETER)
                                    {
                                        SetBeamShutter(false);
                                    }

                                    if (StageCommon._controller_ver > 1010)
                                    {
                                        SendCommand("syst:lim:enab?\n", "Read Limit Enable", string.Empty, true);

                                        SendCommand("syst:lim:dist?\n", "Read Limit Rebound Distance", string.Empty, true);

                                        SendCommand("syst:dev:hom?\n", "Read Home Position", string.Empty, true);

                                        SendCommand("mot:dri:pos?\n", "Read Position", string.Empty, true);

                                        SendCommand("syst:slo:absc A,1\n", "Set Absolute Coordinates", string.Empty, false);

                                        if (StageCommon._controller_ver > 1057)
                                        {
                                            SendCommand("syst:dev:hmtf 1\n", "Set Holder Mount Force (Enable)", string.Empty, false);
                                        }

                                        _mode = "REQ_INIT";
                                    }
                                    else
                                    {
                                        _mode = "READY";
                                    }
                                }

                                break;

                            // Clears jog offsets and cancel, then reports 29 for automatic or 30
                            // for manual startup.
                            case "READY":
                                {
                                    _corr_position_x = 0.0f;
                                    _corr_position_y = 0.0f;
                                    _corr_position_z = 0.0f;

                                    Appenv.main.ISCANCEL = false;
                                    _mode = "WAITING";
                                    _isHoming = false;

                                    if (!_manual)
                                    {
                                        Appenv.main.bgw.ReportProgress(29);
                                    }
                                    else
                                    {
                                        Appenv.main.bgw.ReportProgress(30);
                                    }
                                }
                                break;

                            // Phase 0 raises Z: without a limit flag on the first 'Z' slot it
                            // moves to 0 by subtracting the tracked Z, otherwise it moves +100.
                            // Phase 2 moves X/Y by -200 each. Both wait, and phase 3 ends on the
                            // "Q" reply.
                            case "HOME":
                                {
                                    switch (_run_phase)
                                    {
                                        case 0:
                                            {
                                                HOMING_COMPLETE = false;

                                                bool _isOpen = false;

                                                for(int i = 0; i < _slot_info.Length; i++)
                                                {
                                                    if(_slot_info[i].label == 'Z')
                                                    {
                                                        _isOpen = _slot_info[i].limit;
                                                        break;
                                                    }
                                                }

                                                if (!_isOpen)
                                                {
                                                    SendMoveCommand_LR(2, -NOW_POSITION_Z, true);
                                                }
                                                else
                                                {
                                                    SendMoveCommand_LR(2, 100, true);
                                                }

                                                _run_phase = 2;
                                            }
                                            break;

                                        case 2:
                                            {
                                                SendMoveCommand_XY(-200.0f, -200.0f, true);
                                                _run_phase = 3;
                                            }
                                            break;

                                        case 6:
                                            {
                                                _run_phase = 7;
                                            }
                                            break;
                                    }
                                }
                                break;

                            // Waits up to 50 × 100 ms, 5 seconds, for the main window's mode to
                            // clear, resets cancel, homing and wait flags, asks for the position
                            // without waiting, reports 20 and returns to WAITING.
                            case "ABORT":
                                {
                                    int _atou_cnt = 0;

                                    while (_atou_cnt < 50)
                                    {
                                        Thread.Sleep(100);

                                        _atou_cnt++;

                                        if (Appenv.main.SMODE.Length == 0)
                                        {
                                            break;
                                        }
                                    }

                                    Appenv.main.ISCANCEL = false;
                                    _isHoming = false;
                                    _reqWait = false;

                                    Appenv.main.START_AF = false;

                                    Appenv.main.jigView.ABORT_VIS = false;
                                    ABORT_VIS = false;

                                    SendCommand("mot:dri:pos?\n", "Read Position", string.Empty, false);

                                    Appenv.main.bgw.ReportProgress(20);

                                    _mode = "WAITING";
                                }
                                break;

                            // Holds the sender loop, polling every 300 ms, until no reply is
                            // pending; the mode itself is unchanged.
                            case "HSUB":
                                {
                                    bool _isHST = true;

                                    while (_isHST)
                                    {
                                        Thread.Sleep(300);

                                        if (!REQ_WAIT)
                                            break;
                                    }
                                }
                                break;
                        }

                        Thread.Sleep(10);
                    }
                    else
                    {
                        Thread.Sleep(10);

                        if (mQueue.Count > 0)
                        {
                            // The tag is stored before sending so the reply is read in the right
                            // context; a "WAIT" tag delays sending by 1 second, and the wait flag
                            // is set only after the send.
                            if (mQueue.TryDequeue(out _sMsg))
                            {
                                _reqMsg = _sMsg.request;

                                if (_reqMsg.Equals("WAIT"))
                                {
                                    Thread.Sleep(1000);
                                }

                                spControl.SendCommand(_sMsg.command);
                                _reqWait = _sMsg.wait;

                                _retryCount = 0;
                            }
                        }
                    }
                }
                else
                {
                    // After 30 ticks, about 300 ms, a non-identity request is resent only while
                    // the settings window is active; otherwise the wait continues until a reply or
                    // abort clears it. An unanswered identity request drops the handshake,
                    // releases the wait and reports 22.
                    Thread.Sleep(10);

                    _retryCount++;

                    if (_retryCount > 30)
                    {
                        _retryCount = 0;

                        if (!_reqMsg.Equals("IDN"))
                        {
                            if (Appenv.main.CTRL_SETTING)
                            {
                                spControl.SendCommand(_sMsg.command);
                            }
                        }
                        else
                        {
                            InitProcess();

                            REQ_WAIT = false;
                            Appenv.main.bgw.ReportProgress(22);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
