using System;
using SolvoDor;
using OpenCvSharp;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using SolvoDor.Insp;
using MathNet.Numerics;
using OpenCvSharp.Flann;
using static System.Net.Mime.MediaTypeNames;
using Rect = OpenCvSharp.Rect;
using Size = OpenCvSharp.Size;
using Window = OpenCvSharp.Window;

namespace SolvoDor.Insp
{
    /// <summary>
    /// 이미지 처리 클래스.
    /// </summary>
    public partial class ImageProcess
    {
        private Point2f refineCenterByEdge(Mat gray, Point2f center, int r0, int r1)
        {
            // Work on a copy so the in-place median blur never alters the caller's image.
            using (Mat b = gray.Clone())
            {
                // 중앙부 노이즈(먼지, 빛 반사 등) 제거
                Cv2.MedianBlur(b, b, 3);
                // 점수가 쌓일 리스트들
                List<double> thetaList = new List<double>();
                List<double> radiusList = new List<double>();
                // 원주 전체를 각도별(2도 단위) 검사
                for (double theta = 0; theta < 360; theta += 2)
                {
                    double thetaRad = theta * Math.PI / 180.0;
                    // 해당 직선 상에서 가장 큰 픽셀 변화량을 찾기
                    double maxGradientAlongTheta = 0;
                    // Each sample point is compared with pixels 3 px on either side, so these
                    // bounds keep both samples within r0 to r1. If r1 - r0 is 6 or less, no ray
                    // gives a gradient.
                    for (int r = r0 + 3; r < r1 - 3; r++)
                    {
                        int r1_x = r - 3;
                        int r2_x = r + 3;
                        int x1 = (int)Math.Round(center.X + r1_x * Math.Cos(thetaRad));
                        int y1 = (int)Math.Round(center.Y + r1_x * Math.Sin(thetaRad));
                        int x2 = (int)Math.Round(center.X + r2_x * Math.Cos(thetaRad));
                        int y2 = (int)Math.Round(center.Y + r2_x * Math.Sin(thetaRad));
                        if (x1 >= 0 && y1 >= 0 && x2 >= 0 && y2 >= 0 && x1 < b.Width && x2 < b.Width && y1 < b.Height && y2 < b.Height)
                        {
                            double diff = Math.Abs(b.At<byte>(y2, x2) - b.At<byte>(y1, x1));
                            if (diff > maxGradientAlongTheta)
                            {
                                maxGradientAlongTheta = diff;
                            }
                        }
                    }
                    // 이 직선에서 변화가 전혀 없으면(완전 평탄) 유효하지 않음
                    if (maxGradientAlongTheta <= 0)
                    {
                        continue;
                    }
                    // 이 해당 직선의 최대 Gradient 값에 85% 이상인 지점까지를 경계의 유효한 시작/끝으로 정의
                    double weightedSum = 0;
                    double totalWeight = 0;
                    for (int r = r0 + 3; r < r1 - 3; r++)
                    {
                        int r1_x = r - 3;
                        int r2_x = r + 3;
                        int x1 = (int)Math.Round(center.X + r1_x * Math.Cos(thetaRad));
                        int y1 = (int)Math.Round(center.Y + r1_x * Math.Sin(thetaRad));
                        int x2 = (int)Math.Round(center.X + r2_x * Math.Cos(thetaRad));
                        int y2 = (int)Math.Round(center.Y + r2_x * Math.Sin(thetaRad));
                        if (x1 >= 0 && y1 >= 0 && x2 >= 0 && y2 >= 0 && x1 < b.Width && x2 < b.Width && y1 < b.Height && y2 < b.Height)
                        {
                            double diff = Math.Abs(b.At<byte>(y2, x2) - b.At<byte>(y1, x1));
                            // Only samples within 85% of this ray's peak enter the weighted mean
                            // of r. For example, diffs of 40 at r=50 and 36 at r=51 (threshold 34)
                            // give (50*40+51*36)/76 ≈ 50.47.
                            if (diff >= maxGradientAlongTheta * 0.85)
                            {
                                weightedSum += r * diff;
                                totalWeight += diff;
                            }
                        }
                    }
                    if (totalWeight > 0)
                    {
                        radiusList.Add(weightedSum / totalWeight);
                        // Radius and angle are appended together so both lists stay index-aligned
                        // for the point reconstruction below.
                        thetaList.Add(thetaRad);
                    }
                }
                // 원주상의 점이 너무 적은 경우(중심핵 따기 실패, Blob 형태)
                if (radiusList.Count < 10) return center;
                // 리스트 정렬 및 메디안 노이즈 제거
                double[] rListMed = MedianFilterTheta(radiusList, 7);
                // 중앙값 필터링에 의한 outlier 제거
                double[] sorted = rListMed.OrderBy(x => x).ToArray();
                // Length/2 picks the upper middle element when the count is even.
                double median = sorted[sorted.Length / 2];
                // 중앙값에서 일정 픽셀 이상 튀거나 이상한 작은 값(바닥으로 빠짐)인 것만 제거하고 타원 최적화에만 넘김
                List<Point2f> pts = new List<Point2f>();
                // The median filter keeps length and order, so index i still matches thetaList[i].
                for (int i = 0; i < rListMed.Length; i++)
                {
                    // 중앙값 기준으로 8픽셀 넘게 벗어나는 극단치(아웃라이어) 제거
                    if (Math.Abs(rListMed[i] - median) <= 8.0)
                    {
                        float px = (float)(center.X + rListMed[i] * Math.Cos(thetaList[i]));
                        float py = (float)(center.Y + rListMed[i] * Math.Sin(thetaList[i]));
                        pts.Add(new Point2f(px, py));
                    }
                }
                // FitEllipse needs at least five points. Below 20 the input center is returned
                // unchanged.
                if (pts.Count < 20) return center; // 전체 점이 너무 적은 경우에도 안전하게 원본 중심 반환
                var ellipse = Cv2.FitEllipse(pts);
                return ellipse.Center;
            }
        }
        // 중심부 그레이 모델 기반 테두리 추적
        private Point2f refineCenterByGrayModel(Mat gray, Point2f center, int r0, int r1)
        {
            using (Mat b = gray.Clone())
            {
                Cv2.MedianBlur(b, b, 3);
                CenterGrayModel centerModel = calculateCenterGrayModel(b, center);
                List<double> thetaList = new List<double>();
                List<double> radiusList = new List<double>();
                // 원주 전체를 각도별(2도 단위) 검사
                for (double theta = 0; theta < 360; theta += 2)
                {
                    double thetaRad = theta * Math.PI / 180.0;
                    // 해당 직선의 단일 에지 위치 검출
                    int singleEdgeIndex = checkSingleEdgeBenchmark(b, center, thetaRad, r0, r1, centerModel);
                    if (singleEdgeIndex > 0)
                    {
                        // 경계 위치 반경을 저장
                        radiusList.Add(singleEdgeIndex);
                        thetaList.Add(thetaRad);
                    }
                }
                // Rays are cast every 2 degrees, so at least 30 of at most 180 must have found an
                // edge.
                if (radiusList.Count < 30)
                {
                    return center;
                }
                // Median 7 필터
                radiusList = MedianFilterTheta(radiusList, 7).ToList();
                // This overload only turns filtered radii into points. The center comes from the
                // ellipse fit below.
                List<Point2f> pts = refineCenterByEdge(center, radiusList, thetaList);
                if (pts.Count < 20) return center;
                return Cv2.FitEllipse(pts).Center;
            }
        }

        // 센터 중심부(반경 r 내외의 밝은 재질 영역)의 평균/표준편차만 추출하는 헬퍼 함수
        private CenterGrayModel calculateCenterGrayModel(Mat gray, Point2f center)
        {
            // A disc of radius 10 covers 317 pixel positions when it lies fully inside the image.
            double fringeRadius = 10.0; // 중심 10픽셀 지점까지만 학습
            List<byte> pixels = new List<byte>();
            for (int y = -(int)fringeRadius; y <= (int)fringeRadius; y++)
            {
                for (int x = -(int)fringeRadius; x <= (int)fringeRadius; x++)
                {
                    if (x * x + y * y <= fringeRadius * fringeRadius)
                    {
                        int px = (int)center.X + x;
                        int py = (int)center.Y + y;
                        if (px >= 0 && py >= 0 && px < gray.Width && py < gray.Height)
                        {
                            pixels.Add(gray.At<byte>(py, px));
                        }
                    }
                }
            }
            // At least one disc pixel must fall inside the image, otherwise Average throws on the
            // empty list.
            double mean = pixels.Average(p => (double)p);
            double variance = pixels.Average(p => Math.Pow(p - mean, 2));
            double stdDev = Math.Sqrt(variance);
            // The tolerance never drops below 10 gray levels: stdDev 2 gives 10, stdDev 5 gives
            // 15.
            double tolerance = Math.Max(10.0, stdDev * 3.0);
            return new CenterGrayModel { Mean = mean, StdDev = stdDev, Tolerance = tolerance };
        }

        // 중심부 그레이 모델 기준 단일 에지 검출 로직
        private int checkSingleEdgeBenchmark(Mat gray, Point2f center, double thetaRad, int r0, int r1, CenterGrayModel centerModel)
        {
            int sameValueCount = 0;
            for (int r = r0; r < r1; r++)
            {
                int x = (int)Math.Round(center.X + r * Math.Cos(thetaRad));
                int y = (int)Math.Round(center.Y + r * Math.Sin(thetaRad));

                if (x < 0 || y < 0 || x >= gray.Width || y >= gray.Height) break;

                int pixelValue = gray.At<byte>(y, x);
                if (Math.Abs(pixelValue - centerModel.Mean) <= centerModel.Tolerance)
                {
                    // Any pixel back inside the tolerance resets the run, so only five consecutive
                    // outliers end the search.
                    sameValueCount = 0;
                }
                else
                {
                    sameValueCount++;
                }
                // 5픽셀 연속 이탈 시 경계 직전 지점 반환
                if (sameValueCount >= 5)
                {
                    // The run of five out-of-tolerance pixels spans r-4 to r, so r-2 is its
                    // middle. For example, pixels leaving the model at radii 40 to 44 return 42.
                    return r - 2;
                }
            }
            // -1 means no edge was found before r1 or the ray left the image. Callers keep only
            // results above zero.
            return -1;
        }

        private double[] MedianFilterTheta(List<double> values, int window = 7)
        {
            int N = values.Count;
            double[] filtered = new double[N];
            // With window 7, half is 3. Indices wrap modulo N, so lists shorter than the window
            // reuse entries, and an empty list returns an empty array.
            int half = window / 2;
            // Theta 각도별 튀는 아웃라이어 제거하기 위한 Medianoffset 필터.
            for (int i = 0; i < N; i++)
            {
                List<double> segment = new List<double>();
                for (int k = -half; k <= half; k++)
                {
                    int idx = i + k;
                    while (idx < 0) idx += N;
                    while (idx >= N) idx -= N;
                    segment.Add(values[idx]);
                }
                segment.Sort();
                // The window is odd, so Count/2 is the true middle element.
                filtered[i] = segment[segment.Count / 2];
            }
            return filtered;
        }

        // 각도별로 쌓인 반지름 데이터의 중앙값을 이용한 필터링
        private List<Point2f> refineCenterByEdge(Point2f center, List<double> rList, List<double> tList)
        {
            // 1. 허용 범위 내의 비정상적인 값(Outlier 점들) 제거
            List<double> sortedR = rList.OrderBy(r => r).ToList();
            // rList and tList must have equal length and matching order.
            double expectedRadius = sortedR.ElementAt(rList.Count / 2); // 가장 근접한 중앙값을 가이드로 함
            // The tolerance is 5 px up to a radius of 100 and 5% beyond it. A median radius of 200
            // allows ±10 px.
            double allowedDeviation = Math.Max(5.0, expectedRadius * 0.05); // 중앙값 대비 허용 오차 (5픽셀 or 5%)
            List<Point2f> pts = new List<Point2f>();
            for (int i = 0; i < rList.Count; i++)
            {
                if (Math.Abs(rList[i] - expectedRadius) <= allowedDeviation)
                {
                    float px = (float)(center.X + rList[i] * Math.Cos(tList[i]));
                    float py = (float)(center.Y + rList[i] * Math.Sin(tList[i]));
                    pts.Add(new Point2f(px, py));
                }
            }
            return pts;
        }
        // 프린지 위치를 검출하는 함수.
        private Point2f refineFringePosition(Mat gray)
        {
            int width = gray.Cols;
            int height = gray.Rows;
            // 잡음 제거 (블러 적용)
            double[] horiProfile = new double[width];
            double[] vertProfile = new double[height];
            Mat blur = new Mat();
            Cv2.GaussianBlur(gray, blur, new Size(5, 5), 0);  // 5x5 Gaussian blur, σ=0 → 자동 계산
            // 수평 방향(열 단위) 합 프로파일
            for (int x = 0; x < width; x++)
            {
                double sum = 0;
                for (int y = 0; y < height; y++)
                    sum += blur.At<byte>(y, x);
                // horiProfile holds one sum per column and vertProfile one per row, so they give
                // the x and y centroids respectively.
                horiProfile[x] = sum;
            }
            // 수직 방향(행 단위) 합 프로파일
            for (int y = 0; y < height; y++)
            {
                double sum = 0;
                for (int x = 0; x < width; x++)
                    sum += blur.At<byte>(y, x);
                vertProfile[y] = sum;
            }
            // 1차원 프로파일 → centroid(EI 지점) 계산
            float xCenter = (float)findCentroidFromProfile(horiProfile);
            float yCenter = (float)findCentroidFromProfile(vertProfile);
            return new Point2f(xCenter, yCenter);
        }
        private double findCentroidFromProfile(double[] profile)
        {
            double minVal = profile.Min();
            // Weights grow toward the darkest bins, and the margin of 40 is in summed gray units.
            // For example, the profile 100,100,80,90 gives threshold 120, weights 20,20,40,30 and
            // centroid 190/110 ≈ 1.73.
            double threshold = minVal + 40.0;
            double sum = 0;
            double weightSum = 0;

            for (int i = 0; i < profile.Length; i++)
            {
                if (profile[i] <= threshold)
                {
                    double w = threshold - profile[i];
                    sum += w;
                    weightSum += i * w;
                }
            }

            // Here sum holds the total weight and weightSum the index-weighted total, so the ratio
            // is the centroid index. The minimum always passes with weight 40, so the divisor is
            // at least 40.
            return weightSum / sum;
        }
        Point2d FindEIPosition_DoG(Mat gray, int layer)
        {
            Mat blur1 = new Mat();
            Mat diff = new Mat();

            // 큰 커널로 블러링
            Cv2.GaussianBlur(gray, blur1, new Size(31, 31), 0);

            // DoG = 고주파 신호 추출
            Cv2.Absdiff(gray, blur1, diff);

            using (Mat bin = new Mat())
            {
                if (InspecCommon._inspection_sw_one_shot == false)
                {
                    // BinaryInv sets pixels differing from the 31x31 local mean by at most 3 to
                    // 255, so flat areas become foreground.
                    Cv2.Threshold(diff, bin, 3, 255, ThresholdTypes.BinaryInv);
                    // 액체의 크기와 모양을 파악
                    // dilate -> erode = closing 이다.  erode -> dilate = opening.
                    Cv2.Dilate(bin, bin, new Mat(), null, 1);
                    Cv2.Erode(bin, bin, new Mat(), null, 1);
                }
                else
                {
                    // This mode uses a looser level of 10 and two closing passes.
                    Cv2.Threshold(diff, bin, 10, 255, ThresholdTypes.BinaryInv);
                    // 액체의 크기와 모양을 파악
                    // dilate -> erode = closing 이다.  erode -> dilate = opening.
                    Cv2.Dilate(bin, bin, new Mat(), null, 1);
                    Cv2.Erode(bin, bin, new Mat(), null, 1);
                    Cv2.Dilate(bin, bin, new Mat(), null, 1);
                    Cv2.Erode(bin, bin, new Mat(), null, 1);
                }
                Cv2.FindContours(bin, out var contours, out _, RetrievalModes.External, ContourApproximationModes.ApproxSimple);
                if (contours.Length == 0)
                {
                    return new Point2d(-1, -1);
                }
                // The contour with the longest perimeter is taken, not the one with the largest
                // area.
                var best = contours.OrderByDescending(c => Cv2.ArcLength(c, true)).First();
                var M = Cv2.Moments(best);
                // A contour with zero area gives M00 of 0, and the double division yields NaN or
                // infinity rather than throwing.
                return new Point2d(M.M10 / M.M00, M.M01 / M.M00);
            }
        }

        public Mat ProcessZStack()
        {
            int w = multiImages[0].Cols, h = multiImages[0].Rows;

            Mat centerSum = new Mat(h, w, MatType.CV_32FC1, Scalar.All(0));
            Mat edgeMat = new Mat(h, w, MatType.CV_32FC1, Scalar.All(0));

            // Each z uses frames z-1 and z+1, so the first and last frames serve only as
            // neighbours. multiImages needs at least _interf_bimage_count frames.
            for (int z = 1; z < InspecCommon._interf_bimage_count - 1; z++)
            {
                using (Mat aboveFrame = multiImages[z - 1].Clone())
                using (Mat belowFrame = multiImages[z + 1].Clone())
                {
                    Mat edgeOffsetFromCenter = new Mat();
                    // The absolute difference of the neighbouring frames is a central difference
                    // along z at frame z.
                    Cv2.Absdiff(belowFrame, aboveFrame, edgeOffsetFromCenter);
                    edgeOffsetFromCenter.ConvertTo(edgeOffsetFromCenter, MatType.CV_32FC1);
                    ProcessingZStack(centerSum, edgeMat, edgeOffsetFromCenter, z);
                    edgeOffsetFromCenter.Dispose();
                }
            }
            // Only edgeMat is returned; centerSum is just passed to the row workers.
            return edgeMat.Clone();
        }
        private void ProcessingZStack(Mat center, Mat edge, Mat edgeOffsetFromCenter, int z)
        {
            MatParams p = new MatParams();
            p.m1 = edgeOffsetFromCenter;
            p.m2 = center;
            p.m3 = edge;

            p.z = z;
            int w = multiImages[0].Cols;
            p.w = w;
            int h = multiImages[0].Rows;

            // Rows are handed to p.Process in parallel, and all rows share the same MatParams.
            Parallel.For(0, h, p.Process);

        }

        public Mat StitchZIndex(Mat matLeft, Mat matRight, int overlapWidth)
        {
            // 전체 캔버스의 크기를 결정함.
            int fullWidth = matLeft.Width + matRight.Width - overlapWidth;
            // 전체 캔버스의 크기를 결정함.
            Mat canvas = new Mat(matLeft.Height, fullWidth, MatType.CV_32FC1);

            // matLeft을 그냥 통째로 붙인다. 원래의 왼쪽 이미지 붙여넣기
            matLeft.CopyTo(canvas[0, matLeft.Height, 0, matLeft.Width]);

            // 두 이미지에서, 틀어지기 위해서 겹쳐서 보정할 영역을 추출함.
            Rect leftRect = new Rect(matLeft.Width - overlapWidth, 0, overlapWidth, matLeft.Height); // 왼쪽 이미지 오른쪽 끝
            // The right overlap uses matLeft.Height, so both images must have the same height.
            Rect rightRect = new Rect(0, 0, overlapWidth, matLeft.Height); // 오른쪽 이미지 왼쪽 끝
                                                                           // 겹치는 구간내에서 왼쪽 이미지와 오른쪽 이미지를 잡는다.
            Mat leftMat = new Mat(matLeft, leftRect);
            Mat rightMat = new Mat(matRight, rightRect);

            // 이동 오프셋 계산 : 왼쪽 이미지 - 오른쪽 이미지 평균 = 보정값(오프셋)
            float shiftValueAuto = (float)Cv2.Mean(leftMat - rightMat).Val0;

            // **핵심: 보정 오프셋 적용**
            Mat shiftedImg = new Mat();
            // 오른쪽 이미지를 기준을 옮겨오고 (밝기 조정으로)
            Cv2.Add(matRight, new Scalar(shiftValueAuto), shiftedImg);

            // canvas의 x좌표가 (왼쪽 - 겹침폭)인  지점 부터 
            Rect newRect = new Rect(matLeft.Width - overlapWidth, 0, matRight.Width, matRight.Height);
            // shiftedImg를 canvas에 복사해서 넣어준다. 
            shiftedImg.CopyTo(canvas[newRect]);
            return canvas;
        }

        /// <summary>
        /// 사용자의 스캔한 영상의 최적의 초점위치를 향상시킴.
        /// </summary>
        public void checkBestFringe()
        {
            BestFringe();
        }
        private void BestFringe()
        {
            // Without camera ROI the center comes from the active camera's size, otherwise from
            // the image itself.
            var center = InspecCommon._camera_roi == false ?
                (InspecCommon._inspection_cam2 == false ?
                    new OpenCvSharp.Point(InspecCommon.cam1._width / 2, InspecCommon.cam1._height / 2) :
                    new OpenCvSharp.Point(InspecCommon.cam2._width / 2, InspecCommon.cam2._height / 2)) :
                new OpenCvSharp.Point(grayImage.Cols / 2, grayImage.Rows / 2);
            // The ROI is 3 template widths wide, starting 1.5 widths left of center, and 2
            // template heights tall, centered vertically. For example, width 100, height 50 and
            // center (640,480) give x 490, y 430, 300x100.
            var roi = InspecCommon._camera_roi == false ? new Rect((int)Math.Round(center.X - InspecCommon._temp_width - InspecCommon._temp_width / 2), (int)Math.Round(center.Y - InspecCommon._temp_height), (int)Math.Round(InspecCommon._temp_width * 3), (int)Math.Round(InspecCommon._temp_height * 2)) :
                new Rect(0, (int)Math.Round(center.Y - InspecCommon._temp_height), grayImage.Cols, (int)Math.Round(InspecCommon._temp_height * 2));
            using (Mat src = new Mat(grayImage, roi))
            {
                Mat blur = new Mat();
                Cv2.GaussianBlur(src, blur, new Size(5, 5), sigmaX: 2);

                var mean = new Scalar();
                Scalar std;

                Cv2.MeanStdDev(blur, out mean, out std);
                // The standard deviation of the blurred ROI is stored as the fringe contrast
                // measure.
                InspecCommon._interf_fringe_detect = std.Val0;

                // 한 줄만 잘라서 복사 (ROI 이미지에서 해당 줄)
                Mat line = new Mat(src, new Rect(0, (int)Math.Round(InspecCommon._temp_height), src.Cols, 1)).Clone();

                // 그래프 그릴 캔버스 새로 생성 (매 프레임마다)
                // 자원정리
                if (histImage != null)
                {
                    // The previous canvas is released before it is replaced on each call.
                    histImage.Release();
                }
                histImage = new Mat(256, line.Cols, MatType.CV_8UC3, Scalar.All(255));

                // 그래프 라인은 픽셀 간의 그 연결선 제공
                Point prevPt = new Point(0, 0);

                for (int x = 0; x < line.Cols; x++)
                {
                    int value = line.At<byte>(0, x);
                    // Rows are flipped so a value of 255 plots at the top, and the 256-row canvas
                    // covers 0 to 255.
                    Point currPt = new Point(x, 255 - value);
                    Cv2.Line(histImage, prevPt, currPt, Scalar.DarkGray);
                    prevPt = currPt;
                }
                InspecCommon._interf_fringe_state = 0;
                Cv2.PutText(histImage, String.Format("STD : {0:F2}", std.Val0), new Point(10, 20),
                        HersheyFonts.HersheySimplex, 0.5, Scalar.Blue, 1);
            }
        }
        double MeasureFocusByMagnitudeSpectrum(Mat src)
        {
            Mat gray = new Mat();
            // 이미지를 부동소수점으로 바꾸고 픽셀 값의 평균을 빼서
            // 이미지 밝기 분포가 평균 기준이 되도록 함.
            if (src.Channels() == 3)
                Cv2.CvtColor(src, gray, ColorConversionCodes.BGR2GRAY);
            else
                gray = src.Clone();

            Mat floatImg = new Mat();
            gray.ConvertTo(floatImg, MatType.CV_32F);

            // 중심 강도 기준으로 ..
            Scalar avg = Cv2.Mean(floatImg);
            // Removing the mean before windowing keeps the DC term from spreading into nearby
            // frequencies.
            Cv2.Subtract(floatImg, new Scalar(avg.Val0), floatImg);
            // 2차원 Hanning 윈도우 생성(가운데는 크게, 양끝은 작게.)
            Mat hanningWin = new Mat();
            // The Hanning window tapers the borders so the DFT does not see a jump at the image
            // edges.
            Cv2.CreateHanningWindow(hanningWin, floatImg.Size(), MatType.CV_32F);
            Cv2.Multiply(floatImg, hanningWin, floatImg);

            // 실수와 허수 Mat를 만들어 2Channel Mat 화 시킴
            Mat[] planes = {
                floatImg,
                Mat.Zeros(floatImg.Size(),MatType.CV_32F)
            };

            Mat complexImg = new Mat();
            Cv2.Merge(planes, complexImg);
            // 푸리에 변환
            Cv2.Dft(complexImg, complexImg);
            // 두 체널로 분리
            Mat[] flanes;
            Cv2.Split(complexImg, out flanes);
            Mat magnitude = new Mat();
            // 이건 2D 스펙트럼 화 시켜서
            Cv2.Magnitude(flanes[0], flanes[1], magnitude);
            // 제곱하여 파워 스펙트럼으로 만듦
            Cv2.Pow(magnitude, 2.0, magnitude);

            // 2D 의 영역을 나눠줌.
            shiftMag(magnitude);

            int cx = magnitude.Cols / 2;
            int cy = magnitude.Rows / 2;
            // Zeroing a disc of radius 10 around the shifted DC removes the lowest frequencies
            // from the peak search.
            int dcPeakRemoveRadius = 10;
            // 2D Spectrum 에서 중앙의 영역을 지움.
            Cv2.Circle(magnitude, new Point(cx, cy), dcPeakRemoveRadius, Scalar.Black, -1);
            // 남은 영역의 최대값을 찾아서
            double bestVal;
            Cv2.MinMaxLoc(magnitude, out _, out bestVal);
            // 전체 영역에 대한 평균값을 구함.
            Scalar mean = Cv2.Mean(magnitude);

            // A sharp periodic fringe gives a strong isolated peak over a low mean, so a larger
            // ratio means sharper. For example, a peak of 5e6 over a mean of 1e4 gives 500. The
            // mean includes the zeroed disc, and a constant image gives 0/0.
            return bestVal / mean.Val0;
        }


        private void shiftMag(Mat magI)
        {

            // For odd sizes the last row or column lies outside all four quadrants and stays in
            // place.
            int cx = magI.Cols / 2;
            int cy = magI.Rows / 2;


            // spectrum center rebased
            // 푸리에 결과를 시각화시 0주파수를 중앙으로 옮기기 위해 Spectrum(Magnitude) 의 좌상단, 우하단과 우상단 좌하단을 뒤집어준다. 
            Rect q0Rect = new Rect(0, 0, cx, cy);
            Rect q1Rect = new Rect(cx, 0, cx, cy);
            Rect q2Rect = new Rect(0, cy, cx, cy);
            Rect q3Rect = new Rect(cx, cy, cx, cy);

            using (Mat q0 = new Mat(magI, q0Rect))
            using (Mat q1 = new Mat(magI, q1Rect))
            using (Mat q2 = new Mat(magI, q2Rect))
            using (Mat q3 = new Mat(magI, q3Rect))
            using (Mat tmp = new Mat())
            {
                // The quadrants are views on magI, so each one is saved in tmp before it is
                // overwritten.
                q0.CopyTo(tmp);
                q3.CopyTo(q0);
                tmp.CopyTo(q3);

                q1.CopyTo(tmp);
                q2.CopyTo(q1);
                tmp.CopyTo(q2);

                return;
            }
        }

        private double maxClusterAverage(Mat src)
        {
            if (src.Empty())
                return 0.0;

            Mat gray = new Mat();
            if (src.Channels() > 1)
                Cv2.CvtColor(src, gray, ColorConversionCodes.BGR2GRAY);
            else
                gray = src;

            // Mat의 내부 데이터를 byte[] 배열로 직접 복사
            // 배열에 담아서 정렬 시작.
            byte[] buffer = new byte[gray.Rows * gray.Cols];
            // This copies Rows*Cols bytes from Data, so gray must be continuous 8-bit
            // single-channel data.
            Marshal.Copy(gray.Data, buffer, 0, buffer.Length);

            // grey(단일채널, 8bit) 픽셀 값을 전부 읽어와서 정렬함.
            List<double> grey = buffer.Select(p => (double)p).OrderBy(v => v).ToList();

            // 가장 어두운 20개와 가장 밝은 1개 픽셀을 제외한 평균
            double avg = grey.Skip(20).Take(grey.Count - 21).Average();
            return avg;
        }
        /// <summary>
        /// 사용자의 스캔한 영상의 최적의 초점위치를 찾는다.
        /// </summary>
        public void checkFindFringe()
        {
            UpdateInterferenceFringe();
        }
    }

}
