/*
 * Picks a position along a series of scores. It first classifies the series' shape, then applies
 * the matching rule: the last index for a rising series, 0 for a falling one, a fractional
 * parabolic vertex around a peak, and the midpoint otherwise. Both public methods run the same
 * classification, which reads fixed index ranges and so needs at least 30 scores.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelraRex
{
        public enum FocusTrend { BellCurve, Increasing, Decreasing, Flat, RiseRally }

        public class AdaptivePositioner
        {
                public FocusTrend DetermineOptimalHeightTrend(List<double> scores)
                {
                        return AnalyzeTrend(scores);
                }
                public double DetermineOptimalHeight(List<double> scores)
                {
                        // Count, not the last index: Flat and RiseRally both fall through to Count
                        // / 2.0, for example 15.0 for 30 scores, while Increasing returns Count -
                        // 1.
                        int maxIdx = scores.Count;
                        var trend = AnalyzeTrend(scores);
                        switch (trend)
                        {
                                case FocusTrend.BellCurve: return CalculateParabolicPeak(scores);
                                case FocusTrend.Increasing: return (maxIdx - 1);
                                case FocusTrend.Decreasing: return 0;
                                case FocusTrend.Flat: default: return maxIdx / 2.0;
                        }
                }

                /// <summary>
                /// Compares fixed windows: items 0-14 against items 15 onward, plus items 20-24 and
                /// 25-29. Fewer than 30 items makes GetRange throw, and an empty list makes Average
                /// throw.
                /// </summary>
                private FocusTrend AnalyzeTrend(List<double> data)
                {
                        // 1. 앞부분=뒷부분=끝점 평균
                        double prefixAvg = data.Take(15).Average();
                        double suffixAvg = data.Skip(15).Average();
                        double endPointAvg = data.GetRange(20, 5).Average();
                        double tailAvg = data.GetRange(25, 5).Average();

                        double max = data.Max();
                        // IndexOf returns the first position of the maximum, so ties go to the
                        // earliest one. A peak at index 3-17 that stands more than 3 above the
                        // 25-29 average is classed as a bell curve.
                        int peakIdx = data.IndexOf(max);

                        // 탐색
                        if (peakIdx > 2 && peakIdx < 18 && (max - tailAvg) > 3.0) return FocusTrend.BellCurve;

                        //상승 후 고원        
                        if (Math.Abs(endPointAvg - tailAvg) < 3.0 && suffixAvg > prefixAvg)
                        {
                                // Reached when the 20-24 and 25-29 averages are within 3 of each
                                // other and the later part averages higher. Because this test runs
                                // before the 10% tests, Increasing remains only when those two
                                // windows differ by 3 or more.
                                return FocusTrend.RiseRally;
                        }

                        // 10% ratio margin: for example, a prefix average of 10 needs a suffix
                        // average above 11 to count as rising.
                        if (suffixAvg > prefixAvg * 1.1) return FocusTrend.Increasing;
                        if (prefixAvg > suffixAvg * 1.1) return FocusTrend.Decreasing;

                        return FocusTrend.Flat;
                }

                /// <summary>
                /// Fits a parabola through the peak and its two neighbours and returns the vertex
                /// position; the caller reaches this only with the peak at 3-17, so both neighbours
                /// exist. Since the middle value is the maximum, d is never positive, and the
                /// offset stays within ±0.5. For example, 8, 10, 9 gives d = -6 and an offset of
                /// 1/6 toward the higher neighbour.
                /// </summary>
                private double CalculateParabolicPeak(List<double> s)
                {
                        int i = s.IndexOf(s.Max());
                        double y1 = s[i - 1], y2 = s[i], y3 = s[i + 1];
                        double d = 2 * (y1 - 2 * y2 + y3);
                        // d is zero only when all three values are equal, so the peak index itself
                        // is returned.
                        if (Math.Abs(d) < 1e-9) return i; // $y=mx+b$ 꼴일 경우 중심 리턴
                        return i + (y1 - y3) / d;
                }
        }
}
