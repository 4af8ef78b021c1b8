/*
 * Prepares and measures the inspection images held by ImageProcess. CopyImage builds grayImage,
 * the blurred gaussImage and the CLAHE-equalized afImage from one color frame. CopyImageGray
 * instead replaces only grayImage, under syncLock. CalcHistogram reads grayImage and stores its
 * statistics in productCal. The other methods are pixel helpers and WPF/GDI+ image converters that
 * encode through memory streams.
 */
using OpenCvSharp;
using OpenCvSharp.GdipExtensions;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using Point = OpenCvSharp.Point;
using Range = OpenCvSharp.Range;
using Rect = OpenCvSharp.Rect;
using Size = OpenCvSharp.Size;

namespace SolvoDor.Insp
{
    public partial class ImageProcess
    {


        #region Dark처리 히스토그램   
        /// <summary>
        /// The histogram landmarks come only from pixels inside a radius-350 circle at the image
        /// center. The intensity statistics come from the whole image or from a template region,
        /// depending on _inspection_mode.
        /// </summary>
        public void CalcHistogram(double _height)
        {
            Point pos = default;
            pos.X = grayImage.Cols / 2;
            pos.Y = grayImage.Rows / 2;

            var mask = new Mat(grayImage.Rows, grayImage.Cols, MatType.CV_8UC1, new Scalar(0));
            Cv2.Circle(mask, pos.X, pos.Y, 350, new Scalar(255), -1);

            Mat hist = new Mat();
            int[] hisSize = { 256 };
            Rangef[] hisRange = { new Rangef(0, 256) };
            Cv2.CalcHist(new[] { grayImage }, new[] { 0 }, mask, hist, 1, hisSize, hisRange);


            Cv2.MinMaxLoc(hist, out _, out double maxVal);
            var min = 0;
            var min_cnt = 0;
            var max = 0;
            int min_val = 0;
            // Scales the bins so the tallest reads 260. After rounding, a bin counts as occupied
            // only if it holds more than about 1/520 of the peak count. A zero peak zeroes every
            // bin, which leaves min, max and min_val at 0.
            hist *= maxVal != 0 ? 260 / maxVal : 0.0;
            {
                var loopTo3 = hisSize[0];
                // Starting from bin 1, min is the first occupied bin, max the last, and min_val
                // the tallest bin within 30 levels above min. For example, occupied bins 12 to 200
                // with the peak at 20 give min 12, max 200 and min_val 20.
                for (var i = 1; i < loopTo3; i++)
                {
                    var val = (int)Math.Round(hist.At<float>(i));
                    if (val > 0)
                    {
                        if (min == 0)
                            min = i;
                        if (i < min + 30 && val > min_cnt)
                        {
                            min_cnt = val;
                            min_val = i;
                        }

                        max = i;
                    }
                }
            }

            if (InspecCommon._inspection_mode == 0)
            {


                Scalar _mean, _sd;
                Cv2.MeanStdDev(grayImage, out _mean, out _sd);

                productCal.height = _height;
                productCal.mean = _mean.Val0;
                productCal.sd = _sd.Val0;
                productCal.clad = min_val;
                productCal.min = min;
                productCal.max = max;
                return;
            }
            // The rectangle is three template widths wide and two heights tall, centered on the
            // image center. OpenCV throws if it crosses the grayImage border.
            var templateRoi = new Rect((int)Math.Round(pos.X - InspecCommon._temp_width - InspecCommon._temp_width / 2.0), (int)Math.Round(pos.Y - InspecCommon._temp_height), (int)Math.Round(InspecCommon._temp_width * 3.0), (int)Math.Round(InspecCommon._temp_height * 2.0));
            using (var crop = new Mat(grayImage, templateRoi))
            {
                Mat lapCanny = new Mat();

                Cv2.Canny(crop, lapCanny, 50, 150, 3, false);

                Mat gradX = new Mat();
                Mat gradY = new Mat();

                Cv2.Sobel(crop, gradX, MatType.CV_64F, 1, 0, 3, 1, 0, BorderTypes.Reflect101);
                Cv2.Sobel(crop, gradY, MatType.CV_64F, 0, 1, 3, 1, 0, BorderTypes.Reflect101);

                Mat magnitude = new Mat();
                Cv2.Magnitude(gradX, gradY, magnitude);

                Scalar _mean, _sd;
                Cv2.MeanStdDev(crop, out _mean, out _sd);


                productCal.height = _height;
                // In this branch mean is the crop's average Sobel gradient magnitude, not its
                // brightness, while sd stays the crop's intensity deviation.
                productCal.mean = magnitude.Mean().Val0;
                productCal.sd = _sd.Val0;
                productCal.clad = min_val;
                productCal.min = min;
                productCal.max = max;


            }
        }
        #endregion



        #region CvtGray3CH 설정값 적용
        public void CopyImage(Mat src)
        {
            colorImage = src.Clone();
            baseImage = colorImage.Clone();

            // The frame is read as BGRA. The blur uses a square _gaus_val1 kernel, which OpenCV
            // requires to be odd or zero, and _gaus_val2 as sigma on both axes.
            Cv2.CvtColor(baseImage, grayImage, ColorConversionCodes.BGRA2GRAY);
            Cv2.GaussianBlur(grayImage, gaussImage, new Size(InspecCommon._gaus_val1, InspecCommon._gaus_val1), InspecCommon._gaus_val2, InspecCommon._gaus_val2, BorderTypes.Reflect101);

            CvtGray3CH();

        }
        #endregion

        #region 그레이 카피
        /// <summary>
        /// CopyTo resizes grayImage to the bitmap's size and channel count. Exceptions are
        /// swallowed, so a failed copy gives the caller no sign.
        /// </summary>
        public void CopyImageGray(Bitmap src)
        {
            if (src == null) return;

            try
            {
                using (var tempMat = BitmapConverter.ToMat(src))
                {
                    lock (syncLock)
                    {
                        if (grayImage == null || grayImage.IsDisposed)
                            grayImage = new Mat();

                        tempMat.CopyTo(grayImage);
                    }
                }
            }
            catch
            {

            }
        }
        #endregion


        #region 이미지 보정     
        /// <summary>
        /// CLAHE runs on the Lab lightness channel only, leaving the color channels unstretched,
        /// and the grayscale of the result goes to afImage.
        /// </summary>
        void CvtGray3CH()
        {
            using (var clahe = Cv2.CreateCLAHE(2.0, new OpenCvSharp.Size(8, 8)))
            using (var lab = new Mat())
            {
                Cv2.CvtColor(baseImage, lab, ColorConversionCodes.BGR2Lab);
                var labSplit = Cv2.Split(lab);
                clahe.Apply(labSplit[0], labSplit[0]);
                Cv2.Merge(labSplit, lab);
                Cv2.CvtColor(lab, lab, ColorConversionCodes.Lab2BGR);
                Cv2.CvtColor(lab, afImage, ColorConversionCodes.BGR2GRAY);
            }
        }
        #endregion

        #region 이미지 보정     
        /// <summary>
        /// Returns 255 * ((v - min) / (max - min)) ^ gamma, clamped to 0..255, as an 8-bit Mat, and
        /// src must be single-channel. For example, with min 50 and max 200, v 125 gives 128 at
        /// gamma 1 and 64 at gamma 2, v 30 gives 0, and v 250 gives 255.
        /// </summary>
        Mat AdjustGray(Mat src, int min, int max, float gamma)
        {
            Mat srcMat = new Mat(src.Rows, src.Cols, MatType.CV_32FC1, Scalar.All(min));
            Mat dstMat = new Mat(src.Rows, src.Cols, MatType.CV_32FC1, Scalar.All(max));
            Mat gammaMat = new Mat(src.Rows, src.Cols, MatType.CV_32FC1, Scalar.All(gamma));
            Mat tMat = new Mat(src.Rows, src.Cols, MatType.CV_32FC1, Scalar.All(0));
            Mat fMat = new Mat(src.Rows, src.Cols, MatType.CV_32FC1, Scalar.All(255));

            Mat dst = src.Clone();
            dst.ConvertTo(dst, MatType.CV_32FC1, 1, 0);

            // Clamping here turns values below min into 0 before Pow runs.
            dst = Limit((dst - srcMat) / (dstMat - srcMat), 0, 255);
            Mat tmp = new Mat();
            Cv2.Pow(dst, gamma, tmp);

            Mat dd = new Mat();
            Cv2.Multiply(tmp, (fMat - tMat), dd, 1, -1);
            dst = dd + tMat;
            dst = Limit(dst, 0, 255);
            dst.ConvertTo(dst, MatType.CV_8UC1);

            return dst;
        }

        /// <summary>
        /// Returns a clamped copy and leaves src unchanged. Rows are read as float, so src must be
        /// single-channel CV_32F.
        /// </summary>
        Mat Limit(Mat src, int min, int max)
        {
            Mat t = src.Clone();
            var rows = t.Rows;
            var cols = t.Cols;
            var loopTo = rows - 1;
            for (var y = 0; y <= loopTo; y++)
            {
                var rowSpan = t.RowSpan<float>(y);
                var loopTo1 = cols - 1;
                for (var x = 0; x <= loopTo1; x++)
                {
                    var value = rowSpan[x];
                    if (value < min)
                        rowSpan[x] = min;
                    else if (value > max)
                        rowSpan[x] = max;
                }
            }

            return t;
        }
        /// <summary>
        /// Works in place on an 8-bit single-channel src, one tile at a time: nonzero pixels below
        /// the tile threshold i are set to minVal. rect_size must be positive. Edge tiles shrink,
        /// so cols 10 with size 4 gives widths 4, 4 and 2.
        /// </summary>
        void DarkCompress(Mat src, int rect_size)
        {
            var rows = src.Rows;
            var cols = src.Cols;
            Mat tmp;
            int i;
            int j;
            double minVal;
            double maxVal;
            tmp = new Mat();
            for (var y = 0; y < rows; y += rect_size)
            {
                int dx;
                for (var x = 0; x < cols; x += rect_size)
                {
                    if (x + rect_size - 1 < cols)
                        dx = rect_size;
                    else
                        dx = cols - x;
                    int dy;
                    if (y + rect_size - 1 < rows)
                        dy = rect_size;
                    else
                        dy = rows - y;
                    // Only the tile's bottom row, after sorting, is read: i is its mean truncated
                    // to int and minVal is its smallest value.
                    Cv2.Sort(src[new Rect(x, y, dx, dy)], tmp, SortFlags.EveryRow);
                    i = (int)(double)Cv2.Mean(tmp[new Range(dy - 1, dy), new Range(0, dx)]);
                    Cv2.MinMaxLoc(tmp[new Range(dy - 1, dy), new Range(0, dx)], out minVal, out maxVal);
                    // A zero minimum falls back to i. A bottom row of 0, 10, 20, 30 gives i 15 and
                    // sets pixels 1..14 to 15. A row of 8, 10, 20, 30 gives i 17 and sets pixels
                    // 1..16 to 8.
                    minVal = minVal > 0 ? minVal : i;
                    if (i > 0)
                    {
                        var loopTo = y + dy;
                        for (var y1 = y; y1 < loopTo; y1++)
                        {
                            var loopTo1 = x + dx;
                            for (var x1 = x; x1 < loopTo1; x1++)
                            {
                                j = src.At<byte>(y1, x1);
                                if (j > 0 && j < i)
                                    src.At<byte>(y1, x1) = (byte)minVal;
                            }
                        }
                    }
                }
            }
        }
        #endregion


        #region BitmapImage 이미지 변환        
        public Bitmap ConvertBitmap(BitmapSource bitmapsource)
        {
            Bitmap bitmap;
            using (var outStream = new MemoryStream())
            {
                var enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                // GDI+ needs its stream for the whole life of the Bitmap. The Bitmap therefore
                // gets its own undisposed stream over copied bytes, and outStream can be disposed.
                bitmap = new Bitmap(new MemoryStream(outStream.ToArray()));
            }

            return bitmap;
        }
        public BitmapImage ConvertBitmapImage(WriteableBitmap wbm)
        {
            var bitmap = new BitmapImage();
            using (var outStream = new MemoryStream())
            {
                var enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(wbm));
                enc.Save(outStream);
                outStream.Seek(0, SeekOrigin.Begin);
                bitmap.BeginInit();
                // OnLoad decodes during EndInit, so outStream can be disposed afterward. The Seek
                // is needed because Save leaves the position at the end.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = outStream;
                bitmap.EndInit();
                bitmap.Freeze();
            }

            return bitmap;
        }
        public BitmapImage ConvertBitmapImage(System.Drawing.Image img)
        {
            var bitmap = new BitmapImage();
            using (var ms = new MemoryStream())
            {
                img.Save(ms, ImageFormat.Png);
                bitmap.BeginInit();
                // A separate stream over the copied bytes stays readable after ms is disposed.
                bitmap.StreamSource = new MemoryStream(ms.ToArray());
                bitmap.EndInit();
                bitmap.Freeze();   // WPF에서 UI에 안전하게 올라감
            }

            return bitmap;
        }
        /// <summary>
        /// The stream stays open as the image source. The result is not frozen, so it stays tied to
        /// the creating thread.
        /// </summary>
        public BitmapImage ConvertBitmapImage(Bitmap src)
        {
            var bitmap = new BitmapImage();
            var ms = new MemoryStream();
            src.Save(ms, ImageFormat.Bmp);
            bitmap.BeginInit();
            ms.Seek(0, SeekOrigin.Begin);
            bitmap.StreamSource = ms;
            bitmap.EndInit();

            return bitmap;
        }
        #endregion
    }
}
