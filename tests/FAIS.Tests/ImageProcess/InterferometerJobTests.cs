using OpenCvSharp;
using SolvoDor.Insp;
using Xunit;
using static FAIS.Tests.ImageProcessTests.ImageProcessJobTests;

namespace FAIS.Tests.ImageProcessTests
{
    // The library's 3D jobs: phase-shift interferometry and the ferrule analyses, on surfaces made here.
    [Collection("InspecCommon")]
    public class InterferometerJobTests
    {
        /// <summary>
        /// Ferrule radius in micrometres, used by Sag and as the value the analysis must return.
        /// </summary>
        const double R = 15000;   // um: the ferrule polished to a 15 mm sphere around the fibre

        // Four frames shifted by a quarter fringe, as the program takes them: centre the fibre, clip each frame,
        // phase map, unwrap. Heights from the red wavelength (phase = 4 pi h / lambda), the apex highest (h = -sag).
        static ImageProcess Interferometer()
        {
            var ip = Setup();
            ip.CopyImage(Ferrule());
            ip.findAfCircle3d();
            // A pixel offset times um gives micrometres; k turns a height into the phase it adds.
            double um = 1 / InspecCommon._img_ratio, k = 4 * Math.PI / InspecCommon._ref_wavelength_red;
            for (int s = 0; s < 4; s++)
            {
                var frame = new Mat(480, 640, MatType.CV_8UC4);
                for (int y = 0; y < 480; y++)
                    for (int x = 0; x < 640; x++)
                    {
                        double dx = (x - Fibre.X) * um, dy = (y - Fibre.Y) * um;
                        // 128 ± 90 keeps every value within 38..218, so the byte never clips; shot
                        // s is shifted by s quarter periods.
                        byte v = (byte)Math.Round(128 + 90 * Math.Cos(-k * Sag(dx, dy) + s * Math.PI / 2));
                        frame.Set(y, x, new Vec4b(v, v, v, 255));
                    }
                ip.CopyImage(frame);
                ip.setFringeImage(s);
            }
            Assert.Equal(InspectionState.HIDE_PASSFAIL, ip.PreInterferometer());
            Assert.Equal(InspectionState.HIDE_PASSFAIL, ip.StartInterferometer(ip.PRELIST));
            return ip;
        }

        /// <summary>
        /// Depth below the apex in um: at 100 um off centre, 15000 - sqrt(15000² - 100²) ≈ 0.333.
        /// </summary>
        static double Sag(double dx, double dy) => R - Math.Sqrt(R * R - dx * dx - dy * dy);

        [Fact]
        public void PhaseShiftedFramesUnwrapToTheSphere()
        {
            var ip = Interferometer();
            Mat map = ip.MUNWRAP;
            var c = ip.INTFCENTERPOINT;   // the fibre in the clipped frame
            // Height r pixels out less the centre, averaged over four directions so that any tilt
            // of the map cancels.
            double At(int r) => new[] { (r, 0), (-r, 0), (0, r), (0, -r) }.Average(d => map.At<float>(c.Y + d.Item2, c.X + d.Item1)) - map.At<float>(c.Y, c.X);

            double um = 1 / InspecCommon._img_ratio;
            // Ratios drop the map's scale and offset; near the apex the sag grows as r², so 120
            // against 60 px gives about 4.
            Assert.Equal(Sag(120 * um, 0) / Sag(60 * um, 0), At(120) / At(60), 0.05);
            Assert.Equal(Sag(160 * um, 0) / Sag(60 * um, 0), At(160) / At(60), 0.05);
        }

        [Fact]
        public void InterferometerAnalysisGivesTheFerruleRadius()
        {
            var fit = Interferometer().InterferometerAnalysis(0, -1, false);

            Assert.NotNull(fit);
            // ferrule_roc is in mm, so this asks for 15 ± 0.75.
            Assert.Equal(R / 1000, fit.Result.ferrule_roc, 0.05 * R / 1000);
        }

        // MTInterferometerAnalysis reads the jig (JigItem holds a WPF Point) and does not load here.

        // Four calibration shots at 0/90/180/270 deg: an eccentric error A cos + B sin on the flatness is taken off
        // a later measurement at any angle.
        [Fact]
        public void MTCalibrationTakesTheEccentricityOff()
        {
            var ip = Setup();
            double sx = 0.10, sy = -0.20, ax = 0.05, bx = -0.03, ay = 0.02, by = 0.04;
            for (int i = 0; i < 4; i++)
            {
                double t = i * Math.PI / 2;
                // Each shot reads the true value plus the eccentric term at its own angle.
                ip.MTIntfCalibration(4, i, (i * 90).ToString(), sx + ax * Math.Cos(t) + bx * Math.Sin(t), sy + ay * Math.Cos(t) + by * Math.Sin(t));
            }

            double a = 30 * Math.PI / 180;
            var (cx, cy) = ip.MTCalibrationCorrect(sx + ax * Math.Cos(a) + bx * Math.Sin(a), sy + ay * Math.Cos(a) + by * Math.Sin(a), 30);

            // 30 deg is not one of the shots, so a match to 9 places needs both A and B recovered
            // from the four.
            Assert.Equal(sx, cx, 9);
            Assert.Equal(sy, cy, 9);
        }
    }
}
