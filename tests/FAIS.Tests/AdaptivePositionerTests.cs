/*
 * Checks how AdaptivePositioner classifies a run of thirty scores, one per index, and which index
 * it gives as the best height. A bell curve gives its vertex, a rising curve its last index, a
 * flat one 15, and fewer than thirty scores throw.
 */
using WelraRex;
using Xunit;

namespace FAIS.Tests
{
    public class AdaptivePositionerTests
    {
        static List<double> Curve(Func<int, double> f) => Enumerable.Range(0, 30).Select(i => f(i)).ToList();

        [Fact]
        public void BellCurveGivesItsParabolicPeak()
        {
            // The parabola peaks at 9.3, between indices 9 and 10. Matching 9.3 to six places
            // shows the result comes from the curve's shape, not from the highest index.
            var scores = Curve(i => 100 - (i - 9.3) * (i - 9.3));
            var ap = new AdaptivePositioner();
            Assert.Equal(FocusTrend.BellCurve, ap.DetermineOptimalHeightTrend(scores));
            Assert.Equal(9.3, ap.DetermineOptimalHeight(scores), 6);
        }

        [Fact]
        public void RisingAndFlatCurvesGiveTheirTrends()
        {
            var ap = new AdaptivePositioner();
            Assert.Equal(FocusTrend.Increasing, ap.DetermineOptimalHeightTrend(Curve(i => 10 + i * 5)));
            Assert.Equal(29, ap.DetermineOptimalHeight(Curve(i => 10 + i * 5)));
            Assert.Equal(FocusTrend.Decreasing, ap.DetermineOptimalHeightTrend(Curve(i => 200 - i * 5)));
            Assert.Equal(FocusTrend.Flat, ap.DetermineOptimalHeightTrend(Curve(i => 50)));
            Assert.Equal(15, ap.DetermineOptimalHeight(Curve(i => 50)));
        }

        [Fact]
        public void FewerThanThirtyScoresThrow()
        {
            Assert.ThrowsAny<ArgumentException>(() => new AdaptivePositioner().DetermineOptimalHeight(Enumerable.Repeat(1.0, 20).ToList()));
        }
    }
}
