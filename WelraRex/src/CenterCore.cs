/*
 * Runs single-image inspection steps with OpenCV on a shared set of working mats held by iProcess.
 * Restore or LoadCladdingTest fill mBase from mRGB and derive mGray, the blurred mGaus and the
 * contrast-limited mGrayC; since mGray starts empty, one of them has to run before the filter
 * methods. Most filter methods read mGray and return a new Mat. GetContrast and MixImage rewrite
 * mGray in place, while InvertImage, Dilate, Erode, findCircleNew and the circle overlay replace
 * or draw on mBase, so the next call sees those changes. WPF and GDI+ bitmap conversions and a
 * camera preview loop complete the class.
 */
using SolvoDor;
using SolvoDor.Data;
using SolvoDor.Insp;
using MaterialDesignThemes.Wpf;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Window = OpenCvSharp.Window;



namespace WelraRex
{
    /// <summary>
    /// Holds one image's working state; returned Mats are often the fields themselves, so a caller
    /// that edits them also edits what later calls read.
    /// </summary>
    public class iProcess
    {
        /// <summary>
        /// Source colour image as loaded; Restore copies it back into mBase, discarding any drawing
        /// made on mBase.
        /// </summary>
        public Mat mRGB;
        /// <summary>
        /// Working image that overlays are drawn on and that several operations replace;
        /// CreateGrayCLAHE and GetChannel read it as 3-channel BGR.
        /// </summary>
        public Mat mBase;
        /// <summary>
        /// Grayscale input for nearly every filter method; GetContrast and MixImage overwrite it in
        /// place.
        /// </summary>
        private Mat mGray;
        /// <summary>
        /// Contrast-limited grayscale built by CreateGrayCLAHE and handed out by GetClahe.
        /// </summary>
        private Mat mGrayC;
        /// <summary>
        /// Blurred copy of mGray; checkFringe thresholds it in place, so a second call works on the
        /// binary result.
        /// </summary>
        private Mat mGaus;
        private Mat mTemp;
        /// <summary>
        /// Edge map written by checkFringe.
        /// </summary>
        private Mat mResult;
        private Mat mResultW;
        private Mat mPits;
        private Mat filter_ud;
        private Mat filter_du;
        private Mat filter_lr;
        private Mat filter_rl;
        private Mat filter_lurd;
        private Mat filter_rdlu;
        private Mat filter_ruld;
        private Mat filter_ldru;
        private Mat filter_emb1;
        private Mat filter_emb2;
        private Mat filter_emb3;
        private Mat filter_emb4;
        /// <summary>
        /// Scalar channels follow OpenCV's BGR order, so (0, 128, 255) means full red, half green
        /// and no blue.
        /// </summary>
        Scalar COLOR_SCRATCH_FAIL;
        Scalar COLOR_DEFECTS_FAIL;
        Scalar COLOR_DEFECTS_NORMAL;
        Scalar COLOR_DEFECTS_IGNORE;
        Scalar COLOR_PITS_FAIL;
        Scalar COLOR_PITS_SMALL;
        Scalar COLOR_PITS_IGNORE;
        private int _test_core = 0;
        /// <summary>
        /// Allocates empty mats up front so OpenCV calls can write into them as outputs, then
        /// builds the default (non-strong) kernel set.
        /// </summary>
        public iProcess()
        {
            COLOR_SCRATCH_FAIL = new Scalar(0, 128, 255);
            COLOR_DEFECTS_FAIL = Scalar.Red;
            COLOR_DEFECTS_NORMAL = Scalar.Yellow;
            COLOR_DEFECTS_IGNORE = new Scalar(0, 255, 0);
            COLOR_PITS_FAIL = new Scalar(0, 128, 255);
            COLOR_PITS_SMALL = new Scalar(255, 0, 255);
            COLOR_PITS_IGNORE = new Scalar(255, 0, 255);

            mRGB = new Mat();
            mBase = new Mat();
            mGray = new Mat();
            mGrayC = new Mat();
            mGaus = new Mat();
            mTemp = new Mat();
            mResult = new Mat();
            mResultW = new Mat();
            mPits = new Mat();
            initFilters();
        }
        /// <summary>
        /// Builds directional difference kernels in pairs that are negatives of each other
        /// (filter_du is -filter_ud, and so on). With _strong each kernel sums a whole row, column
        /// or diagonal band of three taps per side, like a Prewitt mask; otherwise each kernel is a
        /// single +1/-1 tap pair across the centre. The four emb kernels are the same in both
        /// modes.
        /// </summary>
        private void initFilters(bool _strong = false)
        {
            if (_strong)
            {
                // Top row +1, bottom row -1: a flat area gives 0, and a pixel column going 10, 10,
                // 40 from top to bottom gives 3*10 - 3*40 = -90.
                filter_ud = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
                filter_ud.Set<float>(0, 0, 1f);
                filter_ud.Set<float>(0, 1, 1f);
                filter_ud.Set<float>(0, 2, 1f);
                filter_ud.Set<float>(1, 0, 0f);
                filter_ud.Set<float>(1, 1, 0f);
                filter_ud.Set<float>(1, 2, 0f);
                filter_ud.Set<float>(2, 0, -1f);
                filter_ud.Set<float>(2, 1, -1f);
                filter_ud.Set<float>(2, 2, -1f);
                filter_du = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
                filter_du.Set<float>(0, 0, -1f);
                filter_du.Set<float>(0, 1, -1f);
                filter_du.Set<float>(0, 2, -1f);
                filter_du.Set<float>(1, 0, 0f);
                filter_du.Set<float>(1, 1, 0f);
                filter_du.Set<float>(1, 2, 0f);
                filter_du.Set<float>(2, 0, 1f);
                filter_du.Set<float>(2, 1, 1f);
                filter_du.Set<float>(2, 2, 1f);
                filter_lr = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
                filter_lr.Set<float>(0, 0, 1f);
                filter_lr.Set<float>(0, 1, 0f);
                filter_lr.Set<float>(0, 2, -1f);
                filter_lr.Set<float>(1, 0, 1f);
                filter_lr.Set<float>(1, 1, 0f);
                filter_lr.Set<float>(1, 2, -1f);
                filter_lr.Set<float>(2, 0, 1f);
                filter_lr.Set<float>(2, 1, 0f);
                filter_lr.Set<float>(2, 2, -1f);
                filter_rl = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
                filter_rl.Set<float>(0, 0, -1f);
                filter_rl.Set<float>(0, 1, 0f);
                filter_rl.Set<float>(0, 2, 1f);
                filter_rl.Set<float>(1, 0, -1f);
                filter_rl.Set<float>(1, 1, 0f);
                filter_rl.Set<float>(1, 2, 1f);
                filter_rl.Set<float>(2, 0, -1f);
                filter_rl.Set<float>(2, 1, 0f);
                filter_rl.Set<float>(2, 2, 1f);
                filter_lurd = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
                filter_lurd.Set<float>(0, 0, 1f);
                filter_lurd.Set<float>(0, 1, 1f);
                filter_lurd.Set<float>(0, 2, 0f);
                filter_lurd.Set<float>(1, 0, 1f);
                filter_lurd.Set<float>(1, 1, 0f);
                filter_lurd.Set<float>(1, 2, -1f);
                filter_lurd.Set<float>(2, 0, 0f);
                filter_lurd.Set<float>(2, 1, -1f);
                filter_lurd.Set<float>(2, 2, -1f);
                filter_rdlu = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
                filter_rdlu.Set<float>(0, 0, -1f);
                filter_rdlu.Set<float>(0, 1, -1f);
                filter_rdlu.Set<float>(0, 2, 0f);
                filter_rdlu.Set<float>(1, 0, -1f);
                filter_rdlu.Set<float>(1, 1, 0f);
                filter_rdlu.Set<float>(1, 2, 1f);
                filter_rdlu.Set<float>(2, 0, 0f);
                filter_rdlu.Set<float>(2, 1, 1f);
                filter_rdlu.Set<float>(2, 2, 1f);
                filter_ruld = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
                filter_ruld.Set<float>(0, 0, 0f);
                filter_ruld.Set<float>(0, 1, 1f);
                filter_ruld.Set<float>(0, 2, 1f);
                filter_ruld.Set<float>(1, 0, -1f);
                filter_ruld.Set<float>(1, 1, 0f);
                filter_ruld.Set<float>(1, 2, 1f);
                filter_ruld.Set<float>(2, 0, -1f);
                filter_ruld.Set<float>(2, 1, -1f);
                filter_ruld.Set<float>(2, 2, 0f);
                filter_ldru = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
                filter_ldru.Set<float>(0, 0, 0f);
                filter_ldru.Set<float>(0, 1, -1f);
                filter_ldru.Set<float>(0, 2, -1f);
                filter_ldru.Set<float>(1, 0, 1f);
                filter_ldru.Set<float>(1, 1, 0f);
                filter_ldru.Set<float>(1, 2, -1f);
                filter_ldru.Set<float>(2, 0, 1f);
                filter_ldru.Set<float>(2, 1, 1f);
                filter_ldru.Set<float>(2, 2, 0f);
            }
            else
            {
                // Single taps: output is the pixel above minus the pixel below, e.g. 40 above and
                // 10 below gives 30.
                filter_ud = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
                filter_ud.Set<float>(0, 0, 0f);
                filter_ud.Set<float>(0, 1, 1f);
                filter_ud.Set<float>(0, 2, 0f);
                filter_ud.Set<float>(1, 0, 0f);
                filter_ud.Set<float>(1, 1, 0f);
                filter_ud.Set<float>(1, 2, 0f);
                filter_ud.Set<float>(2, 0, 0f);
                filter_ud.Set<float>(2, 1, -1f);
                filter_ud.Set<float>(2, 2, 0f);
                filter_du = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
                filter_du.Set<float>(0, 0, 0f);
                filter_du.Set<float>(0, 1, -1f);
                filter_du.Set<float>(0, 2, 0f);
                filter_du.Set<float>(1, 0, 0f);
                filter_du.Set<float>(1, 1, 0f);
                filter_du.Set<float>(1, 2, 0f);
                filter_du.Set<float>(2, 0, 0f);
                filter_du.Set<float>(2, 1, 1f);
                filter_du.Set<float>(2, 2, 0f);
                filter_lr = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
                filter_lr.Set<float>(0, 0, 0f);
                filter_lr.Set<float>(0, 1, 0f);
                filter_lr.Set<float>(0, 2, 0f);
                filter_lr.Set<float>(1, 0, 1f);
                filter_lr.Set<float>(1, 1, 0f);
                filter_lr.Set<float>(1, 2, -1f);
                filter_lr.Set<float>(2, 0, 0f);
                filter_lr.Set<float>(2, 1, 0f);
                filter_lr.Set<float>(2, 2, 0f);
                filter_rl = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
                filter_rl.Set<float>(0, 0, 0f);
                filter_rl.Set<float>(0, 1, 0f);
                filter_rl.Set<float>(0, 2, 0f);
                filter_rl.Set<float>(1, 0, -1f);
                filter_rl.Set<float>(1, 1, 0f);
                filter_rl.Set<float>(1, 2, 1f);
                filter_rl.Set<float>(2, 0, 0f);
                filter_rl.Set<float>(2, 1, 0f);
                filter_rl.Set<float>(2, 2, 0f);
                filter_lurd = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
                filter_lurd.Set<float>(0, 0, 1f);
                filter_lurd.Set<float>(0, 1, 0f);
                filter_lurd.Set<float>(0, 2, 0f);
                filter_lurd.Set<float>(1, 0, 0f);
                filter_lurd.Set<float>(1, 1, 0f);
                filter_lurd.Set<float>(1, 2, 0f);
                filter_lurd.Set<float>(2, 0, 0f);
                filter_lurd.Set<float>(2, 1, 0f);
                filter_lurd.Set<float>(2, 2, -1f);
                filter_rdlu = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
                filter_rdlu.Set<float>(0, 0, -1f);
                filter_rdlu.Set<float>(0, 1, 0f);
                filter_rdlu.Set<float>(0, 2, 0f);
                filter_rdlu.Set<float>(1, 0, 0f);
                filter_rdlu.Set<float>(1, 1, 0f);
                filter_rdlu.Set<float>(1, 2, 0f);
                filter_rdlu.Set<float>(2, 0, 0f);
                filter_rdlu.Set<float>(2, 1, 0f);
                filter_rdlu.Set<float>(2, 2, 1f);
                filter_ruld = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
                filter_ruld.Set<float>(0, 0, 0f);
                filter_ruld.Set<float>(0, 1, 0f);
                filter_ruld.Set<float>(0, 2, 1f);
                filter_ruld.Set<float>(1, 0, 0f);
                filter_ruld.Set<float>(1, 1, 0f);
                filter_ruld.Set<float>(1, 2, 0f);
                filter_ruld.Set<float>(2, 0, -1f);
                filter_ruld.Set<float>(2, 1, 0f);
                filter_ruld.Set<float>(2, 2, 0f);
                filter_ldru = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
                filter_ldru.Set<float>(0, 0, 0f);
                filter_ldru.Set<float>(0, 1, 0f);
                filter_ldru.Set<float>(0, 2, -1f);
                filter_ldru.Set<float>(1, 0, 0f);
                filter_ldru.Set<float>(1, 1, 0f);
                filter_ldru.Set<float>(1, 2, 0f);
                filter_ldru.Set<float>(2, 0, 1f);
                filter_ldru.Set<float>(2, 1, 0f);
                filter_ldru.Set<float>(2, 2, 0f);
            }
            // Diagonal two-tap kernels: emb1 is bottom-right minus top-left and emb3 its negative;
            // emb2 and emb4 use the other diagonal.
            filter_emb1 = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
            filter_emb1.Set<float>(0, 0, -1f);
            filter_emb1.Set<float>(0, 1, 0f);
            filter_emb1.Set<float>(0, 2, 0f);
            filter_emb1.Set<float>(1, 0, 0f);
            filter_emb1.Set<float>(1, 1, 0f);
            filter_emb1.Set<float>(1, 2, 0f);
            filter_emb1.Set<float>(2, 0, 0f);
            filter_emb1.Set<float>(2, 1, 0f);
            filter_emb1.Set<float>(2, 2, 1f);
            filter_emb2 = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
            filter_emb2.Set<float>(0, 0, 0f);
            filter_emb2.Set<float>(0, 1, 0f);
            filter_emb2.Set<float>(0, 2, -1f);
            filter_emb2.Set<float>(1, 0, 0f);
            filter_emb2.Set<float>(1, 1, 0f);
            filter_emb2.Set<float>(1, 2, 0f);
            filter_emb2.Set<float>(2, 0, 1f);
            filter_emb2.Set<float>(2, 1, 0f);
            filter_emb2.Set<float>(2, 2, 0f);
            filter_emb3 = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
            filter_emb3.Set<float>(0, 0, 1f);
            filter_emb3.Set<float>(0, 1, 0f);
            filter_emb3.Set<float>(0, 2, 0f);
            filter_emb3.Set<float>(1, 0, 0f);
            filter_emb3.Set<float>(1, 1, 0f);
            filter_emb3.Set<float>(1, 2, 0f);
            filter_emb3.Set<float>(2, 0, 0f);
            filter_emb3.Set<float>(2, 1, 0f);
            filter_emb3.Set<float>(2, 2, -1f);
            filter_emb4 = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
            filter_emb4.Set<float>(0, 0, 0f);
            filter_emb4.Set<float>(0, 1, 0f);
            filter_emb4.Set<float>(0, 2, 1f);
            filter_emb4.Set<float>(1, 0, 0f);
            filter_emb4.Set<float>(1, 1, 0f);
            filter_emb4.Set<float>(1, 2, 0f);
            filter_emb4.Set<float>(2, 0, -1f);
            filter_emb4.Set<float>(2, 1, 0f);
            filter_emb4.Set<float>(2, 2, 0f);
        }
        /// <summary>
        /// Releases the native buffers of the nine working mats.
        /// </summary>
        public void releaseObject()
        {
            if (mRGB != null) mRGB.Release();
            if (mBase != null) mBase.Release();
            if (mGray != null) mGray.Release();
            if (mGrayC != null) mGrayC.Release();
            if (mGaus != null) mGaus.Release();
            if (mTemp != null) mTemp.Release();
            if (mResult != null) mResult.Release();
            if (mResultW != null) mResultW.Release();
            if (mPits != null) mPits.Release();
        }
        public int[] CopyImageHist(System.Drawing.Bitmap src)
        {
            int[] histogram = new int[256];

            return histogram;
        }
        /// <summary>
        /// Rebuilds the whole working state from mRGB. The order matters: mBase has to be a fresh
        /// colour copy before CreateGrayCLAHE reads it, and mGray has to exist before the blur.
        /// Kernel size and sigma come from InspecCommon.
        /// </summary>
        public Mat Restore()
        {
            mBase = mRGB.Clone();
            Cv2.CvtColor(mBase, mGray, ColorConversionCodes.RGB2GRAY);
            Cv2.GaussianBlur(mGray, mGaus, new OpenCvSharp.Size(InspecCommon._gaus_val1, InspecCommon._gaus_val1), InspecCommon._gaus_val2, InspecCommon._gaus_val2);
            CreateGrayCLAHE();
            return mBase;
        }
        /// <summary>
        /// Replaces the grayscale input with a copy of src, so later filters run on it; mBase,
        /// mGaus and mGrayC are left as they are.
        /// </summary>
        public void ApplyMat(Mat src)
        {
            mGray = src.Clone();
        }
        /// <summary>
        /// val1 is the square kernel size, which OpenCV requires to be odd or zero; val2 is used as
        /// both sigma X and sigma Y. mGray is not changed.
        /// </summary>
        public Mat GaussionBlur(int val1, int val2)
        {
            Mat dst = new Mat();
            Cv2.GaussianBlur(mGray, dst, new OpenCvSharp.Size(val1, val1), val2, val2);
            return dst;
        }
        /// <summary>
        /// Diameter -1 makes OpenCV derive the neighbourhood from the spatial sigma (val2); val1 is
        /// the colour sigma.
        /// </summary>
        public Mat BilateralFilter(int val1, int val2)
        {
            Mat dst = new Mat();

            Cv2.BilateralFilter(mGray, dst, -1, val1, val2);
            return dst;
        }
        /// <summary>
        /// val1 and val2 are the hysteresis thresholds; aperture 3 and the L1 gradient norm are
        /// fixed.
        /// </summary>
        public Mat Canny(int val1, int val2)
        {
            Mat dst = new Mat();

            Cv2.Canny(mGray, dst, val1, val2, 3, false);
            return dst;
        }
        /// <summary>
        /// val1 and val2 are the x and y derivative orders. With an 8-bit output depth, negative
        /// responses saturate to 0, so only one direction of each edge shows.
        /// </summary>
        public Mat Sobel(int val1, int val2)
        {
            Mat dst = new Mat();

            Cv2.Sobel(mGray, dst, MatType.CV_8UC1, val1, val2, 3);
            return dst;
        }
        /// <summary>
        /// Scharr needs exactly one of val1 and val2 to be 1 and the other 0.
        /// </summary>
        public Mat Scharr(int val1, int val2)
        {
            Mat dst = new Mat();

            Cv2.Scharr(mGray, dst, MatType.CV_8UC1, val1, val2);
            return dst;
        }
        /// <summary>
        /// Kernel size is fixed at 11; negative responses saturate to 0 in the 8-bit output.
        /// </summary>
        public Mat Laplacian(int val1, int val2)
        {
            Mat dst = new Mat();

            Cv2.Laplacian(mGray, dst, MatType.CV_8UC1, 11);
            return dst;
        }
        /// <summary>
        /// Each kernel is half the central difference along one axis: xSobelFlat2 takes the pixels
        /// above and below, ySobelFlat2 those left and right. Filter2D correlates without flipping
        /// the kernel. The magnitude is never negative and the +128 offset lifts it, so output runs
        /// from 128 upward and saturates at 255: a vertical step of 40 with no horizontal change
        /// gives 20, stored as 148.
        /// </summary>
        public Mat SobelMagnitude()
        {
            float[] ySobelFlat2 = new float[] { 0.0f, 0.0f, 0.0f, -0.5f, 0.0f, 0.5f, 0.0f, 0.0f, 0.0f };
            float[] xSobelFlat2 = new float[] { 0.0f, -0.5f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.5f, 0.0f };

            Mat xKernel = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
            xKernel.SetArray(xSobelFlat2);
            Mat yKernel = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
            yKernel.SetArray(ySobelFlat2);

            Mat xFiltered = new Mat();
            Cv2.Filter2D(mGray, xFiltered, MatType.CV_32FC1, xKernel);

            Mat yFiltered = new Mat();
            Cv2.Filter2D(mGray, yFiltered, MatType.CV_32FC1, yKernel);

            Mat gradientMagnitude = new Mat();
            Cv2.Magnitude(xFiltered, yFiltered, gradientMagnitude);

            gradientMagnitude.ConvertTo(gradientMagnitude, MatType.CV_8UC1, 1, 128);
            return gradientMagnitude;
        }
        /// <summary>
        /// Pixels strictly above val1 become val2 and all others become 0.
        /// </summary>
        public Mat Threshold(int val1, int val2)
        {
            Mat dst = new Mat();

            Cv2.Threshold(mGray, dst, val1, val2, ThresholdTypes.Binary);
            return dst;
        }
        /// <summary>
        /// val1 is the neighbourhood size (odd, greater than 1) and val2 is the constant subtracted
        /// from the Gaussian-weighted local mean; a pixel above that local threshold becomes 255.
        /// </summary>
        public Mat AdaptiveThreshold(int val1, int val2)
        {
            Mat dst = new Mat();

            Cv2.AdaptiveThreshold(mGray, dst, 255, AdaptiveThresholdTypes.GaussianC, ThresholdTypes.Binary, val1, val2);
            return dst;
        }
        /// <summary>
        /// Stretches the range linearly so the darkest pixel maps to val1 and the brightest to
        /// val2: with grays 50..150 and (0, 255), 100 becomes 127.5 before rounding.
        /// </summary>
        public Mat Normalize(int val1, int val2)
        {
            Mat dst = new Mat();

            Cv2.Normalize(mGray, dst, val1, val2, NormTypes.MinMax);
            return dst;
        }
        /// <summary>
        /// Mean-shift filtering needs a 3-channel 8-bit image, hence the gray-to-RGB step; the
        /// spatial radius is 50 and the colour radius 30.
        /// </summary>
        public Mat MeanShiftFilter()
        {
            Mat dst1 = new Mat();
            Mat dst = new Mat();

            Cv2.CvtColor(mGray, dst1, ColorConversionCodes.GRAY2RGB);
            Cv2.PyrMeanShiftFiltering(dst1, dst, 50, 30);
            return dst;
        }
        public Mat Test(ProfileItem _profile)
        {

            return mBase;
        }

        /// <summary>
        /// Takes the centre point from imgproc.findAfCircle and draws the profile's circles onto
        /// mBase around it.
        /// </summary>
        public Mat FindCenterCircle(ProfileItem _profile)
        {
            drawCircle(Appenv.main.imgproc.findAfCircle(1), _profile);
            return mBase;
        }
        /// <summary>
        /// Radii are diameter times InspecCommon._img_ratio, truncated to int before halving:
        /// diameter 9 at ratio 1.5 gives 13.5, then 13, then radius 6. Core is white and cladding
        /// yellow, and each zone uses its own colour string.
        /// </summary>
        private void drawCircle(OpenCvSharp.Point _center, ProfileItem _profile)
        {
            Cv2.Circle(mBase, _center, (int)(_profile.coreDiameter * InspecCommon._img_ratio) / 2, Scalar.White, 1, LineTypes.Link8);
            Cv2.Circle(mBase, _center, (int)(_profile.claddingDiameter * InspecCommon._img_ratio) / 2, Scalar.Yellow, 1, LineTypes.Link8);
            // Reads zoneList up to zoneCount, so the list must hold at least that many entries.
            for (int i = 0; i < _profile.zoneCount; i++)
            {
                // The zone colour string goes through the WPF ColorConverter, which throws on text
                // it cannot parse; the channels are then reordered to B, G, R because OpenCV draws
                // in BGR.
                System.Windows.Media.Color _cl = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(_profile.zoneList[i].color);
                Cv2.Circle(mBase, _center, (int)(_profile.zoneList[i].outerDiameter * InspecCommon._img_ratio) / 2, new Scalar(_cl.B, _cl.G, _cl.R), 1, LineTypes.Link8);
            }
        }
        /// <summary>
        /// Marks flat regions: each pixel is compared with the one the iterator yielded just before
        /// it, and where they differ by less than 3 the white canvas gets the difference (0, 1 or
        /// 2); steeper steps stay 255. Row 0 compares each pixel with itself and so becomes all 0.
        /// On later rows the first pixel is compared with the last pixel of the row above, because
        /// nPrevColor carries over. Row values 100, 101, 110 give 1 at 101 and leave 255 at 110.
        /// The result replaces mBase.
        /// </summary>
        public Mat findCircleNew()
        {
            Mat src = new Mat(mGray.Rows, mGray.Cols, MatType.CV_8UC1, new Scalar(255));
            int nWidth = src.Cols;
            int nHeight = src.Rows;
            int nGap = 0;
            int nCol;
            int nCurrColor;
            int nPrevColor = 255;
            for (int r = 0; r < nHeight; r++)
            {
                nCol = 0;
                foreach (LineIterator.Pixel _it in new LineIterator(mGray, new OpenCvSharp.Point(0, r), new OpenCvSharp.Point(nWidth, r)))
                {
                    nCurrColor = _it.GetValue<byte>();
                    if (r == 0) nPrevColor = nCurrColor;

                    nGap = Math.Abs(nPrevColor - nCurrColor);
                    if (nGap < 3)
                    {
                        src.Set<byte>(r, nCol, (byte)nGap);
                    }
                    nPrevColor = nCurrColor;
                    nCol++;
                }
            }
            mBase = src.Clone();
            return mBase;
        }


        /// <summary>
        /// Opens an OpenCV window titled name_zone for zones 0 to 8; any other zone shows nothing.
        /// </summary>
        private void DebugInspection(string _name, int _zone, Mat _mat)
        {
            switch (_zone)
            {
                case 0: new Window(string.Format("{0}_{1}", _name, _zone), _mat); break;
                case 1: new Window(string.Format("{0}_{1}", _name, _zone), _mat); break;
                case 2: new Window(string.Format("{0}_{1}", _name, _zone), _mat); break;
                case 3: new Window(string.Format("{0}_{1}", _name, _zone), _mat); break;
                case 4: new Window(string.Format("{0}_{1}", _name, _zone), _mat); break;
                case 5: new Window(string.Format("{0}_{1}", _name, _zone), _mat); break;
                case 6: new Window(string.Format("{0}_{1}", _name, _zone), _mat); break;
                case 7: new Window(string.Format("{0}_{1}", _name, _zone), _mat); break;
                case 8: new Window(string.Format("{0}_{1}", _name, _zone), _mat); break;
            }
        }

        public Mat ScratchTest(int _mode, int _val1, int _val2)
        {
            return ScratchTestHM(_mode, _val1, _val2);
        }
        private Mat ScratchTestHM(int _mode, int _val1, int _val2)
        {
            return mBase;
        }
        public Mat CoreInvert()
        {
 

            return mBase;
        }

        /// <summary>
        /// Equalizes only the L (lightness) plane in Lab space with clip limit 2.0 over an 8x8 tile
        /// grid, so local contrast rises without shifting hue. The result is then taken back to BGR
        /// and on to gray in mGrayC. mBase must be 8-bit, 3-channel BGR, as Restore leaves it.
        /// </summary>
        private void CreateGrayCLAHE()
        {
            using (var clahe1 = Cv2.CreateCLAHE(2.0, new OpenCvSharp.Size(8, 8)))
            using (Mat lab = new Mat())
            {
                Cv2.CvtColor(mBase, lab, ColorConversionCodes.BGR2Lab);
                Mat[] labPlanes = Cv2.Split(lab);
                clahe1.Apply(labPlanes[0], labPlanes[0]);
                Cv2.Merge(labPlanes, lab);
                Cv2.CvtColor(lab, lab, ColorConversionCodes.Lab2BGR);
                Cv2.CvtColor(lab, mGrayC, ColorConversionCodes.BGR2GRAY);
            }
        }
        /// <summary>
        /// Same as the parameterless CreateGrayCLAHE, with the clip limit and square tile grid size
        /// passed in.
        /// </summary>
        private void CreateGrayCLAHE(double clipLimit, int gridSize)
        {
            using (var clahe1 = Cv2.CreateCLAHE(clipLimit, new OpenCvSharp.Size(gridSize, gridSize)))
            using (Mat lab = new Mat()) 
            {
                Cv2.CvtColor(mBase, lab, ColorConversionCodes.BGR2Lab);
                Mat[] labPlanes = Cv2.Split(lab);
                clahe1.Apply(labPlanes[0], labPlanes[0]);
                Cv2.Merge(labPlanes, lab);
                Cv2.CvtColor(lab, lab, ColorConversionCodes.Lab2BGR);
                Cv2.CvtColor(lab, mGrayC, ColorConversionCodes.BGR2GRAY);
            }
        }
        /// <summary>
        /// Returns the field itself rather than a copy, so changes made by the caller show up in
        /// later reads.
        /// </summary>
        public Mat GetClahe()
        {
            return mGrayC;
        }
        /// <summary>
        /// Parses nine strings in row-major order into a 3x3 float kernel. Any entry that
        /// float.TryParse rejects returns null, and fewer than nine entries throw. The 16-bit
        /// signed filter output keeps negative responses; the +128 offset then centres them in 8
        /// bits, so -50 becomes 78, 0 becomes 128, and anything above 127 saturates to 255.
        /// </summary>
        public Mat MakeFilter2D(string[] _filter)
        {
            float tmp_val = 1;
            Mat _a = new Mat(3, 3, MatType.CV_32FC1, new Scalar(0));
            if (float.TryParse(_filter[0], out tmp_val) == false)
                return null;
            _a.Set(0, 0, tmp_val);
            if (float.TryParse(_filter[1], out tmp_val) == false)
                return null;
            _a.Set(0, 1, tmp_val);
            if (float.TryParse(_filter[2], out tmp_val) == false)
                return null;
            _a.Set(0, 2, tmp_val);
            if (float.TryParse(_filter[3], out tmp_val) == false)
                return null;
            _a.Set(1, 0, tmp_val);
            if (float.TryParse(_filter[4], out tmp_val) == false)
                return null;
            _a.Set(1, 1, tmp_val);
            if (float.TryParse(_filter[5], out tmp_val) == false)
                return null;
            _a.Set(1, 2, tmp_val);
            if (float.TryParse(_filter[6], out tmp_val) == false)
                return null;
            _a.Set(2, 0, tmp_val);
            if (float.TryParse(_filter[7], out tmp_val) == false)
                return null;
            _a.Set(2, 1, tmp_val);
            if (float.TryParse(_filter[8], out tmp_val) == false)
                return null;
            _a.Set(2, 2, tmp_val);

            Mat dst = new Mat();

            Cv2.Filter2D(mGray, dst, MatType.CV_16S, _a);
            dst.ConvertTo(dst, MatType.CV_8UC1, 1, 128);
            return dst;
        }
        /// <summary>
        /// mBase is in BGR order, so channel 1 returns the last plane (red), 2 green and 3 the
        /// first plane (blue). Images with fewer than three planes, or any other channel number,
        /// return mBase itself.
        /// </summary>
        public Mat GetChannel(int _ch)
        {
            Mat[] mDbg = Cv2.Split(mBase);
            if (mDbg.Length < 3) return mBase;

            switch (_ch)
            {
                case 1: return mDbg[2];
                case 2: return mDbg[1];
                case 3: return mDbg[0];
                default: return mBase;
            }
        }
        /// <summary>
        /// Both sliders are centred at 100, so 100/100 means no change. Above 100, contrast widens
        /// a band around mid-gray: _contrast 150 gives delta 63.5 and alpha 255/128, about 1.99,
        /// with beta about -126.5 at brightness 100. At or below 100 it narrows: _contrast 50 gives
        /// delta 64, alpha about 0.50 and beta 64 plus half the brightness shift. The result is
        /// written back into mGray with saturation to 0..255.
        /// </summary>
        public Mat GetContrast(int _brightness, int _contrast)
        {
            int brightness = _brightness - 100;
            int contrast = _contrast - 100;
            double alpha, beta;
            if (contrast > 0)
            {
                double delta = 127.0 * contrast / 100;
                alpha = 255 / (255 - delta * 2);
                beta = alpha * (brightness - delta);
            }
            else
            {
                double delta = -128.0 * contrast / 100;
                alpha = (256 - delta * 2) / 255.0;
                beta = alpha * brightness + delta;
            }
            mGray.ConvertTo(mGray, MatType.CV_8UC1, alpha, beta);
            return mGray;
        }
        /// <summary>
        /// Same mapping as the mGray overload, applied in place to src, which is also returned.
        /// </summary>
        public Mat GetContrast(Mat src, int _brightness, int _contrast)
        {
            int brightness = _brightness - 100;
            int contrast = _contrast - 100;
            double alpha, beta;
            if (contrast > 0)
            {
                double delta = 127.0 * contrast / 100;
                alpha = 255 / (255 - delta * 2);
                beta = alpha * (brightness - delta);
            }
            else
            {
                double delta = -128.0 * contrast / 100;
                alpha = (256 - delta * 2) / 255.0;
                beta = alpha * brightness + delta;
            }
            src.ConvertTo(src, MatType.CV_8UC1, alpha, beta);
            return src;
        }
        /// <summary>
        /// Gamma 0.5 gives an exponent of 2, which darkens mid-tones: 128 maps to (128/255)^2 *
        /// 255, about 64. The table is applied in place to mGray.
        /// </summary>
        public Mat MixImage(int _val1, int _val2)
        {
            double gamma = 0.5;
            byte[] gammaTable = new byte[256];
            for (int i = 0; i < gammaTable.Length; i++)
            {
                gammaTable[i] = (byte)(Math.Pow(i / 255.0, 1.0 / gamma) * 255);
            }

            Cv2.LUT(mGray, gammaTable, mGray);

            return mGray;
        }
        /// <summary>
        /// Loads a fixed capture file under Appenv.HomeDir and repeats Restore's steps, then passes
        /// mBase to imgproc.CopyImage. Any exception is caught, and mGray is returned as it stands
        /// at that point.
        /// </summary>
        public Mat LoadCladdingTest()
        {
            try
            {
                mRGB = Cv2.ImRead(string.Format("{0}\\capture\\20241106134548_MT5.png", Appenv.HomeDir), ImreadModes.Color);
                if (_test_core == 19)
                    _test_core = 0;
                mBase = mRGB.Clone();
                Cv2.CvtColor(mBase, mGray, ColorConversionCodes.RGB2GRAY);
                Cv2.GaussianBlur(mGray, mGaus, new OpenCvSharp.Size(InspecCommon._gaus_val1, InspecCommon._gaus_val1), InspecCommon._gaus_val2, InspecCommon._gaus_val2);
                CreateGrayCLAHE();
                Appenv.main.imgproc.CopyImage(mBase);
            }
            catch { }
            return mGray;
        }
        public Mat EquilizationImage(int _val1, int _val2)
        {
            return mGray;
        }

        /// <summary>
        /// Draws a 256-bin gray histogram of mGray as 1-pixel-wide bars on a 260x260 white canvas,
        /// scaled so the tallest bin reaches the top. When every bin is empty the scale becomes 0
        /// instead of dividing by zero. WaitKey blocks until a key is pressed in the window.
        /// </summary>
        public void CheckCladdingHistogram()
        {
            OpenCvSharp.Mat histImage = new Mat(new OpenCvSharp.Size(260, 260), MatType.CV_8UC3, Scalar.All(255));
            Mat histogram = new Mat();
            int[] histSize = { 256 };
            Rangef[] ranges = { new Rangef(0, 256) };
            Cv2.CalcHist(new[] { mGray }, new int[] { 0 }, new Mat(), histogram, 1, histSize, ranges);
            Cv2.MinMaxLoc(histogram, out double min, out double max);
            Scalar color = Scalar.All(100);
            histogram = histogram * (max != 0 ? 260d / max : 0d);
            for (int i = 0; i < histSize[0]; ++i)
            {
                int binW = (int)(260d / histSize[0]);
                Cv2.Rectangle(histImage, new OpenCvSharp.Point(i * binW, histImage.Rows - (int)histogram.Get<float>(i)),
                        new OpenCvSharp.Point((i + 1) * binW, histImage.Rows), color, -1, LineTypes.Link8);
            }
            using (new Window("Histogram", histImage, WindowFlags.FreeRatio | WindowFlags.AutoSize))
            {
                Cv2.WaitKey();
            }
        }
        /// <summary>
        /// Uses the same 260-high scaling and returns the first bin whose scaled height exceeds
        /// _thre. binW is (int)(260/256) = 1 times i, so the result equals the bin index. With a
        /// peak of 5200 counts the scale is 0.05, and a bin of 400 counts reaches 20. A result of 0
        /// can mean either bin 0 or no bin at all.
        /// </summary>
        private int CheckHistogram(int _thre)
        {
            int result = 0;
            Mat histogram = new Mat();
            int[] histSize = { 256 };
            Rangef[] ranges = { new Rangef(0, 256) };
            Cv2.CalcHist(new[] { mGray }, new int[] { 0 }, new Mat(), histogram, 1, histSize, ranges);
            Cv2.MinMaxLoc(histogram, out double min, out double max);
            histogram = histogram * (max != 0 ? 260d / max : 0d);
            for (int i = 0; i < histSize[0]; ++i)
            {
                int binW = (int)(260d / histSize[0]) * i;
                if ((int)histogram.Get<float>(i) > _thre)
                {
                    result = binW;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Searches only bins 135 to 255 for the first one whose scaled height exceeds 6, meaning a
        /// count above 6/260 of the tallest bin, about 2.3 percent. Returns 0 when none qualifies.
        /// </summary>
        private int CheckHistogram(Mat src)
        {
            int result = 0;
            Mat histogram = new Mat();
            int[] histSize = { 256 };
            Rangef[] ranges = { new Rangef(0, 256) };
            Cv2.CalcHist(new[] { src }, new int[] { 0 }, new Mat(), histogram, 1, histSize, ranges);
            Cv2.MinMaxLoc(histogram, out double min, out double max);
            histogram = histogram * (max != 0 ? 260d / max : 0d);
            for (int i = 135; i < histSize[0]; ++i)
            {
                if ((int)histogram.Get<float>(i) > 6)
                {
                    result = i;
                    break;
                }
            }
            return result;
        }
        public Mat CheckCladdingRemain()
        {
            return mBase;
        }

        public Mat DetectLineTest()
        {

            return mBase;
        }

        public Mat BatchTest(bool _inc)
        {
            return BatchTestHM(_inc);
        }
        private Mat BatchTestHM(bool _inc)
        {
            return mBase;
        }
        public Mat BatchTest2(ProfileItem _profile)
        {
            return BatchTest2HM(_profile);
        }
        private Mat BatchTest2HM(ProfileItem _profile)
        {
            return new Mat();
        }
        private bool isEqual(Vec4f l1, Vec4f l2)
        {
          return true;
        }
        public Mat EqualHist()
        {
            Mat dst = new Mat();

            Cv2.EqualizeHist(mGray, dst);
            return dst;
        }
        /// <summary>
        /// Maps the [_black, _white] range linearly onto 0..255 in float. With 50 and 150, gray 100
        /// gives 0.5 and then 127.5, stored as 128. Gray 30 gives -0.2, which clips to 0. Gray 200
        /// gives 1.5, which passes the first clip and becomes 382.5, then clips to 255.
        /// </summary>
        private Mat CreateGrayLevel(Mat ori, int _black, int _white, float _gamma)
        {
            Mat a = new Mat(ori.Rows, ori.Cols, MatType.CV_32FC1, Scalar.All(_black));
            Mat b = new Mat(ori.Rows, ori.Cols, MatType.CV_32FC1, Scalar.All(_white));
            Mat c = new Mat(ori.Rows, ori.Cols, MatType.CV_32FC1, Scalar.All(0));
            Mat d = new Mat(ori.Rows, ori.Cols, MatType.CV_32FC1, Scalar.All(255));

            Mat im = ori.Clone();
            im.ConvertTo(im, MatType.CV_32FC1, 1.0, 0);
            im = ClipImage((im - a) / (b - a), 0, 255);
            Mat new_im = new Mat();
            // Exponent 1.0 leaves the values unchanged.
            Cv2.Pow(im, 1.0, new_im);
            Mat new_im2 = new Mat();
            // Scales the normalized value by the full span d - c (255); adding c (0) afterwards
            // sets the lower end of the output range.
            Cv2.Multiply(new_im, (d - c), new_im2, 1.0, -1);
            im = new_im2 + c;
            im = ClipImage(im, 0, 255);
            im.ConvertTo(im, MatType.CV_8UC1, 1, 0);
            return im;
        }
        /// <summary>
        /// Clamps every element of a copy into [min, max]; the RowSpan&lt;float&gt; access requires
        /// a single-channel 32-bit float mat.
        /// </summary>
        private Mat ClipImage(Mat ori, int min, int max)
        {
            Mat img = ori.Clone();
            int rows = img.Rows;
            int cols = img.Cols;
            for (int i = 0; i < rows; i++)
            {
                Span<float> row = img.RowSpan<float>(i);
                for (int j = 0; j < cols; j++)
                {
                    float pixel = (float)row[j];

                    if (pixel < min)
                    {
                        row[j] = min;
                    }
                    else if (pixel > max)
                    {
                        row[j] = max;
                    }
                }
            }
            return img;
        }
        /// <summary>
        /// Looks at the four direct neighbours of (_r, _c). A neighbour outside the image gets the
        /// value that can never win, 0 when looking for the brightest and 255 when looking for the
        /// darkest. Darker mode takes the minimum and, if it lies more than 2 below _clad, pulls it
        /// to _clad - 1: with _clad 100 and neighbours 90, 120, 130, 140 the result is 99. Brighter
        /// mode mirrors this with the maximum, capped at _clad + 1.
        /// </summary>
        private int MatchFillColor(Mat img, int _clad, int _r, int _c, bool _brighter)
        {
            int result;
            int _maxR = img.Rows - 1;
            int _maxC = img.Cols - 1;
            int _val1 = _brighter ? 0 : 255;
            int _val2 = _brighter ? 0 : 255;
            int _val3 = _brighter ? 0 : 255;
            int _val4 = _brighter ? 0 : 255;
            if (_r > 0) _val1 = img.At<byte>(_r - 1, _c);
            if (_r < _maxR) _val2 = img.At<byte>(_r + 1, _c);
            if (_c > 0) _val3 = img.At<byte>(_r, _c - 1);
            if (_c < _maxC) _val4 = img.At<byte>(_r, _c + 1);

            if (_brighter == false)
            {
                int b1 = (_val1 > _val2 ? _val2 : _val1);
                int b2 = (_val3 > _val4 ? _val4 : _val3);
                result = (b1 > b2 ? b2 : b1);
                if (result < (_clad - 2)) result = _clad - 1;
            }
            else
            {
                int b1 = (_val1 > _val2 ? _val1 : _val2);
                int b2 = (_val3 > _val4 ? _val3 : _val4);
                result = (b1 > b2 ? b1 : b2);
                if (result > (_clad + 2)) result = _clad + 1;
            }
            return result;
        }
        /// <summary>
        /// Works tile by tile in _block squares, with smaller tiles at the right and bottom edges.
        /// Each column of a tile is sorted ascending, and a trimmed mean drops the two lowest and
        /// two highest rows when the tile is taller than 5, one each when it is 3 to 5 rows high,
        /// and none otherwise. Non-zero pixels below that mean are raised to it. Zero pixels are
        /// never changed, but they still count in the mean unless they fall in trimmed rows.
        /// </summary>
        private void TrimmedFilter(Mat img, int _block)
        {
            int imgMaxSizeR = img.Rows;
            int imgMaxSizeC = img.Cols;

            Mat matTemp = new Mat();
            int mean, pixel;
            for (int rows = 0; rows < imgMaxSizeR; rows += _block)
            {
                for (int cols = 0; cols < imgMaxSizeC; cols += _block)
                {
                    int widh, heig;
                    if (cols + (_block - 1) < imgMaxSizeC)
                        widh = _block;
                    else
                        widh = imgMaxSizeC - cols;
                    if (rows + (_block - 1) < imgMaxSizeR)
                        heig = _block;
                    else
                        heig = imgMaxSizeR - rows;

                    // Cv2.Sort writes into matTemp, which is reallocated for each tile's size.
                    Cv2.Sort(img[new OpenCvSharp.Rect(cols, rows, widh, heig)], matTemp, SortFlags.EveryColumn);
                    if (heig > 5)
                        mean = (int)(double)Cv2.Mean(matTemp[new OpenCvSharp.Range(2, heig - 2), new OpenCvSharp.Range(0, widh)]);
                    else if (heig > 2)
                        mean = (int)(double)Cv2.Mean(matTemp[new OpenCvSharp.Range(1, heig - 1), new OpenCvSharp.Range(0, widh)]);
                    else
                        mean = (int)(double)Cv2.Mean(matTemp);

                    if (mean > 0)
                    {
                        for (int r = rows; r < rows + heig; r++)
                        {
                            for (int c = cols; c < cols + widh; c++)
                            {
                                pixel = img.At<byte>(r, c);
                                if (pixel > 0 && pixel < mean) img.Set(r, c, (byte)mean);
                            }
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Like TrimmedFilter, but the threshold is the mean of each column's largest value, taken
        /// from the last sorted row. The replacement value is the first output of MinMaxLoc on that
        /// row, which is its minimum, falling back to the mean when that is 0. Non-zero pixels
        /// below the mean take that replacement value.
        /// </summary>
        private void TrimmedCutFilter(Mat img, int _block)
        {
            int imgMaxSizeR = img.Rows;
            int imgMaxSizeC = img.Cols;

            Mat matTemp = new Mat();
            int mean, pixel;
            double _maxVal;
            for (int rows = 0; rows < imgMaxSizeR; rows += _block)
            {
                for (int cols = 0; cols < imgMaxSizeC; cols += _block)
                {
                    int widh, heig;
                    if (cols + (_block - 1) < imgMaxSizeC)
                        widh = _block;
                    else
                        widh = imgMaxSizeC - cols;
                    if (rows + (_block - 1) < imgMaxSizeR)
                        heig = _block;
                    else
                        heig = imgMaxSizeR - rows;

                    Cv2.Sort(img[new OpenCvSharp.Rect(cols, rows, widh, heig)], matTemp, SortFlags.EveryColumn);
                    mean = (int)(double)Cv2.Mean(matTemp[new OpenCvSharp.Range(heig - 1, heig), new OpenCvSharp.Range(0, widh)]);
                    Cv2.MinMaxLoc(matTemp[new OpenCvSharp.Range(heig - 1, heig), new OpenCvSharp.Range(0, widh)], out _maxVal, out _);
                    _maxVal = _maxVal > 0 ? _maxVal : mean;
                    if (mean > 0)
                    {
                        for (int r = rows; r < rows + heig; r++)
                        {
                            for (int c = cols; c < cols + widh; c++)
                            {
                                pixel = img.At<byte>(r, c);
                                if (pixel > 0 && pixel < mean) img.Set(r, c, (byte)_maxVal);
                            }
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Depth -1 keeps the input type; each value becomes alpha_ * v + beta_ with saturation.
        /// </summary>
        private Mat basicLinearTransform(Mat img, double alpha_, int beta_)
        {
            Mat new_image = new Mat();
            img.ConvertTo(new_image, -1, alpha_, beta_);
            return new_image;
        }
        /// <summary>
        /// Builds a 256-entry table of (i/255)^gamma_ * 255, truncated and capped at 255, and
        /// applies it to a copy. Gamma 0.5 sends 64 to about 127, brightening dark tones, while
        /// gamma above 1 darkens them.
        /// </summary>
        private Mat gammaCorrection(Mat img, double gamma_)
        {
            Mat lookUpTable = new Mat(1, 256, MatType.CV_8U, new Scalar(0));
            Mat res;
            for (int i = 0; i < 256; i++)
            {
                uint nData = lookUpTable.At<byte>(0, i) + (uint)(Math.Pow(i / 255.0, gamma_) * 255.0);

                nData = (uint)((nData > 255) ? 255 : ((nData < 0) ? 0 : nData));

                lookUpTable.Set<byte>(0, i, (byte)nData);
            }

            res = img.Clone();
            Cv2.LUT(img, lookUpTable, res);
            return res;
        }
        /// <summary>
        /// Inverts mGray and stores the result as mBase, so mBase turns single-channel until
        /// Restore rebuilds it from mRGB; mGray is not changed.
        /// </summary>
        public Mat InvertImage()
        {
            Mat temp = new Mat();
            OpenCvSharp.Cv2.BitwiseNot(mGray, temp);
            mBase = temp.Clone();
            return mBase;
        }

        /// <summary>
        /// An empty kernel makes OpenCV use its default 3x3 rectangle. As with InvertImage, the
        /// result replaces mBase.
        /// </summary>
        public Mat Dilate()
        {
            Mat temp = new Mat();
            Cv2.Dilate(mGray, temp, new Mat());
            mBase = temp.Clone();
            return mBase;
        }
        public Mat Erode()
        {
            Mat temp = new Mat();
            Cv2.Erode(mGray, temp, new Mat());
            mBase = temp.Clone();
            return mBase;
        }
        /// <summary>
        /// Crops a 400x400 square centred on the image midpoint from mBase by way of a WPF
        /// WriteableBitmap, a PNG-backed BitmapImage and a CroppedBitmap. The image must be at
        /// least 400 pixels in each direction, or the crop rectangle falls outside the source. The
        /// centre comes from mGray's size, which matches mBase after Restore.
        /// </summary>
        public Mat getFringeImage()
        {
            int _centerX = mGray.Cols / 2;
            int _centerY = mGray.Rows / 2;
            return BitmapSourceConverter.ToMat(new CroppedBitmap(ConvertBitmapImage(mBase.ToWriteableBitmap()), new Int32Rect(_centerX - 200, _centerY - 200, 400, 400)));
        }
        /// <summary>
        /// Binarizes mGaus at 122, runs Canny on it, and keeps the edges that fall inside a disc
        /// centred in the image. The radius is the full image width, so at 1280x720 the disc covers
        /// every pixel.
        /// </summary>
        public Mat checkFringe(bool outline)
        {
            int _cntX = this.mGray.Cols / 2;
            int _cntY = this.mGray.Rows / 2;
            int nRadiusCladdingMax = this.mGray.Cols / 1;
            int thr = 122;
            Cv2.Threshold(mGaus, mGaus, thr, 255, ThresholdTypes.Binary);
            
            Cv2.Canny(mGaus, mResult, 201, 10);
            Mat result2 = new Mat(mResult.Rows, mResult.Cols, MatType.CV_8UC1, new Scalar(0));

            Cv2.Circle(result2, new OpenCvSharp.Point(_cntX, _cntY), nRadiusCladdingMax, new Scalar(255), -1);
            


            Mat _tmp2 = new Mat();
            Mat _tmp3 = new Mat();

            // Copying through the mask into a newly allocated mat leaves zeros where the mask is
            // 0, so _tmp2 holds edges only; _tmp3 is its inverse, 255 away from edges.
            mResult.CopyTo(_tmp2, result2);

            Cv2.BitwiseNot(_tmp2, _tmp3);

            if (!outline)
            {
                // A red canvas in BGR; gray pixels are copied over it everywhere except on edges,
                // so the edges show as red lines over the grayscale image.
                Mat src = new Mat(_tmp2.Rows, _tmp2.Cols, MatType.CV_8UC3, new Scalar(0, 0, 255));
                
                
                Mat temp = mGray.Clone();
                Cv2.CvtColor(temp, temp, ColorConversionCodes.GRAY2RGB);
                
                temp.CopyTo(src, _tmp3);//反轉後的遮罩拷貝到原圖

                return src;
            }
            else
            {

                return _tmp2;
            }

        }

        /// <summary>
        /// Round-trips through BMP bytes. The Bitmap gets its own MemoryStream, which stays open
        /// because GDI+ needs the stream to remain readable for the bitmap's whole lifetime.
        /// </summary>
        public System.Drawing.Bitmap ConvertBitmap(BitmapSource bitmapsource)
        {
            System.Drawing.Bitmap bitmap;
            using (var outStream = new MemoryStream())
            {
                BmpBitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                bitmap = new System.Drawing.Bitmap(new MemoryStream(outStream.ToArray()));
            }
            return bitmap;
        }
        /// <summary>
        /// Rewinding is needed because the encoder leaves the stream at its end. OnLoad makes
        /// EndInit read all the data, so disposing the stream afterwards is fine, and Freeze lets
        /// the image be used from other threads.
        /// </summary>
        public BitmapImage ConvertBitmapImage(WriteableBitmap wbm)
        {
            BitmapImage bitmapImage = new BitmapImage();

            using (var outStream = new MemoryStream())
            {

                PngBitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(wbm));
                enc.Save(outStream);
                outStream.Position = 0;
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = outStream;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
            }
            return bitmapImage;
        }
        /// <summary>
        /// PNG-encodes the GDI+ image, then decodes from a separate copy of the bytes that the
        /// using block does not dispose, so the BitmapImage keeps a readable source.
        /// </summary>
        public BitmapImage ConvertBitmapImage(System.Drawing.Image img)
        {
            BitmapImage bitmapImage = new BitmapImage();

            using (MemoryStream outStream = new MemoryStream())
            {
                img.Save(outStream, System.Drawing.Imaging.ImageFormat.Png);
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = new MemoryStream(outStream.ToArray());
                bitmapImage.EndInit();
                bitmapImage.Freeze();
            }
            return bitmapImage;
        }
        /// <summary>
        /// Save leaves the stream at its end, hence the seek. This result is not frozen, so it
        /// stays tied to the thread that created it.
        /// </summary>
        public BitmapImage ConvertBitmapImage(System.Drawing.Bitmap src)
        {
            BitmapImage bi = new BitmapImage();
            MemoryStream ms = new MemoryStream();
            src.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            bi.BeginInit();
            ms.Seek(0, SeekOrigin.Begin);
            bi.StreamSource = ms;
            bi.EndInit();
            return bi;
        }

        /// <summary>
        /// Previews camera 0 at a requested 1280x720, which the driver may adjust. WaitKey waits up
        /// to 5 seconds per frame, so the view refreshes about every 5 seconds, and any key press
        /// ends the loop.
        /// </summary>
        public void OpenCamera()
        {
            var capture = new VideoCapture(0);
            capture.FrameWidth = 1280;
            capture.FrameHeight = 720;
            using (var window = new Window("capture"))
            using (var image = new Mat())
            {
                while (true)
                {
                    capture.Read(image);
                    window.ShowImage(image);
                    if (Cv2.WaitKey(5 * 1000) >= 0)
                        break;
                }
            }
        }
    }
}
