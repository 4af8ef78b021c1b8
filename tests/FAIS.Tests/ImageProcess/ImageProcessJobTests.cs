using System.Reflection;
using Microsoft.ML;
using Microsoft.ML.Data;
using OpenCvSharp;
using SolvoDor.Insp;
using Xunit;
using ImageProcess = SolvoDor.Insp.ImageProcess;

namespace FAIS.Tests.ImageProcessTests
{
    // The library's 2D jobs as the program runs them, on images drawn here (no camera, no WPF).
    [Collection("InspecCommon")]
    public class ImageProcessJobTests
    {
        internal const int Code = 18509;                 // the program's device code (MainWindow)
        internal static readonly Point Fibre = new Point(330, 250);

        // What the program sets before it runs a job: the device code on both sides, camera 1, no jig.
        internal static ImageProcess Setup(double claddingPixels = 120, int width = 640, int height = 480)
        {
            // InspecCommon is static and every job reads it, so each Setup sets all these fields
            // again, and the collection keeps these tests from running in parallel with each
            // other.
            InspecCommon._hm_code = Code;
            InspecCommon._jig_mode = 0;
            InspecCommon._camera_roi = false;
            InspecCommon._inspection_cam2 = false;
            InspecCommon._inspection_sw_one_shot = false;
            InspecCommon._inspection_mode = 0;
            InspecCommon._profile_idx = -1;
            InspecCommon.cam1._active = true;
            InspecCommon.cam2._active = false;
            InspecCommon.cam1._width = width;
            InspecCommon.cam1._height = height;
            InspecCommon._ref_cladding_pixel1 = claddingPixels;
            // Jobs refuse to run when VERIFY differs from _hm_code (see
            // DeviceCodeCheckRefusesAnotherCode).
            var ip = new ImageProcess { VERIFY = Code };
            // Derives the scale from _ref_cladding_pixel1, so it must follow it: 120 px over a 125
            // um cladding is 0.96 px/um.
            ip.SetMicronsPerPixel();
            return ip;
        }

        // A ferrule end face (bright, 230) with a 125 um fibre (cladding 90) as the camera gives it (BGRA).
        internal static Mat Ferrule()
        {
            // The same 640 x 480 as Setup's default camera size.
            var img = new Mat(480, 640, MatType.CV_8UC4, Scalar.All(230));
            // Radius 60 gives the 120 px cladding Setup assumes.
            Cv2.Circle(img, Fibre, 60, Scalar.All(90), -1, LineTypes.AntiAlias);
            Cv2.GaussianBlur(img, img, new Size(3, 3), 1);
            return img;
        }

        static void Near(Point expected, Point actual, int tol = 2)
        {
            Assert.True(Math.Abs(expected.X - actual.X) <= tol && Math.Abs(expected.Y - actual.Y) <= tol, $"expected {expected}, got {actual}");
        }

        // findAfCircle (GetCenterPt) reads the jig (JigItem holds a WPF Point) and does not load here; findAfCircle3d
        // matches the same template.
        [Fact]
        public void LoadedImageIsCentredByTemplate()
        {
            var ip = Setup();
            ip.CopyImage(Ferrule());

            Near(Fibre, ip.findAfCircle3d());

            ip.calcBlurriness();
            Assert.InRange(ip.TT_INTENSITY.Val0, 225, 235);   // the ferrule around the fibre
        }

        // Full inspection starts with the cladding and background levels reset (StartFullInspection); the live view's
        // measure of the frame (calcBlurriness) takes them from the face again, so its centre template is found. On a
        // camera-size face with camera noise (the corner holds only ferrule) the frames after the reset find the
        // scratched fibre and measure it as a single inspection does (the defect verdict itself needs WPF geometry).
        [Fact]
        public void FullInspectionStartTakesTheLevelsFromTheFrameAndFindsTheFibre()
        {
            var ip = Setup();
            ip.CAL_BACKGROUND = 0;
            ip.CAL_CLADDING = 0;
            ip.CopyImage(Ferrule());
            ip.findAfCircle3d();
            ip.calcBlurriness();

            // The drawn levels are 90 and 230; the ranges allow for the blurred, antialiased edge.
            Assert.InRange(ip.CAL_CLADDING, 85, 95);
            Assert.InRange(ip.CAL_BACKGROUND, 225, 235);
            Near(Fibre, ip.findAfCircle3d());

            var face = new Mat(960, 1280, MatType.CV_8UC4, Scalar.All(230));
            var fibre = new Point(650, 470);
            Cv2.Circle(face, fibre, 60, Scalar.All(90), -1, LineTypes.AntiAlias);
            // A scratch at level 170 through the fibre centre (the segment's midpoint is 650,
            // 470).
            Cv2.Line(face, new Point(610, 440), new Point(690, 500), Scalar.All(170), 2, LineTypes.AntiAlias);
            // Signed 16-bit keeps negative noise until the last conversion saturates back to
            // 0..255; the fixed seed gives the same frame on every run.
            var noise = new Mat(face.Size(), MatType.CV_16SC4);
            new RNG(7).Fill(noise, DistributionType.Normal, Scalar.All(0), Scalar.All(2));
            face.ConvertTo(face, MatType.CV_16SC4);
            Cv2.Add(face, noise, face);
            face.ConvertTo(face, MatType.CV_8UC4);
            // A fresh job without the reset measures the face once and gives the reference levels.
            var single = Setup(width: 1280, height: 960);
            single.CopyImage(face);
            Near(fibre, single.findAfCircle3d());
            single.calcBlurriness();
            ip = Setup(width: 1280, height: 960);
            ip.CAL_BACKGROUND = 0;
            ip.CAL_CLADDING = 0;
            // Three frames after the reset; after the last the levels must equal the reference
            // exactly.
            for (int frame = 0; frame < 3; frame++)
            {
                ip.CopyImage(face);
                Near(fibre, ip.findAfCircle3d());
                ip.calcBlurriness();
            }
            Assert.Equal(single.CAL_CLADDING, ip.CAL_CLADDING);
            Assert.Equal(single.CAL_BACKGROUND, ip.CAL_BACKGROUND);
        }

        // Auto focus reads the cladding edge steps (HIS_EDGEL/R/T/B) that the same measure gives.
        [Fact]
        public void FocusEdgesAreHigherOnASharpFace()
        {
            var ip = Setup();
            var sharp = Ferrule();
            var blurred = new Mat();
            // Size 0 x 0 lets OpenCV derive the kernel size from sigma 4.
            Cv2.GaussianBlur(sharp, blurred, new Size(0, 0), 4);
            int[] Edges(Mat face)
            {
                ip.CopyImage(face);
                ip.findAfCircle3d();
                ip.calcBlurriness();
                return new[] { ip.HIS_EDGEL, ip.HIS_EDGER, ip.HIS_EDGET, ip.HIS_EDGEB };
            }

            int[] focused = Edges(sharp), soft = Edges(blurred);
            for (int i = 0; i < 4; i++)
                Assert.True(focused[i] > soft[i], $"edge {i}: {focused[i]} vs {soft[i]}");
        }

        [Fact]
        public void RingSearchFindsTheFibre()
        {
            var ip = Setup();
            ip.CopyImage(Ferrule());

            Assert.True(ip.findCircle());
            Assert.Single(ip.CENTERLIST);
            Near(Fibre, ip.CENTERLIST[0].point);
        }

        [Fact]
        public void DeviceCodeCheckRefusesAnotherCode()
        {
            var ip = Setup();
            ip.VERIFY = Code + 1;
            ip.CopyImage(Ferrule());

            Assert.False(ip.findCircle());
            for (int i = 0; i < 4; i++)
                ip.setFringeImage(i);
            Assert.Equal(InspectionState.PROCESS_ERROR, ip.PreInterferometer());
        }

        [Fact]
        public void CladdingHistogramGivesCladdingAndFerruleLevels()
        {
            var ip = Setup();
            ip.CopyImage(Ferrule());

            ip.CalcHistogram(0);

            // Exact peaks: the blur changes only the edge pixels, so most pixels keep 90 and 230.
            Assert.Equal(90, ip.PCAL.clad);
            Assert.Equal(230, ip.PCAL.max);
        }

        [Fact]
        public void FringeFocusIsHigherOnSharpFringes()
        {
            var ip = Setup();
            // A template side of 120 px, the cladding diameter.
            InspecCommon._temp_width = InspecCommon._temp_height = 120;
            var sharp = new Mat(480, 640, MatType.CV_8UC4);
            for (int x = 0; x < 640; x++)
                sharp.ColRange(x, x + 1).SetTo(Scalar.All(128 + 100 * Math.Cos(2 * Math.PI * x / 24)));
            var blurred = new Mat();
            // Sigma 6 keeps about exp(-2π²·6²/24²) ≈ 0.29 of the swing, roughly 100 down to 29.
            Cv2.GaussianBlur(sharp, blurred, new Size(0, 0), 6);

            ip.CopyImage(sharp);
            ip.checkBestFringe();
            // The result is static; read it before the second run overwrites it.
            double focused = InspecCommon._interf_fringe_detect;
            ip.CopyImage(blurred);
            ip.checkBestFringe();

            Assert.True(focused > 3 * InspecCommon._interf_fringe_detect, $"{focused} vs {InspecCommon._interf_fringe_detect}");
        }

        // MT: the detector hands in the fibres it saw in a row (two missing, one off by a few px); the grid puts
        // every fibre at the pitch, and the geometry check singles out a fibre that leaves the row.
        [Fact]
        public void MTCentreGridFillsTheRowAndAnomalyCheckFindsTheStrayFibre()
        {
            var ip = Setup(claddingPixels: 40, width: 1024, height: 256);   // 0.32 px/um: 250 um pitch = 80 px
            // A template of 40 px, the spot diameter.
            InspecCommon._temp_width = InspecCommon._temp_height = 40;
            var img = new Mat(256, 1024, MatType.CV_8UC1, Scalar.All(200));
            // Twelve fibres 80 px apart, x 72 to 952, all on row 128.
            var drawn = Enumerable.Range(0, 12).Select(i => new Point(72 + 80 * i, 128)).ToList();
            foreach (var p in drawn)
                Cv2.Circle(img, p, 20, Scalar.All(90), -1, LineTypes.AntiAlias);
            // Select's index counts after the Where, so seen item 5 is drawn fibre 6, the one
            // nudged by (3, -2).
            var seen = drawn.Where((p, i) => i != 3 && i != 8)
                            .Select((p, i) => new CenterItem(i, i == 5 ? new Point(p.X + 3, p.Y - 2) : p, 20)).ToList();

            // 12 is the fibre count the grid must fill; 0 is the grid extension mode.
            var grid = (List<CenterItem>)Call(ip, "buildCenterGrid", img, seen, 12, 0);

            Assert.Equal(12, grid.Count);
            var found = grid.Select(c => c.point).OrderBy(p => p.X).ToList();
            for (int i = 0; i < 12; i++)
                Near(drawn[i], found[i], 3);

            // grid extension mode 2: the eight fibres around the middle, then the next one beyond the last (fibre 1)
            var extended = ((List<CenterItem>)Call(ip, "buildCenterGrid", img, drawn.Select((p, i) => new CenterItem(i, p, 20)).ToList(), 8, 2))
                           .Select(c => c.point).OrderBy(p => p.X).ToList();
            Assert.Equal(9, extended.Count);
            for (int i = 0; i < 9; i++)
                Near(drawn[i + 1], extended[i], 3);

            var row = drawn.Select(p => new Point2d(p.X, p.Y)).ToList();
            // Fibre 6 is moved 12 px down, off the row.
            row[6] = new Point2d(row[6].X, row[6].Y + 12);
            var anomalies = (List<PointAnomalyResult>)Call(ip, "DetectAnomalies", row, 5.0, 3.0, 5.0);
            Assert.Equal(6, anomalies[0].Index);
            Assert.True(anomalies[0].IsOutlier);
            // Neighbours 5 and 7 may be flagged beside the stray; any fibre farther away must not
            // be.
            Assert.DoesNotContain(anomalies, a => a.IsOutlier && Math.Abs(a.Index - 6) > 1);
        }

        // INITML's initTorchSharp loads the MT centre detector (the stand-in of stubs/MtDetector) from beside the program, and the
        // MT centre search (_centering_buffer_search) hands it the image and undoes its boxes. That method names
        // InspecCommon._sel_jig (a WPF Point) and does not load here, so Centres takes its model steps as it does.
        [Fact]
        public void MTCentreModelFindsTheFibresLeftToRight()
        {
            var ip = Setup();
            // Only LibTorch's failure to load is caught below; any other failure still fails the
            // test.
            try
            {
                ip.initTorchSharp();
            }
            catch (TypeInitializationException e) when (e.TypeName == "TorchSharp.torch")
            {
                // LibTorch does not load on Debian 12 (see README): the model is loaded as initTorchSharp's last lines do.
                var ml = new MLContext();
                Set(ip, "mlContext", ml);
                Set(ip, "mtsModel", ml.Model.Load(Path.GetFullPath(SolvoDor.Data.US.US_MVIT_TN_10_FULL_PATH), out _));
            }
            // Bright spots on a dark ground, the reverse of the ferrule faces above: the detector
            // looks for bright round spots.
            var img = new Mat(256, 1024, MatType.CV_8UC1, Scalar.All(80));
            for (int i = 0; i < 12; i++)
                Cv2.Circle(img, new Point(72 + 80 * i, 128), 20, Scalar.All(220), -1, LineTypes.AntiAlias);

            var found = Centres(ip, img);

            Assert.Equal(12, found.Count);
            for (int i = 0; i < 12; i++)
                Near(new Point(72 + 80 * i, 128), found[i]);

            // The same face as a band on a dark surround, under GetCenterPt's circle mask (radius half the rows).
            var dark = new Mat(1024, 1024, MatType.CV_8UC1, Scalar.All(0));
            // Rows 384 to 639, so the centres move from y 128 to y 512.
            img.CopyTo(dark[new Rect(0, 384, 1024, 256)]);
            var circle = new Mat(1024, 1024, MatType.CV_8UC1, Scalar.All(0));
            // Radius 512 keeps every spot (440 px at most from the centre) and darkens the
            // corners.
            Cv2.Circle(circle, new Point(512, 512), 512, Scalar.All(255), -1);
            var masked = new Mat(1024, 1024, MatType.CV_8UC1, Scalar.All(0));
            dark.CopyTo(masked, circle);
            found = Centres(ip, masked);
            Assert.Equal(12, found.Count);
            for (int i = 0; i < 12; i++)
                Near(new Point(72 + 80 * i, 512), found[i]);
            // A black frame must yield no box.
            Assert.Empty(Centres(ip, new Mat(256, 1024, MatType.CV_8UC1, Scalar.All(0))));
        }

        // The image as png, the model's boxes of class UpCl (score 0.7 up), each back from the 800 x 600 frame to its centre.
        static List<Point> Centres(ImageProcess ip, Mat img)
        {
            var ml = (MLContext)Get(ip, "mlContext");
            // PNG is lossless, so the model sees the pixels unchanged.
            using var stream = img.ToMemoryStream(".png");
            var input = new WelraRex.ModelInput { Image = MLImage.CreateFromStream(stream) };
            var pred = ((ITransformer)Get(ip, "mtsModel")).Transform(ml.Data.LoadFromEnumerable(new[] { input }));
            var res = ml.Data.CreateEnumerable<WelraRex.ModelOutput>(pred, false).First();
            // Invoke writes ref and out arguments back into this array, so slots 4 to 6 then hold
            // padX, padY and ratio.
            var frame = new object[] { (float)input.Image.Width, (float)input.Image.Height, 800f, 600f, 0f, 0f, 0f };
            Call(ip, "_centering_pre_transform", frame);
            float padX = (float)frame[4], padY = (float)frame[5], ratio = (float)frame[6];
            var b = res.PredictedBoundingBoxes;
            // A null Score counts as no boxes.
            return Enumerable.Range(0, res.Score?.Length ?? 0)
                             .Where(k => res.PredictedLabel[k] == Global.CnsMgr.Model.UpCl && res.Score[k] >= 0.7f)
                             .Select(k => new Point(((b[4 * k] + b[4 * k + 2]) / 2 - padX) / ratio, ((b[4 * k + 1] + b[4 * k + 3]) / 2 - padY) / ratio))
                             .ToList();
        }

        // The MT centre search's private steps are called here.
        internal static object Call(object target, string name, params object[] args) =>
            target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                  .First(m => m.Name == name && m.GetParameters().Length == args.Length)
                  .Invoke(target, args);

        static object Get(object target, string name) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        static void Set(object target, string name, object value) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
