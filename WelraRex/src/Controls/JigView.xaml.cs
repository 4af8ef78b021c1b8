using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using SolvoDor;
using SolvoDor.Data;

namespace WelraRex.Controls
{
    /// <summary>
    /// JigView.xaml에 대한 상호 작용 논리
    /// The holder (jig) drawing: every port at its position on the holder, coloured by its inspection state.
    /// Port states: -1 not used, 0 failed, 1 passed, 2 ready, 4 inspecting (any other value: other result).
    /// Each port keeps one state per side (0 = 2D, 1 = 3D), a TT state (the port's MT ferrule as a whole) and,
    /// for MT holders (JigTypeID.FA_8 / SM_8), one state per fibre; the view shows the side INSPECTION_VIEW.
    /// MT holders' ports are TestMTCore cells, their fibres the dots of the cell's tooltip (TestMPO12).
    /// </summary>
    public partial class JigView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Side of the square drawing area. BORDER is kept free on each side, which leaves 344 for
        /// the ports.
        /// </summary>
        private const double CANVAS = 400.0;
        private const double BORDER = 28.0;
        private const double STAGE_ORIGIN = 174.0;  // StageControl moves to (174 - holder position)
        private const double MT_PITCH = 0.25;       // fibre pitch of an MT ferrule (mm)

        private JigItem _jig = null;
        private bool _mt = false;
        private int _fibers = 0;
        private readonly List<Point> _ppos = new List<Point>();          // holder position of each port (mm)
        private readonly List<FrameworkElement> _pshape = new List<FrameworkElement>();  // Ellipse, or TestMTCore for MT
        /// <summary>
        /// These are sized 0 until a holder is displayed, so every port call before that fails
        /// ValidPort and is ignored.
        /// </summary>
        private int[,] _state = new int[0, 2];
        private bool[,] _critical = new bool[0, 2];
        private int[] _state_tt = new int[0];
        private int[,,] _fstate = new int[0, 0, 2];
        private bool[,,] _fscratch = new bool[0, 0, 2];

        private double _scale = 1.0, _minx = 0.0, _miny = 0.0, _ox = 0.0, _oy = 0.0;
        private readonly Ellipse _indicator = new Ellipse { Width = 14, Height = 14, Stroke = Brushes.DeepSkyBlue, StrokeThickness = 2, IsHitTestVisible = false };

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string? propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public JigView()
        {
            InitializeComponent();
            lbl_product.Text = _product;
        }

        #region properties
        private bool _inspection = false;
        public bool INSPECTION
        {
            get { return _inspection; }
            set
            {
                _inspection = value;
                // Starting an inspection clears the completed flag, so COMPLETE from the previous
                // run is not shown once INSPECTION goes false.
                if (value)
                    _insp_complete = false;
                OnPropertyChanged("INSPECTION");
                // UpdateStateLabel touches controls, so it is queued on the control's dispatcher;
                // the label changes after the setter returns.
                Dispatcher.BeginInvoke(new Action(UpdateStateLabel));
            }
        }

        private bool _insp_complete = false;
        public bool INSP_COMPLETE
        {
            get { return _insp_complete; }
            set
            {
                _insp_complete = value;
                OnPropertyChanged("INSP_COMPLETE");
                Dispatcher.BeginInvoke(new Action(UpdateStateLabel));
            }
        }

        private bool _abort_vis = false;
        public bool ABORT_VIS
        {
            get { return _abort_vis; }
            set
            {
                _abort_vis = value;
                OnPropertyChanged("ABORT_VIS");
                Dispatcher.BeginInvoke(new Action(UpdateStateLabel));
            }
        }

        // the side whose results are shown: 0 = 2D, 1 = 3D
        private int _inspection_view = 0;
        /// <summary>
        /// Read-only here: it changes only through SwitchingResultState or
        /// SwitchingResultStateOnly, and both repaint.
        /// </summary>
        public int INSPECTION_VIEW
        {
            get { return _inspection_view; }
        }

        private string _product = "NOT SELECTED";
        public string PRODUCT
        {
            get { return _product; }
            set
            {
                _product = value;
                lbl_product.Text = value;
                OnPropertyChanged("PRODUCT");
            }
        }
        #endregion

        #region display
        public void DisplayJig(JigItem jig)
        {
            DisplayJig(jig, false, true);
        }

        /// <summary>
        /// Draws the holder. _edit: the holder is being edited (a holder of a circular or irregular type whose port list is
        /// empty gets its ports made from its geometry). _stage: the stage position indicator is shown.
        /// </summary>
        public void DisplayJig(JigItem jig, bool _edit, bool _stage)
        {
            _jig = jig;
            cvs_jig.Children.Clear();
            _ppos.Clear();
            _pshape.Clear();

            // A null holder leaves an empty drawing and zero-sized states, so every later port
            // call is ignored.
            if (jig == null)
            {
                lbl_name.Text = string.Empty;
                ResizeStates(0);
                return;
            }

            // Linear holders (types 1 and 2, as in PortPosition) never get generated ports.
            // MakePorts writes into jig itself: portList, port_cnt and the list counts.
            if (_edit && jig.jigtype_id > 2 && jig.portList.Count == 0)
            {
                MakePorts(jig);
            }

            lbl_name.Text = jig.name;
            _mt = jig.jigtype_id == JigItem.JigTypeID.FA_8 || jig.jigtype_id == JigItem.JigTypeID.SM_8;
            // _fibers must be set before ResizeStates, which sizes the fibre states by it. It is
            // at least 1 for MT, so a zero dbl_spc still gives one entry per cell.
            _fibers = _mt ? Math.Max((int)jig.dbl_spc, 1) : 0;

            // MT: one cell per ferrule (port_cnt), at the middle of its fibres, the entries k * fibres to k * fibres + fibres - 1
            for (int i = 0; i < (_mt ? jig.port_cnt : jig.portList.Count); i++)
            {
                // For MT, portList needs port_cnt * _fibers entries. Example: with 12 fibres, cell
                // 2 sits midway between entries 24 and 35. For other holders, a and b are the same
                // port.
                Point a = PortPosition(jig, _mt ? i * _fibers : i), b = PortPosition(jig, _mt ? i * _fibers + _fibers - 1 : i);
                _ppos.Add(new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2));
            }
            // Redisplaying resets every state to ready (2), so states set before this are lost.
            ResizeStates(_ppos.Count);
            DrawPorts();

            // The indicator being in the canvas marks a view that follows the stage;
            // IndicatorAnimation, MakePortCorrection and the cell click all test this. It stays
            // hidden until the first move.
            _indicator.Visibility = Visibility.Hidden;
            if (_stage)
            {
                cvs_jig.Children.Add(_indicator);
            }
        }

        // position of a port on the holder (mm): linear holders by column, row and X reference, the others as stored
        private static Point PortPosition(JigItem jig, int i)
        {
            JigPortItem p = jig.portList[i];
            double x = ParseD(p.pos_x), y = ParseD(p.pos_y);
            // Linear holders store column and row indices, scaled by jig.pos as the pitch. ref_val
            // picks an X reference, and 10 added to it means "also shift by dbl_spc". Example:
            // type 1, pos.X 10, column 3, ref_val 11 gives X = 30 + pos_x2f + dbl_spc.
            if (jig.jigtype_id == 1 || jig.jigtype_id == 2)
            {
                int r = (int)ParseD(p.ref_val);
                double spc = 0.0;
                if (r >= 10)
                {
                    r -= 10;
                    spc = jig.dbl_spc;
                }
                double[] xref = jig.jigtype_id == 1
                    ? new double[] { jig.pos_x1f, jig.pos_x2f, jig.dbl_spc, jig.out_diam }
                    : new double[] { jig.pos_x1f, jig.pos_x2f, jig.out_diam, jig.out_aoff };
                // A reference outside 0..3 adds nothing.
                double off = (r >= 0 && r < xref.Length) ? xref[r] : 0.0;
                return new Point(jig.pos.X * x + off + spc, jig.pos.Y * y + jig.pos_y1f);
            }
            // Non-linear holders are stored without the stage margin, which is added here.
            return new Point(x + StageCommon._margin, y + StageCommon._margin);
        }

        private static double ParseD(string s)
        {
            double d;
            // Empty, null or unparsable text counts as 0. Parsing follows the current culture, as
            // does the F3/F4 formatting this class writes.
            return double.TryParse(s, out d) ? d : 0.0;
        }

        private void ResizeStates(int n)
        {
            _state = new int[n, 2];
            _critical = new bool[n, 2];
            _state_tt = new int[n];
            _fstate = new int[n, _fibers, 2];
            _fscratch = new bool[n, _fibers, 2];
            for (int i = 0; i < n; i++)
            {
                // Every port starts ready; -1 (not used) is set only through SetPortState.
                _state[i, 0] = _state[i, 1] = 2;
                _state_tt[i] = 2;
                for (int f = 0; f < _fibers; f++)
                    _fstate[i, f, 0] = _fstate[i, f, 1] = 2;
            }
        }

        private void DrawPorts()
        {
            if (_ppos.Count == 0)
                return;

            double minx = double.MaxValue, miny = double.MaxValue, maxx = double.MinValue, maxy = double.MinValue;
            foreach (Point p in _ppos)
            {
                minx = Math.Min(minx, p.X); maxx = Math.Max(maxx, p.X);
                miny = Math.Min(miny, p.Y); maxy = Math.Max(maxy, p.Y);
            }
            // The spread is held to at least 1 mm, so a single row or column does not divide by
            // zero.
            double w = Math.Max(maxx - minx, 1.0), h = Math.Max(maxy - miny, 1.0);
            // One scale for both axes keeps the holder's proportions. Example: ports spanning 100
            // x 50 mm give a scale of min(344/100, 344/50) = 3.44, with _ox 28 and _oy 114.
            _scale = Math.Min((CANVAS - 2 * BORDER) / w, (CANVAS - 2 * BORDER) / h);
            _minx = minx;
            _miny = miny;
            _ox = (CANVAS - w * _scale) / 2;
            _oy = (CANVAS - h * _scale) / 2;
            // An axis with less than 1 mm of spread is centred instead.
            if (maxx - minx < 1.0) _ox = CANVAS / 2;
            if (maxy - miny < 1.0) _oy = CANVAS / 2;

            // port size from the nearest distance between two ports
            double near = double.MaxValue;
            // Every pair is compared, so the cost grows with the square of the port count.
            for (int i = 0; i < _ppos.Count; i++)
                for (int j = i + 1; j < _ppos.Count; j++)
                    near = Math.Min(near, (_ppos[i] - _ppos[j]).Length * _scale);
            // The radius is 0.42 of the nearest spacing, so neighbours keep a gap, clamped to
            // 4..20; a single port gets 20. Example: a nearest spacing of 30 gives a radius of
            // 12.6.
            double rad = near == double.MaxValue ? 20.0 : Math.Max(4.0, Math.Min(20.0, near * 0.42));

            for (int i = 0; i < _ppos.Count; i++)
            {
                Point c = ToCanvas(_ppos[i]);
                if (_mt)
                {
                    TestMTCore cell = new TestMTCore(1)
                    {
                        Width = rad * 2.4,
                        Height = rad * 1.2,
                        INDEX = i,
                        PORT = string.Format("{0}", _jig.portList[i].port),
                        FontSize = Math.Max(6.0, Math.Min(12.0, rad * 0.8))
                    };
                    cell.ShowToolTip(true);
                    cell.OnStateChangeHandler += Cell_OnStateChangeHandler;
                    Canvas.SetLeft(cell, c.X - cell.Width / 2);
                    Canvas.SetTop(cell, c.Y - cell.Height / 2);
                    cvs_jig.Children.Add(cell);
                    _pshape.Add(cell);
                    // Each shape is painted as it is made, so a redraw shows the states kept in
                    // the arrays.
                    PaintPort(i);
                    continue;
                }

                Shape s = new Ellipse { Width = rad * 2, Height = rad * 2 };
                s.StrokeThickness = 1.5;
                s.ToolTip = string.Format("PORT {0}", _jig.portList[i].port);
                Canvas.SetLeft(s, c.X - s.Width / 2);
                Canvas.SetTop(s, c.Y - s.Height / 2);
                cvs_jig.Children.Add(s);
                _pshape.Add(s);

                TextBlock tb = new TextBlock
                {
                    Text = string.Format("{0}", _jig.portList[i].port),
                    FontSize = Math.Max(6.0, Math.Min(12.0, rad * 0.8)),
                    Foreground = Brushes.Black,
                    IsHitTestVisible = false
                };
                // The text is measured here because DesiredSize is needed for centring before
                // layout runs.
                tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Canvas.SetLeft(tb, c.X - tb.DesiredSize.Width / 2);
                Canvas.SetTop(tb, c.Y - tb.DesiredSize.Height / 2);
                cvs_jig.Children.Add(tb);

                PaintPort(i);
            }
        }

        private Point ToCanvas(Point p)
        {
            return new Point(_ox + (p.X - _minx) * _scale, _oy + (p.Y - _miny) * _scale);
        }

        private static Brush StateBrush(int state)
        {
            switch (state)
            {
                case -1: return new SolidColorBrush(Color.FromRgb(0x4A, 0x4A, 0x4A));
                case 0: return Brushes.Red;
                case 1: return Brushes.LimeGreen;
                case 2: return Brushes.WhiteSmoke;
                case 4: return Brushes.Gold;
                default: return Brushes.Orange;
            }
        }

        private void PaintPort(int i)
        {
            // Indices outside the drawn shapes are ignored.
            if (i < 0 || i >= _pshape.Count)
                return;

            int v = _inspection_view;
            // On the 2D view, an MT port shows its whole-ferrule state once that has left ready.
            // The 3D view always shows the port's own 3D state.
            Brush fill = _mt && _state_tt[i] != 2 && v == 0 ? StateBrush(_state_tt[i]) : StateBrush(_state[i, v]);
            TestMTCore cell = _pshape[i] as TestMTCore;
            if (cell != null)
            {
                // the cell holds the port's 2D, 3D and whole-ferrule states, and its fibres' (2D, 3D) in its tooltip
                cell.STATE = _state[i, 0];
                cell.STATE_2 = _state[i, 1];
                cell.STATE_3 = _state_tt[i];
                cell.TT_STATE = FiberStates(i, 0);
                cell.TT_STATE_2 = FiberStates(i, 1);
                cell.grd_port.Background = fill;
                cell.BorderBrush = _critical[i, v] ? Brushes.DarkRed : Brushes.Gray;
                cell.BorderThickness = new Thickness(_critical[i, v] ? 3.0 : 1.5);
                return;
            }
            Shape s = (Shape)_pshape[i];
            s.Fill = fill;
            s.Stroke = _critical[i, v] ? Brushes.DarkRed : Brushes.Gray;
            s.StrokeThickness = _critical[i, v] ? 3.0 : 1.5;
        }

        // an MT port's fibres on one side as TestMPO12 reads them, a digit each (TestMTOne): 1 passed, 2 failed, 0 not yet
        private string FiberStates(int i, int side)
        {
            // Example: fibres with states 1, 0 and 2 give "120".
            char[] d = new char[_fibers];
            for (int f = 0; f < _fibers; f++)
                d[f] = _fstate[i, f, side] == 1 ? '1' : (_fstate[i, f, side] == 0 ? '2' : '0');
            return new string(d);
        }

        // a click on an MT port cell (21) selects its MPO port, in the view that follows the stage
        private void Cell_OnStateChangeHandler(object sender, SolvoDor.Comm.SlmEventArgs e)
        {
            if (e.State == 21 && cvs_jig.Children.Contains(_indicator))
                Appenv.main.stageCon.SEL_MPO = e.No + 1;
        }

        private void RepaintAll()
        {
            for (int i = 0; i < _pshape.Count; i++)
                PaintPort(i);
        }

        private void UpdateStateLabel()
        {
            // The label's priority is ABORT, then INSPECTION, then COMPLETE. The 2D/3D switch is
            // locked while inspecting.
            lbl_state.Text = _abort_vis ? "ABORT" : (_inspection ? "INSPECTION" : (_insp_complete ? "COMPLETE" : string.Empty));
            btn_iswt.IsEnabled = !_inspection;
        }
        #endregion

        #region port state
        private bool ValidPort(int i)
        {
            return i > -1 && i < _state.GetLength(0);
        }

        private static int Side(int side)
        {
            // Any side other than 1 counts as 2D.
            return side == 1 ? 1 : 0;
        }

        public void SetPortState(int i, int state, int side)
        {
            if (!ValidPort(i))
                return;
            _state[i, Side(side)] = state;
            // This overload also clears the critical mark; SetPortStateF leaves it as it was.
            _critical[i, Side(side)] = false;
            PaintPort(i);
        }

        // critical: a critical defect was found
        public void SetPortState(int i, int state, bool critical, int side)
        {
            if (!ValidPort(i))
                return;
            _state[i, Side(side)] = state;
            _critical[i, Side(side)] = critical;
            PaintPort(i);
        }

        // sets the state as handed on (a copy of another view's state)
        public void SetPortStateF(int i, int state, int side)
        {
            if (!ValidPort(i))
                return;
            _state[i, Side(side)] = state;
            PaintPort(i);
        }

        public void SetPortStateTT(int i, int state, int side)
        {
            if (!ValidPort(i))
                return;
            _state_tt[i] = state;
            PaintPort(i);
        }

        // one fibre of an MT port: its state, whether a scratch was found, and the side
        public void SetMTPortState(int i, int fiber, int state, bool scratch, int side)
        {
            // Non-MT holders have _fibers 0, so this always returns for them.
            if (!ValidPort(i) || fiber < 0 || fiber >= _fibers)
                return;
            _fstate[i, fiber, Side(side)] = state;
            _fscratch[i, fiber, Side(side)] = scratch;

            // the ferrule as a whole: failed when a fibre failed, passed when every fibre passed
            int tt = 1;
            // Any 0 gives 0 and all 1 gives 1. Otherwise the result is the state of the last fibre
            // that is neither; for example, 1, 4, 2 gives 2.
            for (int f = 0; f < _fibers; f++)
            {
                int fs = _fstate[i, f, Side(side)];
                if (fs == 0) { tt = 0; break; }
                if (fs != 1) tt = fs;
            }
            // Only 2D fibre results change the whole-ferrule state.
            if (Side(side) == 0)
                _state_tt[i] = tt;
            PaintPort(i);
        }

        public void ResetPortState()
        {
            for (int i = 0; i < _state.GetLength(0); i++)
            {
                for (int v = 0; v < 2; v++)
                {
                    // Ports marked not used (-1) stay so; every other port goes back to ready.
                    if (_state[i, v] != -1)
                        _state[i, v] = 2;
                    _critical[i, v] = false;
                    for (int f = 0; f < _fibers; f++)
                    {
                        _fstate[i, f, v] = 2;
                        _fscratch[i, f, v] = false;
                    }
                }
                _state_tt[i] = 2;
            }
            // The fields are set directly and the label is updated synchronously, so this runs
            // against the controls on the calling thread.
            _insp_complete = false;
            RepaintAll();
            UpdateStateLabel();
        }

        public int GetPortState(int i)
        {
            return GetPortState(i, _inspection_view);
        }

        public int GetPortState(int i, int side)
        {
            // An invalid index reads as -1, the same as a port that is not used.
            return ValidPort(i) ? _state[i, Side(side)] : -1;
        }

        public int GetPortStateTT(int i)
        {
            return ValidPort(i) ? _state_tt[i] : -1;
        }

        // shows the 3D (true) or 2D (false) results and sets the switch to match
        public void SwitchingResultState(bool _3d)
        {
            SwitchingResultStateOnly(_3d);
            btn_iswt.Content = _3d ? "3D" : "2D";
        }

        // shows the 3D (true) or 2D (false) results only
        public void SwitchingResultStateOnly(bool _3d)
        {
            // This leaves btn_iswt's text unchanged.
            _inspection_view = _3d ? 1 : 0;
            OnPropertyChanged("INSPECTION_VIEW");
            RepaintAll();
        }

        private void btn_iswt_Click(object sender, RoutedEventArgs e)
        {
            SwitchingResultState(_inspection_view == 0);
        }
        #endregion

        #region stage
        // moves the stage position indicator between two stage positions
        public void IndicatorAnimation(Point from, Point to)
        {
            // Nothing happens until ports are drawn and the indicator is in the canvas.
            if (_ppos.Count == 0 || !cvs_jig.Children.Contains(_indicator))
                return;

            // Stage coordinates run opposite to holder coordinates: holder = STAGE_ORIGIN - stage
            // + correction. Example: stage X 124 with correction 0 gives holder X 50.
            Point f = ToCanvas(new Point(STAGE_ORIGIN - from.X + StageCommon._correction_x, STAGE_ORIGIN - from.Y + StageCommon._correction_y));
            Point t = ToCanvas(new Point(STAGE_ORIGIN - to.X + StageCommon._correction_x, STAGE_ORIGIN - to.Y + StageCommon._correction_y));
            _indicator.Visibility = Visibility.Visible;
            Duration d = new Duration(TimeSpan.FromMilliseconds(300));
            // A new BeginAnimation replaces the one running on the same property and starts from
            // "from", not from the current position.
            _indicator.BeginAnimation(Canvas.LeftProperty, new DoubleAnimation(f.X - _indicator.Width / 2, t.X - _indicator.Width / 2, d));
            _indicator.BeginAnimation(Canvas.TopProperty, new DoubleAnimation(f.Y - _indicator.Height / 2, t.Y - _indicator.Height / 2, d));
        }

        /// <summary>
        /// Port positions of the holder corrected by the product's interval (StageCommon._interval_x/_y per column and row,
        /// or per port for holders without columns), into DataList.portcorrList, which the stage then moves by.
        /// </summary>
        public void MakePortCorrection(JigItem jig)
        {
            // The list is cleared first, so a null holder leaves it empty.
            DataList.portcorrList.Clear();
            if (jig == null)
                return;

            for (int i = 0; i < jig.portList.Count; i++)
            {
                Point p = PortPosition(jig, i);
                bool linear = jig.jigtype_id == 1 || jig.jigtype_id == 2;
                // Linear holders add the interval once per column and per row; other holders add
                // it once per port index. Example: interval_x 0.02 at column 5 adds 0.1 mm.
                double kx = linear ? ParseD(jig.portList[i].pos_x) : i;
                double ky = linear ? ParseD(jig.portList[i].pos_y) : i;
                DataList.portcorrList.Add(new JigPortItem
                {
                    seq = jig.portList[i].seq,
                    port = jig.portList[i].port,
                    pos_x = string.Format("{0:F3}", p.X - StageCommon._margin + StageCommon._interval_x * kx),
                    pos_y = string.Format("{0:F3}", p.Y - StageCommon._margin + StageCommon._interval_y * ky),
                    ref_val = jig.portList[i].ref_val
                });
            }

            if (jig == _jig)
            {
                // Clearing the canvas removes the indicator, so whether it was there is kept and
                // it is put back after the redraw.
                bool stage = cvs_jig.Children.Contains(_indicator);
                // The loop stops before reading an entry past the end of the corrected list.
                // States are not resized, so they survive the redraw.
                for (int i = 0; i < _ppos.Count && (_mt ? i * _fibers + _fibers - 1 : i) < DataList.portcorrList.Count; i++)
                {
                    JigPortItem a = DataList.portcorrList[_mt ? i * _fibers : i], b = DataList.portcorrList[_mt ? i * _fibers + _fibers - 1 : i];
                    // Corrected entries are stored without the margin; it is added back for
                    // drawing.
                    _ppos[i] = new Point((ParseD(a.pos_x) + ParseD(b.pos_x)) / 2 + StageCommon._margin, (ParseD(a.pos_y) + ParseD(b.pos_y)) / 2 + StageCommon._margin);
                }
                cvs_jig.Children.Clear();
                _pshape.Clear();
                DrawPorts();
                if (stage)
                    cvs_jig.Children.Add(_indicator);
            }
        }
        #endregion

        #region ports from the holder geometry
        /// <summary>
        /// Makes the ports of a circular or irregular holder from its geometry (FrmJigManager's pages 3 to 14): circles of
        /// ports (diameter, count and starting angle of the topmost port, clockwise; or a list of angles), repeated for the
        /// "multiple" types; irregular types list X and Y offsets from the centre. Sets port_cnt (and the counts of the lists).
        /// MT types: each ferrule gets one entry per fibre (dbl_spc), entry k * dbl_spc + f, MT_PITCH apart along the ferrule's
        /// row (the X axis turned by the ferrule's angle, clockwise from the top), fibre 1 first (left on a level row: the
        /// image's fibre order, sortCentersByAngle, reads the last fibre first, where ALLM2 starts); ref_val is the ferrule's
        /// angle in degrees, and port_cnt counts the ferrules.
        /// </summary>
        private static void MakePorts(JigItem jig)
        {
            List<Point> pts = new List<Point>();
            List<int> ring = new List<int>();
            Point c = jig.pos;

            switch (jig.jigtype_id)
            {
                // The last AddCircle argument is the ring: 0 outer, 1 inner, 2 third circle.
                // Non-MT ports keep it in ref_val.
                case 3:
                    AddCircle(pts, ring, c, jig.out_diam, jig.out_cnt, jig.out_aoff, 0);
                    break;
                case 4:
                    // The count comes from the angles that parse, not from the stored count.
                    jig.out_cnt = AddAngles(pts, ring, c, jig.out_diam, jig.out_alist, 0);
                    break;
                case 5:
                    AddCircle(pts, ring, c, jig.out_diam, jig.out_cnt, jig.out_aoff, 0);
                    AddCircle(pts, ring, c, jig.in_diam, jig.in_cnt, jig.in_aoff, 1);
                    break;
                case 6:
                    jig.out_cnt = AddAngles(pts, ring, c, jig.out_diam, jig.out_alist, 0);
                    jig.in_cnt = AddAngles(pts, ring, c, jig.in_diam, jig.in_alist, 1);
                    break;
                case 7:
                    AddCircle(pts, ring, c, jig.out_diam, jig.out_cnt, jig.out_aoff, 0);
                    break;
                case 8:
                case 9:
                case 11:
                    // sets of circles: out_alist sets in a row, pos_y1f apart; in_alist + 1 rows, dbl_spc apart
                    int sets = Math.Max(1, (int)ParseD(jig.out_alist));
                    int rows = Math.Max(1, (int)ParseD(jig.in_alist) + 1);
                    for (int r = 0; r < rows; r++)
                    {
                        for (int s = 0; s < sets; s++)
                        {
                            Point sc = new Point(c.X + s * jig.pos_y1f, c.Y + r * jig.dbl_spc);
                            AddCircle(pts, ring, sc, jig.out_diam, jig.out_cnt, jig.out_aoff, 0);
                            if (jig.jigtype_id != 8)
                                AddCircle(pts, ring, sc, jig.in_diam, jig.in_cnt, jig.in_aoff, 1);
                            if (jig.jigtype_id == 11)
                                AddCircle(pts, ring, sc, jig.pos_x1f, (int)ParseD(jig.description), jig.pos_x2f, 2);
                        }
                    }
                    break;
                case 10:
                    // two circles of the same diameter, dbl_spc apart: out_alist angles and in_alist angles
                    jig.out_cnt = AddAngles(pts, ring, c, jig.out_diam, jig.out_alist, 0);
                    jig.in_cnt = AddAngles(pts, ring, new Point(c.X + jig.dbl_spc, c.Y), jig.out_diam, jig.in_alist, 1);
                    break;
                case 12:
                    AddOffsets(pts, ring, c, jig.out_alist, jig.in_alist);
                    break;
                case 13:
                    // dbl_spc + 1 sets, (pos_x1f, pos_y1f) apart
                    for (int s = 0; s <= (int)jig.dbl_spc; s++)
                        AddOffsets(pts, ring, new Point(c.X + s * jig.pos_x1f, c.Y + s * jig.pos_y1f), jig.out_alist, jig.in_alist);
                    break;
                case 14:
                    jig.out_cnt = AddAngles(pts, ring, c, jig.out_diam, jig.out_alist, 0);
                    break;
            }

            bool mt = jig.jigtype_id == JigItem.JigTypeID.FA_8 || jig.jigtype_id == JigItem.JigTypeID.SM_8;
            int fibers = mt ? Math.Max((int)jig.dbl_spc, 1) : 1;
            jig.portList.Clear();
            for (int i = 0; i < pts.Count; i++)
            {
                // Angles run clockwise from the top, with Y down: a point right of the centre
                // gives 90, one above it gives 0. Rounding to 6 places before adding 360 turns a
                // tiny negative error into 0 rather than just under 360.
                double a = mt ? (Math.Round(Math.Atan2(pts[i].X - c.X, c.Y - pts[i].Y) * 180.0 / Math.PI, 6) + 360.0) % 360.0 : 0.0;
                for (int f = 0; f < fibers; f++)
                {
                    // Fibres are centred on the ferrule's point. Example: 12 fibres at 0.25 mm run
                    // from -1.375 to +1.375 mm.
                    double d = mt ? (f - (fibers - 1) / 2.0) * MT_PITCH : 0.0;
                    // seq and port count from 1 across all entries, fibres included.
                    int j = jig.portList.Count;
                    jig.portList.Add(new JigPortItem
                    {
                        seq = j + 1,
                        port = j + 1,
                        pos_x = string.Format(mt ? "{0:F4}" : "{0:F3}", pts[i].X + d * Math.Cos(a * Math.PI / 180.0)),
                        pos_y = string.Format(mt ? "{0:F4}" : "{0:F3}", pts[i].Y + d * Math.Sin(a * Math.PI / 180.0)),
                        ref_val = mt ? string.Format("{0:F2}", a) : $"{ring[i]}"
                    });
                }
            }
            // This counts ferrules for MT and ports otherwise; portList.Count is port_cnt *
            // fibres.
            jig.port_cnt = pts.Count;
        }

        private static Point OnCircle(Point c, double diam, double angle)
        {
            double a = angle * Math.PI / 180.0;
            // Angle 0 points straight up (Y down) and grows clockwise. Example: diameter 20 at 90
            // gives (c.X + 10, c.Y).
            return new Point(c.X + diam / 2 * Math.Sin(a), c.Y - diam / 2 * Math.Cos(a));
        }

        private static void AddCircle(List<Point> pts, List<int> ring, Point c, double diam, int cnt, double aoff, int r)
        {
            // Ports are evenly spaced from aoff. Example: cnt 8 with aoff 10 gives 10, 55, 100 …
            // 325. A count of 0 or less adds nothing.
            for (int k = 0; k < cnt; k++)
            {
                pts.Add(OnCircle(c, diam, aoff + 360.0 * k / cnt));
                ring.Add(r);
            }
        }

        private static int AddAngles(List<Point> pts, List<int> ring, Point c, double diam, string alist, int r)
        {
            int n = 0;
            // A null list gives no ports; entries that do not parse are skipped and not counted.
            foreach (string a in (alist ?? string.Empty).Split(','))
            {
                double d;
                if (double.TryParse(a.Trim(), out d))
                {
                    pts.Add(OnCircle(c, diam, d));
                    ring.Add(r);
                    n++;
                }
            }
            return n;
        }

        private static void AddOffsets(List<Point> pts, List<int> ring, Point c, string xlist, string ylist)
        {
            string[] xs = (xlist ?? string.Empty).Split(',');
            string[] ys = (ylist ?? string.Empty).Split(',');
            // Values are paired by position up to the shorter list; a pair is skipped if either
            // value does not parse.
            for (int i = 0; i < xs.Length && i < ys.Length; i++)
            {
                double x, y;
                if (double.TryParse(xs[i].Trim(), out x) &&
                    double.TryParse(ys[i].Trim(), out y))
                {
                    pts.Add(new Point(c.X + x, c.Y + y));
                    ring.Add(0);
                }
            }
        }
        #endregion
    }
}
