using OpenCvSharp;

namespace SolvoDor.Insp;

// makeTemplate / makeIfTemplate call CreateTemplate(focus, background), CreateJigTemplate() and CreateIntfTemplate().
// A template is the end face as the camera sees it: a circle of the product's cladding diameter (px, from the
// reference cladding pixels as in CorrectDiameter) at the CAL_CLADDING level on the background level, Gaussian
// filtered like the images it is matched with (gaussImage). Its size is the template size _temp_width/_temp_height.
// A level not yet measured (0, as StartFullInspection leaves it) is taken as the maker's 90 on 230.
public partial class ImageProcess
{
    private void CreateTemplate(ushort _focus, int _background) // --- jig가 없을 때: 측정한 배경 밝기
    {
        CreateCircleTemplate(ref tempImage, _background);
    }

    private void CreateJigTemplate() // --- jig mode: MakeTemplate 에서 측정한 CAL_BACKGROUND
    {
        CreateCircleTemplate(ref tempImage, calBackground);
    }

    private void CreateIntfTemplate() // --- [간섭계] 평균 영상용 template
    {
        CreateCircleTemplate(ref intfTempImage, calBackground);
    }

    private void CreateCircleTemplate(ref Mat _template, int _background)
    {
        CorrectDiameter(0);
        InspecCommon._temp_width = InspecCommon._corr_cladding_diameter;
        InspecCommon._temp_height = InspecCommon._corr_cladding_diameter;
        // Math.Round rounds halves to even, so a 250.5 px diameter gives a 250 px template and
        // 251.5 gives 252.
        int size = (int)Math.Round(InspecCommon._temp_width);
        // Below one pixel (no active camera gives 0) the old template is kept, though the _temp_
        // sizes above are already overwritten.
        if (size < 1)
        {
            return;
        }
        // The ref field is about to be replaced, so the old native buffer is freed here first.
        _template?.Dispose();
        _template = new Mat(size, size, MatType.CV_8UC1, Scalar.All(_background > 0 ? _background : 230));
        // Radius size/2 at centre size/2 makes the disc touch all four edges, leaving background
        // only in the corners.
        Cv2.Circle(_template, new Point(size / 2, size / 2), size / 2, Scalar.All(calCladding > 0 ? calCladding : 90), -1, LineTypes.AntiAlias);
        Cv2.GaussianBlur(_template, _template, new Size(InspecCommon._gaus_val1, InspecCommon._gaus_val1), InspecCommon._gaus_val2, InspecCommon._gaus_val2);
    }
}
