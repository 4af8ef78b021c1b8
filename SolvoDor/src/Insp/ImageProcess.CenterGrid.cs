/*
 * Finds fiber centers in the camera image and arranges them into an ordered, evenly spaced row
 * that later steps use. findCenterPoint blurs grayImage into gaussImage, builds a template with
 * makeTemplate and matches it to find one center. checkCenterMatch matches the same tempImage
 * against a filtered view around centerList[0]. buildCenterGrid snaps detected centers onto a
 * predicted line of slots, keeps those near the camera center and sets winAlignPoint and
 * winIntfAlignPoint. rotateMatrix changes grayImage in place, so any blur, match or crop that runs
 * after it sees the rotated frame.
 */
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using static SolvoDor.Insp.InspecCommon;

namespace SolvoDor.Insp
{
    public partial class ImageProcess
    {
#pragma warning disable CS8602 // null 가능 참조에 대한 역참조입니다.

        /// <summary>
        /// Picks the unwrap region size from the jig mode and the inspection flags. With
        /// _temp_width 100 the normal case gives a width of 1200. The super-wide case with dbl_spc
        /// 3 gives 300.
        /// </summary>
        public void refreshFringeSize()
        {
            if (InspecCommon._jig_mode == 0)
            {
                // In jig mode 0 the nm size is used as is, and intfBaseSize, intfOffsetDiv and
                // intfMt16MidWidth keep their previous values.
                InspecCommon._interf_unwrap_size = InspecCommon._interf_fringe_nm_size;
                return;
            }
            // A cam2 frame wider than 3072 pixels doubles both the base size and the offset
            // divisor.
            if (InspecCommon.cam2._width > 3072) { intfBaseSize = 400; intfOffsetDiv = 200; }
            else { intfBaseSize = 200; intfOffsetDiv = 100; }
            intfMt16MidWidth = (int)Math.Round(InspecCommon._temp_width * 8.0);
            // dbl_spc is truncated to an int and used as a multiple of the template width in both
            // the super-wide and one-shot branches.
            int sn = (int)InspecCommon._sel_jig.dbl_spc;
            if (!InspecCommon._inspection_sw_one_shot)
            {
                if (!InspecCommon._inspection_super_wide)
                {
                    InspecCommon._interf_fringe_mt_size.Width = (int)Math.Round(InspecCommon._temp_width * 12.0);
                    InspecCommon._interf_unwrap_size = InspecCommon._interf_fringe_mt_size;
                }
                else
                {
                    InspecCommon._interf_fringe_mt_super_size.Width = (int)Math.Round(InspecCommon._temp_width * sn);
                    InspecCommon._interf_unwrap_size = InspecCommon._interf_fringe_mt_super_size;
                }
            }
            else
            {
                // One-shot spans 2*sn+1 template widths and five template heights. For example, sn
                // 2 with a 100×100 template gives 500×500.
                InspecCommon._interf_unwrap_size = new OpenCvSharp.Size(InspecCommon._temp_width * ((sn * 2) + 1), InspecCommon._temp_height * 5);
            }
        }

        /// <summary>
        /// Returns the template-matched center, or (0,0) when no score exceeds 0.85. Along the way
        /// it sets centerPoint, ttIntensity.Val0, the four window bounds and, on success,
        /// histCladding.
        /// </summary>
        private OpenCvSharp.Point findCenterPoint(int _jig_mode)
        {
            // OpenCV requires the kernel side _gaus_val1 to be odd and positive, or zero so that
            // it is derived from the sigma.
            OpenCvSharp.Cv2.GaussianBlur(grayImage, gaussImage, new OpenCvSharp.Size(InspecCommon._gaus_val1, InspecCommon._gaus_val1), InspecCommon._gaus_val2, InspecCommon._gaus_val2, OpenCvSharp.BorderTypes.Reflect101);
            if (!InspecCommon._ref_mirror_transparent)
            {
                // Stretches the blurred image to the full 0–255 range, unless the reference mirror
                // is transparent.
                OpenCvSharp.Cv2.Normalize(gaussImage, gaussImage, 255, 0, OpenCvSharp.NormTypes.MinMax);
            }

            // The mask starts all zero. A filled circle (thickness -1) is then drawn with radius
            // half the frame height, so the disk touches the top and bottom edges.
            OpenCvSharp.Mat circleMask = new OpenCvSharp.Mat(gaussImage.Size(), OpenCvSharp.MatType.CV_8UC1, new OpenCvSharp.Scalar(0));

            if (!InspecCommon._inspection_cam2)
            {
                OpenCvSharp.Cv2.Circle(circleMask,
                center: new OpenCvSharp.Point(InspecCommon.cam1._width / 2, InspecCommon.cam1._height / 2),
                radius: InspecCommon.cam1._height / 2,
                color: new OpenCvSharp.Scalar(255),
                thickness: -1,
                lineType: OpenCvSharp.LineTypes.Link8,
                shift: 0);
            }
            else
            {
                OpenCvSharp.Cv2.Circle(circleMask,
                center: new OpenCvSharp.Point(InspecCommon.cam2._width / 2, InspecCommon.cam2._height / 2),
                radius: InspecCommon.cam2._height / 2,
                color: new OpenCvSharp.Scalar(255),
                thickness: -1,
                lineType: OpenCvSharp.LineTypes.Link8,
                shift: 0);
            }

            // 목표: // ROI 영상을 원형 마스크 영상에서 추출하고 나머지 부분은 constant 값 으로 채움.
            OpenCvSharp.Mat frameMask = new OpenCvSharp.Mat(gaussImage.Size(), OpenCvSharp.MatType.CV_8UC1, new OpenCvSharp.Scalar(230));
            // Inside the circle frameMask takes the blurred pixels, and outside it keeps the
            // constant 230.
            OpenCvSharp.Cv2.CopyTo(gaussImage, frameMask, circleMask);

            // The value from the masked histogram is kept in ttIntensity.Val0 and passed to
            // makeTemplate as an int.
            ttIntensity.Val0 = CheckHistogram(frameMask);

            // In jig mode 1, copying into an empty Mat with a mask makes OpenCV allocate a zeroed
            // destination. This blacks out everything outside the circle before matching.
            if (_jig_mode == 1)
            {
                OpenCvSharp.Mat temp = new OpenCvSharp.Mat();
                OpenCvSharp.Cv2.CopyTo(gaussImage, temp, circleMask);
                gaussImage = temp;
            }

            // 초점별 Template 변경
            centerPoint = new CenterItem();
            OpenCvSharp.Point pt = new OpenCvSharp.Point();
            Point _ptCenter;

            makeTemplate(InspecCommon._current_focus, (int)ttIntensity.Val0);
            _ptCenter = new OpenCvSharp.Point((InspecCommon._temp_width / 2), (InspecCommon._temp_height / 2)); // Template의 무게 중심
            double _matchThreshold = 0.85;

            // CCorrNormed gives one score per template placement, and the score is keyed by the
            // placement's top-left corner.
            OpenCvSharp.Cv2.MatchTemplate(gaussImage, tempImage, bpMaskImage, OpenCvSharp.TemplateMatchModes.CCorrNormed);
            OpenCvSharp.Cv2.MinMaxLoc(bpMaskImage, out _, out double _maxValue, out _, out OpenCvSharp.Point _maxLoc);

            // Adding half the template size turns the top-left match into a center. For example,
            // maxLoc (400,300) with a 120×120 template gives (460,360).
            if (_maxValue > _matchThreshold)
            {
                pt.X = _maxLoc.X + _ptCenter.X;
                pt.Y = _maxLoc.Y + _ptCenter.Y;

                centerPoint.point.X = pt.X;
                centerPoint.point.Y = pt.Y;
                centerPoint.radius = _ptCenter.X; // temp_width/2이고 width = height이므로 x,y 모두 동일
            }
            else
            {
                OpenCvSharp.Cv2.MinMaxLoc(bpMaskImage, out _, out _maxValue, out _, out _maxLoc);
                if (_maxValue > _matchThreshold)
                {
                    pt.X = _maxLoc.X + _ptCenter.X;
                    pt.Y = _maxLoc.Y + _ptCenter.Y;

                    centerPoint.point.X = pt.X;
                    centerPoint.point.Y = pt.Y;
                    centerPoint.radius = _ptCenter.X; // temp_width/2이고 width = height이므로 x,y 모두 동일
                }
                else
                {
                    // With no match the center stays (0,0) with radius 0, which also skips the
                    // cladding histogram below.
                    centerPoint.point.X = 0;
                    centerPoint.point.Y = 0;
                    centerPoint.radius = 0;
                }
            }

            // The template-sized window around the center is clamped to the image. cam1Default and
            // cam2Default bound the columns, and cam1HighMode and cam2HighMode bound the rows. A
            // center X of 50 with a half width of 60 clamps cam1Default to 0.
            int _width_mean = (int)Math.Round(InspecCommon._temp_width / 2.0);
            int _height_mean = (int)Math.Round(InspecCommon._temp_height / 2.0);

            cam1Default = centerPoint.point.X - _width_mean;
            cam1Default = cam1Default < 0 ? 0 : cam1Default;
            cam2Default = centerPoint.point.X + _width_mean;
            cam2Default = cam2Default > gaussImage.Cols ? gaussImage.Cols : cam2Default;

            cam1HighMode = centerPoint.point.Y - _height_mean;
            cam1HighMode = cam1HighMode < 0 ? 0 : cam1HighMode;
            cam2HighMode = centerPoint.point.Y + _height_mean;
            cam2HighMode = cam2HighMode > gaussImage.Rows ? gaussImage.Rows : cam2HighMode;

            // Only runs when a center was found. It crops a template-sized window from the
            // unblurred grayImage, centered on the match.
            if (centerPoint.point.X > 0 && centerPoint.point.Y > 0)
            {
                histCladding = 0;
                int _min_centralValue = 0;
                int _max_centralValue = 0;
                OpenCvSharp.Mat test1 = new OpenCvSharp.Mat(grayImage, new OpenCvSharp.Rect(centerPoint.point.X - _ptCenter.X, centerPoint.point.Y - _ptCenter.Y, (int)Math.Round(InspecCommon._temp_width), (int)Math.Round(InspecCommon._temp_height)));

                OpenCvSharp.Mat centerMask = new OpenCvSharp.Mat(test1.Rows, test1.Cols, OpenCvSharp.MatType.CV_8UC1, new OpenCvSharp.Scalar(0));

                // With a profile selected, the disk radius is half of (cladding diameter − 6) µm.
                // A 125 µm cladding gives 59.5 µm, which is close to the 59 µm used when no
                // profile is selected.
                if (InspecCommon._profile_idx > -1)
                {
                    OpenCvSharp.Cv2.Circle(centerMask,
                    center: _ptCenter,
                    radius: InspecCommon.um2px((SolvoDor.Data.DataList.profileList[InspecCommon._profile_idx].claddingDiameter - 6) / 2.0),
                    color: new OpenCvSharp.Scalar(255),
                    thickness: -1,
                    lineType: OpenCvSharp.LineTypes.Link8,
                    shift: 0);
                }
                else
                {
                    OpenCvSharp.Cv2.Circle(centerMask,
                    center: _ptCenter,
                    radius: InspecCommon.um2px(59),
                    color: new OpenCvSharp.Scalar(255),
                    thickness: -1,
                    lineType: OpenCvSharp.LineTypes.Link8,
                    shift: 0);
                }

                OpenCvSharp.Mat ccoreTest = new OpenCvSharp.Mat(centerMask.Rows, centerMask.Cols, OpenCvSharp.MatType.CV_8UC1, new OpenCvSharp.Scalar(0));

                // Only pixels inside the disk are copied, and the rest of ccoreTest stays 0.
                test1.CopyTo(ccoreTest, centerMask);

                // histCladding is filled by reference. The min and max values are filled into
                // locals that are not used afterward.
                CheckHistogram(ccoreTest, ref histCladding, ref _min_centralValue, ref _max_centralValue);
            }

            return centerPoint.point;
        }

        /// <summary>
        /// Only jig mode 1 is checked; every other mode passes. The window around centerList[0] is
        /// filtered with four directional kernels, binarized and cleaned. The result must then
        /// correlate with tempImage above 0.91, which is stricter than the 0.85 used in
        /// findCenterPoint.
        /// </summary>
        private bool checkCenterMatch()
        {
            if (InspecCommon._jig_mode != 1)
            {
                return true;
            }

            OpenCvSharp.Point _ptCenter = new OpenCvSharp.Point(InspecCommon._temp_width / 2.0, InspecCommon._temp_height / 2.0); // Template의 무게 중심
            OpenCvSharp.Mat image_roi = new OpenCvSharp.Mat(gaussImage, new OpenCvSharp.Rect(centerList[0].point.X - _ptCenter.X, centerList[0].point.Y - _ptCenter.Y, (int)Math.Round(InspecCommon._temp_width), (int)Math.Round(InspecCommon._temp_height)));

            int _blockSize = 7; //홀수 
            int _constVal = 4;

            OpenCvSharp.Mat img_threshold0 = new OpenCvSharp.Mat();
            // The signed 16-bit response is shifted by 128 when converted to 8 bits, so a zero
            // response maps to mid-gray. Responses beyond ±127 saturate.
            OpenCvSharp.Cv2.Filter2D(src: image_roi, dst: img_threshold0, ddepth: OpenCvSharp.MatType.CV_16S, kernel: diagKernelBottomRight, borderType: OpenCvSharp.BorderTypes.Reflect101);
            img_threshold0.ConvertTo(img_threshold0, OpenCvSharp.MatType.CV_8U, 1.0, 128);
            OpenCvSharp.Mat img_threshold45 = new OpenCvSharp.Mat();
            OpenCvSharp.Cv2.Filter2D(src: image_roi, dst: img_threshold45, ddepth: OpenCvSharp.MatType.CV_16S, kernel: diagKernelBottomLeft, borderType: OpenCvSharp.BorderTypes.Reflect101);
            img_threshold45.ConvertTo(img_threshold45, OpenCvSharp.MatType.CV_8U, 1.0, 128);
            OpenCvSharp.Mat img_threshold90 = new OpenCvSharp.Mat();
            OpenCvSharp.Cv2.Filter2D(src: image_roi, dst: img_threshold90, ddepth: OpenCvSharp.MatType.CV_16S, kernel: diagKernelTopLeft, borderType: OpenCvSharp.BorderTypes.Reflect101);
            img_threshold90.ConvertTo(img_threshold90, OpenCvSharp.MatType.CV_8U, 1.0, 128);
            OpenCvSharp.Mat img_threshold135 = new OpenCvSharp.Mat();
            OpenCvSharp.Cv2.Filter2D(src: image_roi, dst: img_threshold135, ddepth: OpenCvSharp.MatType.CV_16S, kernel: diagKernelTopRight, borderType: OpenCvSharp.BorderTypes.Reflect101);
            img_threshold135.ConvertTo(img_threshold135, OpenCvSharp.MatType.CV_8U, 1.0, 128);

            // The Gaussian-weighted 7×7 threshold marks pixels above the local mean minus 4. The
            // inversion then leaves white only where a pixel falls at or below that level.
            OpenCvSharp.Cv2.AdaptiveThreshold(src: img_threshold0, dst: img_threshold0, maxValue: 255, adaptiveMethod: OpenCvSharp.AdaptiveThresholdTypes.GaussianC, thresholdType: ThresholdTypes.Binary, blockSize: _blockSize, c: (double)_constVal);
            OpenCvSharp.Cv2.BitwiseNot(src: img_threshold0, dst: img_threshold0);
            OpenCvSharp.Cv2.AdaptiveThreshold(src: img_threshold45, dst: img_threshold45, maxValue: 255, adaptiveMethod: OpenCvSharp.AdaptiveThresholdTypes.GaussianC, thresholdType: ThresholdTypes.Binary, blockSize: _blockSize, c: (double)_constVal);
            OpenCvSharp.Cv2.BitwiseNot(src: img_threshold45, dst: img_threshold45);
            OpenCvSharp.Cv2.AdaptiveThreshold(src: img_threshold90, dst: img_threshold90, maxValue: 255, adaptiveMethod: OpenCvSharp.AdaptiveThresholdTypes.GaussianC, thresholdType: ThresholdTypes.Binary, blockSize: _blockSize, c: (double)_constVal);
            OpenCvSharp.Cv2.BitwiseNot(src: img_threshold90, dst: img_threshold90);
            OpenCvSharp.Cv2.AdaptiveThreshold(src: img_threshold135, dst: img_threshold135, maxValue: 255, adaptiveMethod: OpenCvSharp.AdaptiveThresholdTypes.GaussianC, thresholdType: ThresholdTypes.Binary, blockSize: _blockSize, c: (double)_constVal);
            OpenCvSharp.Cv2.BitwiseNot(src: img_threshold135, dst: img_threshold135);

            // The three ORs merge the four inverted maps.
            OpenCvSharp.Cv2.BitwiseOr(src1: img_threshold0, src2: img_threshold45, dst: img_threshold0);
            OpenCvSharp.Cv2.BitwiseOr(src1: img_threshold90, src2: img_threshold135, dst: img_threshold90);
            OpenCvSharp.Cv2.BitwiseOr(src1: img_threshold0, src2: img_threshold90, dst: img_threshold0);

            // Inverting again leaves white only where every one of the four filtered images was
            // above its local threshold.
            OpenCvSharp.Cv2.BitwiseNot(src: img_threshold0, dst: img_threshold0);

            // An empty element means OpenCV's default 3×3 rectangle. Three erosions followed by
            // three dilations act as an opening: they remove white specks too thin to survive
            // three erosions and roughly restore larger regions.
            OpenCvSharp.Cv2.Erode(src: img_threshold0, dst: img_threshold0, element: new OpenCvSharp.Mat(), iterations: 1, borderType: OpenCvSharp.BorderTypes.Constant); // cv2.erode
            OpenCvSharp.Cv2.Erode(src: img_threshold0, dst: img_threshold0, element: new OpenCvSharp.Mat(), iterations: 1, borderType: OpenCvSharp.BorderTypes.Constant); // cv2.erode
            OpenCvSharp.Cv2.Erode(src: img_threshold0, dst: img_threshold0, element: new OpenCvSharp.Mat(), iterations: 1, borderType: OpenCvSharp.BorderTypes.Constant); // cv2.erode
            OpenCvSharp.Cv2.Dilate(src: img_threshold0, dst: img_threshold0, element: new OpenCvSharp.Mat(), iterations: 1, borderType: OpenCvSharp.BorderTypes.Constant); // cv2.dilate
            OpenCvSharp.Cv2.Dilate(src: img_threshold0, dst: img_threshold0, element: new OpenCvSharp.Mat(), iterations: 1, borderType: OpenCvSharp.BorderTypes.Constant); // cv2.dilate
            OpenCvSharp.Cv2.Dilate(src: img_threshold0, dst: img_threshold0, element: new OpenCvSharp.Mat(), iterations: 1, borderType: OpenCvSharp.BorderTypes.Constant); // cv2.dilate

            OpenCvSharp.Cv2.MatchTemplate(img_threshold0, tempImage, bpMaskImage, OpenCvSharp.TemplateMatchModes.CCorrNormed);
            OpenCvSharp.Cv2.MinMaxLoc(bpMaskImage, out _, out double _maxValue, out var _, out var _maxLoc);

            double corr_thr = 0.91;

            return _maxValue > corr_thr; // correlation 기반 온 오프 의사결정
        }

        /// <summary>
        /// Splits the angle in degrees into four 90° bins centered on 0, 90, 180 and 270, and
        /// returns the item that is extreme in Y or X for that bin. When several items tie, the
        /// first in list order wins because OrderBy is stable. An empty list throws.
        /// </summary>
        private CenterItem getEdgeCenter(List<CenterItem> _list, double _angle)
        {
            if (_angle < 45)
            {
                return _list.OrderByDescending(p => p.point.Y).ToList()[0];
            }
            else if (_angle < 135)
            {
                return _list.OrderByDescending(p => p.point.X).ToList()[0];
            }
            else if (_angle < 225)
            {
                return _list.OrderBy(p => p.point.Y).ToList()[0];
            }
            else if (_angle < 315)
            {
                return _list.OrderBy(p => p.point.X).ToList()[0];
            }
            else
            {
                return _list.OrderByDescending(p => p.point.Y).ToList()[0];
            }
        }

        /// <summary>
        /// Rotates grayImage in place about its center by _angle degrees, counterclockwise on
        /// screen for positive angles. The size stays the same, so corners are cut off and the
        /// uncovered areas are filled with 0.
        /// </summary>
        public void rotateMatrix(double _angle)
        {
            int center_x = grayImage.Cols / 2;
            int center_y = grayImage.Rows / 2;

            OpenCvSharp.Mat rot_mat = OpenCvSharp.Cv2.GetRotationMatrix2D(new OpenCvSharp.Point2f(center_x, center_y), _angle, 1.0);
            OpenCvSharp.Cv2.WarpAffine(grayImage, grayImage, rot_mat, new OpenCvSharp.Size(grayImage.Cols, grayImage.Rows), OpenCvSharp.InterpolationFlags.Linear, OpenCvSharp.BorderTypes.Constant);
        }

        /// <summary>
        /// Uses the same bins as getEdgeCenter but sorts along the other axis. For example, an
        /// angle of 90 orders the centers by descending Y.
        /// </summary>
        private List<CenterItem> sortCentersByAngle(List<CenterItem> _list, double _angle)
        {
            if (_angle < 45)
            {
                return _list.OrderByDescending(p => p.point.X).ToList();
            }
            else if (_angle < 135)
            {
                return _list.OrderByDescending(p => p.point.Y).ToList();
            }
            else if (_angle < 225)
            {
                return _list.OrderBy(p => p.point.X).ToList();
            }
            else if (_angle < 315)
            {
                return _list.OrderBy(p => p.point.Y).ToList();
            }
            else
            {
                return _list.OrderByDescending(p => p.point.X).ToList();
            }
        }

        /// <summary>
        /// Tests whether a point lies in the half or quadrant of the frame that faces the given
        /// angle, in 30° steps. Y grows downward, so 45° means the lower-right quadrant. Points
        /// exactly on a midline fail every test because the comparisons are strict.
        /// </summary>
        private bool isInAngleRegion(OpenCvSharp.Point _pt, double _angle)
        {
            int width_ = grayImage.Cols / 2;
            int height_ = grayImage.Rows / 2;

            if (_angle < 30)
            {
                return _pt.X > width_;
            }
            else if (_angle < 60)
            {
                return _pt.X > width_ && _pt.Y > height_;
            }
            else if (_angle < 90)
            {
                return _pt.Y > height_;
            }
            else if (_angle < 120)
            {
                return _pt.Y > height_;
            }
            else if (_angle < 150)
            {
                return _pt.X < width_ && _pt.Y > height_;
            }
            else if (_angle < 180)
            {
                return _pt.X < width_;
            }
            else if (_angle < 210)
            {
                return _pt.X < width_;
            }
            else if (_angle < 240)
            {
                return _pt.X < width_ && _pt.Y < height_;
            }
            else if (_angle < 270)
            {
                return _pt.Y < height_;
            }
            else if (_angle < 300)
            {
                return _pt.Y < height_;
            }
            else if (_angle < 330)
            {
                return _pt.X > width_ && _pt.Y < height_;
            }
            else
            {
                return _pt.X > width_;
            }
        }

        /// <summary>
        /// Turns loose detections into up to _grid ordered centers. It estimates the line direction
        /// and the spacing, then lays 6·_grid+1 predicted slots around the detection nearest the
        /// camera center. Detections replace their nearest slot, slots farther than 250·(_grid/2)
        /// µm from the center are dropped, and the rest are re-indexed. Fewer than two detections
        /// yields an empty list.
        /// </summary>
        private List<CenterItem> buildCenterGrid(OpenCvSharp.Mat _img, List<CenterItem> _list, int _grid, int _grid_f)
        {
            if (_list == null || _list.Count < 2)
            {
                return new List<CenterItem>();
            }

            // Sorting by distance from the first item puts that item first and the farthest one
            // last. The line direction is the vector between those two, which assumes the centers
            // lie roughly on one line.
            OpenCvSharp.Point _firstPt = _list.First().point;
            List<CenterItem> _inSort = _list.OrderBy(p => p.point.DistanceTo(_firstPt)).ToList();
            double totalDX = _inSort.Last().point.X - _inSort.First().point.X;
            double totalDY = _inSort.Last().point.Y - _inSort.First().point.Y;
            double totalLen = Math.Sqrt(totalDX * totalDX + totalDY * totalDY);

            double ux = 1, uy = 0;
            // If every point coincides, the direction falls back to +X.
            if (totalLen > 0) { ux = totalDX / totalLen; uy = totalDY / totalLen; }

            double _stepX = 0, _stepY = 0;
            int i = 0;
            // Gaps over 300 µm are left out of the spacing average as likely skipped positions.
            // Gaps of 250, 255 and 500 µm average to 252.5 µm. If no gap qualifies, 250 µm is
            // used.
            double otMax = InspecCommon.um2px(300);
            for (int _sortidx = 0; _sortidx < _inSort.Count - 1; _sortidx++)
            {
                double dx = _inSort[_sortidx + 1].point.X - _inSort[_sortidx].point.X;
                double dy = _inSort[_sortidx + 1].point.Y - _inSort[_sortidx].point.Y;
                double len = Math.Sqrt(dx * dx + dy * dy);
                if (len <= otMax) { _stepX += len; i++; }
            }
            double nxtAvgdL = i > 0 ? _stepX / i : InspecCommon.um2px(250);
            _stepX = ux * nxtAvgdL;
            _stepY = uy * nxtAvgdL;

            OpenCvSharp.Point _centerPt = new OpenCvSharp.Point(0, 0);
            // The reference center comes from cam1 if it is active, otherwise from cam2. If
            // neither is active it stays at (0,0).
            if (InspecCommon.cam1._active) { _centerPt.X = InspecCommon.cam1._width / 2; _centerPt.Y = InspecCommon.cam1._height / 2; }
            else if (InspecCommon.cam2._active) { _centerPt.X = InspecCommon.cam2._width / 2; _centerPt.Y = InspecCommon.cam2._height / 2; }
            
            var ptOrigin = _inSort.OrderBy(p => p.point.DistanceTo(_centerPt)).First();

            var result = new Dictionary<int, CenterItem>();
            // Slots run from +3·_grid down to −3·_grid, so _grid 4 gives 25 slots. Each starts as
            // a predicted point with a radius of half the template width.
            int searchRange = _grid * 3;
            for (int s = searchRange; s >= -(searchRange); s--)
            {
                int totX = (int)Math.Round(ptOrigin.point.X + (s * _stepX));
                int totY = (int)Math.Round(ptOrigin.point.Y + (s * _stepY));
                result[s] = new CenterItem(s, new OpenCvSharp.Point(totX, totY), (InspecCommon._temp_width / 2));
            }

            foreach (var item in _inSort)
            {
                double rdx = item.point.X - ptOrigin.point.X;
                double rdy = item.point.Y - ptOrigin.point.Y;
                // The offset projected on the line, divided by the spacing, gives the slot. 510 px
                // along the line with a 250 px step rounds to slot 2. Detections beyond the slot
                // range are dropped, and when two detections map to the same slot the later one in
                // _inSort wins.
                int idx = (int)Math.Round((rdx * ux + rdy * uy) / nxtAvgdL);
                if (result.ContainsKey(idx))
                {
                    result[idx].point = item.point;
                    result[idx].radius = item.radius;
                }
            }

            // _grid/2 is integer division, so a _grid of 5 gives a 500 µm radius, the same as a
            // _grid of 4.
            double centerRadius = InspecCommon.um2px(250 * (_grid / 2));
            List<CenterItem> _calcitem = new List<CenterItem>();
            foreach (var item in result.Values)
            {
                if (calcDistance(new OpenCvSharp.Point2d(item.point.X, item.point.Y), new OpenCvSharp.Point2d(_centerPt.X, _centerPt.Y)) <= centerRadius)
                {
                    _calcitem.Add(item);
                }
            }

            // After the descending sort, the highest original slot index is first. The new indices
            // 0.. follow that order.
            _calcitem = _calcitem.OrderByDescending(r => r.index).ToList();

            if (_calcitem.Count == 0)
            {
                return new List<CenterItem>();
            }
            List<CenterItem> res = new List<CenterItem>();
            int maxCount = Math.Min(_calcitem.Count, _grid);
            for (int i2 = 0; i2 < maxCount; i2++)
            {
                res.Add(new CenterItem(i2, _calcitem[i2].point, _calcitem[i2].radius));
            }

            // CorrectCenterItems receives res before the bounding box is taken. winAlignPoint is
            // the center of the points' bounding box, and winIntfAlignPoint is its offset from the
            // camera center. For example, boxes spanning X 100–500 give an align X of 300.
            if (_grid_f > 0 || InspecCommon._inspection_sw_one_shot)
            {
                CorrectCenterItems(_img, res);
                var rect = OpenCvSharp.Cv2.BoundingRect(res.Select(_p => _p.point).ToList());

                winAlignPoint = new OpenCvSharp.Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
                winIntfAlignPoint = new OpenCvSharp.Point((winAlignPoint.X - _centerPt.X), (winAlignPoint.Y - _centerPt.Y));

                if (!InspecCommon._inspection_sw_one_shot)
                {
                    bool noLeftMirrorNeeded = false;
                    int appendIndex = 0;
                    int lookupKey = 0;

                    // Because _calcitem is sorted in descending order, leftmostIdx holds the
                    // highest kept slot index and rightmostIdx holds the lowest one taken.
                    int leftmostIdx = _calcitem.First().index;
                    int rightmostIdx = _calcitem[maxCount - 1].index;

                    // For _grid_f 2–10 the slot just below the last taken index is appended with
                    // index res.Count, so it sorts last. For 11–20 the slot just above the first
                    // is appended with index −1, so it sorts first. Other values append nothing.
                    if (_grid_f > 1 && _grid_f < 11)
                    { lookupKey = rightmostIdx - 1; appendIndex = res.Count; noLeftMirrorNeeded = true; }
                    else if (_grid_f > 10 && _grid_f < 21)
                    { lookupKey = leftmostIdx + 1; appendIndex = -1; noLeftMirrorNeeded = true; }

                    if (noLeftMirrorNeeded && result.ContainsKey(lookupKey))
                    {
                        var linkedGrid = result[lookupKey];
                        if (linkedGrid != null)
                        {
                            int lastIdx = res.Count - 1;
                            // If the last center in res was corrected, its shift from point_b is
                            // also applied to the extra slot. This also changes that slot's entry
                            // in result, because linkedGrid refers to the same item.
                            if (res[lastIdx].corrected)
                            {
                                int _dx = res[lastIdx].point.X - res[lastIdx].point_b.X;
                                int _dy = res[lastIdx].point.Y - res[lastIdx].point_b.Y;
                                linkedGrid.point.X += _dx;
                                linkedGrid.point.Y += _dy;
                            }
                            res.Add(new CenterItem(appendIndex, linkedGrid.point, linkedGrid.radius));
                        }
                    }
                }
            }
            else
            {
                // Without correction, the alignment points come from the snapped positions as they
                // are.
                var rect = OpenCvSharp.Cv2.BoundingRect(res.Select(_p => _p.point).ToList());
                winAlignPoint = new OpenCvSharp.Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
                winIntfAlignPoint = new OpenCvSharp.Point((winAlignPoint.X - _centerPt.X), (winAlignPoint.Y - _centerPt.Y));
            }

            // Ordering by index puts an appended −1 item first and leaves the rest in re-indexed
            // order.
            return res.OrderBy(_p => _p.index).ToList();
        }

        /// <summary>
        /// Returns the upper middle element for even counts, so [1,2,3,4] gives 3. An empty list
        /// throws.
        /// </summary>
        private double getMedian(List<double> _values)
        {
            List<double> sorted = _values.OrderBy(v => v).ToList();
            return sorted[sorted.Count / 2];
        }

        /// <summary>
        /// Applies the same matrix as rotateMatrix to one point, so a pixel position maps to its
        /// place in the rotated frame when _center is the image center. Rotating (110,100) by 90°
        /// about (100,100) gives (100,90). The result is rounded and gets index 0.
        /// </summary>
        private CenterItem rotatePoint(OpenCvSharp.Point _center, OpenCvSharp.Point _pt, double _angle)
        {
            OpenCvSharp.Mat rot_mat = OpenCvSharp.Cv2.GetRotationMatrix2D(new OpenCvSharp.Point2f(_center.X, _center.Y), _angle, 1.0);
            double m00 = rot_mat.At<double>(0, 0);
            double m01 = rot_mat.At<double>(0, 1);
            double m02 = rot_mat.At<double>(0, 2);
            double m10 = rot_mat.At<double>(1, 0);
            double m11 = rot_mat.At<double>(1, 1);
            double m12 = rot_mat.At<double>(1, 2);

            OpenCvSharp.Point2f src = new OpenCvSharp.Point2f(_pt.X, _pt.Y);
            float newX = (float)(m00 * src.X + m01 * src.Y + m02);
            float newY = (float)(m10 * src.X + m11 * src.Y + m12);

            return new CenterItem(0, new OpenCvSharp.Point(Math.Round((double)newX), Math.Round((double)newY)));
        }

        /// <summary>
        /// Rotates an offset about the origin by −_angle in the math convention. With Y pointing
        /// down, this matches rotatePoint: (1,0) at 90° becomes (0,−1), just as (10,0) became
        /// (0,−10) above.
        /// </summary>
        private OpenCvSharp.Point2d rotateCoordinate(OpenCvSharp.Point2d _pt, double _angle)
        {
            double radians = -_angle * Math.PI / 180.0;

            double cosVal = Math.Cos(radians);
            double sinVal = Math.Sin(radians);

            double transformedX = _pt.X * cosVal - _pt.Y * sinVal;
            double transformedY = _pt.X * sinVal + _pt.Y * cosVal;

            return new OpenCvSharp.Point2d(transformedX, transformedY);
        }

        /// <summary>
        /// Negative indices are ignored. Otherwise the frame rectangle from GetResultFrameRect is
        /// cut from grayImage, any image already stored in that slot is released, and a copy of the
        /// clip is stored in its place.
        /// </summary>
        public void SetZImage(int _idx)
        {
            if (_idx < 0) return;
            var zTarget = new Point();
            var newRect = GetResultFrameRect(ref zTarget);
            var _zclipped = grayImage[newRect].Clone();

            if (multiImages[_idx] != null)
                multiImages[_idx].Release();
            multiImages[_idx] = _zclipped.Clone();
        }
        /// <summary>
        /// Delegates to ClipResultFrame with the same index.
        /// </summary>
        public void setFringeImage(int _idx)
        {
            ClipResultFrame(_idx);
        }
    }
}
