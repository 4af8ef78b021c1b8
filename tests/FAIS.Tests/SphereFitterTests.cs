using SolvoDor.Intf;
using Xunit;

namespace FAIS.Tests
{
    public class SphereFitterTests
    {
        [Fact]
        public void FitsCentreAndRadiusOfKnownSphere()
        {
            var points = new List<Point3D>();
            for (int i = 0; i < 60; i++)
            {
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
            Assert.Null(new SphereFitter().FitSphereLeastSquares(points));
        }
    }
}
