using System;
using System.Collections.Generic;
using OpenCvSharp;
using SolvoDor.Insp;

namespace SolvoDor.Intf
{
    /// <summary>
    /// OpenCV structured_light 의 SinusoidalPattern 위상 계산 이식.
    /// methodId 3: N 장 위상 천이 (I_k = A + B·cos(φ + k·shiftValue), k = 0..N-1) 로 wrapped phase 를 구한다.
    /// </summary>
    public class SinusoidalPattern
    {
        public class Params
        {
            public int width;
            public int height;
            public int nbrOfPeriods;
            public float shiftValue;
            public int methodId;
            public int nbrOfPixelsBetweenMarkers;
            public bool horizontal;
            public bool setMarkers;
            public int shadowThreshold;
        }

        private Params _params;
        private Mat _average;   // 마지막 computePhaseMap 의 평균 밝기 (A)

        public int VERIFY { get; set; } = -1;   // ImageProcess 가 넘기는 장치 코드 (InspecCommon._hm_code 와 같아야 함; 넘기기 전에는 어떤 코드와도 다름)

        public SinusoidalPattern(Params parameters)
        {
            _params = parameters;
        }

        /// <summary>
        /// 위상 천이 영상들 (CV_32FC1) 로 wrapped phase (CV_32FC1, -π ~ π) 를 구한다.
        /// shadowMask 가 비어 있으면 모든 픽셀을 쓰고 (255 로 채움), 0 인 픽셀의 위상은 0.
        /// </summary>
        public void computePhaseMap(List<Mat> patternImages, Mat wrappedPhaseMap, Mat shadowMask, Mat fringe)
        {
            // The check runs before the method check and before any output Mat is touched.
            if (VERIFY != InspecCommon._hm_code)
            {
                throw new InvalidOperationException("device code");
            }
            if (_params.methodId != 3)
            {
                throw new NotSupportedException($"methodId {_params.methodId}");
            }

            // Each pattern image must be at least height × width in CV_32FC1, because the sizes
            // come from _params.
            int rows = _params.height;
            int cols = _params.width;
            int n = patternImages.Count;

            // The mask is filled in place, so the caller's Mat comes back as an all-255 mask.
            if (shadowMask.Empty())
            {
                shadowMask.Create(rows, cols, MatType.CV_8UC1);
                shadowMask.SetTo(Scalar.All(255));
            }
            wrappedPhaseMap.Create(rows, cols, MatType.CV_32FC1);
            // The average is replaced on every call, and the previous Mat is released first.
            _average?.Dispose();
            _average = new Mat(rows, cols, MatType.CV_32FC1, Scalar.All(0));

            // The per-shift cosines and sines are computed once per call, not per pixel.
            double[] cosK = new double[n];
            double[] sinK = new double[n];
            for (int k = 0; k < n; k++)
            {
                cosK[k] = Math.Cos(k * _params.shiftValue);
                sinK[k] = Math.Sin(k * _params.shiftValue);
            }

            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    double re = 0, im = 0, sum = 0;
                    for (int k = 0; k < n; k++)
                    {
                        float v = patternImages[k].At<float>(i, j);
                        re += v * cosK[k];
                        // With shiftValue = 2π/N, the A term cancels and re and im become
                        // (N·B/2)·cos φ and (N·B/2)·sin φ, so Atan2 returns φ in [-π, π]. Negating
                        // the sine sum gives φ rather than -φ.
                        im -= v * sinK[k];
                        sum += v;
                    }
                    // An empty image list gives 0/0, so the average is NaN and the phase is
                    // Atan2(0, 0) = 0.
                    _average.Set(i, j, (float)(sum / n));
                    wrappedPhaseMap.Set(i, j, shadowMask.At<byte>(i, j) != 0 ? (float)Math.Atan2(im, re) : 0f);
                }
            }
        }

        /// <summary>
        /// 마지막 computePhaseMap 의 영상 평균 (배경 밝기).
        /// to8bit 이면 CV_8UC1 (입력 0~1 을 0~255 로, PhaseMap 이 1/255 로 바꾼 영상), 아니면 CV_32FC1.
        /// </summary>
        public Mat getAverageMat(bool to8bit)
        {
            // The caller always gets a new Mat, which stays empty until computePhaseMap has run
            // once.
            Mat avg = new Mat();
            if (_average == null)
            {
                return avg;
            }
            if (to8bit)
            {
                // ConvertTo saturates, so averages above 1 become 255 and negative averages become
                // 0.
                _average.ConvertTo(avg, MatType.CV_8UC1, 255.0);
            }
            else
            {
                _average.CopyTo(avg);
            }
            return avg;
        }
    }
}
