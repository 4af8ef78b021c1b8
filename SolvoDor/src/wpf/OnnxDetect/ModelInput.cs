/*
 * Declares the ML.NET input row: label strings, an image and a box array, loaded from columns 0, 1
 * and 2.
 */
using Microsoft.ML.Data;
using Microsoft.ML.Transforms.Image;

namespace WelraRex
{
    public class ModelInput
    {
        [ColumnName("Labels")]
        [LoadColumn(0)]
        public string[] Labels { get; set; }

        [ColumnName("Image")]
        [LoadColumn(1)]
        [ImageType(800, 600)]
        public MLImage Image { get; set; }

        [ColumnName("Box"), LoadColumn(2)]
        public float[] Box { get; set; }

    }
}
