// Stand-in for the maker's trained ML.NET object detector model/MVIT_TN_10.zip and MVIT_TN_10N.zip (not in the source), which
// ImageProcess.initTorchSharp loads and the MT centre search (_centering_buffer_search) runs on a camera image. The model file
// here (MVIT_TN_10.zip, written by MakeModel.cs, placed by the build under both names) holds only this custom mapping: it finds
// the bright round spots (fibres, guide holes) with OpenCV and answers each as a box of both classes the caller picks from
// (Global.CnsMgr.Model.UpCl / DnCl).
using Microsoft.ML.Data;
using Microsoft.ML.Transforms;
using Microsoft.ML.Transforms.Image;
using OpenCvSharp;

namespace FAIS.Stubs.MtDetector
{
    public class DetectorInput
    {
        [ImageType(800, 600)]
        public MLImage Image { get; set; }
    }

    public class DetectorOutput
    {
        public uint[] Labels { get; set; }      // the given labels as keys: none in a prediction (WelraRex.ModelOutput binds it)
        public string[] PredictedLabel { get; set; }
        [ColumnName("score")]
        public float[] Score { get; set; }
        public float[] PredictedBoundingBoxes { get; set; }
    }

    [CustomMappingFactoryAttribute(Contract)]
    public class Detector : CustomMappingFactory<DetectorInput, DetectorOutput>
    {
        public const string Contract = "MVIT_TN_10";
        static readonly string[] Classes = { "up", "down" };

        public override Action<DetectorInput, DetectorOutput> GetMapping() => Detect;

        // Boxes (left, top, right, bottom) in the 800 x 600 frame the image is fitted into (centred), left to right;
        // score: how much of the box's ellipse the spot fills.
        static void Detect(DetectorInput input, DetectorOutput output)
        {
            var labels = new List<string>();
            var scores = new List<float>();
            var boxes = new List<float>();
            int w = input.Image.Width, h = input.Image.Height;
            float ratio = Math.Min(800f / w, 600f / h), padX = (800 - w * ratio) / 2, padY = (600 - h * ratio) / 2;
            using (var bgra = Mat.FromPixelData(h, w, MatType.CV_8UC4, input.Image.Pixels.ToArray()))
            using (var gray = new Mat())
            {
                Cv2.CvtColor(bgra, gray, ColorConversionCodes.BGRA2GRAY);
                // Otsu's level over the frame; where that level takes a lit part on a dark surround (a masked frame) whole, so that
                // under half of it lies above the level of its own pixels, the spots are those above that level.
                gray.GetArray(out byte[] px);
                double level = Otsu(px);
                var lit = px.Where(v => v > level).ToArray();
                double inLit = lit.Length > 0 ? Otsu(lit) : level;
                if (lit.Count(v => v > inLit) * 2 < lit.Length)
                    level = inLit;
                Cv2.Threshold(gray, gray, level, 255, ThresholdTypes.Binary);
                Cv2.FindContours(gray, out OpenCvSharp.Point[][] spots, out _, RetrievalModes.External, ContourApproximationModes.ApproxSimple);
                foreach (var r in spots.Select(Cv2.BoundingRect).OrderBy(r => r.X).ThenBy(r => r.Y))
                {
                    float fill = (float)Math.Min(1, Cv2.CountNonZero(gray[r]) / (Math.PI / 4 * r.Width * r.Height));
                    foreach (var c in Classes)
                    {
                        labels.Add(c);
                        scores.Add(fill);
                        boxes.AddRange(new[] { r.Left * ratio + padX, r.Top * ratio + padY, r.Right * ratio + padX, r.Bottom * ratio + padY });
                    }
                }
            }
            output.Labels = Array.Empty<uint>();
            output.PredictedLabel = labels.ToArray();
            output.Score = scores.ToArray();
            output.PredictedBoundingBoxes = boxes.ToArray();
        }

        static double Otsu(byte[] values)
        {
            using (var row = Mat.FromPixelData(1, values.Length, MatType.CV_8UC1, values))
            using (var bin = new Mat())
                return Cv2.Threshold(row, bin, 0, 255, ThresholdTypes.Binary | ThresholdTypes.Otsu);
        }
    }
}
