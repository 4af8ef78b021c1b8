/*
 * Declares the ML.NET prediction row, bound to columns by name: input labels, image and boxes,
 * plus predicted labels, scores and predicted bounding boxes.
 */
using Microsoft.ML.Data;
using Microsoft.ML.Transforms.Image;

namespace WelraRex
{
    public class ModelOutput
    {
        [ColumnName("Labels")]
        public uint[] Labels { get; set; }

        [ColumnName("Image")]
        [ImageType(600, 800)]
        public MLImage Image { get; set; }

        [ColumnName("Box")]
        public float[] Box { get; set; }

        [ColumnName("PredictedLabel")]
        public string[] PredictedLabel { get; set; }

        [ColumnName("score")]
        public float[] Score { get; set; }

        [ColumnName("PredictedBoundingBoxes")]
        public float[] PredictedBoundingBoxes { get; set; }
    }
}
