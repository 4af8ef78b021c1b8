using OpenCvSharp;
using SolvoDor.Data;
using SolvoDor.Intf;
using System.Collections.Generic;
using System.Linq;
using Point = OpenCvSharp.Point;
using Rect = OpenCvSharp.Rect;
using Size = OpenCvSharp.Size;

namespace SolvoDor.Insp;

// 도우미: the parts call these helpers, which stood in none of them. Each is written from its callers;
// where a call names a helper that stands under another name, the name points at it.
public partial class ImageProcess
{
    #region 히스토그램 (CheckHistogram)

    // 256-bin histogram scaled so that its highest bin is 260 (the scale of CalcHistogram and the callers' thresholds).
    // Bin 0 is left out: the callers copy the region into a black image through a mask, so 0 is the masked-out part.
    private float[] NormalizedHistogram(Mat src)
    {
        Mat hist = new Mat();
        int[] histSize = { 256 };
        Rangef[] ranges = { new Rangef(0, 256) };
        Cv2.CalcHist(new[] { src }, new[] { 0 }, null, hist, 1, histSize, ranges);
        // Bin 0 is cleared before the peak is taken, so the masked-out black area never sets the
        // scale.
        hist.Set<float>(0, 0f);
        Cv2.MinMaxLoc(hist, out _, out double max);
        float[] bins = new float[256];
        for (int i = 0; i < 256; i++)
        {
            // An all-black or empty region leaves max at 0, and every bin then stays 0, so the
            // callers find no level. Example: a bin with half the peak's count becomes 130.
            bins[i] = max != 0 ? (float)(hist.At<float>(i) * 260d / max) : 0f;
        }
        hist.Dispose();
        return bins;
    }

    // 배경 밝기: the first bright level (from 135 up) that holds more than 6/260 of the peak; the template's background.
    private int CheckHistogram(Mat src)
    {
        float[] bins = NormalizedHistogram(src);
        for (int i = 135; i < bins.Length; i++)
        {
            // The cast truncates, so a bin needs at least 7 on the 260 scale; 6.9 does not pass.
            if ((int)bins[i] > 6)
            {
                return i;
            }
        }
        // 0 means no level qualified, since bin 0 is never searched.
        return 0;
    }

    // The lowest level that holds more than _thre/260 of the peak.
    private int CheckHistogram(Mat src, int _thre)
    {
        float[] bins = NormalizedHistogram(src);
        for (int i = 1; i < bins.Length; i++)
        {
            if ((int)bins[i] > _thre)
            {
                return i;
            }
        }
        return 0;
    }

    // _peak: the most frequent level; _min / _max: the lowest and highest levels holding more than _thre/260 of the peak
    // (the range AdjustGray stretches to 0..255).
    private void CheckHistogram(Mat src, int _thre, ref int _peak, ref int _min, ref int _max)
    {
        float[] bins = NormalizedHistogram(src);
        _peak = 0;
        _min = 0;
        _max = 0;
        float peakCount = 0;
        for (int i = 1; i < bins.Length; i++)
        {
            // Strict '>' keeps the lowest level when two bins tie for the peak.
            if (bins[i] > peakCount)
            {
                peakCount = bins[i];
                _peak = i;
            }
            if ((int)bins[i] > _thre)
            {
                // 0 can mark "not yet set" because the loop starts at 1.
                if (_min == 0)
                {
                    _min = i;
                }
                _max = i;
            }
        }
    }

    /// <summary>
    /// The default threshold is 5 on the 260 scale.
    /// </summary>
    private void CheckHistogram(Mat src, ref int _peak, ref int _min, ref int _max) => CheckHistogram(src, 5, ref _peak, ref _min, ref _max);

    // 히스토그램 범위로 밝기 늘리기: the same stretch as AdjustGray (min..max → 0..255).
    private Mat edgeCheck(Mat src, int min, int max, int gamma) => AdjustGray(src, min, max, gamma);
    private Mat DropFrame(Mat src, int min, int max, int gamma) => AdjustGray(src, min, max, gamma);
    private Mat SearchPNGWithIndex(Mat src, int min, int max, float gamma) => AdjustGray(src, min, max, gamma);
    /// <summary>
    /// A gamma of 1 makes the stretch linear.
    /// </summary>
    private Mat HistMatching(Mat src, int min, int max) => SearchPNGWithIndex(src, min, max, 1f);

    #endregion

    #region 거리 / 선분

    private double calcDistance(Point2d p1, Point2d p2) => p1.DistanceTo(p2);

    // 선분 길이
    private double calcDistance(Vec4f line) => calcDistance(new Point2d(line.Item0, line.Item1), new Point2d(line.Item2, line.Item3));

    // The line through the segment, clipped by the circle (_center, _radius): the chord across the fibre, in the
    // segment's direction. An empty Vec4f when the line misses the circle.
    private Vec4f findClippedLine(Point _center, int _radius, Vec4f line)
    {
        double dx = line.Item2 - line.Item0;
        double dy = line.Item3 - line.Item1;
        double len = Math.Sqrt(dx * dx + dy * dy);
        if (len == 0)
        {
            return new Vec4f();
        }
        // The direction is made a unit vector so that t1 and t2 below are distances in pixels
        // along the line from the segment's start.
        dx /= len;
        dy /= len;
        double px = line.Item0 - _center.X;
        double py = line.Item1 - _center.Y;
        double b = px * dx + py * dy;
        double c = px * px + py * py - (double)_radius * _radius;
        double disc = b * b - c;
        // A tangent line (disc == 0) still passes and gives a zero-length chord.
        if (disc < 0)
        {
            return new Vec4f();
        }
        // t1 <= t2 because disc >= 0, so the chord keeps the segment's direction. Example: centre
        // (0,0), radius 10, segment (-20,0)-(20,0): b = -20, c = 300, disc = 100, t1 = 10, t2 =
        // 30, chord (-10,0)-(10,0).
        double t1 = -b - Math.Sqrt(disc);
        double t2 = -b + Math.Sqrt(disc);
        return new Vec4f((float)(line.Item0 + t1 * dx), (float)(line.Item1 + t1 * dy),
                         (float)(line.Item0 + t2 * dx), (float)(line.Item1 + t2 * dy));
    }

    // A band around a line: each of the two lines (the same chord, one reversed) offset by _width to its left,
    // so the outline runs up one side and back down the other.
    private System.Windows.Media.StreamGeometry makePathGeometry(Vec4f line1, Vec4f line2, float _width)
    {
        var geometry = new System.Windows.Media.StreamGeometry();
        using (var ctx = geometry.Open())
        {
            var points = new List<System.Windows.Point>();
            foreach (Vec4f l in new[] { line1, line2 })
            {
                double dx = l.Item2 - l.Item0;
                double dy = l.Item3 - l.Item1;
                double len = Math.Sqrt(dx * dx + dy * dy);
                // The offset (dy, -dx) is the unit normal times _width; a zero-length line gets no
                // offset.
                double nx = len > 0 ? dy / len * _width : 0;
                double ny = len > 0 ? -dx / len * _width : 0;
                points.Add(new System.Windows.Point(l.Item0 + nx, l.Item1 + ny));
                points.Add(new System.Windows.Point(l.Item2 + nx, l.Item3 + ny));
            }
            // The figure is closed and filled: line1 start, line1 end, line2 start, line2 end.
            ctx.BeginFigure(points[0], true, true);
            ctx.PolyLineTo(points.Skip(1).ToList(), true, false);
        }
        // A frozen geometry cannot change afterwards and can be read from other threads.
        geometry.Freeze();
        return geometry;
    }

    #endregion

    #region 2D 검사 준비 (_inspection_type, Multi2Val, InspectionFiber_Vertical_IDP3000)

    // 검사 영상 준비: the gray image to inspect (island_I2) and its blurred copy for the adaptive thresholds (copyI2).
    private bool devwork()
    {
        if (grayImage == null || grayImage.Empty())
        {
            return false;
        }
        island_I2 = grayImage.Clone();
        copyI2 = new Mat();
        // Threshold modes 2 and 4 blur with sigma one larger.
        int sigma = (InspecCommon._athre_val2 == 2 || InspecCommon._athre_val2 == 4) ? InspecCommon._gaus_val2 + 1 : InspecCommon._gaus_val2;
        // OpenCV needs the kernel size _gaus_val1 to be odd (or 0).
        Cv2.GaussianBlur(island_I2, copyI2, new Size(InspecCommon._gaus_val1, InspecCommon._gaus_val1), sigma, sigma, BorderTypes.Reflect101);
        return true;
    }

    // 검사 원: the fibre found by the centre search; false when there is none or its crop leaves the image.
    private bool Setmask()
    {
        island_CirclesList.Clear();
        // A centre on or left of / above the image origin counts as not found.
        if (centerPoint == null || centerPoint.point.X <= 0 || centerPoint.point.Y <= 0)
        {
            return false;
        }
        int r = (int)Math.Round(InspecCommon._temp_width / 2);
        // The whole square crop must lie inside the image; a partial fibre is skipped.
        if (centerPoint.point.X - r < 0 || centerPoint.point.Y - r < 0 || centerPoint.point.X + r > island_I2.Cols || centerPoint.point.Y + r > island_I2.Rows)
        {
            return false;
        }
        island_CirclesList.Add(new CenterItem(0, centerPoint.point, r));
        return true;
    }

    // The crop of one fibre, copied out so the steps that follow do not write into the MT image.
    private Mat CorrectImage(Mat src) => src.Clone();

    // 코어 밝은 영역: the blob brighter than the cladding level (_level + 15) that holds the fibre centre.
    // width: its diameter (px); brightness: its mean level; blur: a soft spot (less than 40 above the cladding).
    private bool FindBrightCore(Mat src, Point center, int _level, out int width, out int brightness, out bool blur)
    {
        width = 0;
        brightness = 0;
        blur = false;
        using Mat bin = new Mat();
        // The threshold is capped at 254 so that pure-white pixels (255) still pass when the
        // cladding level is high.
        Cv2.Threshold(src, bin, Math.Min(_level + 15, 254), 255, ThresholdTypes.Binary);
        Cv2.FindContours(bin, out Point[][] contours, out _, RetrievalModes.External, ContourApproximationModes.ApproxNone);
        foreach (Point[] contour in contours)
        {
            // With measureDist false the test gives -1 outside, 0 on the contour and +1 inside, so
            // a centre on the edge still counts.
            if (Cv2.PointPolygonTest(contour, new Point2f(center.X, center.Y), false) < 0)
            {
                continue;
            }
            Rect box = Cv2.BoundingRect(contour);
            width = Math.Max(box.Width, box.Height);
            using Mat mask = new Mat(src.Size(), MatType.CV_8UC1, Scalar.All(0));
            Cv2.DrawContours(mask, new[] { contour }, 0, Scalar.All(255), -1);
            brightness = (int)Cv2.Mean(src, mask).Val0;
            blur = brightness - _level < 40;
            // Only the first blob holding the centre is measured; outer contours do not nest.
            return true;
        }
        return false;
    }

    private bool CheckIsland(Point _pt, int _level)
    {
        int r = (int)Math.Round(InspecCommon._temp_width / 2);
        // The crop is clipped to the image, and the centre is moved into crop coordinates.
        Rect roi = new Rect(_pt.X - r, _pt.Y - r, r * 2, r * 2).Intersect(new Rect(0, 0, island_I2.Cols, island_I2.Rows));
        using Mat crop = new Mat(island_I2, roi);
        return FindBrightCore(crop, new Point(_pt.X - roi.X, _pt.Y - roi.Y), _level, out island_width, out island_brightness, out iv_mono2);
    }

    private bool IsCoreBright(Mat src, int _level) =>
        FindBrightCore(src, new Point(src.Cols / 2, src.Rows / 2), _level, out _coreSpotSize, out _coreSpotBright, out _coreSpotBlur);

    private bool CheckOutArea(Mat src, int _level) =>
        FindBrightCore(src, new Point(src.Cols / 2, src.Rows / 2), _level, out fibrW, out fibrM2, out bln_thresh_s);

    // WS_MT_2D_INFO: the MT 2D result written to the report file.
    private void MethodProsess(ProfileItem _profile, int _channel) => WriteDefectReport(_profile, _channel);

    #endregion

    #region 결과 영상

    // 랜덤 프로파일: the contrast-limited (CLAHE) gray image of the result view (afImage).
    private void MakeRandProfilImage() => CvtGray3CH();
    private void FillDefectToCheck() => MakeRandProfilImage();

    #endregion

    #region 중심 / 밝기 (calcBlurriness, findGuideHoleML, GetCenterPt)

    // TT intensity: the mean of the region's pixels within two standard deviations (|z| <= 2) of its mean.
    private Scalar MeanZScore(Mat src, bool _inside)
    {
        using Mat mask = new Mat(src.Size(), MatType.CV_8UC1, Scalar.All(255));
        if (!_inside)
        {
            // The fibre centre is shifted into src's coordinates by fileCharCount and charLength;
            // without a centre the middle of src is used.
            Point c = (centerPoint != null && centerPoint.point.X > 0) ? new Point(centerPoint.point.X - fileCharCount, centerPoint.point.Y - charLength) : new Point(src.Cols / 2, src.Rows / 2);
            // The fibre's disc is cleared so that only the background is measured.
            Cv2.Circle(mask, c, (int)Math.Round(InspecCommon._temp_width / 2), Scalar.All(0), -1);
        }
        Cv2.MeanStdDev(src, out Scalar mean, out Scalar sd, mask);
        using Mat low = new Mat();
        using Mat high = new Mat();
        // InRange bounds are inclusive.
        Cv2.InRange(src, Scalar.All(mean.Val0 - 2 * sd.Val0), Scalar.All(mean.Val0 + 2 * sd.Val0), low);
        Cv2.BitwiseAnd(low, mask, high);
        // When the mask holds no pixel in range, the plain masked mean is returned.
        return Cv2.CountNonZero(high) > 0 ? Cv2.Mean(src, high) : mean;
    }

    // 지그: the whole crop around the ferrule
    private void CalcMeanZScoreInChip(Mat src) => ttIntensity = MeanZScore(src, true);

    // 지그 없음: the background outside the fibre
    private void CalcMeanZScoreInOtherRange(Mat src) => ttIntensity = MeanZScore(src, false);

    // The top-left corner of the interferometer frame in the camera image: centre points minus it fall in the frame.
    private void CalcUm2Pxs(ref Point _refPoint)
    {
        Rect frame = GetResultFrameRect(ref _refPoint);
        _refPoint = frame.TopLeft;
    }

    // 가이드 홀: the ML hit counts only on the side of the image the port angle points to.
    private bool isMovedForAngleML(Point _pt, double _angle) => isInAngleRegion(_pt, _angle);

    // MT 합성 영상: one shot's _width x _height crop (centred on the camera image, shifted by winIntfAlignPoint) put into
    // the composite (jy) at the place the centre list was shifted to: 0 the right end, 1/11 the left end, 2/13 the middle
    // (2: the part between the two ends), 21/22 the nq-th frame from the left.
    private void Save_img(int _slot, Mat src, int _width, int _height)
    {
        if (multiImage == null || multiImage.Empty() || src == null || src.Empty() || _width <= 0 || _height <= 0)
        {
            return;
        }
        // Slot 2 takes the whole width left between the two end frames.
        int w = _slot == 2 ? multiImage.Cols - 2 * _width : _width;
        int x;
        switch (_slot)
        {
            case 0: x = multiImage.Cols - w; break;
            case 1:
            case 11: x = 0; break;
            case 2:
            case 13: x = (multiImage.Cols - w) / 2; break;
            default: x = _width * subPhase; break;
        }
        int h = Math.Min(_height, multiImage.Rows);
        // The width is cut to what fits both in the composite from x and in the source.
        w = Math.Min(w, Math.Min(multiImage.Cols - x, src.Cols));
        if (w <= 0 || x < 0)
        {
            return;
        }
        // The clamp keeps the shifted crop inside the source whatever winIntfAlignPoint is.
        int sx = Math.Clamp((src.Cols - w) / 2 + winIntfAlignPoint.X, 0, src.Cols - w);
        int sy = Math.Clamp((src.Rows - h) / 2 + winIntfAlignPoint.Y, 0, src.Rows - h);
        using Mat crop = new Mat(src, new Rect(sx, sy, w, h));
        using Mat part = crop.Channels() == 1 ? crop.Clone() : crop.CvtColor(ColorConversionCodes.BGR2GRAY);
        // Every shot is written from the composite's top row.
        part.CopyTo(multiImage[new Rect(x, 0, w, h)]);
    }

    #endregion

    #region 간섭계 분석 (InterferometerAnalysis, MTInterferometerAnalysis)

    // Keeps the points whose height lies between the _percent-th and the (100 - _percent)-th percentile.
    private List<Point3D> GetFilterData(List<Point3D> data, int _percent)
    {
        if (data.Count == 0)
        {
            // An empty list is returned as the same instance.
            return data;
        }
        List<double> z = data.Select(p => p.Z).ToList();
        double low = CalcPercentile(z, _percent);
        double high = CalcPercentile(z, 100 - _percent);
        // Both bounds are inclusive. Example: _percent 5 keeps the middle 90 % of heights.
        return data.Where(p => p.Z >= low && p.Z <= high).ToList();
    }

    // The quadric trend of the surface fitted on the pixels outside the mask (CalcPlaneMatrixMasked), taken off the
    // measured pixels.
    private Mat SubtractSurface(Mat residual, Mat mask)
    {
        Mat trend = CalcPlaneMatrixMasked(residual, mask);
        Mat output = new Mat(residual.Size(), MatType.CV_32FC1, Scalar.All(0));
        using Mat measured = new Mat();
        // Pixels equal to 0 are unmeasured; they stay 0 in the output instead of taking the
        // negated trend.
        Cv2.Compare(residual, Scalar.All(0), measured, CmpTypes.NE);
        using Mat diff = new Mat();
        Cv2.Subtract(residual, trend, diff);
        diff.CopyTo(output, measured);
        trend.Dispose();
        return output;
    }

    // 초광각: the outer surface estimated from every measured pixel (the cores are small beside the ferrule).
    private Mat EstimateOuterCoreSurface(Mat mat, double a, double b, double c)
    {
        using Mat residual = CalcQuadSurfaceFitZMask(mat, a, b, c);
        using Mat mask = new Mat(mat.Size(), MatType.CV_8UC1, Scalar.All(0));
        // An all-zero mask excludes no pixel from the fit.
        return SubtractSurface(residual, mask);
    }

    // 외곽 보정: the ferrule surface fitted away from the fibres (outside their fit circles), so each fibre stands on 0.
    private Mat CalcQuadSurfaceFitEstMatrix(Mat mat, double a, double b, double c, List<CenterItem> _list)
    {
        using Mat residual = CalcQuadSurfaceFitZMask(mat, a, b, c);
        using Mat mask = new Mat(mat.Size(), MatType.CV_8UC1, Scalar.All(0));
        // Each fibre's fit circle has a radius of 70 µm in pixels and is left out of the trend
        // fit.
        int fr = InspecCommon.um2px(70);
        foreach (CenterItem item in _list)
        {
            Cv2.Circle(mask, item.point, fr, Scalar.All(255), -1);
        }
        return SubtractSurface(residual, mask);
    }

    // z = h0*x^2 + h1*y^2 + h2*x*y + h3*x + h4*y + h5 over the measured pixels (x, y in px): h0 and h1 give the radii
    // of curvature dx^2 / (2 h).
    private Mat CalcMatrixFitZHessian(Mat mat)
    {
        var rowsA = new List<double[]>();
        var rowsB = new List<double>();
        int rows = mat.Rows;
        int cols = mat.Cols;
        for (int y = 0; y < rows; y++)
        {
            Span<float> row = mat.RowSpan<float>(y);
            for (int x = 0; x < cols; x++)
            {
                // 0 and NaN both mark unmeasured pixels and are not fitted.
                if (row[x] != 0 && !float.IsNaN(row[x]))
                {
                    rowsA.Add(new double[] { (double)x * x, (double)y * y, (double)x * y, x, y, 1 });
                    rowsB.Add(row[x]);
                }
            }
        }
        Mat coeffs = new Mat(6, 1, MatType.CV_64FC1, Scalar.All(0));
        // Fewer than 6 points cannot fix 6 coefficients, so all-zero coefficients are returned.
        if (rowsA.Count < 6)
        {
            return coeffs;
        }
        using Mat A = new Mat(rowsA.Count, 6, MatType.CV_64FC1);
        using Mat B = new Mat(rowsA.Count, 1, MatType.CV_64FC1);
        for (int i = 0; i < rowsA.Count; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                A.At<double>(i, j) = rowsA[i][j];
            }
            B.At<double>(i, 0) = rowsB[i];
        }
        // SVD gives the least-squares solution of the overdetermined system.
        Cv2.Solve(A, B, coeffs, DecompTypes.SVD);
        return coeffs;
    }

    // Per fibre: (x, y) its highest point within the cladding and height that point above the ferrule around it
    // (the plane fitted on the ring from just outside the cladding out to 1.25 cladding radii, so the ferrule's slope under the fibre drops out);
    // highest the top of the core on that plane, carried to (x, y): the map at (x, y) less highest is the core dip.
    private (int x, int y, double height, double highest) FindHighestPointInMask(Mat map, Point center)
    {
        int cladR = Math.Max(1, InspecCommon.um2px(InspecCommon._ref_cladding_diameter / 2));
        int coreR = Math.Max(1, InspecCommon.um2px(InspecCommon._ref_core_diameter / 2));
        // Example: a cladding radius of 40 px gives a ring out to 50 px.
        int ringR = cladR * 5 / 4;
        int x0 = Math.Max(0, center.X - ringR), x1 = Math.Min(map.Cols - 1, center.X + ringR);
        int y0 = Math.Max(0, center.Y - ringR), y1 = Math.Min(map.Rows - 1, center.Y + ringR);
        var inside = new List<(int x, int y, double z)>();
        var ring = new List<(int x, int y, double z)>();
        for (int y = y0; y <= y1; y++)
        {
            Span<float> row = map.RowSpan<float>(y);
            for (int x = x0; x <= x1; x++)
            {
                float z = row[x];
                if (z == 0 || float.IsNaN(z))
                {
                    continue;
                }
                int d2 = (x - center.X) * (x - center.X) + (y - center.Y) * (y - center.Y);
                if (d2 <= cladR * cladR)
                {
                    inside.Add((x, y, z));
                }
                else if (d2 > (cladR + 1) * (cladR + 1) && d2 <= ringR * ringR)
                {
                    ring.Add((x, y, z));
                }
            }
        }
        if (inside.Count == 0)
        {
            return (center.X, center.Y, 0, 0);
        }

        // 주변 페룰 평면 z = a*x + b*y + c
        double a = 0, b = 0, c = 0;
        // With fewer than 3 ring pixels the plane stays 0, and heights are then the raw map
        // values.
        if (ring.Count >= 3)
        {
            using Mat A = new Mat(ring.Count, 3, MatType.CV_64FC1);
            using Mat B = new Mat(ring.Count, 1, MatType.CV_64FC1);
            for (int i = 0; i < ring.Count; i++)
            {
                // Coordinates are taken relative to the centre, so c is the plane's height at the
                // fibre centre.
                A.At<double>(i, 0) = ring[i].x - center.X;
                A.At<double>(i, 1) = ring[i].y - center.Y;
                A.At<double>(i, 2) = 1;
                B.At<double>(i, 0) = ring[i].z;
            }
            using Mat coeffs = new Mat();
            Cv2.Solve(A, B, coeffs, DecompTypes.SVD);
            a = coeffs.At<double>(0);
            b = coeffs.At<double>(1);
            c = coeffs.At<double>(2);
        }
        double Plane(int x, int y) => a * (x - center.X) + b * (y - center.Y) + c;

        int bx = center.X, by = center.Y;
        double top = double.MinValue, coreTop = double.MinValue;
        foreach (var p in inside)
        {
            double h = p.z - Plane(p.x, p.y);
            // Strict '>' keeps the first pixel found on ties, in row order.
            if (h > top) { top = h; bx = p.x; by = p.y; }
            if ((p.x - center.X) * (p.x - center.X) + (p.y - center.Y) * (p.y - center.Y) <= coreR * coreR && h > coreTop) { coreTop = h; }
        }
        // When no measured pixel lies within the core radius, the core top falls back to the fibre
        // top and the dip comes out 0.
        if (coreTop == double.MinValue)
        {
            coreTop = top;
        }
        // The plane is added back so that highest is in the map's own units and can be compared
        // with the map at (x, y).
        return (bx, by, top, coreTop + Plane(bx, by));
    }

    // 코어 딥: how far the core's top lies below the fibre's highest point; 0 when nothing was measured around the
    // fibre (mean 0).
    private double FindCoreDip(double _coreTop, double _fiberTop, double _mean)
    {
        if (_mean == 0)
        {
            return 0;
        }
        // The dip is clamped to 0 when the core stands above the fibre's highest point.
        return Math.Max(0, _fiberTop - _coreTop);
    }

    // Mean of the measured (non-zero) heights within _radius of _center.
    private double GetMaskedMean(Mat map, Point _center, int _radius)
    {
        using Mat mask = new Mat(map.Size(), MatType.CV_8UC1, Scalar.All(0));
        Cv2.Circle(mask, _center, _radius, Scalar.All(255), -1);
        using Mat measured = new Mat();
        Cv2.Compare(map, Scalar.All(0), measured, CmpTypes.NE);
        // The AND is done in place: the circle keeps only its measured pixels.
        Cv2.BitwiseAnd(mask, measured, mask);
        // 0 when nothing within the circle was measured; FindCoreDip reads this 0 as "no data".
        return Cv2.CountNonZero(mask) > 0 ? Cv2.Mean(map, mask).Val0 : 0;
    }

    // 인접 높이 차: per fibre, the larger of |h[i] - h[i-1]| and |h[i+1] - h[i]| (its neighbours' height differences).
    private List<double> CalcNeighborDelta(List<double> _heights)
    {
        var deltas = new List<double>();
        for (int i = 0; i < _heights.Count; i++)
        {
            // The end fibres have one neighbour, and a single fibre gets 0. Example: heights [0,
            // 3, 1] give [3, 3, 2].
            deltas.Add(Math.Max(i > 0 ? Math.Abs(_heights[i] - _heights[i - 1]) : 0, i + 1 < _heights.Count ? Math.Abs(_heights[i + 1] - _heights[i]) : 0));
        }
        return deltas;
    }

    #endregion
}
