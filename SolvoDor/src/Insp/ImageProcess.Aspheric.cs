/*
 * Height-map helpers for lens inspection, grouped into aspheric, spherical, image and taper
 * regions of the partial ImageProcess class. On the aspheric path, Do_secondary_correction removes
 * a plane and then levels a disc around each point of the shared ribbonList, and
 * Do_asph_height_correction removes a plane plus a per-column offset taken from the nearest guide
 * point. Both use fitSquareAxis as the local baseline. On the spherical path,
 * get_round_points_by_center samples a cross of points around intfCenterPoint and trims them with
 * filter_zero_percent, while Find_high_spatial_slope and Find_ext_slope measure small windows
 * around a point. In most height loops a pixel that is zero or NaN counts as missing data and is
 * skipped.
 */
using SolvoDor.Intf;
using SolvoDor.Utils.UI;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using Point = OpenCvSharp.Point;


namespace SolvoDor.Insp
{
    public partial class ImageProcess
    {
        #region 비구면 전용
        /// <summary>
        /// 평면 성분 제거 후 각 중심 영역 높이 보정
        /// </summary>
        Mat Do_secondary_correction(Mat src, double dfXS, double dfIS, double dfIODefocus)
        {
            // The output starts at all zeros, so pixels that are zero or NaN in src stay zero
            // here; src is read as float, so it must be single-channel 32-bit.
            Mat ret = new Mat(src.Size(), MatType.CV_32FC1, Scalar.All(0));
            // Disc radius in pixels, scaled by InspecCommon._img_ratio; for example a ratio of 0.8
            // gives round(50.0) = 50 px.
            int size    = (int)Math.Round(62.5 * InspecCommon._img_ratio);
            int height  = src.Rows;
            int width   = src.Cols;

            for (int y = 0; y < height; y++)
            {
                Span<float> s0 = src.RowSpan<float>(y);
                Span<float> d0 = ret.RowSpan<float>(y);
                for (int x = 0; x < width; x++)
                {
                    float val = s0[x];
                    if (val == 0 || float.IsNaN(val)) continue;

                    // Subtracts the plane dfXS·x + dfIS·y + dfIODefocus; at x=10, y=20 with slopes
                    // 0.01 and 0.02 and defocus 1, a value of 3 becomes 3 − 1.5 = 1.5.
                    d0[x] = (float)(val - (dfXS * x + dfIS * y + dfIODefocus));
                }
            }

            // 중심 근처 직경 125.0 um 영역 최대값
            int mci = ribbonList.Count / 2;
            // Middle ribbon point, for example index 3 of 7 entries; ribbonList must not be empty.
            Point ptc = ribbonList[mci].point;
            // Baseline at the centre point: the mean of the lowest 20% of samples on its row, 60
            // to 105 px to either side.
            double maxg = fitSquareAxis(ret, ptc);
            // Sentinel that remains if the disc holds no valid pixel, which makes ycm strongly
            // negative.
            float m0s = -9999;
            for (int y = ptc.Y - size; y <= ptc.Y + size; y++)
            {
                Span<float> r0 = ret.RowSpan<float>(y);
                for (int x = ptc.X - size; x <= ptc.X + size; x++)
                {
                    double dist = Math.Sqrt((x - ptc.X) * (x - ptc.X) + (y - ptc.Y) * (y - ptc.Y));
                    if (dist <= size)
                    {
                        float val = r0[x];
                        if (val == 0 || float.IsNaN(val)) continue;
                        if (val > m0s) m0s = val;
                    }
                }
            }
            // ycm is how far the centre peak rises above its own baseline; it is the reference
            // rise that the edge points are raised towards.
            double ycm = m0s - maxg;

            // ret is changed in place in index order, so where discs overlap, later points read
            // values (and baselines) that earlier points already corrected.
            for (int i = 0; i < ribbonList.Count; i++)
            {
                Point pti = ribbonList[i].point;

                // 기준값 계산
                double cbi = fitSquareAxis(ret, pti);

                // True for the first three and last three indices; with 10 points that is 0, 1, 2,
                // 7, 8 and 9, and with 6 or fewer points every index takes this branch.
                bool b0_2 = i <= 2 || i >= ribbonList.Count - 3;
                // Unlike the centre scan, these per-point bounds are clamped to the image.
                int regionxs = Math.Max(0, pti.X - size);
                int regionxe = Math.Min(ret.Cols - 1, pti.X + size);
                int regionys = Math.Max(0, pti.Y - size);
                int regionye = Math.Min(ret.Rows - 1, pti.Y + size);
                // 끝 3개 바깥은 직경 125.0 um 영역 최대값 찾기
                if (b0_2)
                {
                    float m0 = -9999;
                    for (int y = regionys; y <= regionye; y++)
                    {
                        Span<float> r0 = ret.RowSpan<float>(y);
                        for (int x = regionxs; x <= regionxe; x++)
                        {
                            double dist = Math.Sqrt((x - pti.X) * (x - pti.X) + (y - pti.Y) * (y - pti.Y));
                            if (dist <= size)
                            {
                                float val = r0[x];
                                if (val == 0 || float.IsNaN(val)) continue;
                                if (val > m0) m0 = val;
                            }
                        }
                    }

                    // ycu is this point's rise above its baseline; ydf is how far it falls short
                    // of the centre's rise, clamped at 0 so the correction only adds height.
                    double ycu = m0 - cbi;
                    double ydf = ycm - ycu;
                    if (ydf < 0) ydf = 0;

                    // 상수 보정
                    for (int y = regionys; y <= regionye; y++)
                    {
                        Span<float> ry = ret.RowSpan<float>(y);
                        for (int x = regionxs; x <= regionxe; x++)
                        {
                            double fdist = Math.Sqrt((x - pti.X) * (x - pti.X) + (y - pti.Y) * (y - pti.Y));
                            if (fdist <= size)
                            {
                                float f0 = ry[x];
                                if (f0 == 0 || float.IsNaN(f0)) continue;

                                // Normalised distance 0..1 from the point; the weight stays 1 out
                                // to 0.45 and then falls by smoothstep to 0 at the rim.
                                double r = fdist / size;
                                double w = 0;

                                // Weight (Smoothstep)
                                if (r <= 0.45) w = 1.0;
                                else
                                {
                                    // Example: r = 0.725 gives t = 0.5 and w = 1 − 0.25·2 = 0.5,
                                    // so half of ydf is added there.
                                    double t = (r - 0.45) / 0.55;
                                    w = 1.0 - t * t * (3.0 - 2.0 * t);
                                }

                                // 가중치를 곱한 특성값(ydf) 더함
                                double fin0 = f0 + (ydf * w);
                                // In this branch cbi is not subtracted; outer points keep their
                                // height and only gain the weighted shortfall.
                                ry[x] = (float)fin0;
                            }
                        }
                    }
                }
                else
                {
                    for (int y = regionys; y <= regionye; y++)
                    {
                        Span<float> ry = ret.RowSpan<float>(y);
                        for (int x = regionxs; x <= regionxe; x++)
                        {
                            double fdist = Math.Sqrt((x - pti.X) * (x - pti.X) + (y - pti.Y) * (y - pti.Y));
                            if (fdist <= size)
                            {
                                float f0 = ry[x];
                                if (f0 == 0 || float.IsNaN(f0)) continue;

                                // Inner points have their local baseline removed inside the disc,
                                // so their surrounding low level sits near zero.
                                ry[x] = (float)(f0 - cbi);
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Needs at least 4 points; with fewer it returns the defaults od = 2.1 and rm = 500.
        /// Coordinates are taken relative to (cenx, ceny).
        /// </summary>
        void Find_inflection(List<SolvoDor.Intf.Point3D> pts, double cenx, double ceny, out double od, out double rm)
        {
            if (pts.Count < 4)
            {
                od = 2.1;
                rm = 500;
                return;
            }

            double sum  = 0;
            double sum2 = 0;
            double sum3 = 0;     // <- (arm+z^2)*z 의 합
            int n       = pts.Count;

            foreach (var p in pts)
            {
                double x = p.X - cenx;
                double y = p.Y - ceny;
                double arm = x * x + y * y;

                sum += p.Z;
                sum2 += (p.Z * p.Z);
                // Accumulates (r² + z²)·z, where r² is the squared radial distance from the given
                // centre.
                sum3 += (arm + (p.Z * p.Z)) * (p.Z);  // (arm+z^2)*z 정확히 합산
            }

            double meanZ_mm = sum / n;                      // mean z (mm)
            // Population variance of z (divided by n, not n − 1).
            double var_mm2 = (sum2 / n) - (meanZ_mm * meanZ_mm); // variance (mm^2)


            // A nearly constant z would make the division below blow up, so od falls back to mean
            // z / 1000.
            if (Math.Abs(var_mm2) < 1e-4)
            {
                od = meanZ_mm / 1000.0; // ODm (mm)
            }
            else
            {
                // od = 0.5 · (mean((r²+z²)z) − meanZ·mean(z²)) / variance, then divided by 1000.
                od = 0.5 * ((sum3 / n) - (meanZ_mm * sum2 / n)) / var_mm2 / 1000.0;
            }
            // rm is 500 on this path as well as in the early return.
            rm = 500;
        }

        Mat Do_asph_height_correction(Mat src, double slopeX, double slopeY, double offset, List<CenterItem> pts)
        {
            // Works on a clone that is disposed at the end, so src is only read.
            Mat tgt = src.Clone();
            Mat corrected = new Mat(tgt.Size(), MatType.CV_32FC1, Scalar.All(0));

            int cols = tgt.Cols;
            int rows = tgt.Rows;


            double[] columnConstOffsets = new double[cols];
            // For each column, picks the guide point with the closest X (on a tie the first one
            // wins, because of the strict <). The offset is that point's fitSquareAxis baseline
            // minus the plane value at that point. With an empty pts list every offset is 0.
            for (int u = 0; u < cols; u++)
            {
                double minDist = double.MaxValue;
                double constOffset = 0;

                // 이 x 위치(u)에 가장 가까운 가이드 포인트 찾기
                foreach (var pt in pts)
                {
                    // u축(x) 기준 거리 계산 (fabs(u - gx))
                    double distX = Math.Abs(u - pt.point.X);

                    if (distX < minDist)
                    {
                        minDist = distX;
                        // 1차 평면 수식 (u 는 x축, v 는 y축이므로 각 pt의 x, y 사용)
                        double targetPlaneVal = (slopeX * pt.point.X) + slopeY * (pt.point.Y) + offset;
                        constOffset = fitSquareAxis(tgt, pt.point) - targetPlaneVal;
                    }
                }

                columnConstOffsets[u] = constOffset;
            }





            for (int v = 0; v < rows; v++)
            {
                // v축의 1차 평면 결과값
                double planeV = slopeY * v + offset;

                Span<float> rh = tgt.RowSpan<float>(v);
                Span<float> ch = corrected.RowSpan<float>(v);


                for (int u = 0; u < cols; u++)
                {
                    float hval = rh[u];
                    if (hval == 0 || float.IsNaN(hval)) continue;

                    // Residual after removing the plane slopeX·u + slopeY·v + offset.
                    double r = hval - (slopeX * u + planeV);

                    // At a guide point's own column, this subtraction leaves height minus that
                    // point's baseline, so its surroundings sit near zero.
                    ch[u] = (float)(r - columnConstOffsets[u]);
                }
            }

            tgt.Dispose();
            return corrected;
        }
        #endregion

        #region 구면 전용
        /// <summary>
        /// Returns 0 for null or empty input; [3,1,2,4] sorts to 1,2,3,4 and gives (2 + 3) / 2 =
        /// 2.5.
        /// </summary>
        double get_median_value(List<double> values)
        {
            if (values == null || values.Count == 0) return 0;

            List<double> sorted = values.OrderBy(v => v).ToList();

            int size = sorted.Count;
            if (size % 2 == 0)
            {
                // 짝수 개수일 때
                return (sorted[(size / 2) - 1] + sorted[size / 2]) / 2.0;
            }
            else
            {
                // 홀수 개수일 때
                return sorted[size / 2];
            }
        }

        /// <summary>
        /// Fits a sphere to the valid pixels of a 25 µm window around gp that lie outside a 24 µm
        /// circle, and returns its radius in priodim (0 when there are too few points).
        /// </summary>
        void Find_high_spatial_slope(Mat src, Point gp, out double priodim)
        {

            // 25.0 restricted region
            int size = InspecCommon.um2px(25);

            Rect roi = new Rect(gp.X - size, gp.Y - size, size * 2, size * 2);
            // Clipping shrinks the window at the image border; the mask circle is drawn at (size,
            // size) in ROI coordinates.
            roi = roi.Intersect(new OpenCvSharp.Rect(0, 0, src.Cols, src.Rows));   // 이미지 범위 내로 자름

            Mat mat2 = new Mat(src, roi);

            int size2 = InspecCommon.um2px(24);

            // 마스크 생성 (CV_8UC1 mask)
            Mat maskc = new Mat(mat2.Size(), MatType.CV_8UC1, Scalar.Black);
            Cv2.Circle(maskc, size, size, size2, Scalar.White, thickness: -1);

            List<double[]> rms = new();

            int rows = mat2.Rows;
            int cols = mat2.Cols;

            for (int y = 0; y < rows; y++)
            {
                Span<float> m0 = mat2.RowSpan<float>(y);
                Span<byte> m1 = maskc.RowSpan<byte>(y);

                for (int x = 0; x < cols; x++)
                {
                    float v = m0[x];
                    if (v != 0 && !float.IsNaN(v))
                    {
                        // maskc는 CV_8UC1이므로 byte(0~255)
                        if (m1[x] == 0)
                        {
                            double dx = x + roi.X;
                            double dy = y + roi.Y;

                            // 2*dx, 2*dy, 2*v, 1, (dx*dx + dy*dy + v*v)
                            rms.Add(new double[]
                            {
                                2.0 * dx,
                                2.0 * dy,
                                2.0 * v,
                                1.0,
                                dx * dx + dy * dy + v * v
                            });
                        }
                    }
                }
            }


            priodim = 0;

            // Four unknowns need more than three rows.
            if (rms.Count > 3)
            {
                Mat A = new Mat(rms.Count, 4, MatType.CV_64FC1);
                Mat btmp = new Mat(rms.Count, 1, MatType.CV_64FC1);

                for (int i = 0; i < rms.Count; i++)
                {
                    A.At<double>(i, 0) = rms[i][0];
                    A.At<double>(i, 1) = rms[i][1];
                    A.At<double>(i, 2) = rms[i][2];
                    A.At<double>(i, 3) = rms[i][3];

                    btmp.At<double>(i, 0) = rms[i][4];
                }


                Mat dat = new Mat();
                // SVD solves the overdetermined system in the least-squares sense.
                Cv2.Solve(A, btmp, dat, DecompTypes.SVD);

                double c = dat.At<double>(0);
                double d = dat.At<double>(1);
                double e = dat.At<double>(2);
                double f = dat.At<double>(3);

                // Sphere radius: f = R² − c² − d² − e², so R = sqrt(f + c² + d² + e²).
                priodim = Math.Sqrt(f + (c * c) + (d * d) + (e * e));
            }
        }

        /// <summary>
        /// Collects the valid pixels of three masks around gp: a 5 µm disc, a 5–15 µm annulus and a
        /// 24 µm disc. ssd is the 95th percentile of the annulus minus the 5th percentile of the
        /// inner disc. mhs is the 99th percentile of the 24 µm disc.
        /// </summary>
        void Find_ext_slope(Mat src, Point gp, out double ssd, out double mhs)
        {
            // 25.0 restricted region
            int size = InspecCommon.um2px(25);

            Rect roi = new Rect(gp.X - size, gp.Y - size, size * 2, size * 2);
            roi = roi.Intersect(new OpenCvSharp.Rect(0, 0, src.Cols, src.Rows));   // 이미지 범위 내로 자름

            Mat mat2 = new Mat(src, roi);

            int s0 = InspecCommon.um2px(5);
            int s1 = InspecCommon.um2px(15);
            int s2 = InspecCommon.um2px(24);

            // 마스크 생성 (CV_8UC1 mask)
            Mat maskc0 = new Mat(mat2.Size(), MatType.CV_8UC1, Scalar.Black);
            Cv2.Circle(maskc0, size, size, s0, Scalar.White, thickness: -1);

            Mat maskc1 = new Mat(mat2.Size(), MatType.CV_8UC1, Scalar.Black);
            Cv2.Circle(maskc1, size, size, s1, Scalar.White, thickness: -1);
            // Blacking out the inner disc turns maskc1 into an annulus.
            Cv2.Circle(maskc1, size, size, s0, Scalar.Black, thickness: -1);

            Mat maskc2 = new Mat(mat2.Size(), MatType.CV_8UC1, Scalar.Black);
            Cv2.Circle(maskc2, size, size, s2, Scalar.White, thickness: -1);

            List<double> vmg0 = new();
            List<double> vmg1 = new();
            List<double> vmg2 = new();

            int rows = mat2.Rows;
            int cols = mat2.Cols;

            for (int y = 0; y < rows; y++)
            {
                Span<float> m0 = mat2.RowSpan<float>(y);
                Span<byte> m1 = maskc0.RowSpan<byte>(y);
                Span<byte> m2 = maskc1.RowSpan<byte>(y);
                Span<byte> m3 = maskc2.RowSpan<byte>(y);

                for (int x = 0; x < cols; x++)
                {
                    float v = m0[x];
                    if (v != 0 && !float.IsNaN(v))
                    {
                        // maskc는 CV_8UC1이므로 byte(0~255)
                        if (m1[x] > 0) vmg0.Add(v);
                        if (m2[x] > 0) vmg1.Add(v);
                        if (m3[x] > 0) vmg2.Add(v);
                    }
                }
            }

            ssd = 0;
            mhs = 0;

            // Both outputs stay 0 when the inner disc or the annulus has no valid pixel.
            if (vmg0.Count > 0 && vmg1.Count > 0)
            {
                double v1 = CalcPercentile(vmg1, 95);
                double v2 = CalcPercentile(vmg0, 5);

                ssd = v1 - v2;

                mhs = CalcPercentile(vmg2, 99);

                // Constant added to mhs only when InspecCommon._interf_height_correction is set.
                if (InspecCommon._interf_height_correction) mhs += 0.33;
            }
        }

        /// <summary>
        /// Baseline estimate along row ptc.Y only: it samples offsets r−10 to r+35 px on both sides
        /// of ptc, where r is 70 µm in pixels, and averages the lowest 20%.
        /// </summary>
        double fitSquareAxis(Mat src, Point ptc)
        {
            int w = src.Cols;
            int h = src.Rows;

            // 기준 위치 (반지름 70um 정도)
            int r = InspecCommon.um2px(70);
            int regionMin = r - 10;
            int regionMax = r + 35;

            List<float> vals_left = new();
            List<float> vals_right = new();

            for (int i = regionMin; i <= regionMax; i++)
            {
                int y = ptc.Y;

                // Left (-i)
                int x_left = ptc.X - i;
                if (x_left >= 0 && x_left < w)
                {
                    float val = src.At<float>(y, x_left);
                    // Zero, NaN and infinite samples are dropped.
                    if (val != 0 && !float.IsNaN(val) && !float.IsInfinity(val))
                        vals_left.Add(val);
                }

                // Right (+i)
                int x_right = ptc.X + i;
                if (x_right >= 0 && x_right < w)
                {
                    float val = src.At<float>(y, x_right);
                    if (val != 0 && !float.IsNaN(val) && !float.IsInfinity(val))
                        vals_right.Add(val);
                }
            }

            // 하위 20% 평균
            var allVals = vals_left.Concat(vals_right).ToList();

            if (allVals.Count > 0)
            {
                // 오름차순 정렬
                allVals.Sort();

                // At least one sample is used; for example 92 samples give (int)18.4 = 18 of the
                // lowest values.
                int count = Math.Max(1, (int)(allVals.Count * 0.2));
                double sum = 0;
                for (int i = 0; i < count; i++) sum += allVals[i];

                return sum / count;
            }
            else
            {
                // 픽셀값 폴백
                return src.At<float>(ptc.Y, ptc.X);
            }
        }

        /// <summary>
        /// Returns null when more values are asked for than the range min..max holds. Otherwise it
        /// draws until the set reaches the requested size, and duplicate draws are absorbed by the
        /// HashSet.
        /// </summary>
        HashSet<int> GenerateRandomArray(int minVal, int maxVal, int numRandomValues)
        {
            // numRandomValues가 범위(max - min + 1)보다 크면 null 반환
            if (numRandomValues > (maxVal - minVal + 1)) return null;

            HashSet<int> uniqueNumbers = new HashSet<int>();
            Random rand = new Random();

            while (uniqueNumbers.Count < numRandomValues)
            {
                // Random.Next excludes its upper bound, so maxVal + 1 makes maxVal reachable.
                int num = rand.Next(minVal, maxVal + 1);
                uniqueNumbers.Add(num);
            }

            return uniqueNumbers;
        }

        List<int> GenerateEquallyDividedArray(int minVal, int maxVal, int numRandomValues)
        {
            if (numRandomValues > (maxVal - minVal + 1)) return null;

            List<int> lists = new();

            // Integer step; for min 70, max 125 and 12 values, 55 / 13 = 4, which gives 121, 117,
            // … 77 in descending order, never reaching minVal.
            int rstep = (maxVal - minVal) / (numRandomValues + 1);

            for (int i = 1; i < numRandomValues + 1; i++)
            {
                lists.Add(maxVal - rstep * i);
            }

            return lists;
        }

        /// <summary>
        /// Mode 0 uses offsets between the ext and fit radii and mode 1 offsets up to the avg
        /// radius. Each offset is placed on the −x, +x, −y and +y axes, so 12 offsets give 48
        /// points. Any other mode yields an empty list.
        /// </summary>
        List<Point3D> get_round_points_by_center(int mode, Mat src)
        {
            List<Point3D> outs = new();

            int px;
            int py;
            double ax;
            double ay;

            List<Point2d> pts = new List<Point2d>();
            int region_size_fit = 125;
            int region_size_ext = 70;
            int region_size_avg = 25;

            if (InspecCommon._profile_idx > -1)
            {
                // Defaults are replaced by half of the selected profile's region sizes whenever
                // those are positive.
                if (Data.DataList.profileList[InspecCommon._profile_idx].fitRegion > 0) region_size_fit = Data.DataList.profileList[InspecCommon._profile_idx].fitRegion / 2;
                if (Data.DataList.profileList[InspecCommon._profile_idx].extRegion > 0) region_size_ext = Data.DataList.profileList[InspecCommon._profile_idx].extRegion / 2;
                if (Data.DataList.profileList[InspecCommon._profile_idx].avgRegion > 0) region_size_avg = Data.DataList.profileList[InspecCommon._profile_idx].avgRegion / 2;
            }


            if (mode == 0)
            {
                List<int> points = GenerateEquallyDividedArray(region_size_ext, region_size_fit, 12);

                for (int i = 0; i < points.Count; i++)
                {
                    ax = points[i];
                    ay = 0;

                    pts.Add(new Point2d(-ax, -ay));
                    pts.Add(new Point2d(ax, ay));
                    pts.Add(new Point2d(-ay, -ax));
                    pts.Add(new Point2d(ay, ax));
                }
            }
            else if (mode == 1)
            {
                List<int> points = GenerateEquallyDividedArray(0, region_size_avg, 12);

                for (int i = 0; i < points.Count; i++)
                {
                    ax = points[i];
                    ay = 0;

                    pts.Add(new Point2d(-ax, -ay));
                    pts.Add(new Point2d(ax, ay));
                    pts.Add(new Point2d(-ay, -ax));
                    pts.Add(new Point2d(ay, ax));
                }
            }

            // Margin between the fringe size (chosen by _jig_mode) and the unwrap size, halved; it
            // maps fringe-space positions into src.
            int mw = ((InspecCommon._jig_mode == 0 ? InspecCommon._interf_fringe_nm_size.Width : InspecCommon._interf_fringe_mt_size.Width) - InspecCommon._interf_unwrap_size.Width) / 2;
            int mh = ((InspecCommon._jig_mode == 0 ? InspecCommon._interf_fringe_nm_size.Height : InspecCommon._interf_fringe_mt_size.Height) - InspecCommon._interf_unwrap_size.Height) / 2;

            for (int i = 0; i < pts.Count; i++)
            {
                // Shifts each offset by intfCorrPoint after converting it from pixels.
                ax = pts[i].X + InspecCommon.px2um(intfCorrPoint.X);
                ay = pts[i].Y + InspecCommon.px2um(intfCorrPoint.Y);

                px = intfCenterPoint.X + (InspecCommon.um2px(ax) - mw);
                py = intfCenterPoint.Y + (InspecCommon.um2px(ay) - mh);

                // A single point outside src, or on row or column 0, makes the whole result null.
                if (px > 0 && py > 0 && px < src.Cols && py < src.Rows)
                {
                    outs.Add(new Point3D { X = ax, Y = ay, Z = src.At<float>(py, px) });
                }
                else return null;
            }

            // Example: 48 points at 5% give n0 = 1, so the lowest and highest Z are dropped,
            // leaving 46.
            outs = filter_zero_percent(outs, 5);

            return outs;
        }

        List<Point3D> filter_zero_percent(List<Point3D> points, double percentStr)
        {
            // Number to cut from each end; at 5%, lists under 40 points give 0 and are returned
            // unchanged and unsorted.
            int n0 = (int)((points.Count * (percentStr / 100.0)) / 2);
            if (n0 == 0) return points;

            List<Point3D> q = points.OrderBy(p => p.Z).ToList();
            // The result is ordered by Z, not in the input order.
            return q.Skip(n0).Take((q.Count - (n0 * 2))).ToList();
        }
        #endregion

        #region Utils
        /// <summary>
        /// Contrast enhancement for 8-bit images. The image is scaled to 0..1 and raised to the
        /// power 2.2. The gamma image and the linear image are then blended using a blurred copy of
        /// the image as the weight, so bright areas take the gamma value, and the result is
        /// converted back to 8 bits and passed through CLAHE.
        /// </summary>
        Mat remove_zero_background(Mat src)
        {
            Mat im32f = new Mat();
            Mat mask = new Mat();
            Mat maskNot = new Mat();
            Mat im7 = new Mat();
            Mat base1 = new Mat();
            Mat base2 = new Mat();
            Mat base3 = new Mat();

            src.ConvertTo(im32f, MatType.CV_32F, 1.0 / 255.0, 0);
            Cv2.Pow(im32f, 2.2, im7);

            if (src.Channels() > 1)
            {
                // For colour input the float and gamma images are rebuilt from grayscale, so they
                // match the single-channel mask.
                Cv2.CvtColor(src, mask, ColorConversionCodes.BGR2GRAY);
                mask.ConvertTo(im32f, MatType.CV_32F, 1.0 / 255.0, 0);
                Cv2.Pow(im32f, 2.2, im7);
            }
            else
            {
                src.CopyTo(mask);
            }

            mask.ConvertTo(mask, MatType.CV_32F, 1.0 / 255.0, 0);
            Cv2.GaussianBlur(mask, mask, new Size(15, 15), 0);

            Cv2.Subtract(new Scalar(1.0), mask, maskNot);

            // Example: a pixel of 0.5 where the mask is 0.5 becomes 0.5·0.218 + 0.5·0.5 ≈ 0.359,
            // which is 91 after scaling by 255.
            Cv2.Multiply(im7, mask, base1);
            Cv2.Multiply(im32f, maskNot, base2);

            Cv2.Add(base1, base2, base3);


            Mat adjusted = new Mat();
            base3.ConvertTo(adjusted, MatType.CV_8U, 255.0);

            Mat output2 = new Mat();

            // CLAHE 적용
            using (var clahe = Cv2.CreateCLAHE(2.0, new OpenCvSharp.Size(8, 8)))
            {
                clahe.Apply(adjusted, output2);
            }

            // Intermediates are released here; the caller owns output2.
            im32f.Dispose();
            im7.Dispose();
            mask.Dispose();
            maskNot.Dispose();
            base1.Dispose();
            base2.Dispose();
            base3.Dispose();
            adjusted.Dispose();

            return output2;
        }
        #endregion

        #region Taper Height
        /// <summary>
        /// Returns a list of the same length in which each nonzero entry becomes its largest
        /// absolute step to a nonzero neighbour; [0,2,5,4] gives [0,3,3,1].
        /// </summary>
        List<double> relative_slope(List<double> values)
        {
            List<double> tmps = new();

            for (int i = 0; i < values.Count; i++)
            {
                if (values[i] != 0)
                {
                    double up = 0;
                    double dn = 0;
                    if (i > 0 && values[i - 1] != 0)
                    {
                        up = Math.Abs(values[i] - values[i - 1]);
                    }
                    if (i < values.Count - 1 && values[i + 1] != 0)
                    {
                        dn = Math.Abs(values[i] - values[i + 1]);
                    }

                    tmps.Add(Math.Max(up, dn));
                }
                else
                {
                    tmps.Add(0);
                }
            }

            return tmps;
        }

        /// <summary>
        /// Least-squares fit of z = c0·x² + c1·y² + c2·xy + c3·x + c4·y + c5 over valid pixels,
        /// returned as a 6×1 CV_64F Mat in that order.
        /// </summary>
        Mat leastSquaresFit(Mat src)
        {
            List<double[]> points = new();

            // mw holds the row count and mh the column count.
            int mw = src.Rows;
            int mh = src.Cols;
            for (int y = 0; y < mw; y++)
            {
                Span<float> r0 = src.RowSpan<float>(y);
                for (int x = 0; x < mh; x++)
                {
                    float v = r0[x];
                    if (v != 0 && !float.IsNaN(v))
                    {
                        points.Add(new double[] { x * x, y * y, x * y, x, y, 1, v });
                    }
                }
            }

            // Six coefficients need at least six valid pixels; otherwise it throws with
            // ExceptionMessages.eImage.
            if (points.Count < 6) throw new Exception(ExceptionMessages.eImage);

            // 1. A 행렬 (x^2, y^2, xy, x, y, 1) 채우기
            Mat A = new Mat(points.Count, 6, MatType.CV_64FC1);
            Mat bMat = new Mat(points.Count, 1, MatType.CV_64FC1);

            for (int i = 0; i < points.Count; i++)
            {
                A.At<double>(i, 0) = points[i][0];
                A.At<double>(i, 1) = points[i][1];
                A.At<double>(i, 2) = points[i][2];
                A.At<double>(i, 3) = points[i][3];
                A.At<double>(i, 4) = points[i][4];
                A.At<double>(i, 5) = points[i][5];
                bMat.At<double>(i, 0) = points[i][6];    // 6 = z
            }

            // 2. SVD 로 계수(c0, c1, ...) 구하기
            Mat dat = new Mat();

            Cv2.Solve(A, bMat, dat, DecompTypes.SVD);

            return dat;
        }
        #endregion
    }
}
