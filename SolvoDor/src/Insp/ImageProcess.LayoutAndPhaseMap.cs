/*
 * Draws per-chip inspection overlays and writes report images, measures focus on a gray crop, and
 * turns four phase-shifted interference frames into wrapped-phase, unwrapped-phase and height
 * maps. LayoutReport walks multiList, paints defects and scratches onto baseImage, stores a
 * labelled crop per chip in rviewList and saves files; Cv2RoiPoint adds the numbered band for each
 * chip. PhaseMap refills the shared preList with four normalised float frames. UnwrapPhaseMap and
 * AverageMapTemplate turn a list of exactly four frames into intfReliImage and unwrappedImage.
 * MergePhase reads the wrappedImage that UnwrapPhaseMap stores, so it only has data after
 * UnwrapPhaseMap has run.
 */
using SolvoDor.Data;
using SolvoDor.Intf;
using SolvoDor.UI;
using MathNet.Numerics;
using Microsoft.ML.Data;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using System.Drawing;
using System.IO;
using System.Windows;
using Point = OpenCvSharp.Point;
using Rect = OpenCvSharp.Rect;
using Size = OpenCvSharp.Size;

namespace SolvoDor.Insp;

public partial class ImageProcess
{
    /// <summary>
    /// Builds a colour copy of multiImage and draws every tile's overlays on it, then crops each
    /// tile for its report thumbnail and files, and finally saves a horizontal strip through the
    /// frame centre. cnts is indexed by col, so it needs at least multiList.Count entries.
    /// </summary>
    private void LayoutReport(ProfileItem PI, int dieIdx, int[] cnts)
    {
        // 원본 프레임 복제
        Cv2.CvtColor(multiImage, colorImage, ColorConversionCodes.GRAY2BGR);
        // Drawing goes onto baseImage, a separate copy, so colorImage itself is left unchanged.
        baseImage = colorImage.Clone();

        // 가상 칩 중심 offset
        Point dispCentPoint = new Point(InspecCommon._temp_width / 2.0, InspecCommon._temp_height / 2.0);
        // tiles is the number of chips per die; it drives both the rviewList index and the chip
        // number printed on each crop.
        int tiles = (int)InspecCommon._sel_jig.dbl_spc;
        int port = InspecCommon._sel_jig.portList[dieIdx].port;
        System.Windows.Point startPt = default, endPt = default;

        for (int col = 0; col < multiList.Count; col++)
        {
            DrawMarkInfo(multiList[col].point, PI);

            // 불량등급별 칠하기
            if (PI.detect_defects)
            {
                for (int zone = 0; zone < multiList[col].inspectList.Count; zone++)
                {
                    for (int r = 0; r < multiList[col].inspectList[zone].resultList.Count; r++)
                    {
                        for (int d = 0; d < multiList[col].inspectList[zone].resultList[r].defectsInfo.Count; d++)
                        {
                            var info = multiList[col].inspectList[zone].resultList[r].defectsInfo[d];
                            // Zones below PI.zoneCount are coloured by defect type; defects in any
                            // higher zone all get the fixed BGR colour (255,255,0).
                            if (zone < PI.zoneCount)
                            {
                                // Type 1 is always red; types 2 and 3 are red in zone 0 and yellow
                                // or lime in later zones; 11, 12 and 13 have their own colours;
                                // any other type is not drawn.
                                switch (info.type)
                                {
                                    case 1: Cv2.FillConvexPoly(baseImage, info.pointList.ToArray(), redColor, LineTypes.Link8); break;
                                    case 2: Cv2.FillConvexPoly(baseImage, info.pointList.ToArray(), zone > 0 ? yellowColor : redColor, LineTypes.Link8); break;
                                    case 3: Cv2.FillConvexPoly(baseImage, info.pointList.ToArray(), zone > 0 ? limeColor : redColor, LineTypes.Link8); break;
                                    case 11: Cv2.FillConvexPoly(baseImage, info.pointList.ToArray(), orangeColor, LineTypes.Link8); break;
                                    case 12: Cv2.FillConvexPoly(baseImage, info.pointList.ToArray(), cyanColor, LineTypes.Link8); break;
                                    case 13: Cv2.FillConvexPoly(baseImage, info.pointList.ToArray(), magentaColor, LineTypes.Link8); break;
                                }
                            }
                            else
                                Cv2.FillConvexPoly(baseImage, info.pointList.ToArray(), new Scalar(255, 255, 0), LineTypes.Link8);
                        }
                    }
                }
            }

            if (PI.detect_scratches)
            {
                // Scratch lines are stored relative to the tile's template origin, so the tile's
                // top-left in the frame is added. Example: tile centre (500,300) with a 400x200
                // template gives an offset of (300,200), so a scratch starting at (10,20) is drawn
                // from (310,220).
                int offsetX = multiList[col].point.X - dispCentPoint.X;
                int offsetY = multiList[col].point.Y - dispCentPoint.Y;
                for (int k = 0; k < multiList[col].scratches.Count; k++)
                {
                    startPt.X = multiList[col].scratches[k].line.StartPoint.X + offsetX;
                    startPt.Y = multiList[col].scratches[k].line.StartPoint.Y + offsetY;
                    endPt.X = multiList[col].scratches[k].line.EndPoint.X + offsetX;
                    endPt.Y = multiList[col].scratches[k].line.EndPoint.Y + offsetY;
                    Cv2.Line(baseImage, new Point(startPt.X, startPt.Y), new Point(endPt.X, endPt.Y), legendaryColor, 1, LineTypes.Link8);
                }
            }

            // Font scale and thickness step with template width: above 300 gives 1 and 3, above
            // 200 gives 0.6 and 2, otherwise 0.3 and 1. Example: width 250 gives 0.6 and 2.
            double entry = InspecCommon._temp_width > 300 ? 1 : InspecCommon._temp_width > 200 ? 0.6 : 0.3;
            int entry1 = InspecCommon._temp_width > 300 ? 3 : InspecCommon._temp_width > 200 ? 2 : 1;
            // The ROI is centred on the tile point; it must lie fully inside baseImage, or the
            // indexer below throws.
            Rect roiRect = new Rect(
                multiList[col].point.X - dispCentPoint.X,
                multiList[col].point.Y - dispCentPoint.Y,
                (int)Math.Round(InspecCommon._temp_width),
                (int)Math.Round(InspecCommon._temp_height));

            // Columns map to result slots in reverse within each die. Example: dieIdx 1 and tiles
            // 4 give j = 7 for col 0 and j = 4 for col 3, which matches chipSeq 4 down to 1.
            int j = dieIdx * tiles + tiles - 1 - col;
            Scalar writeColor = default;
            // Light grey when both defects and scratches equal 1; red when scratches is not 1 or
            // defects is 2; orange in the remaining case, where scratches is 1 and defects is
            // neither 1 nor 2.
            if (rviewList[j].defects == 1 && rviewList[j].scratches == 1)
                writeColor = new Scalar(235, 235, 235);
            else if (rviewList[j].scratches != 1 || rviewList[j].defects == 2)
                writeColor = redColor;
            else writeColor = orangeColor;

            int chipSeq = tiles - col;
            string posSeq = string.Format(MultiLang.ui_scan_info_msg11(), port, chipSeq);

            // The label is drawn on a cloned crop, so baseImage keeps no text; the raw file below
            // therefore has the overlays but no label.
            Mat m = baseImage[roiRect].Clone();
            Cv2.PutText(m, posSeq, new Point(5 * entry, 28 * entry), HersheyFonts.HersheySimplex, entry, writeColor,
                entry1, LineTypes.AntiAlias, false);
            rviewList[j].image_n = m.ToWriteableBitmap();

            // The file name is built from the report folder, the measurement timestamp, product,
            // serial, port and chip number.
            string tempPath = string.Format(MyFileHelper.tempPath1(),
                InspecCommon._report_folder, InspecCommon._msr_datetime.ToString("yyyyMMddHHmmss"),
                InspecCommon._product_name, InspecCommon._serial_no, port, chipSeq);
            Cv2.ImWrite(tempPath, m);
            if (InspecCommon._raw_save)
            {
                tempPath = string.Format(MyFileHelper.tempPath2(),
                    InspecCommon._report_folder, InspecCommon._msr_datetime.ToString("yyyyMMddHHmmss"),
                    InspecCommon._product_name, InspecCommon._serial_no, port, chipSeq);
                // Only written when raw saving is on; it takes the same ROI straight from
                // baseImage.
                Cv2.ImWrite(tempPath, baseImage[roiRect]);
            }

            // 가상칩 결과 Band영상 만들기
            Cv2RoiPoint(baseImage, multiList[col].point, tiles - col, cnts[col]);
        }

        string tempPath1 = string.Format(MyFileHelper.tempPath3(),
            InspecCommon._report_folder, InspecCommon._msr_datetime.ToString("yyyyMMddHHmmss"),
            InspecCommon._product_name, InspecCommon._serial_no, port);

        // The strip starts _temp_height above the vertical middle and is twice _temp_height tall.
        // Example: 1000 rows and a height of 200 give y = 300 and a height of 400. The indexer
        // returns a view, so mtInspImage shares pixels with baseImage.
        mtInspImage = baseImage[new Rect(0, (int)Math.Round(baseImage.Rows / 2 - InspecCommon._temp_height),
            baseImage.Cols, (int)Math.Round(InspecCommon._temp_height * 2))];
        Cv2.ImWrite(tempPath1, mtInspImage);
    }

    /// <summary>
    /// Draws a right-pointing arrow band, 42 px tall, above the chip centred at center, coloured by
    /// orderZone and labelled with dispCount. Example: a 400x200 template at centre (500,500) gives
    /// a band from x 300 to 700 and y 310 to 352, while the chip crop starts at y 400.
    /// </summary>
    private void Cv2RoiPoint(Mat m, Point center, int dispCount, int orderZone)
    {
        int lt = center.X - (int)Math.Round(InspecCommon._temp_width / 2);
        int tp = center.Y - (int)Math.Round(InspecCommon._temp_height) + 10;

        int width = (int)InspecCommon._temp_width;
        int height = 42;
        int arrowWidth = 30;

        // The five vertices make a rectangle whose right arrowWidth pixels taper to a point at
        // mid-height.
        Point[] points =
        [
            new Point(lt, tp),
            new Point(lt + width - arrowWidth, tp),
            new Point(lt + width, tp + height / 2),
            new Point(lt + width - arrowWidth, tp + height),
            new Point(lt, tp + height),
        ];

        Scalar bgColor = new Scalar(80, 80, 80);
        Cv2.FillPoly(m, [points], bgColor);
        Scalar outColor = new Scalar(40, 40, 40);
        Cv2.Polylines(m, [points], true, outColor, 2);

        // 내부 사각형 (화살표 앞까지)
        Scalar bgColor1 = default;
        // 0 is black, 1 is green, 2 is dark orange, and 3 to 5 share one red. Any other value
        // keeps the default all-zero Scalar, which also draws black.
        switch (orderZone)
        {
            case 0: bgColor1 = Scalar.Black; break;
            case 1: bgColor1 = Scalar.FromRgb(32, 175, 32); break;
            case 2: bgColor1 = Scalar.DarkOrange; break;
            case 3: bgColor1 = Scalar.FromRgb(223, 32, 32); break;
            case 4: bgColor1 = Scalar.FromRgb(223, 32, 32); break;
            case 5: bgColor1 = Scalar.FromRgb(223, 32, 32); break;
        }
        // The coloured fill stops 90 px before the right edge. Example: width 400 fills x lt+1 to
        // lt+310, and the white strip below covers lt+311 to lt+320, leaving the rest for the
        // arrow and its dot.
        Cv2.Rectangle(m, new Rect(lt + 1, tp + 1, width - 90, height - 2), bgColor1, -1);

        // 우측 10px 흰색 (화살표 직전 영역)
        Cv2.Rectangle(m, new Rect(lt + width - 89, tp + 1, 10, height - 2), Scalar.White, -1);

        // 화살표에 점 찍기 (흰색)
        Point arrowCenter = new Point(lt + width - arrowWidth - 8, tp + height / 2);
        int radius = 6;

        Cv2.Circle(m, arrowCenter, radius, Scalar.All(255), -1);

        // 숫자 (흰색)
        Point pos = new Point(lt + 10, tp + height / 2 + 8);
        // The dispCount number is placed through the localised format string and drawn in white
        // near the left edge of the band.
        Cv2.PutText(m, string.Format(MultiLang.ui_scan_info_msg8(), dispCount), pos,
            HersheyFonts.HersheySimplex, 0.8d, Scalar.All(255), 2, LineTypes.Link8, false);
    }

    /// <summary>
    /// Public entry point; it only forwards to the private routine.
    /// </summary>
    public void calcBlurriness()
    {
        CalcBlurrinessAndMeanZScore();
    }

    /// <summary>
    /// Crops a region around the camera offsets, computes a gradient-based focus value into
    /// variance and the mean into lcIntensity, then runs the histogram, z-score and info steps on
    /// the same crop. Any exception is swallowed, so fields set before the failure keep their new
    /// values.
    /// </summary>
    private void CalcBlurrinessAndMeanZScore()
    {
        try
        {
            // The crop origin is 50 px before each offset and is clamped at 0.
            fileCharCount = cam1Default - 50;
            fileCharCount = fileCharCount < 0 ? 0 : fileCharCount;
            charLength = cam1HighMode - 50;
            charLength = charLength < 0 ? 0 : charLength;

            charMaxLength = (int)Math.Round(InspecCommon._temp_width + 100);
            // The size is shrunk so the crop stays inside the image. Example: 1280 columns, x 1000
            // and a requested width of 500 give a width of 280.
            charMaxLength = (fileCharCount + charMaxLength > grayImage.Cols)
                ? grayImage.Cols - fileCharCount
                : charMaxLength;
            charMinLength = (int)Math.Round(InspecCommon._temp_height + 100);
            charMinLength = (charLength + charMinLength > grayImage.Rows)
                ? grayImage.Rows - charLength
                : charMinLength;

            Mat temp = new Mat(grayImage, new Rect(fileCharCount, charLength, charMaxLength, charMinLength));
            Mat gx = new Mat();
            Mat gy = new Mat();
            Cv2.Sobel(temp, gx, MatType.CV_32F, 1, 0, 3, scale: 1, delta: 0, borderType: BorderTypes.Reflect101);
            Cv2.Sobel(temp, gy, MatType.CV_32F, 0, 1, 3, scale: 1, delta: 0, borderType: BorderTypes.Reflect101);
            // The L2 norm is the square root of the sum of squares, so squaring it below recovers
            // the summed squared gradient.
            double gxMag = Cv2.Norm(gx, NormTypes.L2);
            double gyMag = Cv2.Norm(gy, NormTypes.L2);
            double sumSqrGrad = gxMag * gxMag + gyMag * gyMag; // SUM(G(x,y)^2)
            // The value is the reciprocal of the mean squared gradient, times 1000, so weaker
            // edges give a larger value. Example: a sum of 5e6 over 500x300 pixels gives a mean of
            // 33.3 and a value of about 30.0.
            variance = 1.0 / (sumSqrGrad / (temp.Size().Width * temp.Size().Height) + 1e-6) * 1000;
            lcIntensity = Cv2.Mean(temp);

            CalcHistogram(0);

            if (showHist)
            {
                Cv2.CvtColor(temp, cropCladImage, ColorConversionCodes.GRAY2BGR);
            }
            // Jig mode 0 takes the z-score in the other range; every other mode takes it within
            // the chip.
            if (InspecCommon._jig_mode == 0)
            {
                CalcMeanZScoreInOtherRange(temp);
            }
            else
            {
                CalcMeanZScoreInChip(temp);
            }
            CalcInfo(temp);
        }
        catch { }
    }

    /// <summary>
    /// Returns a new Mat holding wrappedImage after a 3x3 median filter, with each value folded
    /// back into (-π, π]. wrappedImage must be a single-channel float image for
    /// RowSpan&lt;float&gt;, and the caller owns the result.
    /// </summary>
    public Mat MergePhase()
    {
        Mat prevUnwrapMap = new Mat();
        Mat unwrapMap_ori = wrappedImage.Clone();

        // 1) 노이즈 감소
        Mat denoisedMap = new Mat();
        Cv2.MedianBlur(unwrapMap_ori, denoisedMap, 3);

        // 2-1) 위상값 wrapping 다시 수행
        int rows = denoisedMap.Rows;
        int cols = denoisedMap.Cols;
        for (int r = 0; r < rows; r++)
        {
            Span<float> rowPtr = denoisedMap.RowSpan<float>(r);
            for (int c = 0; c < cols; c++)
                rowPtr[c] = (float)Math.Atan2(Math.Sin(rowPtr[c]), Math.Cos(rowPtr[c]));
        }

        return denoisedMap;
    }

    // 위상지도 산출
    private InspectionState PhaseMap()
    {
        // Turns the four phase frames in intfBaseImages into grey float images in 0..1 and stores
        // them in preList in the order 0, 90, 180, 270. HIDE_PASSFAIL is the success result.
        try
        {
            if (intfBaseImages[0] == null || intfBaseImages[1] == null || intfBaseImages[2] == null || intfBaseImages[3] == null)
                return InspectionState.PROCESS_ERROR;

            // Cloning keeps the source frames untouched by the in-place conversions below.
            Mat im0 = intfBaseImages[0].Clone();
            Mat im90 = intfBaseImages[1].Clone();
            Mat im180 = intfBaseImages[2].Clone();
            Mat im270 = intfBaseImages[3].Clone();

            // The previous float frames are released before the list is refilled, so preList holds
            // only the current four.
            for (int i = 0; i < preList.Count; i++)
                preList[i]?.Release();
            preList.Clear();

            // BGR2GRAY needs three- or four-channel input; other inputs throw and end in
            // PROCESS_ERROR.
            Cv2.CvtColor(im0, im0, ColorConversionCodes.BGR2GRAY);
            Cv2.CvtColor(im90, im90, ColorConversionCodes.BGR2GRAY);
            Cv2.CvtColor(im180, im180, ColorConversionCodes.BGR2GRAY);
            Cv2.CvtColor(im270, im270, ColorConversionCodes.BGR2GRAY);

            if (InspecCommon._interf_fringe_blur)
            {
                // OpenCV needs the kernel size p1 to be odd and positive (or zero); p2 is the
                // sigma on both axes.
                Size kSize = new Size(InspecCommon._interf_fringe_blur_p1, InspecCommon._interf_fringe_blur_p1);
                Cv2.GaussianBlur(im0, im0, kSize, InspecCommon._interf_fringe_blur_p2, InspecCommon._interf_fringe_blur_p2);
                Cv2.GaussianBlur(im90, im90, kSize, InspecCommon._interf_fringe_blur_p2, InspecCommon._interf_fringe_blur_p2);
                Cv2.GaussianBlur(im180, im180, kSize, InspecCommon._interf_fringe_blur_p2, InspecCommon._interf_fringe_blur_p2);
                Cv2.GaussianBlur(im270, im270, kSize, InspecCommon._interf_fringe_blur_p2, InspecCommon._interf_fringe_blur_p2);
            }

            // Scaling by 1/255 maps 8-bit 0..255 onto 0..1.
            im0.ConvertTo(im0, MatType.CV_32FC1, 1 / 255.0);
            preList.Add(im0);

            im90.ConvertTo(im90, MatType.CV_32FC1, 1 / 255.0);
            preList.Add(im90);

            im180.ConvertTo(im180, MatType.CV_32FC1, 1 / 255.0);
            preList.Add(im180);

            im270.ConvertTo(im270, MatType.CV_32FC1, 1 / 255.0);
            preList.Add(im270);

            // This check comes after preList is filled, so a mismatch returns an error while the
            // new frames stay in the list.
            if (InspecCommon._hm_code != nl)
                return InspectionState.PROCESS_ERROR;

            return InspectionState.HIDE_PASSFAIL;
        }
        catch
        {
            return InspectionState.PROCESS_ERROR;
        }
    }

    // 위상지도 1D 언래핑
    private InspectionState UnwrapPhaseMap(List<Mat> inMap)
    {
        // Expects exactly four frames of equal size; dimensions come from the first. Produces
        // wrappedImage, intfReliImage and unwrappedImage.
        if (inMap.Count != 4)
            return InspectionState.PROCESS_ERROR;

        try
        {
            int height = inMap[0].Rows;
            int width = inMap[0].Cols;

            if (unwrappedImage != null)
                unwrappedImage.Release();
            if (diffMapImage != null)
                diffMapImage.Release();

            if (InspecCommon._hm_code != nl)
                return InspectionState.PROCESS_ERROR;

            // The shift is 2π divided by the image count, so four frames give π/2 steps.
            SinusoidalPattern.Params jcParams = new SinusoidalPattern.Params
            {
                width = width,
                height = height,
                nbrOfPeriods = InspecCommon._interf_image_count,  // number of period along the horizontal axis
                shiftValue = (float)(2 * Math.PI / InspecCommon._interf_image_count), // phase shifting amount (pi/2)
                methodId = 3,
                nbrOfPixelsBetweenMarkers = 10, // distance (number of pixel) between two markers
                horizontal = false, // direction of the fringe pattern -> horizontal fringe pattern
                setMarkers = false, // specify if you want to set markers manually
                shadowThreshold = 10 // indicates the shadow threshold
            };

            SinusoidalPattern jc = new SinusoidalPattern(jcParams);
            jc.VERIFY = nl;
            Mat jcFringePattern = new Mat();
            Mat jcBackgroundIllumination = new Mat();
            Mat jcModulationMap = new Mat(height, width, MatType.CV_32FC1);

            // histThresh is 3π², about 29.61.
            HistogramPhaseUnwrapping.Params unwrappingParams = new HistogramPhaseUnwrapping.Params
            {
                width = width,
                height = height,
                histThresh = (float)(3 * Math.PI * Math.PI),
                nbrOfSmallBins = 10,  // base for small bin
                nbrOfLargeBins = 5  // base for large bin
            };

            HistogramPhaseUnwrapping unwrapping = new HistogramPhaseUnwrapping(unwrappingParams);
            unwrapping.VERIFY = nl;

            // The phase from computePhaseMap lands in jcFringePattern; a clone is kept as
            // wrappedImage for MergePhase.
            jc.computePhaseMap(inMap, jcFringePattern, jcBackgroundIllumination, null);

            if (wrappedImage != null)
                wrappedImage.Release();
            wrappedImage = jcFringePattern.Clone();

            // When clipping is on and there are ribbon or centre points, only pixels within
            // um2px(70) of those points are unwrapped. Ribbon points win when both lists have
            // entries.
            if (InspecCommon._interf_fringe_clip == true)
            {
                if (ribbonList.Count > 0 || centerList.Count > 0)
                {
                    int radius = InspecCommon.um2px(70);

                    Mat mask = new Mat(jcFringePattern.Size(), MatType.CV_8UC1, Scalar.Black);

                    if (ribbonList.Count > 0)
                    {
                        for (int i = 0; i < ribbonList.Count; i++)
                            Cv2.Circle(mask, ribbonList[i].point, radius, Scalar.White, -1);
                    }
                    else if (centerList.Count > 0)
                    {
                        var refPoint = new Point();
                        // Centre points are shifted by the reference offset from CalcUm2Pxs before
                        // their circles are drawn.
                        CalcUm2Pxs(ref refPoint);
                        for (int i = 0; i < centerList.Count; i++)
                        {
                            Point maskPoint = new Point(
                                centerList[i].point.X - refPoint.X,
                                centerList[i].point.Y - refPoint.Y);

                            Cv2.Circle(
                                mask,
                                maskPoint,
                                radius,
                                Scalar.White,
                                -1
                            );
                        }
                    }

                    Mat src = new Mat();
                    // CopyTo with a mask into an empty Mat zero-fills the pixels outside the
                    // circles.
                    jcFringePattern.CopyTo(src, mask);

                    jcModulationMap = unwrapping.unwrapPhaseMap(src);
                    // Outside the circles the unwrapped map is overwritten with intfBackImage
                    // through the inverted mask, so intfBackImage must match its size and type.
                    if (intfBackImage != null && !intfBackImage.IsDisposed && !intfBackImage.Empty())
                    {
                        Mat blend = new Mat();
                        Cv2.BitwiseNot(mask, blend);
                        intfBackImage.CopyTo(jcModulationMap, blend);
                    }
                }
                else
                    jcModulationMap = unwrapping.unwrapPhaseMap(jcFringePattern);
            }
            else
                jcModulationMap = unwrapping.unwrapPhaseMap(jcFringePattern);

            // The preview is phase × 64 + 128, saturated to 8 bits. Example: 1 rad gives 192, and
            // −2 rad or less gives 0.
            jcModulationMap.ConvertTo(intfReliImage, MatType.CV_8U, 64.0, 128); // 해당 데이터 보정은 수동으로 해야 함 노출이 조명에 따라 자동 조절
            // Example: if _ref_wavelength_red were 0.633, a phase of π would give 0.633 / 4 ≈
            // 0.158 in the same unit.
            jcModulationMap.ConvertTo(jcModulationMap, MatType.CV_32FC1, InspecCommon._ref_wavelength_red / (4 * Math.PI)); // 위상(rad) -> 높이(um): 반사 위상천이 h = φ·λ / 4π (적색 광원)
            unwrappedImage = jcModulationMap.Clone();
            return InspectionState.HIDE_PASSFAIL;
        }
        catch
        {
            return InspectionState.PROCESS_ERROR;
        }
    }

    /// <summary>
    /// Runs the same phase and unwrap steps with no clipping, optionally finds the chip offset by
    /// template matching on the averaged frame, then centre-crops the height map to the unwrap
    /// size.
    /// </summary>
    private InspectionState AverageMapTemplate(List<Mat> inMap)
    {
        if (inMap.Count != 4)
            return InspectionState.PROCESS_ERROR;

        try
        {
            int height = inMap[0].Rows;
            int width = inMap[0].Cols;

            if (unwrappedImage != null)
                unwrappedImage.Release();

            if (InspecCommon._hm_code != nl)
                return InspectionState.PROCESS_ERROR;

            SinusoidalPattern.Params jcParams = new SinusoidalPattern.Params
            {
                width = width,
                height = height,
                nbrOfPeriods = InspecCommon._interf_image_count,  // number of period along the horizontal axis
                shiftValue = (float)(2 * Math.PI / InspecCommon._interf_image_count), // phase shifting amount (pi/2)
                methodId = 3,
                nbrOfPixelsBetweenMarkers = 10, // distance (number of pixel) between two markers
                horizontal = false, // direction of the fringe pattern -> horizontal fringe pattern
                setMarkers = false, // specify if you want to set markers manually
                shadowThreshold = 10 // indicates the shadow threshold
            };

            SinusoidalPattern jc = new SinusoidalPattern(jcParams);
            jc.VERIFY = nl;

            Mat phase = new Mat();
            Mat background = new Mat();
            Mat modulationMap = new Mat(height, width, MatType.CV_32FC1);

            HistogramPhaseUnwrapping.Params unwrappingParams = new HistogramPhaseUnwrapping.Params
            {
                width = width,
                height = height,
                histThresh = (float)(3 * Math.PI * Math.PI),
                nbrOfSmallBins = 10,  // base for small bin
                nbrOfLargeBins = 5  // base for large bin
            };

            HistogramPhaseUnwrapping unwrapping = new HistogramPhaseUnwrapping(unwrappingParams);
            unwrapping.VERIFY = nl;

            jc.computePhaseMap(inMap, phase, background, null);
            Mat unwrap = unwrapping.unwrapPhaseMap(phase);
            unwrap.ConvertTo(intfReliImage, MatType.CV_8U, 64.0, 128); // 해당 데이터 보정은 수동으로 해야 함 노출이 조명에 따라 자동 조절
            unwrap.ConvertTo(unwrap, MatType.CV_32FC1, InspecCommon._ref_wavelength_red / (4 * Math.PI)); // 위상(rad) -> 높이(um)

            if (InspecCommon._jig_mode != 1)
            {
                intfAvrImage = jc.getAverageMat(true);
                Mat result = new Mat();
                Cv2.MatchTemplate(intfAvrImage, intfTempImage, result, TemplateMatchModes.CCorrNormed);
                // The offset is the match centre minus the image centre. Example: width 640,
                // template width 400 and maxLoc.X 125 give 125 + 200 − 320 = 5.
                Cv2.MinMaxLoc(result, out _, out double maxValue, out Point minLoc, out Point maxLoc);

                // Only matches scoring above 0.97 update intfCorrPoint; otherwise it keeps its
                // earlier value.
                if (maxValue > 0.97)
                {
                    intfCorrPoint = new Point(maxLoc.X + InspecCommon._temp_width / 2 - width / 2, maxLoc.Y + InspecCommon._temp_height / 2 - height / 2);
                    // An offset beyond 30 px on either axis is reset to zero.
                    if (Math.Abs(intfCorrPoint.X) > 30 || Math.Abs(intfCorrPoint.Y) > 30)
                        intfCorrPoint = new Point();
                    else
                    {
                        // For an accepted offset, a circle of half the template width is drawn at
                        // the matched position on the preview.
                        Cv2.Circle(intfReliImage, width / 2 + intfCorrPoint.X, height / 2 + intfCorrPoint.Y, (int)Math.Round(InspecCommon._temp_width / 2), Scalar.Black, 2);
                    }
                }
            }

            int unWidth = InspecCommon._interf_unwrap_size.Width;
            int unHeight = InspecCommon._interf_unwrap_size.Height;
            // Oversize mode adds intfBaseSize to both target dimensions.
            if (InspecCommon._interf_fringe_oversize == true)
            {
                unWidth += intfBaseSize;
                unHeight += intfBaseSize;
            }

            // Larger input is centre-cropped; equal size is copied; smaller input is an error.
            // Example: 700x500 to 600x400 crops at (50,50). If only one dimension is larger, the
            // other offset goes negative, the crop throws and the catch returns PROCESS_ERROR.
            if (height > unHeight || width > unWidth)
                unwrappedImage = unwrap[new Rect((width - unWidth) / 2, (height - unHeight) / 2, unWidth, unHeight)].Clone();
            else if (height == unHeight && width == unWidth)
                unwrappedImage = unwrap.Clone();
            else
                return InspectionState.PROCESS_ERROR;

            return InspectionState.HIDE_PASSFAIL;
        }
        catch
        {
            return InspectionState.PROCESS_ERROR;
        }
    }

    /// <summary>
    /// Runs synchronously on the UI dispatcher, writes inImage as &lt;imgindex&gt;.png in
    /// folderpath and replaces any file of that name. It then releases the Mat passed in, so the
    /// caller must not use it afterwards; errors are swallowed.
    /// </summary>
    private void SaveProcessedImage(string folderpath, int imgindex, Mat inImage)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            try
            {
                if (Directory.Exists(folderpath) == false)
                {
                    Directory.CreateDirectory(folderpath);
                }
                if (File.Exists(folderpath + $"\\{imgindex}.png") == true)
                {
                    File.Delete(folderpath + $"\\{imgindex}.png");
                }

                Cv2.ImWrite(folderpath + $"\\{imgindex}.png", inImage);
                inImage?.Release();
                // Only the lambda's captured parameter is cleared; the caller's reference is
                // unchanged.
                inImage = null;
            }
            catch
            {
            }
        });
    }
}
