using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using SolvoDor.Insp;
using SolvoDor.Intf;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WelraRex.SubWindows
{
    /// <summary>
    /// MT interferometer calibration. While it is open, each MT interferometer measurement of a reference ferrule
    /// comes here (setIntfData) instead of the wide chart: its ferrule angles Sx, Sy are taken as the next
    /// position (0°, 90°, 180°, 270° for 4 positions, 45° steps for 8) of imgproc's calibration (MTIntfCalibration).
    /// Save writes it to config\intfcali{product}.txt (DATA.SaveInterCalibration).
    /// </summary>
    public partial class FrmIntfCalibration : System.Windows.Window
    {
        /// <summary>
        /// The count is 4 or 8 positions. Changing it discards the positions measured so far.
        /// </summary>
        private int _count = 4;
        private List<(string angle, double sx, double sy)> _points = new List<(string angle, double sx, double sy)>();

        public FrmIntfCalibration()
        {
            InitializeComponent();
            this.Owner = Appenv.main;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tb_product.Text = string.Format("{0} (intfcali{1}.txt)", InspecCommon._product_name, InspecCommon._product_id);
            int saved = Appenv.main.imgproc.MTCALLIST.Count;
            // A saved calibration of 8 positions opens in 8-position mode; anything else opens in
            // 4.
            cbx_count.SelectedIndex = saved == 8 ? 1 : 0;
            ShowState();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Appenv.main.frmIntfCalibration = null;
        }

        private void cbx_count_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int _new = cbx_count.SelectedIndex == 1 ? 8 : 4;
            if (_new != _count)
            {
                _count = _new;
                // The angles depend on the count, so points taken for the other count are dropped.
                _points.Clear();
            }
            ShowState();
        }

        private void btn_common_Click(object sender, RoutedEventArgs e)
        {
            switch (((Button)sender).Name.Substring(4))
            {
                case "reset":
                    _points.Clear();
                    ShowState();
                    break;
                case "save":
                    // Save is refused until every position is measured, even though the button is
                    // also disabled until then.
                    if (_points.Count < _count)
                    {
                        MessageBox.Show(string.Format("Measure all {0} positions first.", _count), "Calibration", MessageBoxButton.OK, MessageBoxImage.Stop);
                        break;
                    }
                    // The points are replayed into imgproc before writing, so the file holds
                    // exactly this list.
                    ApplyPoints();
                    DATA.SaveInterCalibration();
                    MessageBox.Show(string.Format("Saved: config\\intfcali{0}.txt", InspecCommon._product_id), "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                case "close":
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// Fringe image _img of the running measurement has been taken; _done when it was the last.
        /// </summary>
        public void SetImage(int _img, bool _done)
        {
            Mat[] imgs = Appenv.main.imgproc.MBASEIF;
            if (imgs != null && _img > -1 && _img < imgs.Length && imgs[_img] != null && !imgs[_img].IsDisposed && !imgs[_img].Empty())
            {
                img_fringe.Source = imgs[_img].ToWriteableBitmap();
            }
            // The text is updated even when the image is not usable. The fringe number is
            // one-based.
            tb_fringe.Text = _done ? "Fringes taken, analysing..." : string.Format("Fringe {0}/{1}", _img + 1, InspecCommon._interf_image_count);
        }

        /// <summary>
        /// The fringe images of the slot _port_order: the ferrule angles become the next calibration position.
        /// </summary>
        public void setIntfData(List<Mat> fringes, int _port_order)
        {
            ImageProcess imgproc = Appenv.main.imgproc;
            // Measurements that arrive after the last position are ignored until Reset or Save.
            if (_points.Count >= _count)
            {
                tb_next.Text = "All positions measured: Save or Reset.";
                return;
            }

            MTFerruleResult mtfr = null;
            if (imgproc.StartMTInterferometer(fringes) != InspectionState.PROCESS_ERROR && imgproc.MUNWRAP != null)
            {
                mtfr = imgproc.MTInterferometerAnalysis(imgproc.RIBBONLIST, imgproc.MUNWRAP);
            }
            // A failed analysis adds no point, so the same position is asked for again.
            if (mtfr == null)
            {
                tb_fringe.Text = string.Format("SLOT {0}: analysis failed, measure again.", _port_order + 1);
                return;
            }

            _points.Add((PositionAngle(_points.Count), mtfr.Sx, mtfr.Sy));
            tb_fringe.Text = string.Format("SLOT {0}: Sx {1:F4}, Sy {2:F4}", _port_order + 1, mtfr.Sx, mtfr.Sy);
            ShowState();
        }

        private string PositionAngle(int _idx)
        {
            // Angles are integer degrees: with 4 positions index 3 gives 270, and with 8 positions
            // index 3 gives 135.
            return string.Format("{0}", _idx * 360 / _count);
        }

        // The measured positions into imgproc's calibration (the first position restarts it; a full
        // inspection reloads the saved file into the same list, so the positions are always replayed).
        private void ApplyPoints()
        {
            ImageProcess imgproc = Appenv.main.imgproc;
            // With no points nothing is replayed, and imgproc's calibration list stays as it was.
            if (_points.Count == 0)
                return;

            for (int i = 0; i < _points.Count; i++)
            {
                // Every point is replayed in order on each call, starting with index 0.
                imgproc.MTIntfCalibration(_count, i, _points[i].angle, _points[i].sx, _points[i].sy);
            }
        }

        private void ShowState()
        {
            ApplyPoints();

            ImageProcess imgproc = Appenv.main.imgproc;
            // ItemsSource is set to null first, so the list view rebuilds even when MTCALLIST is
            // the same list object.
            lv_cal.ItemsSource = null;
            lv_cal.ItemsSource = imgproc.MTCALLIST;

            tb_next.Text = _points.Count < _count
                ? string.Format("Next: position {0} at {1}°", _points.Count + 1, PositionAngle(_points.Count))
                : "All positions measured: Save or Reset.";
            tb_ref.Text = string.Format("Reference Sx {0:F4}, Sy {1:F4}", imgproc.refSxSy.ssx, imgproc.refSxSy.ssy);
            // Save is enabled only when the count is reached exactly.
            btn_save.IsEnabled = _points.Count == _count;
        }
    }
}
