/*
 * Measures a grayscale fiber image and keeps the results in fields shared across the partial
 * class. CalcInfo builds a 256-bin intensity histogram, finds its outermost non-empty bins and its
 * tallest bin on each side of their midpoint, then looks for the strongest gray-level jump near
 * each image edge along the middle row and column. It also samples the slope at the horizontal
 * jumps and, when centerPoint is set, calls CalcCladdingBoundry to measure the bright band around
 * that centre. When showHist is on, CalcInfo draws debug plots that GetHistogramWindowImage later
 * tiles next to cropCladImage. ProcessMarkingFromBottomGuide clears centerList, blurs grayImage
 * into gaussImage and runs one of two ring searches.
 */
using OpenCvSharp;
using OpenCvSharp.Flann;
using static OpenCvSharp.Stitcher;
using System;
using SolvoDor.Data;

namespace SolvoDor.Insp
{
    /// <summary>
    /// ImageProcess 클래스는 이미지 처리 관련 기능을 제공합니다.
    /// </summary>
    public partial class ImageProcess
    {
        /// <summary>
        /// 광섬유 이미지 분석을 수행합니다. (히스토그램 분석 및 경계 계산 포함)
        /// </summary>
        /// <param name="src">분석할 원본 Mat 이미지</param>
        private void CalcInfo(Mat src)
        {
            histLeftValue = -1;
            histRightValue = -1;
            histLrDiff = 0;
            if (showHist)
            {
                // The debug canvases are rebuilt on each call only when showHist is on; histLine1
                // is wide enough for the middle-row profile and histLine2 tall enough for the
                // middle-column profile.
                this.histoMat = new Mat(new Size(260, 260), MatType.CV_8UC3, Scalar.All(255));
                this.histLine1 = new Mat(new Size(InspecCommon._temp_width + 100, 260), MatType.CV_8UC3, Scalar.All(255));
                this.histLine2 = new Mat(new Size(260, InspecCommon._temp_height + 100), MatType.CV_8UC3, Scalar.All(255));
            }

            Mat hists = new Mat();
            int[] histSize = new int[] { 256 };
            Rangef[] ranges = new Rangef[] { new Rangef(0, 256) };
            // 256 uniform bins over [0,256) on channel 0 with no mask, so bin x counts the pixels
            // with gray value x.
            Cv2.CalcHist([src], new int[] { 0 }, null, hists, 1, histSize, ranges, true);

            /////// 광섬유 히스토 그램 계산

            Cv2.MinMaxLoc(hists, out _, out double maxVal);
            Scalar color = Scalar.All(100);
            // Scales the histogram so its tallest bin becomes 260, the canvas height; an empty
            // histogram (maxVal 0) is multiplied by 0 so there is no divide by zero.
            hists = hists * (maxVal != 0 ? (260.0 / maxVal) : 0);
            for (int x = 0; x < histSize[0]; x++)
            {
                // After scaling and rounding, a sparse bin can drop to 0: with maxVal 1000, a bin
                // holding 1 pixel scales to 0.26 and counts as empty below.
                int value = (int)Math.Round(hists.At<float>(x));
                if (showHist) Cv2.Rectangle(this.histoMat, new OpenCvSharp.Point(x, 260 - value), new OpenCvSharp.Point(x + 1, 260), color, -1);

                // histLeftValue becomes the first bin whose scaled height rounds above 0.
                if (value > 0 && histLeftValue == -1)
                {
                    histLeftValue = x;
                }

                // histRightValue ends as the last such bin after histLeftValue; if only one bin is
                // non-empty it stays -1 and the peak search is skipped.
                if (x > histLeftValue && value > 0)
                {
                    histRightValue = x;
                }
            }

            // Default values kept when no histogram ends are found.
            calBackground = 230;
            calCladding = 90;
            int max_left = 0;
            int max_right = 0;
            if (histLeftValue > -1 && histRightValue > -1)
            {
                histLrDiff = histRightValue - histLeftValue; // 이미지 상 코어 길이
                // Example: ends 40 and 220 give mid 130, so the lower peak is searched in [40,130)
                // and the upper peak in [130,220].
                int mid = (histRightValue + histLeftValue) / 2;

                for (int x = 0; x < histSize[0]; x++)
                {
                    int value = (int)Math.Round(hists.At<float>(x));
                    if (x >= histLeftValue && x < mid)
                    {
                        // Strict '<' keeps the first bin of equal height; calCladding takes the
                        // tallest bin of the darker half.
                        if (value > 0 && max_right < value)
                        {
                            max_right = value;
                            calCladding = x;
                        }
                    }
                    else if (x >= mid && x <= histRightValue)
                    {
                        // calBackground takes the tallest bin of the brighter half, from mid
                        // through histRightValue.
                        if (value > 0 && max_left < value)
                        {
                            max_left = value;
                            calBackground = x;
                        }
                    }
                }
            }



            //Threshold boundary
            int left_boundry_dead = 0;
            int right_boundry_dead = 0;
            int top_boundry = 0;
            int bottom_boundry = 0;
            histEdgeLeft = 0;

            int cur_pixel_GV = 0;
            int pre_pixel_GV = 255;
            int dif_pixel_GV = 0;
            int position = 0;

            // Walks about 100 pixels inward from the left edge along the middle row; the first
            // pixel seeds pre_pixel_GV, so its difference is 0.
            foreach (LineIterator.Pixel p in new LineIterator(src, new OpenCvSharp.Point(0, src.Rows / 2), new OpenCvSharp.Point(100, src.Rows / 2), PixelConnectivity.Connectivity8, false))
            {
                cur_pixel_GV = p.GetValue<byte>();
                if (position == 0)
                {
                    pre_pixel_GV = cur_pixel_GV;
                }

                dif_pixel_GV = Math.Abs(pre_pixel_GV - cur_pixel_GV);
                // Only positions 8 through 92 are considered, so jumps in the outermost pixels of
                // the walk are ignored.
                if (position > 7 && position < 93)
                {
                    if (histEdgeLeft < dif_pixel_GV)
                    {
                        histEdgeLeft = dif_pixel_GV;
                        // A boundary is only recorded when a new running maximum also exceeds
                        // _af_boundry_detect1, so it ends at the largest jump if that jump passes
                        // the threshold, and stays 0 otherwise.
                        if (dif_pixel_GV > InspecCommon._af_boundry_detect1)
                        {
                            // Maps walk position to a coordinate in which position 50 equals
                            // cam1Default: cam1Default 300 and position 42 give 292.
                            left_boundry_dead = cam1Default - 50 + position;
                        }
                    }
                }
                pre_pixel_GV = cur_pixel_GV;
                position++;
            }

            position = 0;
            pre_pixel_GV = 255;
            histEdgeRight = 0; 
            // Same search walking inward from the right edge; here position counts leftward, so it
            // is subtracted from cam2Default + 50.
            foreach (LineIterator.Pixel p in new LineIterator(src, new OpenCvSharp.Point(src.Cols, src.Rows / 2), new OpenCvSharp.Point(src.Cols - 100, src.Rows / 2), PixelConnectivity.Connectivity8, false))
            {
                cur_pixel_GV = p.GetValue<byte>();
                if (position == 0)
                {
                    pre_pixel_GV = cur_pixel_GV;
                }

                dif_pixel_GV = Math.Abs(pre_pixel_GV - cur_pixel_GV);
                if (position > 7 && position < 93)
                {
                    if (histEdgeRight < dif_pixel_GV)
                    {
                        histEdgeRight = dif_pixel_GV;
                        if (dif_pixel_GV > InspecCommon._af_boundry_detect1)
                        {
                            right_boundry_dead = cam2Default + 50 - position;
                        }
                    }
                }
                pre_pixel_GV = cur_pixel_GV;
                position++;
            }

            position = 0;
            pre_pixel_GV = 255;
            histEdgeTop = 0;
            // Same search down from the top of the middle column, mapped so that position 50
            // equals cam1HighMode.
            foreach (LineIterator.Pixel p in new LineIterator(src, new OpenCvSharp.Point(src.Cols / 2, 0), new OpenCvSharp.Point(src.Cols / 2, 100), PixelConnectivity.Connectivity8, false))
            {
                cur_pixel_GV = p.GetValue<byte>();
                if (position == 0)
                {
                    pre_pixel_GV = cur_pixel_GV;
                }

                dif_pixel_GV = Math.Abs(pre_pixel_GV - cur_pixel_GV);
                if (position > 7 && position < 93)
                {
                    if (histEdgeTop < dif_pixel_GV)
                    {
                        histEdgeTop = dif_pixel_GV;

                        if (dif_pixel_GV > InspecCommon._af_boundry_detect1)
                        {
                            top_boundry = cam1HighMode - 50 + position;
                        }
                    }
                }
                pre_pixel_GV = cur_pixel_GV;
                position++;
            }

            position = 0;
            pre_pixel_GV = 255;
            histEdgeBottom = 0;
            // Same search up from the bottom of the middle column, mapped so that position 50
            // equals cam2HighMode.
            foreach (LineIterator.Pixel p in new LineIterator(src, new OpenCvSharp.Point(src.Cols / 2, src.Rows), new OpenCvSharp.Point(src.Cols / 2, src.Rows - 100), PixelConnectivity.Connectivity8, false))
            {
                cur_pixel_GV = p.GetValue<byte>();
                if (position == 0)
                {
                    pre_pixel_GV = cur_pixel_GV;
                }

                dif_pixel_GV = Math.Abs(pre_pixel_GV - cur_pixel_GV);
                if (position > 7 && position < 93)
                {
                    if (histEdgeBottom < dif_pixel_GV)
                    {
                        histEdgeBottom = dif_pixel_GV;

                        if (dif_pixel_GV > InspecCommon._af_boundry_detect1)
                        {
                            bottom_boundry = cam2HighMode + 50 - position;
                        }
                    }
                }
                pre_pixel_GV = cur_pixel_GV;
                position++;
            }

            if (InspecCommon._jig_mode == 0)
            {
                // Width is measured only in jig mode 0 and is 0 unless both edges were found;
                // other modes leave histSize unchanged.
                this.histSize = left_boundry_dead > 0 && right_boundry_dead > 0 ? right_boundry_dead - left_boundry_dead : 0;
            }

            int first_pixel_y_point_1 = 0;
            int first_pixel_y_point_2 = 0;
            int gap_pixel_y_point_1 = 0;
            int gap_pixel_y_point_2 = 0;
            position = 0;

            OpenCvSharp.Point pre_point = new OpenCvSharp.Point(0, 260);
            OpenCvSharp.Point cur_point = new OpenCvSharp.Point(0, 0);


            // Walks the whole middle row to plot its profile and to sample the pixels one step
            // before and one step after each horizontal boundary.
            foreach (LineIterator.Pixel p in new LineIterator(src, new OpenCvSharp.Point(0, src.Rows / 2), new OpenCvSharp.Point(src.Cols, src.Rows / 2), PixelConnectivity.Connectivity8, false))
            {

                cur_pixel_GV = p.GetValue<byte>();

                if (showHist)
                {
                    // Plot y is 5 + gray value (260 - (255 - gv)), so brighter pixels sit lower on
                    // the canvas.
                    cur_point = new OpenCvSharp.Point(position, 260 - (255 - cur_pixel_GV));
                    Cv2.Line(histLine1, pre_point, cur_point, Scalar.DarkGray, 1);
                    pre_point = cur_point;
                }

                if (left_boundry_dead > 0)
                {
                    // Converts the boundary back to a walk position: boundary 292 with cam1Default
                    // 300 gives position 42, so pixels 41 and 43 are sampled.
                    if (position == left_boundry_dead - cam1Default + 50 - 1)
                    {
                        first_pixel_y_point_1 = cur_pixel_GV;
                    }
                    else if (position == left_boundry_dead - cam1Default + 50 + 1)
                    {
                        gap_pixel_y_point_1 = cur_pixel_GV;
                    }
                }
                if (right_boundry_dead > 0)
                {
                    if (position == right_boundry_dead - cam1Default + 50 - 1)
                    {
                        first_pixel_y_point_2 = cur_pixel_GV;
                    }
                    else if (position == right_boundry_dead - cam1Default + 50 + 1)
                    {
                        gap_pixel_y_point_2 = cur_pixel_GV;
                    }
                }


                position++;
            }

            if (left_boundry_dead > 0)
            {
                // Slope is the gray difference across the two-pixel span: samples 40 and 200 give
                // 80.
                histSlopeLeft = Math.Abs(first_pixel_y_point_1 - gap_pixel_y_point_1) / 2.0;
            }
            else
            {
                histSlopeLeft = 0;
            }
            if (right_boundry_dead > 0)
            {
                histSlopeRight = Math.Abs(first_pixel_y_point_2 - gap_pixel_y_point_2) / 2.0;
            }
            else
            {
                histSlopeRight = 0;
            }

            if (showHist)
            {

                if (left_boundry_dead > 0)
                {
                    // Boundary markers use the inverse of the edge-search mapping to return to
                    // profile x positions.
                    Cv2.Line(histLine1, new OpenCvSharp.Point(left_boundry_dead - cam1Default + 50, 0), new OpenCvSharp.Point(left_boundry_dead - cam1Default + 50, 260), Scalar.Red, 1);
                }
                if (right_boundry_dead > 0)
                {
                    Cv2.Line(histLine1, new OpenCvSharp.Point(right_boundry_dead - cam1Default + 50, 0), new OpenCvSharp.Point(right_boundry_dead - cam1Default + 50, 260), Scalar.Blue, 1);
                }
            }

            position = 0;
            pre_point = new OpenCvSharp.Point(0, 0);
            // Plots the middle column as a vertical profile, with x = 255 - gray value and y =
            // position.
            foreach (LineIterator.Pixel p in new LineIterator(src, new OpenCvSharp.Point(src.Cols / 2, 0), new OpenCvSharp.Point(src.Cols / 2, src.Rows), PixelConnectivity.Connectivity8, false))
            {
                cur_pixel_GV = p.GetValue<byte>();
                if (position == 0)
                {
                    pre_pixel_GV = cur_pixel_GV;
                }

                dif_pixel_GV = Math.Abs(pre_pixel_GV - cur_pixel_GV);
                if (showHist)
                {
                    cur_point = new OpenCvSharp.Point(255 - cur_pixel_GV, position);
                    Cv2.Line(this.histLine2, pre_point, cur_point, Scalar.DarkGray, 1);
                    pre_point = cur_point;
                }

                position++;
            }

            if (showHist)
            {

                if (top_boundry > 0)
                {
                    // Top and bottom markers both subtract cam1HighMode - 50 to turn the stored
                    // boundaries back into profile rows.
                    Cv2.Line(this.histLine2, new OpenCvSharp.Point(0, top_boundry - cam1HighMode + 50), new OpenCvSharp.Point(260, top_boundry - cam1HighMode + 50), Scalar.Red, 1);
                }
                if (bottom_boundry > 0)
                {
                    Cv2.Line(this.histLine2, new OpenCvSharp.Point(0, bottom_boundry - cam1HighMode + 50), new OpenCvSharp.Point(260, bottom_boundry - cam1HighMode + 50), Scalar.Blue, 1);
                }
            }
            // The cladding band is only recomputed when both centre coordinates are positive;
            // otherwise the bright* and odValue fields keep their values from an earlier call.
            if (centerPoint.point.X > 0 && centerPoint.point.Y > 0)
            {
                CalcCladdingBoundry(centerPoint.point, this.CAL_CLADDING);
            }

            if (showHist)
            {
                if (this.CAL_CLADDING > 0)
                {
                    // The + 5 matches the profile plot's y = 5 + gray value, so this horizontal
                    // line sits at gray level CAL_CLADDING; the odValue line below works the same
                    // way.
                    Cv2.Line(this.histLine1, new OpenCvSharp.Point(0, this.CAL_CLADDING + 5), new OpenCvSharp.Point(src.Cols, this.CAL_CLADDING + 5), Scalar.Green, 1);
                }

                if (brightSize > 0)
                {
                    // brightLeft and brightRight are image x positions, shifted by cam1Default -
                    // 50 to line up with the profile plot.
                    Cv2.Line(this.histLine1, new OpenCvSharp.Point(brightLeft - cam1Default + 50, 0), new OpenCvSharp.Point(brightLeft - cam1Default + 50, 260), Scalar.Purple, 1);
                    Cv2.Line(this.histLine1, new OpenCvSharp.Point(brightRight - cam1Default + 50, 0), new OpenCvSharp.Point(brightRight - cam1Default + 50, 260), Scalar.MediumPurple, 1);
                }

                if (odValue > 0)
                {
                    Cv2.Line(this.histLine1, new OpenCvSharp.Point(0, odValue + 5), new OpenCvSharp.Point(this.histLine1.Cols, odValue + 5), Scalar.YellowGreen, 1);
                }

                // The histogram canvas shows the two histogram ends and their distance, followed
                // by the two intensity values; the profile canvases show the largest jump each
                // edge search found.
                Cv2.PutText(this.histoMat, string.Format(Lang.StrInsep2, histLeftValue, histRightValue, histLrDiff), new OpenCvSharp.Point(0, 30), HersheyFonts.Italic, 0.7, new Scalar(255), 1);
                Cv2.PutText(this.histoMat, string.Format(Lang.StrInsep3, ttIntensity.Val0, lcIntensity.Val0), new OpenCvSharp.Point(0, 60), HersheyFonts.Italic, 0.7, new Scalar(255), 1);
                Cv2.PutText(this.histLine1, string.Format(Lang.StrInsep4, histEdgeLeft), new OpenCvSharp.Point(0, 30), HersheyFonts.Italic, 0.7, new Scalar(255), 1);
                Cv2.PutText(this.histLine1, string.Format(Lang.StrInsep4, histEdgeRight), new OpenCvSharp.Point(this.histLine1.Cols - 50, 30), HersheyFonts.Italic, 0.7, new Scalar(255), 1);
                Cv2.PutText(this.histLine2, string.Format(Lang.StrInsep4, histEdgeTop), new OpenCvSharp.Point(210, 30), HersheyFonts.Italic, 0.7, new Scalar(255), 1);
                Cv2.PutText(this.histLine2, string.Format(Lang.StrInsep4, histEdgeBottom), new OpenCvSharp.Point(210, this.histLine2.Rows - 10), HersheyFonts.Italic, 0.7, new Scalar(255), 1);
            }
        }

        /// <summary>
        /// 분석 결과를 시각화한 윈도우 이미지를 반환합니다.
        /// </summary>
        /// <returns>분석 결과가 렌더링된 Mat 이미지</returns>
        public Mat GetHistogramWindowImage()
        {
            try
            {
                // The width fits two panels with 10-pixel gaps: 10 + crop width + 10 + 260 + 10,
                // which is crop width + 290; the height uses the same arithmetic.
                int width = cropCladImage.Cols + 290;
                using (Mat window_image = new Mat(cropCladImage.Rows + 290, width, MatType.CV_8UC3, Scalar.LightGray))
                {
                    int x = 10, y = 10;
                    // Each panel is copied into its own region of the grid: crop at top-left,
                    // column profile at top-right, row profile at bottom-left, histogram at
                    // bottom-right.
                    window_image[new Rect(x, y, cropCladImage.Cols, cropCladImage.Rows)] = cropCladImage;

                    x += (cropCladImage.Cols + 10);
                    window_image[new Rect(x, y, 260, this.histLine2.Rows)] = this.histLine2;

                    x = 10;
                    y += (cropCladImage.Rows + 10);
                    // The row profile is temp_width + 100 wide, so it fits below the crop only
                    // when that matches the crop width.
                    window_image[new Rect(x, y, this.histLine1.Cols, 260)] = this.histLine1;

                    x += (cropCladImage.Cols + 10);
                    window_image[new Rect(x, y, 260, 260)] = this.histoMat;
                    // window_image is disposed when the using block ends, so the caller gets a
                    // clone.
                    return window_image.Clone();
                }
            }
            catch
            {
                // Any failure, such as null debug canvases (showHist never on) or a panel whose
                // size does not fit its region, yields null rather than an exception.
                return null;
            }
        }




        /// <summary>
        /// 외피 경계 계산
        /// </summary>
        /// <param name="center">코어의 센터의 본드라인</param>
        /// <param name="mean">가우시안 평균</param>
         private bool CalcCladdingBoundry(OpenCvSharp.Point center, int mean)
        {
            // The result fields are reset first, so a scan that finds nothing leaves zeros instead
            // of earlier results.
            odFlag = false;
            int right_pixel_GV, left_pixel_GV;
            int count = 0;

            brightLeft = 0;
            brightRight = 0;
            brightSize = 0;
            brightDiff = 0;
            odValue = 0;
            monitorOd = false;
           
           
            // Half of 80% of the template width: _temp_width 200 gives 80 pixels scanned on each
            // side of the centre.
            int pixel_ev_compare_base = (int)Math.Round(InspecCommon._temp_width * 0.8 / 2);
            int pixel_ev_compare_base_count = 0;
            
            // Walks left from the centre along its row; both walks start on the centre pixel, so
            // it is tested and can be counted on each side.
            foreach (LineIterator.Pixel p in new LineIterator(grayImage, center, new OpenCvSharp.Point(center.X - pixel_ev_compare_base, center.Y), PixelConnectivity.Connectivity8, false))
            {
                left_pixel_GV = p.GetValue<byte>();
                // A pixel is bright when it exceeds mean by more than _corr_bright_area; because
                // the walk moves outward, brightLeft ends at the farthest bright pixel, not the
                // nearest.
                if (left_pixel_GV - mean > InspecCommon._corr_bright_area)
                {
                    brightLeft = center.X - pixel_ev_compare_base_count;
                    if (brightDiff < left_pixel_GV)
                    {
                        brightDiff = left_pixel_GV;
                    }
                    // odValue collects the gray values of the bright pixels on both sides, and
                    // count records how many there were.
                    odValue += left_pixel_GV;
                    count++;
                }
                pixel_ev_compare_base_count++;
            }


            pixel_ev_compare_base_count = 0;
            foreach (LineIterator.Pixel p in new LineIterator(grayImage, center, new OpenCvSharp.Point(center.X + pixel_ev_compare_base, center.Y), PixelConnectivity.Connectivity8, false))
            {
                right_pixel_GV = p.GetValue<byte>();
                if (right_pixel_GV - mean > InspecCommon._corr_bright_area)
                {
                    brightRight = center.X + pixel_ev_compare_base_count;

                    if (brightDiff < right_pixel_GV)
                    {
                        brightDiff = right_pixel_GV;
                    }
                    odValue += right_pixel_GV;
                    count++;
                }
                pixel_ev_compare_base_count++;
            }



            // The band width is twice the larger one-sided reach: centre 150, brightLeft 100,
            // brightRight 180 give reaches 50 and 30, so brightSize is 100. An edge at x 0 counts
            // as not found.
            if (brightLeft > 0 && brightRight > 0)
            {
                if (center.X - brightLeft > brightRight - center.X)
                {
                    brightSize = (center.X - brightLeft) * 2;
                }
                else
                {
                    brightSize = (brightRight - center.X) * 2;
                }
            }
            else if (brightLeft > 0)
            {
                brightSize = (center.X - brightLeft) * 2;
            }
            else if (brightRight > 0)
            {
                brightSize = (brightRight - center.X) * 2;
            }
            else
            {
                brightSize = 0;
            }

            if (count > 0)
            {
                // Integer mean gray of the bright pixels; count 0 leaves odValue at 0.
                odValue /= count;

                // The centre dip check runs only when a profile is selected and its coreDiameter
                // is under 10.
                if(InspecCommon._profile_idx > -1 && DataList.profileList[InspecCommon._profile_idx].coreDiameter < 10)
                {
                    
                    // Half the gap between the bright mean and mean: odValue 200 and mean 90 give
                    // 55.
                    int core_peek = (odValue - mean) / 2;
                    // A 4x4 patch covering centre.X-2 to centre.X+1 and centre.Y-2 to centre.Y+1.
                    Mat csm = new Mat(grayImage, new Rect(center.X - 2, center.Y - 2, 4, 4));
                    int avgval = (int)(double)Cv2.Mean(csm);
                    int rows = csm.Rows;
                    int  cols = csm.Cols;
                    bool br = false;
                    for (int row = 0; row < rows; row++)
                    {
                        // 해당 행의 픽셀 데이터를 Span<byte>으로 가져옴 (RowSpan 사용)
                        Span<byte> span = csm.RowSpan<byte>(row);

                        for (int col = 0; col < cols; col++)
                        {
                            // With a patch average of 150 and core_peek 55, any pixel below 95
                            // sets monitorOd, and both loops stop at the first hit.
                            if (span[col] < avgval - core_peek)
                            {
                                monitorOd = true;
                                br = true;
                                break;
                            }
                        }
                        if (br) break;
                    }
                }
            }
            return brightSize > 0;
        }

        /// <summary>
        /// Same band measurement as the point overload, but on src and around its middle pixel
        /// instead of a given centre in grayImage.
        /// </summary>
        private bool CalcCladdingBoundry(Mat src, int mean)
        {
            odFlag = false;
            int right_pixel_GV, left_pixel_GV;
            int count = 0;
            OpenCvSharp.Point center = new OpenCvSharp.Point(src.Cols / 2, src.Rows / 2);

            brightLeft = 0;
            brightRight = 0;
            brightSize = 0;
            brightDiff = 0;
            odValue = 0;
            monitorOd = false;
            int pixel_ev_compare_base = (int)Math.Round(InspecCommon._temp_width * 0.8 / 2);
            int pixel_ev_compare_base_count = 0;

            // Walks left from the middle of src; the rest of the method follows the same steps as
            // the point overload.
            foreach (LineIterator.Pixel p in new LineIterator(src, center, new OpenCvSharp.Point(center.X - pixel_ev_compare_base, center.Y), PixelConnectivity.Connectivity8, false))
            {
                left_pixel_GV = p.GetValue<byte>();
                if (left_pixel_GV - mean > InspecCommon._corr_bright_area)
                {
                    brightLeft = center.X - pixel_ev_compare_base_count;
                    if (brightDiff < left_pixel_GV)
                    {
                        brightDiff = left_pixel_GV;
                    }
                    odValue += left_pixel_GV;
                    count++;
                }
                pixel_ev_compare_base_count++;
            }


            pixel_ev_compare_base_count = 0;
            foreach (LineIterator.Pixel p in new LineIterator(src, center, new OpenCvSharp.Point(center.X + pixel_ev_compare_base, center.Y), PixelConnectivity.Connectivity8, false))
            {
                right_pixel_GV = p.GetValue<byte>();
                if (right_pixel_GV - mean > InspecCommon._corr_bright_area)
                {
                    brightRight = center.X + pixel_ev_compare_base_count;

                    if (brightDiff < right_pixel_GV)
                    {
                        brightDiff = right_pixel_GV;
                    }
                    odValue += right_pixel_GV;
                    count++;
                }
                pixel_ev_compare_base_count++;
            }



            if (brightLeft > 0 && brightRight > 0)
            {
                if (center.X - brightLeft > brightRight - center.X)
                {
                    brightSize = (center.X - brightLeft) * 2;
                }
                else
                {
                    brightSize = (brightRight - center.X) * 2;
                }
            }
            else if (brightLeft > 0)
            {
                brightSize = (center.X - brightLeft) * 2;
            }
            else if (brightRight > 0)
            {
                brightSize = (brightRight - center.X) * 2;
            }
            else
            {
                brightSize = 0;
            }

            if (count > 0)
            {
                // Integer mean of the bright pixels; the dip check below uses it the same way the
                // point overload does.
                odValue /= count;

                if (InspecCommon._profile_idx > -1 && DataList.profileList[InspecCommon._profile_idx].coreDiameter < 10)
                {

                    int core_peek = (odValue - mean) / 2;
                    Mat csm = new Mat(src, new Rect(center.X - 2, center.Y - 2, 4, 4));
                    int avgval = (int)(double)Cv2.Mean(csm);
                    bool br = false;
                    int rows = csm.Rows;
                    int cols = csm.Cols;
                    for (int row = 0; row < rows; row++)
                    {
                        // 해당 행의 픽셀 데이터를 Span<byte>으로 가져옴 (RowSpan 사용)
                        Span<byte> span = csm.RowSpan<byte>(row);

                        for (int col = 0; col < cols; col++)
                        {
                            if (span[col] < avgval - core_peek)
                            {
                                monitorOd = true;
                                br = true;
                                break;
                            }
                        }
                        if (br) break;
                    }
                }
            }

            return brightSize > 0;
        }

        /// <summary>
        /// 가우시안 블러를 적용한 이미지를 지그 모드에 맞는 가이드로 처리합니다.
        /// </summary>
        /// <returns>처리가 완료되어 유효한 센터가 하나 이상 찾아진 경우 true</returns>
        private bool ProcessMarkingFromBottomGuide()
        {
            // Cleared first so that a false return never leaves centres from an earlier call.
            centerList.Clear();

            // Nothing is blurred or searched unless _hm_code equals nl.
            if (InspecCommon._hm_code != nl) return false;
            // Modes 1 and 3 use sigma _gaus_val2 and modes 2 and 4 use _gaus_val2 + 1; any other
            // mode skips the blur, so gaussImage keeps whatever it already held.
            switch (InspecCommon._athre_val2)
            {
                case 1:
                case 3:
                    Cv2.GaussianBlur(grayImage, gaussImage, new OpenCvSharp.Size(InspecCommon._gaus_val1, InspecCommon._gaus_val1), InspecCommon._gaus_val2, InspecCommon._gaus_val2);
                    break;
                case 2:
                case 4:
                    Cv2.GaussianBlur(grayImage, gaussImage, new OpenCvSharp.Size(InspecCommon._gaus_val1, InspecCommon._gaus_val1), InspecCommon._gaus_val2 + 1, InspecCommon._gaus_val2 + 1);
                    break;
            }

            // Jig mode 0 runs the first ring search and every other mode runs the second.
            if (InspecCommon._jig_mode == 0)
            {
                _distance_ring_search();
            }
            else
            {
                _distance_ring_search2();
            }

            // Success means centerList has entries after the ring search.
            return centerList.Count > 0;
        }


    }






}
