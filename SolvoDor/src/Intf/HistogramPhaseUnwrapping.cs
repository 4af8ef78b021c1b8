/*
 * Unwraps a wrapped phase map in the order unwrapPhaseMap runs its steps. First, each pixel gets
 * an inverse reliability from second phase differences. Next, each pair of right or lower
 * neighbours becomes an edge, filed into a histogram bin by the sum of its two pixels' values.
 * Groups are then merged from the lowest bin up, which sets each pixel's count of 2π, and finally
 * phase plus 2π times that count is written out. The pixels list and bins are shared by these
 * steps and rebuilt on each call.
 */
using System;
using System.Collections.Generic;
using OpenCvSharp;
using SolvoDor.Insp;

namespace SolvoDor.Intf
{
    /// <summary>
    /// OpenCV phase_unwrapping 의 HistogramPhaseUnwrapping 이식 (reliability 순서로 픽셀 묶음을 잇는 2D 언래핑).
    /// 픽셀 reliability: 이웃과의 2차 위상차 (H, V, D1, D2) 제곱합의 역수, 가장자리는 최저 (16π²).
    /// 간선 (오른쪽, 아래 이웃) 은 두 픽셀 역 reliability 합으로 histogram bin 에 넣고, 좋은 bin 부터 묶음을 합친다.
    /// </summary>
    public class HistogramPhaseUnwrapping
    {
        /// <summary>
        /// width and height must match the wrapped map. histThresh splits edge values between
        /// nbrOfSmallBins fine bins below it and nbrOfLargeBins coarse bins above it.
        /// </summary>
        public class Params
        {
            public int width;
            public int height;
            public float histThresh;
            public int nbrOfSmallBins;
            public int nbrOfLargeBins;
        }

        /// <summary>
        /// This is the largest value an interior pixel can reach: each of its four terms is a
        /// difference of two wrapped values in -π to π, so at most 2π, which squared is 4π², and
        /// four terms give 16π². Border pixels get this value, marking them least reliable.
        /// </summary>
        private static readonly float MaxInverseReliability = (float)(16 * Math.PI * Math.PI);

        private Params _params;
        private List<Pixel> pixels = new List<Pixel>();
        private List<Edge>[] bins;
        private float smallWidth;
        private float largeWidth;

        public int VERIFY { get; set; } = -1;   // ImageProcess 가 넘기는 장치 코드 (InspecCommon._hm_code 와 같아야 함; 넘기기 전에는 어떤 코드와도 다름)

        public HistogramPhaseUnwrapping(Params parameters)
        {
            _params = parameters;
        }

        /// <summary>
        /// wrapped phase (CV_32FC1) 를 언래핑한 CV_32FC1 맵을 돌려준다 (2π 의 정수배 만큼 상수 차이는 남음).
        /// </summary>
        public Mat unwrapPhaseMap(Mat wrappedPhaseMap)
        {
            if (VERIFY != InspecCommon._hm_code)
            {
                throw new InvalidOperationException("device code");
            }

            computePixelsReliability(wrappedPhaseMap);
            computeEdgesReliabilityAndCreateHistogram();
            unwrapHistogram();
            return addIncrement();
        }

        // a - b 를 -π ~ π 로
        private static float wrap(float a, float b)
        {
            // Example: a = 3, b = -3 gives d = 6, which is above π, so 6 - 2π ≈ -0.28 is returned.
            double d = a - b;
            if (d > Math.PI)
            {
                d -= 2 * Math.PI;
            }
            else if (d < -Math.PI)
            {
                d += 2 * Math.PI;
            }
            return (float)d;
        }

        // 이웃 (phase b) 에 더할 2π 의 개수: b + 2π·inc 가 a 에서 π 안에 들도록
        private static int findInc(float a, float b)
        {
            // Example: a = 3, b = -3 gives 6 / 2π ≈ 0.95, which rounds to 1, and -3 + 2π ≈ 3.28
            // lies within π of 3.
            return (int)Math.Round((a - b) / (2 * Math.PI));
        }

        private void computePixelsReliability(Mat wPhaseMap)
        {
            int rows = _params.height;
            int cols = _params.width;
            pixels = new List<Pixel>(rows * cols);

            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    int idx = i * cols + j;
                    float p = wPhaseMap.At<float>(i, j);
                    // Border pixels lack some of the eight neighbours read below, so they get the
                    // largest inverse reliability and their edges fall into the last bins.
                    if (i == 0 || i == rows - 1 || j == 0 || j == cols - 1)
                    {
                        pixels.Add(new Pixel(p, idx, true, MaxInverseReliability, 0));
                        continue;
                    }

                    float H = wrap(wPhaseMap.At<float>(i, j - 1), p) - wrap(p, wPhaseMap.At<float>(i, j + 1));
                    float V = wrap(wPhaseMap.At<float>(i - 1, j), p) - wrap(p, wPhaseMap.At<float>(i + 1, j));
                    float D1 = wrap(wPhaseMap.At<float>(i - 1, j - 1), p) - wrap(p, wPhaseMap.At<float>(i + 1, j + 1));
                    float D2 = wrap(wPhaseMap.At<float>(i - 1, j + 1), p) - wrap(p, wPhaseMap.At<float>(i + 1, j - 1));
                    // A smooth phase makes every term near 0, so D is small and the pixel counts
                    // as reliable.
                    float D = H * H + V * V + D1 * D1 + D2 * D2;
                    pixels.Add(new Pixel(p, idx, true, D, 0));
                }
            }
        }

        private void computeEdgesReliabilityAndCreateHistogram()
        {
            int nbrOfBins = _params.nbrOfSmallBins + _params.nbrOfLargeBins;
            bins = new List<Edge>[nbrOfBins];
            for (int i = 0; i < nbrOfBins; i++)
            {
                bins[i] = new List<Edge>();
            }
            smallWidth = _params.histThresh / _params.nbrOfSmallBins;
            // Edge values run from 0 to 2 × 16π², the sum for two border pixels. Example:
            // histThresh = 3π² ≈ 29.61 with 10 small and 5 large bins gives smallWidth ≈ 2.96 and
            // largeWidth ≈ 57.24.
            largeWidth = (2 * MaxInverseReliability - _params.histThresh) / _params.nbrOfLargeBins;

            int rows = _params.height;
            int cols = _params.width;
            for (int i = 0; i < pixels.Count; i++)
            {
                if (!pixels[i].getValidity())
                {
                    continue;
                }
                int row = i / cols;
                int col = i % cols;
                if (col != cols - 1)
                {
                    createAndSortEdge(i, i + 1);
                }
                if (row != rows - 1)
                {
                    createAndSortEdge(i, i + cols);
                }
            }
        }

        private void createAndSortEdge(int idx1, int idx2)
        {
            if (!pixels[idx2].getValidity())
            {
                return;
            }
            float edgeReliability = pixels[idx1].getInverseReliability() + pixels[idx2].getInverseReliability();
            int inc = findInc(pixels[idx1].getPhaseValue(), pixels[idx2].getPhaseValue());

            int binIndex;
            if (edgeReliability < _params.histThresh)
            {
                // Example with those widths: 5.0 / 2.96 ≈ 1.69, whose ceiling is 2, giving bin 1;
                // a value of 100 gives 10 + ceil(70.39 / 57.24) - 1 = 11. A value of exactly 0
                // gives -1, which the clamp below turns into 0.
                binIndex = (int)Math.Ceiling(edgeReliability / smallWidth) - 1;
            }
            else
            {
                binIndex = _params.nbrOfSmallBins + (int)Math.Ceiling((edgeReliability - _params.histThresh) / largeWidth) - 1;
            }
            binIndex = Math.Clamp(binIndex, 0, bins.Length - 1);
            bins[binIndex].Add(new Edge(idx1, idx2, inc));
        }

        // 좋은 bin 의 간선부터, 서로 다른 묶음이면 작은 묶음을 큰 묶음에 붙인다 (작은 쪽 증분을 맞춤)
        private void unwrapHistogram()
        {
            // Maps a group's head pixel index to all its member indices. A group missing here is a
            // single pixel that is its own head, and group ids are read as indices into pixels.
            var members = new Dictionary<int, List<int>>();

            for (int b = 0; b < bins.Length; b++)
            {
                foreach (Edge e in bins[b])
                {
                    Pixel p1 = pixels[e.getPixOneId()];
                    Pixel p2 = pixels[e.getPixTwoId()];
                    int g1 = p1.getGroupId();
                    int g2 = p2.getGroupId();
                    if (g1 == g2)
                    {
                        continue;
                    }

                    // p2 는 p1 보다 e.getIncrement() 만큼 2π 가 더 필요
                    int delta = p1.getIncrement() + e.getIncrement() - p2.getIncrement();
                    int n1 = pixels[g1].getNbrOfPixelsInGroup();
                    int n2 = pixels[g2].getNbrOfPixelsInGroup();
                    // The smaller group moves; on equal size, the group whose head has the higher
                    // or equal inverse reliability moves.
                    bool moveTwo = n2 < n1 || (n2 == n1 && pixels[g2].getInverseReliability() >= pixels[g1].getInverseReliability());
                    int from = moveTwo ? g2 : g1;
                    int to = moveTwo ? g1 : g2;
                    // Only the relative count matters. Example: increments 0 and 0 with edge
                    // increment 1 give delta 1, so either g2's members gain 1 or g1's members lose
                    // 1.
                    int inc = moveTwo ? delta : -delta;

                    if (!members.TryGetValue(to, out List<int> toList))
                    {
                        toList = new List<int> { to };
                        members[to] = toList;
                    }
                    if (members.TryGetValue(from, out List<int> fromList))
                    {
                        members.Remove(from);
                    }
                    else
                    {
                        fromList = new List<int> { from };
                    }
                    foreach (int k in fromList)
                    {
                        pixels[k].setGroupId(to);
                        pixels[k].changeIncrement(inc);
                        pixels[k].setSinglePixelGroup(false);
                    }
                    toList.AddRange(fromList);
                    pixels[to].setSinglePixelGroup(false);
                    // Only the head's count is kept current, and counts are read only through
                    // heads.
                    pixels[to].setNbrOfPixelsInGroup(toList.Count);
                }
            }
        }

        private Mat addIncrement()
        {
            int rows = _params.height;
            int cols = _params.width;
            Mat unwrapped = new Mat(rows, cols, MatType.CV_32FC1);
            for (int i = 0; i < pixels.Count; i++)
            {
                unwrapped.Set(i / cols, i % cols, (float)(pixels[i].getPhaseValue() + 2 * Math.PI * pixels[i].getIncrement()));
            }
            return unwrapped;
        }
    }
}
