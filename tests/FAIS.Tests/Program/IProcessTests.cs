using OpenCvSharp;
using WelraRex;
using Xunit;

namespace FAIS.Tests
{
    public class IProcessTests
    {
        // The ControlBaseMat test bench: each filter works on iProcess's current gray image and "apply" (ApplyMat)
        // makes a result the input of the next filter. (Restore reads InspecCommon, which needs WPF to load, so the
        // frame goes in through ApplyMat here.)
        [Fact]
        public void AppliedFilterResultFeedsTheNextFilter()
        {
            // A circle of 200 on a background of 30, so a threshold of 128 gives 255 at the centre
            // (100,100) and 0 at the corner (5,5).
            using var gray = new Mat(200, 200, MatType.CV_8UC1, new Scalar(30));
            Cv2.Circle(gray, new Point(100, 100), 40, new Scalar(200), -1);
            var iproc = new iProcess();
            iproc.ApplyMat(gray);

            Mat binary = iproc.Threshold(128, 255);
            Assert.Equal(255, binary.At<byte>(100, 100));
            Assert.Equal(0, binary.At<byte>(5, 5));

            // Until the binary result is applied, InvertImage would still work on the original
            // gray frame.
            iproc.ApplyMat(binary);
            Mat inverted = iproc.InvertImage();
            Assert.Equal(0, inverted.At<byte>(100, 100));
            Assert.Equal(255, inverted.At<byte>(5, 5));
            // a result not applied leaves the next filter on the applied one
            Assert.Equal(0, iproc.Dilate().At<byte>(5, 5));
        }
    }
}
