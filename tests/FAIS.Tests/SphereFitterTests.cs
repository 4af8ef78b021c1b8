/*
 * Checks SphereFitter against synthetic data built on known spheres: a 3D point cloud, a set too
 * small to fit, and height maps whose masked circle holds either a cap or nothing.
 */
using OpenCvSharp;
using SolvoDor.Insp;
using SolvoDor.Intf;
using Xunit;

namespace FAIS.Tests
{
    /// <summary>
    /// Tests in one collection run one after another, so the writes to the shared ratio below don't
    /// race.
    /// </summary>
    [Collection("InspecCommon")]    // px2um reads InspecCommon._img_ratio
    public class SphereFitterTests
    {
        [Fact]
        public void FitsCentreAndRadiusOfKnownSphere()
        {
            var points = new List<Point3D>();
            for (int i = 0; i < 60; i++)
            {
                // ph spans 0.2 to 1.28 rad, so the points cover only a cap, yet the fit must still
                // be exact.
                double th = i * 0.37, ph = 0.2 + (i % 7) * 0.18;
                points.Add(new Point3D { X = 3 + 12 * Math.Sin(ph) * Math.Cos(th), Y = -2 + 12 * Math.Sin(ph) * Math.Sin(th), Z = 5 + 12 * Math.Cos(ph) });
            }

            SphereFitResult r = new SphereFitter().FitSphereLeastSquares(points);

            Assert.Equal(12, r.Radius, 6);
            Assert.Equal(3, r.Center.X, 6);
            Assert.Equal(-2, r.Center.Y, 6);
            Assert.Equal(5, r.Center.Z, 6);
            Assert.True(r.Error < 1e-9);
        }

        [Fact]
        public void TooFewPointsGiveNoFit()
        {
            var points = new List<Point3D> { new Point3D { X = 1 }, new Point3D { Y = 1 }, new Point3D { Z = 1 } };
            // Three points are too few, and the fitter answers null.
            Assert.Null(new SphereFitter().FitSphereLeastSquares(points));
        }

        [Fact]
        public void MaskedFitUsesOnlyTheCircleOfTheHeightMap()
        {
            InspecCommon._img_ratio = 0.5;    // 2 um a pixel
            var map = new Mat(160, 200, MatType.CV_32FC1, Scalar.All(1000));   // outside the circle: not part of the sphere
            var c = new Point(90, 70);
            for (int y = 0; y < map.Rows; y++)
                for (int x = 0; x < map.Cols; x++)
                {
                    // The offsets are in micrometres, so the cap belongs to a 500 um sphere
                    // centred 480 um below the plane.
                    double dx = (x - c.X) * 2.0, dy = (y - c.Y) * 2.0;
                    if ((x - c.X) * (x - c.X) + (y - c.Y) * (y - c.Y) <= 60 * 60)
                        map.Set(y, x, (float)(Math.Sqrt(500 * 500 - dx * dx - dy * dy) - 480));
                }

            SphereFitResult r = new SphereFitter().FitSphereLeastSquaresMask(map, c, 60);

            Assert.Equal(500, r.Radius, 1);
            Assert.Equal(0.5, r.Result.fiber_roc, 3);
            // A centre X near 0 means the centre is reported relative to c, in micrometres.
            Assert.Equal(0, r.Center.X, 2);
            Assert.Equal(-480, r.Center.Z, 1);
        }

        [Fact]
        public void MaskWithNoHeightsGivesAnEmptyFit()
        {
            InspecCommon._img_ratio = 0.5;
            var map = new Mat(100, 100, MatType.CV_32FC1, Scalar.All(0));
            SphereFitResult r = new SphereFitter().FitSphereLeastSquaresMask(map, new Point(50, 50), 20);
            // An empty mask still gives a result, with radius 0, not null.
            Assert.Equal(0, r.Radius);
        }
    }
}
