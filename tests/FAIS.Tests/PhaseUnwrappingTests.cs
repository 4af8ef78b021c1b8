/*
 * Builds four synthetic fringe images of a known smooth phase, each a quarter period apart, and
 * runs them through SinusoidalPattern.computePhaseMap and then
 * HistogramPhaseUnwrapping.unwrapPhaseMap. The first test checks that the result matches the known
 * phase up to a constant multiple of 2π, and also checks the average image. The second test checks
 * that both classes throw InvalidOperationException whenever VERIFY and InspecCommon._hm_code
 * disagree. That includes the case where _hm_code is set to 0 and VERIFY is never set.
 */
using OpenCvSharp;
using SolvoDor.Insp;
using SolvoDor.Intf;
using Xunit;

namespace FAIS.Tests
{
    [Collection("InspecCommon")]    // VERIFY is checked against InspecCommon._hm_code
    public class PhaseUnwrappingTests
    {
        const int W = 120, H = 100;

        /// <summary>
        /// A paraboloid centred on (50, 40) plus a tilt of 0.05 rad per column. At (0, 0) it is
        /// 0.0006 × 4100 = 2.46 rad; at (119, 99) it is 0.0006 × 8242 + 5.95 ≈ 10.9 rad. The range
        /// exceeds 2π, so the wrapped map really has jumps to undo.
        /// </summary>
        static double Phase(int x, int y) => 0.0006 * ((x - 50) * (x - 50) + (y - 40) * (y - 40)) + 0.05 * x;   // about 11 rad across

        /// <summary>
        /// The four CV_32FC1 frames have intensity 0.5 + 0.4 cos(φ + kπ/2), so every value lies in
        /// [0.1, 0.9]. Frame k carries the shift k·π/2, matching shiftValue in Pattern.
        /// </summary>
        static List<Mat> Fringes()
        {
            var images = new List<Mat>();
            for (int k = 0; k < 4; k++)
            {
                var m = new Mat(H, W, MatType.CV_32FC1);
                for (int y = 0; y < H; y++)
                    for (int x = 0; x < W; x++)
                        m.Set(y, x, (float)(0.5 + 0.4 * Math.Cos(Phase(x, y) + k * Math.PI / 2)));
                images.Add(m);
            }
            return images;
        }

        /// <summary>
        /// The width, height and π/2 shift must agree with Fringes. VERIFY is set to the current
        /// code so the computation is allowed.
        /// </summary>
        static SinusoidalPattern Pattern() => new SinusoidalPattern(new SinusoidalPattern.Params
        {
            width = W, height = H, nbrOfPeriods = 4, shiftValue = (float)(Math.PI / 2), methodId = 3, shadowThreshold = 10
        }) { VERIFY = InspecCommon._hm_code };

        static HistogramPhaseUnwrapping Unwrapping() => new HistogramPhaseUnwrapping(new HistogramPhaseUnwrapping.Params
        {
            width = W, height = H, histThresh = (float)(3 * Math.PI * Math.PI), nbrOfSmallBins = 10, nbrOfLargeBins = 5
        }) { VERIFY = InspecCommon._hm_code };

        [Fact]
        public void FourShiftedFringesGiveTheirPhaseBackUnwrapped()
        {
            var pattern = Pattern();
            Mat wrapped = new Mat(), shadow = new Mat();
            // Fills the wrapped phase map and the shadow mask from the four frames.
            pattern.computePhaseMap(Fringes(), wrapped, shadow, null);

            Mat unwrapped = Unwrapping().unwrapPhaseMap(wrapped);

            // Unwrapping recovers the phase only up to a constant. The offset at (0, 0) must
            // therefore be a whole multiple of 2π; IEEERemainder brings it into [-π, π], where it
            // must be 0.
            double offset = unwrapped.At<float>(0, 0) - Phase(0, 0);
            Assert.Equal(0, Math.IEEERemainder(offset, 2 * Math.PI), 3);
            double worst = 0;
            // With that one offset removed, every pixel must agree with Phase to within 1e-3 rad.
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                    worst = Math.Max(worst, Math.Abs(unwrapped.At<float>(y, x) - Phase(x, y) - offset));
            Assert.True(worst < 1e-3, $"unwrapped map is off by {worst} rad");

            // The four quarter-shifted cosines cancel, so the mean of every pixel is 0.5. The
            // range accepts 127 or 128, on either side of 0.5 × 255 = 127.5.
            Mat average = pattern.getAverageMat(true);
            Assert.Equal(MatType.CV_8UC1, average.Type());
            Assert.InRange(average.At<byte>(30, 30), 127, 128);
        }

        [Fact]
        public void AnotherDeviceCodeComputesNothing()
        {
            var pattern = Pattern();
            // Any value other than the current code must refuse to compute.
            pattern.VERIFY = InspecCommon._hm_code + 1;
            Assert.Throws<InvalidOperationException>(() => pattern.computePhaseMap(Fringes(), new Mat(), new Mat(), null));

            var unwrapping = Unwrapping();
            unwrapping.VERIFY = InspecCommon._hm_code + 1;
            Assert.Throws<InvalidOperationException>(() => unwrapping.unwrapPhaseMap(new Mat(H, W, MatType.CV_32FC1, Scalar.All(0))));

            // neither side handed in: the program has not set its code and the caller gave none
            InspecCommon._hm_code = 0;
            // These objects leave VERIFY unset, with _hm_code now 0.
            Assert.Throws<InvalidOperationException>(() => new SinusoidalPattern(new SinusoidalPattern.Params { width = W, height = H, methodId = 3 })
                .computePhaseMap(Fringes(), new Mat(), new Mat(), null));
            Assert.Throws<InvalidOperationException>(() => new HistogramPhaseUnwrapping(new HistogramPhaseUnwrapping.Params { width = W, height = H })
                .unwrapPhaseMap(new Mat(H, W, MatType.CV_32FC1, Scalar.All(0))));
        }
    }
}
