/*
 * Runs the MT interferometer for one slot through the main window's shared ImageProcess, draws the
 * unwrapped height map in the 3D chart view, and fills two list views: the ferrule values judged
 * against the profile, and one row per fibre. TestMTInterferometer is the only entry point. It
 * clears the previous display, runs the analysis, stores the calibrated result in rviewList, and
 * saves to the database only when auto save is on. RUNNING is cleared in finally, so an early
 * return or an exception also resets it. The Closed handler clears the main window's reference to
 * this instance.
 */
using OpenCvSharp;
using SolvoDor.Data;
using SolvoDor.Insp;
using SolvoDor.Intf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;

namespace WelraRex.SubWindows
{
    /// <summary>
    /// Super-wide MT interferometer view: runs the MT interferometer on the fringe images of one slot,
    /// shows the height map, the ferrule values against the profile's limits and the values of each fibre,
    /// and saves the result.
    /// </summary>
    public partial class FrmWideChart : System.Windows.Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Volatile, so a read from another thread sees the latest value without a lock; RUNNING
        /// raises no PropertyChanged, so a binding to it is not refreshed.
        /// </summary>
        private volatile bool _running = false;
        private BitmapSource bitmap = null;
        private string _slot = string.Empty;

        public bool RUNNING
        {
            get { return _running; }
            set { _running = value; }
        }

        /// <summary>
        /// The setter raises no change notification, so a binding to BITMAPIMAGE does not refresh
        /// by itself.
        /// </summary>
        public BitmapSource BITMAPIMAGE
        {
            get { return bitmap; }
            set { bitmap = value; }
        }

        public string SLOT
        {
            get { return _slot; }
            set { _slot = value; RaisePropertyChanged("SLOT"); }
        }

        public FrmWideChart()
        {
            InitializeComponent();
            this.Owner = Appenv.main;
            // Bindings in the XAML resolve against this window, so SLOT updates appear through
            // RaisePropertyChanged.
            this.DataContext = this;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Leaves the main window without a reference to this closed instance.
            Appenv.main.frmWideChart = null;
        }

        /// <summary>
        /// The 4 phase-shifted fringe images of the slot _port_order: unwrap them, analyse the MT ferrule, show and save.
        /// </summary>
        public void TestMTInterferometer(List<Mat> fringes, int _port_order)
        {
            RUNNING = true;
            try
            {
                ImageProcess imgproc = Appenv.main.imgproc;
                // Shown 1-based: _port_order 0 reads "SLOT 1".
                SLOT = string.Format("SLOT {0}", _port_order + 1);
                // Cleared before the run, so a failed run shows no values from an earlier slot.
                lv_result.ItemsSource = null;
                lv_fiber.ItemsSource = null;
                BITMAPIMAGE = null;

                MTFerruleResult mtfr = null;
                // StartMTInterferometer fills MUNWRAP and RIBBONLIST, which the chart and the
                // analysis read next, so it must run first; both its state and MUNWRAP are
                // checked.
                if (imgproc.StartMTInterferometer(fringes) != InspectionState.PROCESS_ERROR && imgproc.MUNWRAP != null)
                {
                    chart3dView.TestPhaseMap(imgproc.MUNWRAP, true);
                    BITMAPIMAGE = chart3dView.GetBitmapSource();
                    mtfr = imgproc.MTInterferometerAnalysis(imgproc.RIBBONLIST, imgproc.MUNWRAP);
                }

                // Null either when the interferometer failed or when the analysis gave nothing;
                // finally still clears RUNNING.
                if (mtfr == null)
                {
                    chart3dView.WaitMessage("ERROR");
                    return;
                }

                // the loaded MT calibration (config\intfcali{product}.txt) at the rotator's angle of this measurement
                (mtfr.Sx, mtfr.Sy) = imgproc.MTCalibrationCorrect(mtfr.Sx, mtfr.Sy, Appenv.main.stageCon.NOW_POSITION_R);
                // The calibrated Sx and Sy are stored; for example, _port_order 2 with dbl_spc 12
                // writes entry 24.
                imgproc.rviewList[_port_order * (int)InspecCommon._sel_jig.dbl_spc].mt_result = mtfr;

                ShowResult(mtfr);

                if (InspecCommon._auto_save)
                {
                    // Set to 1 before Insert2Database reads it; the wide inspection view sets 0
                    // for its 2D result.
                    InspecCommon._inspection_2d3d = 1;
                    Appenv.main.Insert2Database(mtfr, _port_order);
                }
            }
            finally
            {
                RUNNING = false;
            }
        }

        private void ShowResult(MTFerruleResult mtfr)
        {
            // JudgeInterProfile reads this array by position, so the order must be kept; the fifth
            // entry is null and three entries are 0 rather than measured values.
            lv_result.ItemsSource = DATA.JudgeInterProfile(true, new double?[] { mtfr.Sx, mtfr.Sy, mtfr.Rx, mtfr.Ry, null, mtfr.HA, mtfr.HB, mtfr.CD, 0, 0, mtfr.GeometryLimit, 0 }, mtfr.H);

            var fibers = new List<object>();
            // Rows follow FiberHeights; a shorter list leaves blank cells, so 12 heights with 11
            // adjacent values leave fibre 12's adjacent cell empty.
            for (int i = 0; i < mtfr.FiberHeights.Count; i++)
            {
                fibers.Add(new
                {
                    fiber = i + 1,
                    height = string.Format("{0:F1}", mtfr.FiberHeights[i]),
                    adjacent = i < mtfr.AdjacentHeights.Count ? string.Format("{0:F1}", mtfr.AdjacentHeights[i]) : string.Empty,
                    coredip = i < mtfr.CoreDips.Count ? string.Format("{0:F1}", mtfr.CoreDips[i]) : string.Empty,
                    radius = i < mtfr.FiberRadii.Count ? string.Format("{0:F3}", mtfr.FiberRadii[i]) : string.Empty
                });
            }
            lv_fiber.ItemsSource = fibers;
        }
    }
}
