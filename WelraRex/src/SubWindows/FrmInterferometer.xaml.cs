using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using SolvoDor.Data;
using SolvoDor.Insp;
using SolvoDor.Intf;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WelraRex.SubWindows
{
    /// <summary>
    /// The interferometer view: the fringe images and Z images the camera loop hands over, the fringe profile
    /// while the fringe is searched, the height map and its values against the profile's interferometer limits,
    /// and the fringe-phase replies of the stage. PAGE is the holder mode (0 single fibre, 1 MT).
    /// </summary>
    public partial class FrmInterferometer : System.Windows.Window
    {
        private int _page = 0;
        private double?[] _values = new double?[12];     // last measured value of each item (seq - 1)
        private string _fiber_height = null;             // MT fiber height [H], "min~max"

        public int PAGE
        {
            get { return _page; }
            set
            {
                // Values are dropped only when the mode really changes, so values measured in one
                // mode are never judged against the other mode's limits. Setting the same mode
                // again keeps them.
                if (_page != value)
                {
                    _page = value;
                    _values = new double?[12];
                    _fiber_height = null;
                }
                // The label and the unevaluated limits are redrawn on every set, even when the
                // mode stays the same.
                tb_mode.Text = _page == 0 ? "SINGLE FIBER" : "MT";
                refreshProfile(false);
            }
        }

        public FrmInterferometer()
        {
            InitializeComponent();
            this.Owner = Appenv.main;
            tb_mode.Text = "SINGLE FIBER";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tbx_delay1.Text = Appenv.main._fringe_delay[0].ToString();
            tbx_delay2.Text = Appenv.main._fringe_delay[1].ToString();
            tbx_move.Text = InspecCommon._interf_fringe_move.ToString();
            chbx_cfp.IsChecked = Appenv.main._fringe_cfp;

            // With MBASEIF null the lifted comparison is false and no image is drawn. Otherwise
            // every fringe image already taken is shown at once.
            for (int i = 0; i < Appenv.main.imgproc.MBASEIF?.Length; i++)
            {
                SetImage(i);
            }
            refreshProfile(false);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The fringe-profile flag is set only from this window's checkbox, so it is switched
            // off when the window closes.
            Appenv.main._fringe_cfp = false;
            Appenv.main.frmInterferometer = null;
        }

        private void btn_common_Click(object sender, RoutedEventArgs e)
        {
            // Button names are "btn_" plus the case word; the first four characters are cut off.
            switch (((Button)sender).Name.Substring(4))
            {
                case "findrib":     // MT: the worker finds the fibres' centres (RIBBONLIST) that the MT analysis reads
                    // A new mode is set only while SMODE is empty, so a job the worker is running
                    // is not replaced.
                    if (_page == 1 && Appenv.main.SMODE.Length == 0)
                    {
                        Appenv.main.SMODE = "FINDRIBCEN";
                    }
                    break;
                case "capture":     // the worker takes the phase-shifted fringe images; each comes back through SetImage
                    if (Appenv.main.SMODE.Length == 0)
                    {
                        Appenv.main.SMODE = "INTERF";
                    }
                    break;
                case "run":
                    RunChart();
                    break;
                case "cali":        // MT calibration: the MT measurements go to it while it is open
                    if (_page == 1 && InspecCommon._product_idx > -1)
                    {
                        if (Appenv.main.frmIntfCalibration == null) { Appenv.main.frmIntfCalibration = new FrmIntfCalibration(); }
                        Appenv.main.frmIntfCalibration.Show();
                    }
                    else
                    {
                        MessageBox.Show("Select an MT holder and a product first.", "Calibration", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    break;
                case "save":
                    // Every field is parsed before anything is stored, so one bad entry leaves all
                    // three settings as they were. Delays must be 0 or more; the move may be any
                    // number.
                    if (!int.TryParse(tbx_delay1.Text.Trim(), out int _d1) || !int.TryParse(tbx_delay2.Text.Trim(), out int _d2) || _d1 < 0 || _d2 < 0
                        || !double.TryParse(tbx_move.Text.Trim(), out double _move))
                    {
                        MessageBox.Show("Input numbers.", "Interferometer", MessageBoxButton.OK, MessageBoxImage.Stop);
                        break;
                    }
                    Appenv.main._fringe_delay[0] = _d1;
                    Appenv.main._fringe_delay[1] = _d2;
                    InspecCommon._interf_fringe_move = _move;
                    // The three values are written together with the fringe voltage data.
                    DATA.SaveFringeVoltage();
                    break;
            }
        }

        private void chbx_cfp_Click(object sender, RoutedEventArgs e)
        {
            Appenv.main._fringe_cfp = chbx_cfp.IsChecked == true;
        }

        /// <summary>
        /// Makes the height map from the captured fringe images, analyses it (single fibre: sphere fit; MT: ferrule and fibres)
        /// and shows it; the worker asks for it (progress 106) when a capture is done.
        /// </summary>
        public void RunChart()
        {
            ImageProcess imgproc = Appenv.main.imgproc;
            // These are cleared before the analysis, so a failed or partial run never shows values
            // from the previous one.
            _values = new double?[12];
            _fiber_height = null;
            chart3dView.WaitMessage("WAITING");
            // Both steps must succeed. The start call is chosen by mode and is skipped when
            // preparation fails.
            if (imgproc.PreInterferometer() == InspectionState.PROCESS_ERROR
                || (_page == 0 ? imgproc.StartInterferometer(imgproc.PRELIST) : imgproc.StartMTInterferometer(imgproc.PRELIST)) == InspectionState.PROCESS_ERROR)
            {
                chart3dView.WaitMessage("ERROR");
                return;
            }

            if (imgproc.MUNWRAP == null || imgproc.MUNWRAP.Empty())
            {
                chart3dView.WaitMessage("NO DATA");
                refreshProfile(false);
                return;
            }
            chart3dView.TestPhaseMap(imgproc.MUNWRAP, false);

            if (_page == 0)
            {
                JigItem jig = InspecCommon._sel_jig;
                // The index is ferrule_id - 2 for ferrule_id 2 and above, so 2 gives 0 and 3 gives
                // 1. It is 1 when no holder is selected or its ferrule_id is 0 or 1.
                SphereFitResult sfr = imgproc.InterferometerAnalysis(jig != null && jig.ferrule_id > 1 ? jig.ferrule_id - 2 : 1, -1, false);
                if (sfr != null)
                {
                    _values[0] = sfr.Result.ferrule_roc;        // mm
                    _values[1] = sfr.Result.apex_off;           // um
                    // fiber_ht is scaled by 1000, so 0.035 becomes 35.
                    _values[2] = sfr.Result.fiber_ht * 1000.0;  // nm
                    _values[3] = sfr.Result.angle_err;
                    _values[4] = sfr.Result.key_err;
                }
            }
            else
            {
                MTFerruleResult mtfr = imgproc.MTInterferometerAnalysis(imgproc.RIBBONLIST, imgproc.MUNWRAP, true);
                if (mtfr != null)
                {
                    // In MT mode slots 4, 8, 9 and 11 stay empty. The fibre height is a "min~max"
                    // text kept apart in _fiber_height.
                    _values[0] = mtfr.Sx;
                    _values[1] = mtfr.Sy;
                    _values[2] = mtfr.Rx;
                    _values[3] = mtfr.Ry;
                    _fiber_height = mtfr.H;
                    _values[5] = mtfr.HA;
                    _values[6] = mtfr.HB;
                    _values[7] = mtfr.CD;
                    _values[10] = mtfr.GeometryLimit;
                }
            }
            // Values are judged only here, after a complete analysis; every other caller shows the
            // limits alone.
            refreshProfile(true);
        }

        /// <summary>
        /// The selected profile's interferometer limits; _evaluate judges the last measured values against them.
        /// </summary>
        public void refreshProfile(bool _evaluate)
        {
            // With _evaluate false the values are passed as null, so nothing is judged.
            lv_result.ItemsSource = DATA.JudgeInterProfile(_page == 1, _evaluate ? _values : null, _fiber_height);
        }

        /// <summary>
        /// Fringe image _idx has been taken (imgproc.MBASEIF).
        /// </summary>
        public void SetImage(int _idx)
        {
            Mat[] imgs = Appenv.main.imgproc.MBASEIF;
            // Images that are missing, disposed or empty are skipped, and the earlier picture
            // stays in place.
            if (imgs == null || _idx < 0 || _idx >= imgs.Length || imgs[_idx] == null || imgs[_idx].IsDisposed || imgs[_idx].Empty())
                return;

            // A frame with a higher index may arrive first. The grid grows with empty image cells
            // up to _idx, so each frame lands in its own cell.
            while (ugd_fringe.Children.Count <= _idx)
            {
                ugd_fringe.Children.Add(new Image { Stretch = System.Windows.Media.Stretch.Uniform, Margin = new Thickness(1) });
            }
            ((Image)ugd_fringe.Children[_idx]).Source = imgs[_idx].ToWriteableBitmap();
        }

        /// <summary>
        /// Z image _idx of the best-fringe search has been taken (imgproc.MZIMAGE).
        /// </summary>
        public void SetZImage(int _idx)
        {
            Mat[] imgs = Appenv.main.imgproc.MZIMAGE;
            if (imgs == null || _idx < 0 || _idx >= imgs.Length || imgs[_idx] == null || imgs[_idx].IsDisposed || imgs[_idx].Empty())
                return;

            img_zimage.Source = imgs[_idx].ToWriteableBitmap();
            // The count is shown one-based: index 0 of 5 reads "Z image 1/5".
            tb_zimage.Text = string.Format("Z image {0}/{1}", _idx + 1, InspecCommon._interf_bimage_count);
        }

        /// <summary>
        /// The fringe profile of the frame just checked (imgproc.MHIST) and its contrast.
        /// </summary>
        public void SetCFP()
        {
            Mat hist = Appenv.main.imgproc.MHIST;
            if (hist == null || hist.IsDisposed || hist.Empty())
                return;

            img_cfp.Source = hist.ToWriteableBitmap();
            tb_cfp.Text = string.Format("Fringe profile (std {0:F2})", InspecCommon._interf_fringe_detect);
        }

        /// <summary>
        /// A 4-column reply of the stage to the request _req (the piezo / fringe phase values).
        /// </summary>
        public void SetFringePhase(string _req, string[] _cols)
        {
            // An empty request is listed as "-".
            lb_phase.Items.Add(string.Format("{0:HH:mm:ss} {1}: {2}", DateTime.Now, _req.Length > 0 ? _req : "-", string.Join(", ", _cols)));
            // Only the newest 100 replies are kept, and the oldest is dropped first.
            while (lb_phase.Items.Count > 100)
            {
                lb_phase.Items.RemoveAt(0);
            }
            // The list is never empty here, since a line was just added.
            lb_phase.ScrollIntoView(lb_phase.Items[lb_phase.Items.Count - 1]);
        }
    }
}
