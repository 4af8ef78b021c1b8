/*
 * Fits spheres and circles to point sets by linear least squares. FitSphereLeastSquaresMask
 * samples a disk of a float height map, converts pixel offsets to micrometres through
 * InspecCommon.px2um, fits a sphere and records the radius in millimetres. The sphere fit turns
 * the sphere equation into a linear system in four unknowns. BestFitCircle and FitCircle do the
 * same in two dimensions with opposite sign conventions, one through Math.NET and one through
 * OpenCV. GetTopHemisphereZValueOnSphere reads back the upper surface height of a fitted sphere.
 */
using OpenCvSharp;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra;
using System.Collections.Generic;
using System;
using SolvoDor.Insp;

namespace SolvoDor.Intf
{
    public class Point3D
    {
        private double _x;
        private double _y;
        private double _z;
        public double X
        {
            get { return _x; }
            set { _x = value; }
        }
        public double Y
        {
            get { return _y; }
            set { _y = value; }
        }
        public double Z
        {
            get { return _z; }
            set { _z = value; }
        }
    }

    public class IfResult
    {
        private double _ferrule_roc;
        private double _fiber_roc;
        private double _fiber_ht;
        private double _apex_off;
        private double _fiber_max;
        private double _angle_err;
        private double _key_err;
        public double ferrule_roc
        {
            get { return _ferrule_roc; }
            set { _ferrule_roc = value; }
        }
        public double fiber_roc
        {
            get { return _fiber_roc; }
            set { _fiber_roc = value; }
        }
        public double fiber_ht
        {
            get { return _fiber_ht; }
            set { _fiber_ht = value; }
        }
        public double apex_off
        {
            get { return _apex_off; }
            set { _apex_off = value; }
        }
        public double fiber_max
        {
            get { return _fiber_max; }
            set { _fiber_max = value; }
        }
        public double angle_err
        {
            get { return _angle_err; }
            set { _angle_err = value; }
        }
        public double key_err
        {
            get { return _key_err; }
            set { _key_err = value; }
        }
    }

    public class SphereFitResult
    {
        private Point3D _center;
        private double _radius;
        private double _error;
        private IfResult _result;
        public Point3D Center
        {
            get { return _center; }
            set { _center = value; }
        }
        public double Radius
        {
            get { return _radius; }
            set { _radius = value;}
        }
        public double Error
        {
            get { return _error; }
            set { _error = value; }
        }
        public IfResult Result
        {
            get { return _result; }
            set { _result = value; }
        }
        /// <summary>
        /// Center and Result are created here, so a fit result built by an object initializer that
        /// sets only Center, Radius and Error still has a non-null Result.
        /// </summary>
        public SphereFitResult()
        {
            Center = new Point3D();
            Result = new IfResult();
        }
    }

    /// <summary>
    /// 최소자승법을 이용한 구면 근사 및 Top 값 추정 알고리즘
    /// </summary>
    public class SphereFitter
    {
        /// <summary>
        /// 최소자승법을 이용해 3차원 점 데이터로 가장 잘 맞는 구(Sphere)를 계산합니다.
        /// 이 방법은 수치적으로 안정적이며 계산 속도도 비교적 빠릅니다.
        /// </summary>
        /// <param name="points">구 표면 위의 3차원 점들의 리스트</param>
        /// <returns>구의 중심점과 반지름을 포함한 SphereFitResult. 실패 시 null</returns>
        public SphereFitResult FitSphereLeastSquares(List<Point3D> points)
        {
            // Four unknowns need at least four points; with fewer points or a null list the method
            // returns null without solving.
            if (points == null || points.Count < 4)
            {
                return null;
            }

            return FitSphereLeastSquaresInternal(points);
        }

        /// <summary>
        /// 높이 맵 (CV_32FC1, ㎛) 에서 center 를 중심으로 반지름 radius (px) 인 원 안의 픽셀로 구를 근사합니다.
        /// X, Y 는 center 기준 ㎛ (InspecCommon.px2um), Z 는 높이 값이며 0 이나 NaN 인 픽셀은 뺍니다.
        /// Result.fiber_roc 에 반지름 (mm) 을 담습니다.
        /// </summary>
        /// <returns>점이 모자라거나 근사에 실패하면 빈 결과 (Radius 0)</returns>
        public SphereFitResult FitSphereLeastSquaresMask(Mat heightMap, Point center, int radius)
        {
            // Collects pixels inside the circle, scanning a square window clamped to the image; if
            // center lies outside the map, the window is empty and no points are gathered.
            List<Point3D> points = new List<Point3D>();
            int xmin = Math.Max(0, center.X - radius);
            int xmax = Math.Min(heightMap.Cols - 1, center.X + radius);
            int ymin = Math.Max(0, center.Y - radius);
            int ymax = Math.Min(heightMap.Rows - 1, center.Y + radius);
            for (int y = ymin; y <= ymax; y++)
            {
                for (int x = xmin; x <= xmax; x++)
                {
                    int dx = x - center.X;
                    int dy = y - center.Y;
                    // Keeps pixels whose squared distance is at most radius², so the boundary is
                    // included; radius 0 keeps only the center pixel.
                    if (dx * dx + dy * dy > radius * radius)
                    {
                        continue;
                    }
                    float z = heightMap.At<float>(y, x);
                    // Zero and NaN pixels are skipped as missing height, so a genuine height of
                    // exactly 0 is dropped too.
                    if (z != 0 && !float.IsNaN(z))
                    {
                        points.Add(new Point3D { X = InspecCommon.px2um(dx), Y = InspecCommon.px2um(dy), Z = z });
                    }
                }
            }

            // A null fit falls back to an empty result with Radius 0, so fiber_roc becomes 0; a
            // fitted radius of 12000 µm gives fiber_roc 12.
            SphereFitResult result = FitSphereLeastSquares(points) ?? new SphereFitResult();
            result.Result.fiber_roc = result.Radius / 1000;
            return result;
        }

        private SphereFitResult FitSphereLeastSquaresInternal(List<Point3D> points)
        {
            int n = points.Count;
            // Each row is [x, y, z, 1] with right side x²+y²+z². This comes from expanding
            // (x−xc)²+(y−yc)²+(z−zc)² = r² into x²+y²+z² = 2xc·x + 2yc·y + 2zc·z + (r² − xc² − yc²
            // − zc²).
            var A = DenseMatrix.Create(n, 4, (r, c) =>
                c == 0 ? points[r].X : (c == 1 ? points[r].Y : (c == 2 ? points[r].Z : 1)));
            var b = DenseVector.Create(n, r => points[r].X * points[r].X + points[r].Y * points[r].Y + points[r].Z * points[r].Z);

            try
            {
                // If solving throws, or the negative r_sq check below throws, the catch at the end
                // returns null, so callers never see an exception from this method.
                Vector<double> resultVector = A.Solve(b);

                double A_coeff = resultVector[0];
                double B_coeff = resultVector[1];
                double C_coeff = resultVector[2];
                double D_coeff = resultVector[3];

                // Halving recovers the center. For points on a sphere with center (0, 0, 5) and
                // radius 5, the solution is (0, 0, 10, 0), giving zc 5, r_sq 0 + 25 = 25 and
                // radius 5.
                double xc = A_coeff / 2.0;
                double yc = B_coeff / 2.0;
                double zc = C_coeff / 2.0;
                double r_sq = D_coeff + xc * xc + yc * yc + zc * zc;

                if (r_sq < 0)
                {
                    throw new InvalidOperationException("근사된 구의 반지름의 제곱이 음수입니다. 데이터셋이 적절하지 않습니다.");
                }

                double radius = Math.Sqrt(r_sq);

                // 오차 계산
                double totalSquaredError = 0;
                Point3D center = new Point3D { X = xc, Y = yc, Z = zc };
                foreach (var p in points)
                {
                    double dist = Math.Sqrt(Math.Pow(p.X - xc, 2) + Math.Pow(p.Y - yc, 2) + Math.Pow(p.Z - zc, 2));
                    // Error is the RMS of each point's radial distance minus the fitted radius, in
                    // the same units as the input.
                    totalSquaredError += Math.Pow(dist - radius, 2);
                }
                double rmsError = Math.Sqrt(totalSquaredError / n);

                return new SphereFitResult
                {
                    Center = center,
                    Radius = radius,
                    Error = rmsError
                };

            }
            catch (Exception)
            {
                return null;
            }
        }

        public double GetTopHemisphereZValueOnSphere(Point3D center, double radius, double queryX, double queryY)
        {
            return GetTopHemisphereZValueOnSphereInternal(center, radius, queryX, queryY);
        }

        private double GetTopHemisphereZValueOnSphereInternal(Point3D center, double radius, double queryX, double queryY)
        {
            double r_sq = Math.Pow(radius, 2);
            double dx_sq = Math.Pow(queryX - center.X, 2);
            double dy_sq = Math.Pow(queryY - center.Y, 2);

            double underRoot = r_sq - dx_sq - dy_sq;
            // A query outside the sphere's XY footprint returns 0, which cannot be told apart from
            // a real top height of 0. For center (0, 0, 5) and radius 5, query (0, 0) gives 10 and
            // query (3, 4) gives 5.
            if (underRoot < 0)
            {
                return 0;
            }
            return center.Z + Math.Sqrt(underRoot);
        }

        /// <summary>
        /// 최소자승법으로 XY 평면의 원을 근사합니다.
        /// 결과의 X, Y는 원의 중심이고 Z에는 반지름이 담깁니다.
        /// </summary>
        public Point3D BestFitCircle(List<Point3D> points)
        {
            return BestFitCircleInternal(points);
        }

        private Point3D BestFitCircleInternal(List<Point3D> points)
        {
            // Requires at least six points; null or shorter input returns null. Solve is not
            // wrapped in try, so its exceptions reach the caller.
            if (points == null || points.Count < 6)
            {
                return null;
            }

            int count = points.Count;
            Matrix<double> A_matrix = Matrix<double>.Build.Dense(count, 3);
            Vector<double> B_vector = Vector<double>.Build.Dense(count);

            double A, B, C, xc, yc, radius;
            for (int i = 0; i < count; i++)
            {
                double x = points[i].X;
                double y = points[i].Y;
                A_matrix[i, 0] = x;
                A_matrix[i, 1] = y;
                A_matrix[i, 2] = 1.0;
                // Uses x² + y² + A·x + B·y + C = 0, so the center is (−A/2, −B/2) and r² = xc² +
                // yc² − C. For center (1, 2) and radius 3, the solution is A −2, B −4, C −4,
                // giving radius √(1+4+4) = 3. Each point's Z is ignored.
                B_vector[i] = -(x * x + y * y);
            }
            Vector<double> solution = A_matrix.Solve(B_vector);
            A = solution[0];
            B = solution[1];
            C = solution[2];

            xc = -A / 2.0;
            yc = -B / 2.0;
            // A negative value under the root is clamped, so the radius becomes 0 instead of NaN.
            radius = Math.Sqrt(Math.Max(0, xc * xc + yc * yc - C));
            
            return new Point3D { X = xc, Y = yc, Z = radius };
        }

        /// 2D Fitting 모듈
        public (Point2d center, double radius) FitCircle(List<Point2d> points)
        {
            return FitCircleInternal(points);
        }

        private (Point2d center, double radius) FitCircleInternal(List<Point2d> points)
        {
            // No count check here: a null list throws on Count.
            int N = points.Count;
            Mat A = new Mat(N, 3, MatType.CV_64FC1);
            Mat b = new Mat(N, 1, MatType.CV_64FC1);

            for (int i = 0; i < N; i++)
            {
                A.Set(i, 0, points[i].X);
                A.Set(i, 1, points[i].Y);
                A.Set(i, 2, 1.0);

                // Uses x² + y² = a′·x + b′·y + c, the opposite sign of BestFitCircle, so the
                // center is the solution halved. For center (1, 2) and radius 3, the solution is
                // (2, 4, 4) and R = √(4+1+4) = 3.
                b.Set(i, 0, points[i].X * points[i].X + points[i].Y * points[i].Y);
            }

            Mat sol = new Mat();
            // SVD gives the least-squares solution when there are more points than the three
            // unknowns.
            Cv2.Solve(A, b, sol, DecompTypes.SVD);

            double a = sol.At<double>(0) / 2.0;
            double bb = sol.At<double>(1) / 2.0;
            double c = sol.At<double>(2);

            // If c + a² + b² is negative, Math.Sqrt returns NaN; unlike BestFitCircle, there is no
            // clamp.
            double R = Math.Sqrt(c + a * a + bb * bb);

            return (new Point2d(a, bb), R);
        }
    }
}
