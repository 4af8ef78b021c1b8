/*
 * Turns an unwrapped float height map into sphere-fit and surface-shape results.
 * InterferometerAnalysis labels an outer ring and an inner disc around the corrected center, fits
 * a sphere to the ring, and measures the disc's points against that sphere.
 * MTInterferometerAnalysis handles many core points in one map: it removes a quadratic trend
 * fitted outside the core circles, fits a plane to the highest remaining pixels, and then measures
 * every core in parallel. MTIntfCalibration is called once per position and, after the last one,
 * stores the offsets that MTCalibrationCorrect later subtracts. The helpers read rows as float or
 * byte spans, so the mats they get must hold those element types.
 */
using SolvoDor.Intf;
using OpenCvSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SolvoDor.Insp
{
    public partial class ImageProcess
    {
        public SphereFitResult InterferometerAnalysis(int apcDir, int cali_idx, bool cali_proc)
        {
            // A center X of zero or less counts as having no usable center, so null is returned
            // before unwrappedImage is read.
            if (intfCenterPoint.X <= 0) return null;

            if (unwrappedImage != null)
            {
                try
                {
                    int apcType = 0;
                    int conType = 0;
                    double apcAngle = 0.0;

                    // The analysis works on a clone, so it reads a snapshot that later changes to
                    // unwrappedImage do not affect.
                    Mat analysisBaseMat = unwrappedImage.Clone();
                    if (InspecCommon._profile_idx > -1)
                    {
                        conType = SolvoDor.Data.DataList.profileList[InspecCommon._profile_idx].conectorType;
                        // Profile index 1 always uses apcType 1 and an 8 degree angle, whatever
                        // its profile entry holds; other profiles use their stored values.
                        apcType = InspecCommon._profile_idx == 1 ? 1 : SolvoDor.Data.DataList.profileList[InspecCommon._profile_idx].apcType;
                        apcAngle = InspecCommon._profile_idx == 1 ? 8 : SolvoDor.Data.DataList.profileList[InspecCommon._profile_idx].apcAngle;
                    }

                    // 반지름 125, 70, 25 영역 원 그리기
                    int fitRegion = 125; //88um
                    int extRegion = 70; //50um
                    int avgRegion = 25; //17um
                    if (InspecCommon._profile_idx > -1)
                    {
                        if (SolvoDor.Data.DataList.profileList[InspecCommon._profile_idx].fitRegion > 0)
                            fitRegion = SolvoDor.Data.DataList.profileList[InspecCommon._profile_idx].fitRegion / 2;
                        if (SolvoDor.Data.DataList.profileList[InspecCommon._profile_idx].extRegion > 0)
                            extRegion = SolvoDor.Data.DataList.profileList[InspecCommon._profile_idx].extRegion / 2;
                        if (SolvoDor.Data.DataList.profileList[InspecCommon._profile_idx].avgRegion > 0)
                            avgRegion = SolvoDor.Data.DataList.profileList[InspecCommon._profile_idx].avgRegion / 2;
                    }

                    List<Point3D> data = new List<Point3D>(), data2 = new List<Point3D>();
                    int fr = InspecCommon.um2px(fitRegion);  //88um
                    int er = InspecCommon.um2px(extRegion);  //50um
                    int ar = InspecCommon.um2px(avgRegion);  //17um
                    // Mask labels are 0 for excluded, 1 for the ring and 2 for the inner disc.
                    // Drawing order matters: the fr disc is filled with 1, the er disc is cleared
                    // to 0, and then the ar disc is set to 2. With the defaults this leaves a ring
                    // between radii 70 and 125 and a disc of radius 25 inside the gap.
                    Mat mask = new Mat(analysisBaseMat.Size(), MatType.CV_8UC1, Scalar.All(0));
                    Mat mat_mask = mask;
                    // 마스크 원 그리기
                    Cv2.Circle(mat_mask, intfCenterPoint.X + intfCorrPoint.X, intfCenterPoint.Y + intfCorrPoint.Y, fr, Scalar.All(1), -1);
                    Cv2.Circle(mat_mask, intfCenterPoint.X + intfCorrPoint.X, intfCenterPoint.Y + intfCorrPoint.Y, er, Scalar.All(0), -1);
                    Cv2.Circle(mat_mask, intfCenterPoint.X + intfCorrPoint.X, intfCenterPoint.Y + intfCorrPoint.Y, ar, Scalar.All(2), -1);
                    // The circles are drawn at the center plus intfCorrPoint, but the scan box is
                    // centered on the uncorrected center. The box is therefore widened by the
                    // larger absolute correction so the shifted ring stays inside it. Each edge is
                    // clamped to the image.
                    int maskRadius = fr + Math.Max(Math.Abs(intfCorrPoint.X), Math.Abs(intfCorrPoint.Y));  //88um + GW Offset
                    int xmin = Math.Max(0, intfCenterPoint.X - maskRadius);
                    int xmax = Math.Min(mask.Cols - 1, intfCenterPoint.X + maskRadius);
                    int ymin = Math.Max(0, intfCenterPoint.Y - maskRadius);
                    int ymax = Math.Min(mask.Rows - 1, intfCenterPoint.Y + maskRadius);
                    // X and Y are stored relative to the uncorrected center and converted with
                    // px2um, and Z is the raw height. Sphere centers fitted from these points are
                    // therefore relative to intfCenterPoint.
                    for (int y = ymin; y <= ymax; y++)
                    {
                        Span<byte> mrow = mask.RowSpan<byte>(y);
                        Span<float> hrow = analysisBaseMat.RowSpan<float>(y);
                        for (int x = xmin; x <= xmax; x++)
                        {
                            byte mpixel = mrow[x];
                            if (mpixel == 1)
                                data.Add(new Point3D() { X = InspecCommon.px2um(x - intfCenterPoint.X), Y = InspecCommon.px2um(y - intfCenterPoint.Y), Z = hrow[x] }); //마스킹된 높이값 추출
                            else if (mpixel == 2)
                                data2.Add(new Point3D() { X = InspecCommon.px2um(x - intfCenterPoint.X), Y = InspecCommon.px2um(y - intfCenterPoint.Y), Z = hrow[x] }); //마스킹된 높이값 추출
                        }
                    }

                    // Both point sets pass through GetFilterData with different arguments. The
                    // ring points feed the main sphere fit and the disc points are measured
                    // against it.
                    data = GetFilterData(data, 5);
                    data2 = GetFilterData(data2, 25);

                    SphereFitter sphereFitter = new SphereFitter();
                    // A failed fit gives no result, and null is returned.
                    SphereFitResult result = sphereFitter.FitSphereLeastSquares(data);
                    if (result == null) return null;

                    // The fitted radius is reported divided by 1000.
                    result.Result.ferrule_roc = result.Radius / 1000;

                    //apex offset
                    double sx = InspecCommon.px2um(intfCorrPoint.X);
                    double sy = InspecCommon.px2um(intfCorrPoint.Y);
                    if ((cali_idx > -1 && (rviewList[cali_idx].intfcali.X != 0 || rviewList[cali_idx].intfcali.Y != 0)) && cali_proc)
                    {
                        double cx = rviewList[cali_idx].intfcali.X - result.Center.X;
                        double cy = rviewList[cali_idx].intfcali.Y - result.Center.Y;
                        result.Result.apex_off = calcDistance(new Point2d(sx, sy), new Point2d(cx, cy));
                    }
                    else result.Result.apex_off = calcDistance(new Point2d(sx, sy), new Point2d(result.Center.X, result.Center.Y));

                    // For each disc point, the sphere's upper Z at that XY minus the measured Z is
                    // taken, and fiber_ht is the middle of the sorted values. For an even count
                    // this is the upper middle: [1, 2, 3, 4] gives index 2, which is 3.
                    List<double> distances = [];
                    for (int i = 0; i < data2.Count; i++)
                    {
                        double h1 = sphereFitter.GetTopHemisphereZValueOnSphere(result.Center, result.Radius, data2[i].X, data2[i].Y);
                        distances.Add(h1 - data2[i].Z);
                    }
                    distances.Sort();
                    double fh = distances[distances.Count / 2];
                    result.Result.fiber_ht = fh;

                    // A second, independent sphere fit on the disc points gives fiber_roc.
                    var result2 = sphereFitter.FitSphereLeastSquares(data2);
                    result.Result.fiber_roc = result2.Radius / 1000;
                    // The constant a is chosen by conType. The third term goes NaN if apex_off
                    // exceeds ferrule_roc times 1000. Example with bunyun = 10 and apex_off = 0:
                    // the third term is sqrt(1e8) * 1e3 = 1e7, which cancels the second term,
                    // 10e6. That leaves 1988 * 10^-0.795 - 60 ≈ 318.7 - 60 ≈ 258.7.
                    int a = conType == 0 ? 1988 : 1798;
                    double bunyun = result.Result.ferrule_roc;
                    double first = a * Math.Pow(bunyun, -0.795);
                    double second = bunyun * Math.Pow(10, 6);
                    double third = Math.Sqrt((bunyun * bunyun) * Math.Pow(10, 6) - (result.Result.apex_off * result.Result.apex_off)) * Math.Pow(10, 3);
                    result.Result.fiber_max = first - second + third - 60;

                    //Angle err calc
                    if (apcType == 1)
                    {
                        switch (apcDir)
                        {
                            case 0:
                                result.Result.angle_err = Math.Atan(-result.Center.Y / result.Radius) * 180 / Math.PI + apcAngle;
                                result.Result.key_err = Math.Atan(result.Center.X / result.Radius) * 180 / Math.PI;
                                break;
                            case 1:
                                result.Result.angle_err = Math.Atan(result.Center.X / result.Radius) * 180 / Math.PI + apcAngle;
                                result.Result.key_err = Math.Atan(result.Center.Y / result.Radius) * 180 / Math.PI;
                                break;
                            case 2:
                                result.Result.angle_err = Math.Atan(result.Center.Y / result.Radius) * 180 / Math.PI + apcAngle;
                                result.Result.key_err = Math.Atan(-result.Center.X / result.Radius) * 180 / Math.PI;
                                break;
                            case 3:
                                result.Result.angle_err = Math.Atan(-result.Center.X / result.Radius) * 180 / Math.PI + apcAngle;
                                result.Result.key_err = Math.Atan(-result.Center.Y / result.Radius) * 180 / Math.PI;
                                break;
                        }
                    }
                    return result;
                }
                catch { }
            }
            return null;
        }

        #region 단일 캘리브레이션 기능
        // 자동화 Rotation 보정을 위한 고속 연산 기저 규격
        private double DegreesToRadians(double value) { return value * Math.PI / 180; }
        /// <summary>
        /// rotateXY turns a point by the negative of the angle, and rotateXY2 turns it by the
        /// positive angle. Rotating (1, 0) by 90 gives (0, -1) here and (0, 1) in rotateXY2.
        /// </summary>
        private (double, double) rotateXY(double x, double y, double angle)
        {
            double angleInRadians = DegreesToRadians(angle);
            double cosTheta = Math.Cos(angleInRadians);
            double sinTheta = Math.Sin(angleInRadians);
            double newX = x * cosTheta + y * sinTheta;
            double newY = -x * sinTheta + y * cosTheta;
            return (newX, newY);
        }

        private (double, double) rotateXY2(double x, double y, double angle)
        {
            double angleInRadians = DegreesToRadians(angle);
            double cosTheta = Math.Cos(angleInRadians);
            double sinTheta = Math.Sin(angleInRadians);
            double newX = x * cosTheta - y * sinTheta;
            double newY = x * sinTheta + y * cosTheta;
            return (newX, newY);
        }

        #region MultiCore
        /// <summary>
        /// Called with idx counting up from 0; idx 0 clears the list and all stored terms. Each
        /// call with idx below cnt adds one position. The call with idx equal to cnt - 1 sets the
        /// reference to the mean offset. A further call with idx equal to cnt replaces the
        /// reference with the given sx and sy and recomputes the apex offsets. Calls with idx above
        /// cnt change nothing.
        /// </summary>
        public void MTIntfCalibration( int cnt, int idx, string angle, double sx, double sy )
        {
            if (idx == 0)
            {
                mtCalList.Clear();
                refSxSy = (0, 0);
                sxCosSin = (0, 0);
                syCosSin = (0, 0);
            }

            // isComc is set only once a reference is known, and only then are the apex offsets
            // derived.
            bool isComc = false;
            if (cnt > idx)
            {
                IntfCalibrationItem item = new();
                item.item = string.Format("pos_{0}", ( idx+1 ) );
                item.angle = angle;
                item.xoff = sx;
                item.yoff = sy;
                mtCalList.Add(item);

                if (idx == cnt - 1)
                {
                    refSxSy.Item1 = mtCalList.Average(i => i.xoff);  //Sx편평도
                    refSxSy.Item2 = mtCalList.Average(i => i.yoff);  //Sy편평도
                    isComc = true;
                }
            }
            else if (cnt == idx)
            {
                refSxSy.Item1 = sx;  //Sx편평도
                refSxSy.Item2 = sy;  //Sy편평도
                isComc = true;
            }

            if (isComc)
            {
                //Apex 보정오프셋 계산
                for (int i = 0; i < cnt; i++)
                {
                    mtCalList[i].xapex = mtCalList[i].xoff - refSxSy.Item1;
                    mtCalList[i].yapex = mtCalList[i].yoff - refSxSy.Item2;
                }

                // With four positions at 0, 90, 180 and 270 degrees, half the difference of
                // opposite positions gives the cosine and sine amplitudes. Example: xapex values
                // of 2 at 0 degrees and -2 at 180 degrees give a cosine term of 2.
                if (cnt == 4)
                {
                    //4Spot 이심 보정계산
                    sxCosSin.Item1 = (mtCalList[0].xapex - mtCalList[2].xapex) / 2; //Sx0 0deg, Sx2 180deg
                    sxCosSin.Item2 = (mtCalList[1].xapex - mtCalList[3].xapex) / 2; //Sx1 90deg, Sx3 270deg
                    syCosSin.Item1 = (mtCalList[0].yapex - mtCalList[2].yapex) / 2; //Sy0 0deg, Sy2 180deg
                    syCosSin.Item2 = (mtCalList[1].yapex - mtCalList[3].yapex) / 2; //Sy1 90deg, Sy3 270deg
                }
            }
        }

        public (double, double) MTCalibrationCorrect(double rawSx, double rawSy, double angle)
        {
            // The correction model depends on how many positions were calibrated. Four positions
            // use the sinusoid, eight use interpolation, and any other count returns the raw
            // values unchanged. Example for four positions: at angle 0 only the Item1 terms are
            // subtracted, and at 90 only the Item2 terms are.
            if (mtCalList.Count == 4)
            {
                // 보정Sx = 측정Sx - （(Sx0-Sx2)/2 * cos(각도) ） +（ (Sx1-Sx3)/2 * sin(각도) ）
                // cosAngle = X*cos(angle, radian)...X  sinAngle = X*sin(angle, radian)...Y
                // Angle Radian
                var correctangle = angle * Math.PI / 180;
                var cosAngle = sxCosSin.Item1 * Math.Cos(correctangle) + sxCosSin.Item2 * Math.Sin(correctangle);   //cos 회전값
                var sinAngle = syCosSin.Item1 * Math.Cos(correctangle) + syCosSin.Item2 * Math.Sin(correctangle);   //sin 회전값
                return (rawSx - cosAngle, rawSy - sinAngle);
            }
            else if (mtCalList.Count == 8)
            {
                // With eight positions the offset is linearly interpolated between the two
                // calibrated angles around the request.
                var correct = CalibrationCorrect(angle);
                var correctSx = correct.Item1;
                var correctSy = correct.Item2;
                return (rawSx - correctSx, rawSy - correctSy);
            }
            return (rawSx, rawSy);
        }

        // 보정값 출력
        private (double, double) CalibrationCorrect(double angle)
        {
            // The angle is brought into the range 0 to 360; for example, -30 becomes -30 after %
            // and then 330.
            angle %= 360; // 각도 정규화
            if (angle < 0) angle += 360;
            // Angles are parsed from their strings with double.Parse, which follows the current
            // culture. Each item pairs with the next one by angle, and the last pairs with the
            // first plus 360 to cover the wrap. Example with angles 10, 55 and so on up to 325: a
            // request of 5 fails every segment until the last, where 5 + 360 = 365 lies in [325,
            // 370], giving a ratio of 40/45. If no segment matches, (0, 0) is returned.
            var sortedItems = mtCalList.OrderBy(item => double.Parse(item.angle)).ToList();
            for (int i = 0; i < sortedItems.Count; i++)
            {
                var current = sortedItems[i];
                var next = sortedItems[(i + 1) % sortedItems.Count];
                double currentAngle = double.Parse(current.angle);
                double nextAngle = double.Parse(next.angle);
                if (i == sortedItems.Count - 1) nextAngle += 360; // 마지막 요소 처리
                double adjustedAngle = angle;
                if (adjustedAngle < currentAngle)
                    adjustedAngle += 360;
                if (adjustedAngle >= currentAngle && adjustedAngle <= nextAngle)
                {
                    // 비율 계산
                    double ratio = (adjustedAngle - currentAngle) / (nextAngle - currentAngle);
                    // 보간
                    double interpolatedXApex = current.xapex + (next.xapex - current.xapex) * ratio;
                    double interpolatedYApex = current.yapex + (next.yapex - current.yapex) * ratio;
                    return (interpolatedXApex, interpolatedYApex);
                }
            }
            return (0, 0);
        }

        #endregion MultiCore
        #endregion 단일 캘리브레이션 기능

        #region MultiCore Analysis

        public MTFerruleResult MTInterferometerAnalysis(List<CenterItem> ribList, Mat uMat, bool _force = false)
        {
            // Runs only when the core count equals the selected jig's dbl_spc value cast to int,
            // or when _force is set, and only if a map is given.
            if ((ribList.Count == (int)InspecCommon._sel_jig.dbl_spc || _force) && uMat != null)
            {
                try
                {
                    //## 4510어댑터 방향보정을 위한 방향 검출
                    bool reCalc = (int)InspecCommon._sel_jig.pos_x1f == 1; //맨왼쪽 센터가 true

                    // Every core uses a fixed 70 um radius converted to pixels, both for masking
                    // and for the per-core fits.
                    int fr = InspecCommon.um2px(70);  //70um (Arclight default fit region (um))

                    // 코어 영역 Mask
                    Mat mask = new Mat(uMat.Rows, uMat.Cols, MatType.CV_8UC1, Scalar.Black);
                    for (int i = 0; i < ribList.Count; i++)
                    {
                        Cv2.Circle(mask, ribList[i].point, fr, Scalar.White, -1);
                    }
                    MTFerruleResult result = new();
                    Mat resMat = uMat.Clone();
                    Mat subMat = resMat.Clone();
                    // The core circles are zeroed in subMat. The quadratic trend is then fitted
                    // only to non-zero surface outside them, and inside the cores the detrended
                    // value becomes minus the trend.
                    subMat.SetTo(Scalar.All(0), mask);

                    // Tilt 계산
                    var trendMat = CalcPlaneMatrixMasked(subMat, mask);
                    Mat detrended = new Mat();
                    Cv2.Subtract(subMat, trendMat, detrended);

                    // Pixels above the 97th percentile are zeroed as outliers. The 80th percentile
                    // of what remains is used as the cutoff, and innerVal keeps the original
                    // heights only where the detrended value reaches that cutoff. Both percentiles
                    // count every pixel, zeros included.
                    float tiltThr = CalcTopPercentThreshold(detrended, 97);   // 상위 3%
                    Mat core_detrended = detrended.Clone();
                    ApplyValueThreshold(core_detrended, tiltThr);             // 이상치(치우침) 리밋

                    float innerThr = CalcTopPercentThreshold(core_detrended, 80);   // 상위 20%
                    Mat innerMask = new Mat();
                    Cv2.Compare(core_detrended, Scalar.All(innerThr), innerMask, CmpTypes.GE);
                    Mat innerVal = new Mat(resMat.Size(), resMat.Type(), Scalar.All(0));
                    resMat.CopyTo(innerVal, innerMask);

                    // inner TOP 영역 기준 tilt 계산............
                    Mat sum = CalcPlaneMatrix(innerVal);
                    if (sum == null || sum.Empty())
                    {
                        return null;
                    }
                    double tx = sum.At<double>(0);
                    double ty = sum.At<double>(1);
                    double tc = sum.At<double>(2);

                    // concor 보정...1234...sx0, sx2 : y테스트 , sy0, sy2 : x테스트
                    double sx = tx * InspecCommon._img_ratio;
                    double sy = ty * InspecCommon._img_ratio;

                    result.Sx = Math.Atan(sx) * 180 / Math.PI;
                    result.Sy = Math.Atan(sy) * 180 / Math.PI;

                    if (InspecCommon._profile_idx > -1)
                    {
                        int apcType = InspecCommon._profile_idx == 1 ? 1 : SolvoDor.Data.DataList.profileList[InspecCommon._profile_idx].apcType;
                        double apcAngle = InspecCommon._profile_idx == 1 ? 8 : SolvoDor.Data.DataList.profileList[InspecCommon._profile_idx].apcAngle;
                        // For APC profiles the APC angle is added to Sy only; index 1 again forces
                        // the 8 degree angle.
                        if (apcType == 1) result.Sy += apcAngle;
                    }

                    // 보정행렬 대치시키기
                    Mat sumMat = innerVal.Clone();
                    resMat.CopyTo(sumMat, mask);

                    if (!InspecCommon._interf_outside_correction)
                        diffMapImage = CalcQuadSurfaceFitZMask(sumMat, tx, ty, tc);
                    else if (InspecCommon._inspection_super_wide)
                        diffMapImage = EstimateOuterCoreSurface(sumMat, tx, ty, tc);
                    else
                        diffMapImage = CalcQuadSurfaceFitEstMatrix(sumMat, tx, ty, tc, ribList);

                    // Rx and Ry come from the fitted Hessian coefficients as |dx² / (2H)| / 1000.
                    // Example: dx = 0.7 and H = 0.001 give 0.49 / 0.002 = 245, which becomes
                    // 0.245.
                    double dx = InspecCommon.px2um(1);
                    Mat H = CalcMatrixFitZHessian(innerVal);
                    result.Rx = Math.Abs(dx * dx / (2 * H.At<double>(0))) / 1000;
                    result.Ry = Math.Abs(dx * dx / (2 * H.At<double>(1))) / 1000;

                    // A ConcurrentBag is used because Parallel.For adds from many threads. Each
                    // entry carries its core index, so the order can be restored afterwards.
                    // regionMat and diffMapImage are only read inside the loop.
                    var results = new System.Collections.Concurrent.ConcurrentBag<(int, double, double, double, double)>();
                    Mat regionMat = diffMapImage.Clone();

                    // 병렬화
                    Parallel.For(0, ribList.Count, i =>
                    {
                        // Each core is measured around its highest point within the mask. The dip
                        // compares that height, the map value there and the masked mean, and the
                        // sphere fit is centered on that point.
                        var currentHeight = FindHighestPointInMask(regionMat, ribList[i].point);
                        var coreDip = FindCoreDip(currentHeight.highest, regionMat.At<float>(currentHeight.y, currentHeight.x), GetMaskedMean(regionMat, ribList[i].point, fr));
                        var sphereFitter = new SphereFitter();
                        var sphereResult = sphereFitter.FitSphereLeastSquaresMask(diffMapImage, new Point(currentHeight.x, currentHeight.y), fr);

                        results.Add((i, currentHeight.height, coreDip, sphereResult.Radius, sphereResult.Result.fiber_roc));
                    });

                    // 스레드 안정성이 보장된 형태로 동작
                    foreach (var r in results.OrderBy(r => r.Item1).ToList())
                    {
                        // Heights and dips are multiplied by 1000 and radii divided by 1000 before
                        // they are stored.
                        result.FiberHeights.Add(r.Item2 * 1000);
                        result.CoreDips.Add(r.Item3 * 1000);
                        result.FiberRadii.Add(r.Item4 / 1000);
                    }

                    // 퍼센타일 계산
                    if (result.FiberHeights.Count > 0)
                    {
                        // HA is the largest neighbour difference. HB is the height range, where
                        // the minimum skips zero heights. Example: heights [0, 120.34, 95.0] give
                        // HB 25.34 and H "95.0~120.3".
                        result.AdjacentHeights = CalcNeighborDelta(result.FiberHeights);
                        result.HA = result.AdjacentHeights.Max();
                        double maxHeight = result.FiberHeights.Max();
                        double minHeight = result.FiberHeights.Where(h => h != 0).Min();
                        result.HB = maxHeight - minHeight;
                        result.H = $"{minHeight:0.0}~{maxHeight:0.0}";

                        result.CD = result.CoreDips.Max();

                        // 코어뎁스 데이터 검증...노말, 다크
                        int cdCount = result.CoreDips.Count(d => d != 0);
                        // GeometryLimit, the median fiber radius, is set only when more than half
                        // the cores have a non-zero dip; with 12 cores, at least 7 are needed.
                        if (cdCount > ribList.Count * 0.5) //코어 뎁스 50% 이상 측정시
                            result.GeometryLimit = CalcPercentile(result.FiberRadii);
                    }

                    return result;
                }
                catch { }
            }
            return null;
        }

        // 마스크 밖 영역 기준 2차 곡면 추세 행렬 생성
        private Mat CalcPlaneMatrixMasked(Mat mat, Mat mask)
        {
            List<double[]> dataValues = [];
            double width = mat.Cols;
            double height = mat.Rows;
            int rows = mat.Rows;
            int cols = mat.Cols;

            for (int y = 0; y < rows; y++)
            {
                Span<float> row = mat.RowSpan<float>(y);
                Span<byte> maskRow = mask.RowSpan<byte>(y);
                for (int x = 0; x < cols; x++)
                {
                    float zVal = row[x];
                    if (maskRow[x] == 0 && zVal != 0)
                    {
                        // 정규화 좌표
                        double nx = x / width;
                        double ny = y / height;
                        dataValues.Add([nx * nx, ny * ny, nx * ny, nx, ny, 1, zVal]);
                    }
                }
            }

            if (dataValues.Count < 6)
                return new Mat(mat.Size(), MatType.CV_32FC1, Scalar.All(0));

            var matA = new Mat(dataValues.Count, 6, MatType.CV_64FC1);
            var vecB = new Mat(dataValues.Count, 1, MatType.CV_64FC1);
            for (int i = 0; i < dataValues.Count; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    matA.At<double>(i, j) = dataValues[i][j];
                }
                vecB.At<double>(i, 0) = dataValues[i][6];
            }

            var coeffsMat = new Mat();
            Cv2.Solve(matA, vecB, coeffsMat, DecompTypes.SVD);

            // 픽셀 좌표 계수로 환산
            double ca = coeffsMat.At<double>(0) / (width * width);
            double cb = coeffsMat.At<double>(1) / (height * height);
            double cc = coeffsMat.At<double>(2) / (width * height);
            double cd = coeffsMat.At<double>(3) / width;
            double ce = coeffsMat.At<double>(4) / height;
            double cf = coeffsMat.At<double>(5);

            Mat trendMat = new Mat(mat.Size(), MatType.CV_32FC1);
            for (int y = 0; y < rows; y++)
            {
                Span<float> trendRow = trendMat.RowSpan<float>(y);
                for (int x = 0; x < cols; x++)
                {
                    trendRow[x] = (float)(ca * x * x + cb * y * y + cc * x * y + cd * x + ce * y + cf);
                }
            }

            matA.Dispose();
            vecB.Dispose();
            coeffsMat.Dispose();
            return trendMat;
        }

        // 보간 백분위수 계산
        private double CalcPercentile(List<double> values, double percent = 50)
        {
            List<double> sorted = values.OrderBy(v => v).ToList();
            double position = (sorted.Count - 1) * percent / 100.0;
            int lower = (int)Math.Floor(position);
            int upper = (int)Math.Ceiling(position);
            if (lower == upper)
                return sorted[lower];
            double fraction = position - lower;
            return sorted[lower] * (1.0 - fraction) + sorted[upper] * fraction;
        }

        // 임계값 초과 값 제거
        private void ApplyValueThreshold(Mat mat, float threshold)
        {
            int rows = mat.Rows;
            int cols = mat.Cols;
            for (int y = 0; y < rows; y++)
            {
                Span<float> row = mat.RowSpan<float>(y);
                for (int x = 0; x < cols; x++)
                {
                    if (row[x] > threshold)
                        row[x] = 0f;
                }
            }
        }

        /// <summary>
        /// Returns a 3×1 coefficient vector [a, b, c] for z = a x + b y + c in pixel coordinates,
        /// not a surface. Zero and NaN pixels are skipped.
        /// </summary>
        private Mat CalcPlaneMatrix(Mat mat)
        {
            // 각 픽셀 좌표와 높이를 저장할 리스트
            List<double[]> dataValues = [];

            // 행렬 스캔
            for (int y = 0; y < mat.Rows; y++)
            {
                Span<float> row = mat.RowSpan<float>(y);
                for (int x = 0; x < mat.Cols; x++)
                {
                    float zVal = row[x];
                    if (zVal != 0 && !float.IsNaN(zVal))
                    {
                        dataValues.Add(new double[]
                        {
                            x,
                            y,
                            1,
                            zVal
                        });
                    }
                }
            }

            if (dataValues.Count < 3)
                return null;

            var matA = new Mat(dataValues.Count, 3, MatType.CV_64FC1);
            var vecB = new Mat(dataValues.Count, 1, MatType.CV_64FC1);

            for (int i = 0; i < dataValues.Count; i++)
            {
                matA.At<double>(i, 0) = dataValues[i][0]; // x
                matA.At<double>(i, 1) = dataValues[i][1]; // y
                matA.At<double>(i, 2) = dataValues[i][2]; // 상수항
                vecB.At<double>(i, 0) = dataValues[i][3]; // z
            }

            var coeffsMat = new Mat();

            Cv2.Solve(matA, vecB, coeffsMat, DecompTypes.SVD);

            return coeffsMat;
        }

        // zSum output matrix 생성
        // 평면 행렬 생성
        private Mat CalcQuadSurfaceFitZMask(Mat mat, double a, double b, double c)
        {
            Mat outputMat = new Mat(mat.Size(), MatType.CV_32FC1, Scalar.All(0));

            int height = mat.Rows;
            int width = mat.Cols;
            for (int yy = 0; yy < height; yy++)
            {
                Span<float> matRow = mat.RowSpan<float>(yy);
                Span<float> outptRow = outputMat.RowSpan<float>(yy);
                for (int xx = 0; xx < width; xx++)
                {
                    float z = matRow[xx];
                    if (z != 0)
                    {
                        // z = a*x + b*y + c
                        double zSum = z - (a * xx + b * yy + c);
                        outptRow[xx] = (float)zSum;
                    }
                }
            }

            return outputMat;
        }

        /// <summary>
        /// Returns the sorted value at index floor(percent / 100 * (n - 1)) with no interpolation,
        /// counting every pixel. Example: 101 pixels at 97 percent give index 97. An empty mat
        /// gives 0.
        /// </summary>
        private float CalcTopPercentThreshold(Mat mat, double percent)
        {
            List<float> zValues = [];
            int rows = mat.Rows;
            int cols = mat.Cols;

            for (int y = 0; y < rows; y++)
            {
                Span<float> row = mat.RowSpan<float>(y);
                for (int x = 0; x < cols; x++)
                {
                    zValues.Add(row[x]);
                }
            }
            if (zValues.Count == 0) return 0f;

            zValues.Sort();

            int index = (int)((percent / 100.0) * (zValues.Count - 1));
            return zValues[(int)index];
        }

        /// <summary>
        /// Same index rule for 8-bit mats, returning the chosen byte as an int.
        /// </summary>
        private int CalcTopPercentThreshold(Mat mat, double percent, bool isDouble)
        {
            List<byte> zValues = [];
            int rows = mat.Rows;
            int cols = mat.Cols;

            for (int y = 0; y < rows; y++)
            {
                Span<byte> row = mat.RowSpan<byte>(y);
                for (int x = 0; x < cols; x++)
                {
                    zValues.Add(row[x]);
                }
            }
            if (zValues.Count == 0) return 0;

            zValues.Sort();

            int index = (int)((percent / 100.0) * (zValues.Count - 1));
            return zValues[(int)index];
        }

        #endregion MultiCore Analysis
    }
}
