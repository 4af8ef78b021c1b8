/*
 * Lets the operator mark a rectangle on a captured grey image, either by dragging on a canvas or
 * by an automatic edge search, and save the selection as the reference template. The mouse
 * handlers keep the selection rectangle in canvas units. Window_Loaded computes the scale factors
 * and image offset that saving and the auto search use to convert between canvas units and image
 * pixels, so it must run before either. Saving crops the image and shows it in a PreviewTemplate
 * window. If the user confirms, it samples grey levels for two calibration values, writes the
 * template width to configuration and has the shared image processor rebuild its templates. The
 * test button switches between showing the circles the processor found and the plain capture.
 */
using SolvoDor;
using SolvoDor.Insp;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Versioning;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Point = System.Windows.Point;
using Window = System.Windows.Window;

namespace WelraRex
{
    /// <summary>
    /// MakeTemplate.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MakeTemplate : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Tracks what the current left-button drag is doing: mouse-down picks Creating or Moving,
        /// and mouse-up resets it to None so later mouse moves are ignored.
        /// </summary>
        private enum DragMode
        {
            None,           // 마우스 드래그 X, 마우스 떼기 후
            Creating,       // 신규 생성 중 (UI 없을 때만)
            Moving          // 이동 중 (UI 있을 때)
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts true and is flipped by each press of the test button; it raises PropertyChanged
        /// so anything bound to it through the DataContext can update.
        /// </summary>
        public bool CROP_MODE
        {
            get { return _crop_mode; }
            set { _crop_mode = value; OnPropertyChanged(nameof(CROP_MODE)); }
        }private bool _crop_mode = true;

        private DragMode _currentMode;
        /// <summary>
        /// Canvas point where a new rectangle started; the box is stretched from here while
        /// Creating.
        /// </summary>
        private Point _startPoint;
        /// <summary>
        /// Cursor distance from the rectangle's top-left corner at the moment it was grabbed, so
        /// the box does not jump to the cursor while Moving.
        /// </summary>
        private Point _moveOffset;
        /// <summary>
        /// Image units per displayed unit, set only in Window_Loaded; e.g. a source 1280 wide shown
        /// 640 wide gives 2.0.
        /// </summary>
        private double _scale_x;
        private double _scale_y;
        /// <summary>
        /// Top-left of the image relative to grd_temp; subtracted from canvas positions when
        /// mapping to image pixels and added back when mapping pixels to the canvas.
        /// </summary>
        private Point _relativePoint;

        /// <summary>
        /// Created on demand while saving; PreviewTemplate sets this back to null when it closes,
        /// so the null check decides whether a new one is needed.
        /// </summary>
        public PreviewTemplate preview;

        /// <summary>
        /// The original capture, kept so the display can be restored after circle overlays replace
        /// it; null if the source passed in is not a WriteableBitmap.
        /// </summary>
        private WriteableBitmap mSrc;
        /// <summary>
        /// Centre returned by the processor's circle search; a positive X and Y marks it as found,
        /// and the auto search then starts from it.
        /// </summary>
        private OpenCvSharp.Point _find_center;

        public MakeTemplate(ImageSource src)
        {
            InitializeComponent();
            // The main window owns this editor and holds a reference to it, which Window_Closed
            // clears.
            this.Owner = Appenv.main;
            this.DataContext = this;
            this.mCaptureImage.Source = src;

            mSrc = src as WriteableBitmap;
       }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ActualWidth and ActualHeight only have values after layout, which is why the scale
            // is computed on Loaded rather than in the constructor.
            _scale_x = mCaptureImage.Source.Width / mCaptureImage.ActualWidth;
            _scale_y = mCaptureImage.Source.Height / mCaptureImage.ActualHeight;

            _relativePoint = this.mCaptureImage.TransformToAncestor(grd_temp).Transform(new Point(0, 0));
        }

        /// <summary>
        /// Closes any open preview and clears the main window's reference to this window.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if(preview != null)
            {
                preview.Close();
            }
            Appenv.main.frmMakeTemplate = null;
        }

        /// <summary>
        /// Crops the selection from the displayed image and previews it; on Yes it calibrates grey
        /// levels, stores the reference width and rebuilds the templates.
        /// </summary>
        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            // A profile index of -1 means none is selected, and saving is refused.
            if (InspecCommon._profile_idx == -1)
            {
                MessageBox.Show("Select inspection profile.", "SELECT PROFILE", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                var src = (BitmapSource)this.mCaptureImage.Source;

                // Canvas to image pixels, e.g. left 150, offset 50, scale 2.0 gives 150 × 2 − 50 ×
                // 2 = 200.
                int roi_x = (int)Math.Round(Canvas.GetLeft(this.SelectRect) * _scale_x - _relativePoint.X * _scale_x);
                int roi_y = (int)Math.Round(Canvas.GetTop(this.SelectRect) * _scale_y - _relativePoint.Y * _scale_y);
                int roi_width = (int)Math.Round(this.SelectRect.Width * _scale_x);
                int roi_height = (int)Math.Round(this.SelectRect.Height * _scale_y);

                // Row through the middle of the selection; both grey samples below are taken along
                // it.
                int center_y = roi_y + roi_height / 2;

                // Only the origin is clamped; width and height are passed on unchanged.
                if (roi_x < 0) roi_x = 0;
                if (roi_y < 0) roi_y = 0;
                CroppedBitmap cb = new CroppedBitmap(this.mCaptureImage.Source as BitmapSource, new Int32Rect(roi_x, roi_y, roi_width, roi_height));

                // Only the column count of this Mat is used later, as the reference width in
                // pixels.
                using (Mat target = cb.ToMat())
                {
                    if (preview == null)
                    {
                        preview = new PreviewTemplate(this);
                        
                    }

                    // The preview is shown before the question so the user can judge the crop; it
                    // is closed afterwards whatever the answer.
                    this.preview.Show();
                    this.preview.SetPreview(cb);

                    if (MessageBox.Show("Set reference template?", "Reference template ", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                    {
                        // Samples come from the full capture, so the roi values are used directly
                        // as image pixel coordinates.
                        Mat src_mat = ((WriteableBitmap)this.mCaptureImage.Source).ToMat();

                        // pixel sums the accepted grey levels and count the accepted samples;
                        // their integer quotient is the mean.
                        int grey = 0, count = 0, pixel = 0;
                        //CLADDING PIXEL CHECK
                        var it = new LineIterator(src_mat, new OpenCvSharp.Point(roi_x + roi_width / 2 - 10, center_y), new OpenCvSharp.Point(roi_x + roi_width / 2 + 10, center_y));
                        // Walks a horizontal segment from 10 pixels left to 10 pixels right of the
                        // selection's centre. For _coating_type below 2 only values under 180 are
                        // counted, otherwise only values of 180 and above; e.g. samples 100, 120
                        // and 200 in the first case give (100 + 120) / 2 = 110.
                        foreach (var pix in it)
                        {
                            grey = pix.GetValue<byte>();

                            if (InspecCommon._coating_type < 2)
                            {
                                if (grey < 180)
                                {
                                    pixel += grey;
                                    count++;
                                }
                            }
                            else
                            {
                                if (grey > 179)
                                {
                                    pixel += grey;
                                    count++;
                                }
                            }
                        }
                        // If no sample passed the filter, the fixed value 90 is stored instead of
                        // dividing by zero.
                        if (count > 0)
                        {
                            Appenv.main.imgproc.CAL_CLADDING = pixel / count;
                        }
                        else
                        {
                            Appenv.main.imgproc.CAL_CLADDING = 90;
                        }
                        // Counters are reset so the background mean does not include the cladding
                        // samples.
                        count = 0; pixel = 0;
                        //BACKGROUND PIXEL CHECK
                        it = new LineIterator(src_mat, new OpenCvSharp.Point(roi_x - 20, center_y), new OpenCvSharp.Point(roi_x - 10, center_y));
                        // Samples 10 to 20 pixels left of the selection with the threshold test
                        // reversed. LineIterator clips the segment to the image, so a selection
                        // near the left edge yields few or no samples and the fallback 230 is
                        // used.
                        foreach (var pix in it)
                        {
                            grey = pix.GetValue<byte>();

                            if (InspecCommon._coating_type < 2)
                            {
                                if (grey > 179)
                                {
                                    pixel += grey;
                                    count++;
                                }
                            }
                            else
                            {
                                if (grey < 180)
                                {
                                    pixel += grey;
                                    count++;
                                }
                            }
                        }

                        if (count > 0)
                        {
                            Appenv.main.imgproc.CAL_BACKGROUND = pixel / count;
                        }
                        else
                        {
                            Appenv.main.imgproc.CAL_BACKGROUND = 230;
                        }

                        XMLControl xmlReader = new XMLControl();

                        // The crop width becomes the reference width for the current jig mode:
                        // mode 1 writes Cr2, any other mode writes Cr1, both under Scope.
                        if(InspecCommon._jig_mode == 1)
                        {
                            InspecCommon._ref_cladding_pixel2 = target.Cols;
                            xmlReader.WriteConfig("Scope", "Cr2", $"{InspecCommon._ref_cladding_pixel2}");
                        }
                        else
                        {
                            InspecCommon._ref_cladding_pixel1 = target.Cols;
                            xmlReader.WriteConfig("Scope", "Cr1", $"{InspecCommon._ref_cladding_pixel1}");
                        }
                        

                        xmlReader = null;

                        // Templates are rebuilt only after the new width and calibration values
                        // are stored; the interferometer template is rebuilt too when that mode is
                        // on.
                        Appenv.main.imgproc.makeTemplate();

                        if (Appenv.main.INTERFEROMETER)
                        {
                            Appenv.main.imgproc.makeIfTemplate();
                        }
                    }

                    if (this.preview != null)
                        this.preview.Close();
                }
            }
            catch
            {
                // Any exception from cropping, sampling or writing lands here; the preview is
                // closed and only a generic message is shown.
                if (this.preview != null)
                    this.preview.Close();

                MessageBox.Show("Template error", "Template error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Copies the pixels into unmanaged memory and wraps them in a System.Drawing bitmap tagged
        /// 8-bit indexed, whatever the source format. Stride is the width times the bytes per pixel
        /// rounded up, e.g. 640 pixels at 8 bits gives 640.
        /// </summary>
        public static System.Drawing.Bitmap ConvertToBitmap(BitmapSource bitmapSource)
        {
            int width = bitmapSource.PixelWidth;
            int height = bitmapSource.PixelHeight;
            int stride = width * ((bitmapSource.Format.BitsPerPixel + 7) / 8);

            IntPtr ptr = Marshal.AllocHGlobal(height * stride);
            bitmapSource.CopyPixels(new Int32Rect(0, 0, width, height), ptr, height * stride, stride);

            return new System.Drawing.Bitmap(width, height, stride, System.Drawing.Imaging.PixelFormat.Format8bppIndexed, ptr);
        }

        
        /// <summary>
        /// Places the selection automatically by scanning from a centre point outward along four
        /// axis rays. On each ray it takes the step with the largest grey jump above 15, then maps
        /// the four edges back to canvas units. Does nothing in jig mode 1.
        /// </summary>
        private void btn_auto_Click(object sender, RoutedEventArgs e)
        {
            if(InspecCommon._jig_mode == 1)
                return;

            Mat source = ((WriteableBitmap)this.mCaptureImage.Source).ToMat();

            int edge = 0, dist = 0, grey = 0, lastGrey = 0, diff = 0, diflimit = 15;
            OpenCvSharp.Point center;                       //REF. 위치
            // Uses the centre found by the test button when there is one, otherwise the image
            // centre.
            if (_find_center.X > 0 && _find_center.Y > 0)
            {//FINDING POSITION
                center = _find_center;
            }
            else
            {//ASSUME CENTER POSITION
                center = new OpenCvSharp.Point(source.Cols / 2, source.Rows / 2);
            }

            //LEFT START
            OpenCvSharp.Rect rt_crop = new OpenCvSharp.Rect();
            // limitDist is the largest jump seen so far on the current ray, and edge is the step
            // index where it occurred.
            int limitDist = 0;

            var it = new LineIterator(source, center, new OpenCvSharp.Point(0, center.Y));
            // Example: greys 200, 198, 120, 118 give jumps 2, 78 and 2, so edge becomes 2, the
            // step where 120 was read.
            foreach (var pix in it)
            {
                grey = pix.GetValue<byte>();

                if (dist > 0)
                {
                    diff = Math.Abs(lastGrey - grey);
                }

                if (diff > diflimit && diff > limitDist)
                {
                    limitDist = diff;
                    edge = dist;
                }

                dist++;
                lastGrey = grey;
            }

            // Only a found edge sets the left side, otherwise X stays 0. Image to canvas: (640 −
            // 200) / 2.0 + 50 = 270.
            if(edge > 0)
            {
                rt_crop.X = (int)(Math.Round((center.X - edge) / _scale_x + _relativePoint.X));
            }
            //LEFT END

            //RIGHT START
            dist = 0; limitDist = 0; edge = 0;

            // Same search towards the right border; dist, limitDist and edge were reset just
            // above.
            it = new LineIterator(source, center, new OpenCvSharp.Point(source.Cols, center.Y));
            foreach (var pix in it)
            {
                grey = pix.GetValue<byte>();

                if (dist > 0)
                {
                    diff = Math.Abs(lastGrey - grey);
                }

                if (diff > diflimit && diff > limitDist)
                {
                    limitDist = diff;
                    edge = dist;
                }

                dist++;
                lastGrey = grey;
            }

            if (edge > 0)
            {
                // Width is the mapped right edge minus the left side already set; if no left edge
                // was found it is measured from 0.
                rt_crop.Width = (int)(Math.Round((center.X + edge) / _scale_x + _relativePoint.X)) - rt_crop.X;
            }
            //RIGHT END

            //TOP START
            dist = 0; limitDist = 0; edge = 0;

            // Same search upwards; it sets the top side.
            it = new LineIterator(source, center, new OpenCvSharp.Point(center.X, 0));
            foreach (var pix in it)
            {
                grey = pix.GetValue<byte>();

                if (dist > 0)
                {
                    diff = Math.Abs(lastGrey - grey);
                }

                if (diff > diflimit && diff > limitDist)
                {
                    limitDist = diff;
                    edge = dist;
                }

                dist++;
                lastGrey = grey;
            }

            if (edge > 0)
            {
                rt_crop.Y = (int)(Math.Round((center.Y - edge) / _scale_y + _relativePoint.Y));
            }
            //TOP END

            //BOTTOM START
            dist = 0; limitDist = 0; edge = 0;

            // Same search downwards; height is measured from the top side set just before.
            it = new LineIterator(source, center, new OpenCvSharp.Point(center.X, source.Rows));
            foreach (var pix in it)
            {
                grey = pix.GetValue<byte>();

                if (dist > 0)
                {
                    diff = Math.Abs(lastGrey - grey);
                }

                if (diff > diflimit && diff > limitDist)
                {
                    limitDist = diff;
                    edge = dist;
                }

                dist++;
                lastGrey = grey;
            }

            if (edge > 0)
            {
                rt_crop.Height = (int)(Math.Round((center.Y + edge) / _scale_y + _relativePoint.Y)) - rt_crop.Y;
            }
            //BOTTOM END

            Canvas.SetLeft(this.SelectRect, rt_crop.X);
            // Any side whose edge was not found stays 0, so the rectangle may start at the canvas
            // corner or have zero size.
            Canvas.SetTop(this.SelectRect, rt_crop.Y);
            this.SelectRect.Width = rt_crop.Width;
            this.SelectRect.Height = rt_crop.Height;
            this.SelectRect.Visibility = Visibility.Visible;

            UpdatePixelInfo();
        }

        /// <summary>
        /// Works as a toggle. When CROP_MODE is true and a product is selected, it runs the circle
        /// search and draws the results; otherwise it restores the original capture. CROP_MODE is
        /// flipped on every press, even when no product is selected.
        /// </summary>
        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            if (_crop_mode && InspecCommon._product_idx > -1)
            {
                // The processor's centre list is emptied before the search; DrawFoundCircle reads
                // the list afterwards.
                Appenv.main.imgproc.CENTERLIST.Clear();


                // BSS inspection uses the 3D search; otherwise the 2D search runs, with the extra
                // argument 77 in jig mode 1.
                if (!InspecCommon._inspection_bss)
                {
                    if(InspecCommon._jig_mode == 1)
                        _find_center = Appenv.main.imgproc.findAfCircle(1, 77);
                    else
                        _find_center = Appenv.main.imgproc.findAfCircle(1);
                }
                else
                {
                    _find_center = Appenv.main.imgproc.findAfCircle3d();
                }

                DrawFoundCircle();
            }
            else
            {
                this.mCaptureImage.Source = mSrc;
            }

            CROP_MODE = !_crop_mode;
        }

        /// <summary>
        /// Draws on a Mat made from mSrc rather than on the current display, so repeated calls
        /// start from the plain capture. Nothing is drawn if no centre was found.
        /// </summary>
        private void DrawFoundCircle()
        {
            if (_find_center.X > 0 && _find_center.Y > 0)
            {
                var mat = mSrc.ToMat();

                // GRAY2BGR expects a single-channel source; the colour copy lets circles be drawn
                // in blue and red.
                Cv2.CvtColor(mat, mat, ColorConversionCodes.GRAY2BGR);

                //INPUTED POINT
                if (Appenv.main.imgproc.CENTERLIST.Count > 0)
                {
                    var data = Appenv.main.imgproc.CENTERLIST;
                    // Valid centres are blue and invalid ones red; numbers are written only when
                    // more than one centre is listed. Radius is half of _temp_width rounded, e.g.
                    // 102 gives 51.
                    for (int i = 0; i < data.Count; i++)
                    {
                        if (data.Count > 1)
                            Cv2.PutText(mat, $"{i + 1}", data[i].point, HersheyFonts.HersheyDuplex, 1.5, data[i].valid == true ? Scalar.Blue : Scalar.Red, 1);
                        Cv2.Circle(mat, data[i].point, (int)Math.Round(InspecCommon._temp_width / 2.0), data[i].valid == true ? Scalar.Blue : Scalar.Red, 2);
                    }
                }
                else
                {
                    // With an empty list, only the single found centre is drawn, in red.
                    Cv2.Circle(mat, _find_center, (int)Math.Round(InspecCommon._temp_width / 2.0), Scalar.Red, 2);
                }



                this.mCaptureImage.Source = mat.ToWriteableBitmap();
            }
        }

        /// <summary>
        /// Nudges the stored reference width by 0.1 pixel. A button whose name after its first five
        /// characters is "left" shrinks it, and any other name grows it. The value is then saved,
        /// the templates rebuilt and the circles redrawn.
        /// </summary>
        private void btn_tsize_Click(object sender, RoutedEventArgs e)
        {
            bool IsLeft = false;
            switch (((Button)sender).Name.Substring(5))
            {
                case "left":
                    IsLeft = true;
                    break;
                case "right":
                    IsLeft = false;
                    break;
            }

            XMLControl xmlReader = new XMLControl();

            if(InspecCommon._jig_mode == 1)
            {
                InspecCommon._ref_cladding_pixel2 += IsLeft == true ? -0.1 : 0.1;
                // Saved with one decimal, e.g. 120.04 is written as 120.0, while the value in
                // memory keeps its full precision.
                xmlReader.WriteConfig("Scope", "Cr2", string.Format("{0:F1}", InspecCommon._ref_cladding_pixel2));
            }
            else
            {
                InspecCommon._ref_cladding_pixel1 += IsLeft == true ? -0.1 : 0.1;
                xmlReader.WriteConfig("Scope", "Cr1", string.Format("{0:F1}", InspecCommon._ref_cladding_pixel1));
            }          

            xmlReader = null;

            Appenv.main.imgproc.makeTemplate();
            DrawFoundCircle();
        }

        #region UI DRAG EVENT

        /// <summary>
        /// A press inside the visible rectangle moves it; any other press starts a new zero-size
        /// rectangle at the cursor. Capturing the mouse keeps move and release events coming even
        /// outside the canvas.
        /// </summary>
        private void DragCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.mCaptureImage.Source == null)
                return;

            Point pos = e.GetPosition(this.DragCanvas);

            // 1. 박스가 있고, 그 박스 안을 클릭한 경우 → 이동
            if (this.SelectRect.Visibility == Visibility.Visible && IsPointInsideRect(pos, this.SelectRect))
            {
                _currentMode = DragMode.Moving;

                double left = Canvas.GetLeft(this.SelectRect);
                double top = Canvas.GetTop(this.SelectRect);
                // Keeping the grab offset holds the rectangle under the same grab point during the
                // move.
                _moveOffset = new Point(pos.X - left, pos.Y - top);
            }
            // 2. 그 외 → 신규 생성
            else
            {
                _currentMode = DragMode.Creating;
                _startPoint = pos;

                Canvas.SetLeft(this.SelectRect, _startPoint.X);
                Canvas.SetTop(this.SelectRect, _startPoint.Y);
                this.SelectRect.Width = 0;
                this.SelectRect.Height = 0;
                this.SelectRect.Visibility = Visibility.Visible;
            }

            this.DragCanvas.CaptureMouse();
        }

        private void DragCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (_currentMode == DragMode.None)
                return;

            Point pos = e.GetPosition(this.DragCanvas);

            if (_currentMode == DragMode.Moving)
            {
                double newLeft = pos.X - _moveOffset.X;
                double newTop = pos.Y - _moveOffset.Y;

                // 캔버스 경계 내로 제한
                newLeft = Math.Max(0, Math.Min(newLeft, this.DragCanvas.ActualWidth - this.SelectRect.Width));
                newTop = Math.Max(0, Math.Min(newTop, this.DragCanvas.ActualHeight - this.SelectRect.Height));

                Canvas.SetLeft(this.SelectRect, newLeft);
                Canvas.SetTop(this.SelectRect, newTop);
            }
            else if (_currentMode == DragMode.Creating)
            {
                // Min and Abs allow dragging in any direction: from (300,200) to (100,250) gives
                // left 100, top 200 and size 200 × 50.
                double x = Math.Min(_startPoint.X, pos.X);
                double y = Math.Min(_startPoint.Y, pos.Y);
                double width = Math.Abs(pos.X - _startPoint.X);
                double height = Math.Abs(pos.Y - _startPoint.Y);

                Canvas.SetLeft(this.SelectRect, x);
                Canvas.SetTop(this.SelectRect, y);
                this.SelectRect.Width = width;
                this.SelectRect.Height = height;
            }

            UpdatePixelInfo();
        }

        /// <summary>
        /// Ends either kind of drag and releases the capture; the rectangle stays where it is.
        /// </summary>
        private void DragCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_currentMode == DragMode.None)
                return;

            _currentMode = DragMode.None;
            this.DragCanvas.ReleaseMouseCapture();

            UpdatePixelInfo();
        }

        /// <summary>
        /// Edges count as inside; uses the current Canvas position and the set Width and Height.
        /// </summary>
        private bool IsPointInsideRect(Point point, FrameworkElement rect)
        {
            double left = Canvas.GetLeft(rect);
            double top = Canvas.GetTop(rect);
            double right = left + rect.Width;
            double bottom = top + rect.Height;

            return point.X >= left && point.X <= right && point.Y >= top && point.Y <= bottom;
        }

        /// <summary>
        /// Shows the selection size in image pixels, e.g. 150 × 2.0 gives 300.0 px; the text is
        /// empty only when both sizes are 0.
        /// </summary>
        private void UpdatePixelInfo()
        {
            if (this.SelectRect.Width != 0 || this.SelectRect.Height != 0)
                this.TxtSizeInfo.Text = string.Format("{0:F1} px X {1:F1} px", this.SelectRect.Width * _scale_x, this.SelectRect.Height * _scale_y);
            else
                this.TxtSizeInfo.Text = string.Empty;
        }

        #endregion
    }
}
