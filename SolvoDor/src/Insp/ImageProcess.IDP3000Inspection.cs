/*
 * Finds scratches and defect contours on each fiber end face of a multi-fiber image and stores one
 * MultiResult per fiber in multiList. The base image stImageBase is blurred and
 * adaptive-thresholded into a dark-feature map. For each center in _centerList, the fiber is
 * cropped, core and cladding brightness thresholds are derived, and a bright-area map is built in
 * _areaImage. Scratches are optionally found by running the line segment detector on eight
 * directional edge images. Each profile zone, plus an optional ring outside the last zone, is then
 * masked, and its dark and bright contours go to CheckDefectArea.
 */
using SolvoDor.Data;
using OpenCvSharp;
using System.Collections.Concurrent;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using static OpenCvSharp.LineSegmentDetector;
using static OpenCvSharp.Stitcher;
using Point = OpenCvSharp.Point;

namespace SolvoDor.Insp
{
    public partial class ImageProcess
    {
        /// <summary>
        /// Returns HIDE_PASSFAIL when every fiber was processed, and PROCESS_ERROR when the hm code
        /// check fails or any step throws; after an error, multiList keeps only the fibers finished
        /// before the failure. The loop reads _sel_jig.dbl_spc centers from _centerList by index,
        /// so fewer centers than that makes indexing throw and the result becomes PROCESS_ERROR.
        /// </summary>
        InspectionState InspectionFiber_Vertical_IDP3000(SolvoDor.Data.ProfileItem _profile)
        {
            InspectionState ret;
            // These are the out arrays of LineSegmentDetector.Detect, reused for each of the eight
            // edge images: r2 holds segments as x1, y1, x2, y2 and wider holds their widths.
            Vec4f[] r2;
            double[] wider, precision, nfa;

            try
            {
                // Each old MultiResult is cleared before the list itself is emptied, so nothing
                // from the previous call survives into this one.
                for (int i = 0; i < multiList.Count; i++)
                {
                    multiList[i].ClearList();
                }
                multiList.Clear();

                // b1 records whether the right-hand flood fill of a ring succeeded, which decides
                // whether the left-hand seed is tried.
                bool b1;
                b1 = false;

                lstBadInfo.Clear();
                // The companion bad list and its flag are reset only when _support_mode is
                // positive.
                if (InspecCommon._support_mode > 0)
                {
                    lstBadInfo_companion.Clear();
                    _isLastBadCompanion = false;
                }

                // The hm code check runs before any image work, so a mismatch returns
                // PROCESS_ERROR with multiList and lstBadInfo already emptied.
                if (InspecCommon._hm_code != read_reg_hmcode)
                {
                    ret = InspectionState.PROCESS_ERROR;
                    return ret;
                }

                // ainput receives the blurred base image once per call, and adst receives the
                // adaptive-threshold map rebuilt from it on every fiber pass.
                Mat ainput = new ();
                Mat adst = new();

                //adaptive threshold 값 계산, 엣지 블러
                switch (InspecCommon._athre_val2)
                {
                    case 1:
                        // Modes 1 and 3 blur with sigma _gaus_val2 and modes 2 and 4 with sigma
                        // _gaus_val2 + 1, all with a square kernel of side _gaus_val1, which
                        // OpenCV requires to be odd.
                        Cv2.GaussianBlur(InputArray.Create(stImageBase), OutputArray.Create(ainput), new OpenCvSharp.Size(InspecCommon._gaus_val1, InspecCommon._gaus_val1), InspecCommon._gaus_val2, InspecCommon._gaus_val2, BorderTypes.Reflect101);
                        break;
                    case 2:
                        Cv2.GaussianBlur(InputArray.Create(stImageBase), OutputArray.Create(ainput), new OpenCvSharp.Size(InspecCommon._gaus_val1, InspecCommon._gaus_val1), InspecCommon._gaus_val2 + 1, InspecCommon._gaus_val2 + 1, BorderTypes.Reflect101);
                        break;
                    case 3:
                        Cv2.GaussianBlur(InputArray.Create(stImageBase), OutputArray.Create(ainput), new OpenCvSharp.Size(InspecCommon._gaus_val1, InspecCommon._gaus_val1), InspecCommon._gaus_val2, InspecCommon._gaus_val2, BorderTypes.Reflect101);
                        break;
                    case 4:
                        Cv2.GaussianBlur(InputArray.Create(stImageBase), OutputArray.Create(ainput), new OpenCvSharp.Size(InspecCommon._gaus_val1, InspecCommon._gaus_val1), InspecCommon._gaus_val2 + 1, InspecCommon._gaus_val2 + 1, BorderTypes.Reflect101);
                        break;
                }

                int o1, o2, o3, o4;
                double m_temp;

                //썸네일 수정값들 초기화
                o1 = 3;
                o2 = 1;
                o3 = 1;
                o4 = 128;
                m_temp = 0;

                //원 중심좌표
                int core_radius1 = InspecCommon.um2px(_profile.coreDiameter / 2);
                int cladding_diameter0 = InspecCommon.um2px(_profile.claddingDiameter);
                int cladding_radius0 = cladding_diameter0 / 2;
                // div_count, the jig's dbl_spc truncated to int, sets how many fibers the loop
                // visits.
                int div_count = (int)InspecCommon._sel_jig.dbl_spc;

                Point core_ori = new(); //코어 원점 중심위치

                // core_ori is where the fiber center sits inside each crop: the middle of the
                // template-sized crop normally, and the middle of the cladding-sized square crop
                // when _coating_type is 3. For example, a 200 by 160 template puts it at (100,
                // 80).
                if (InspecCommon._coating_type != 3)
                {
                    core_ori.X = (int)Math.Round(InspecCommon._temp_width / 2);
                    core_ori.Y = (int)Math.Round(InspecCommon._temp_height / 2);
                }
                else
                {
                    core_ori.X = cladding_radius0;
                    core_ori.Y = cladding_radius0;
                }

                // tmp_size is the template width and height rounded to whole pixels; it sizes the
                // masks and the normal crop.
                Point tmp_size = new(); //영상 사이즈값
                tmp_size.X = (int)Math.Round(InspecCommon._temp_width);
                tmp_size.Y = (int)Math.Round(InspecCommon._temp_height);

                Mat mask_img = null;//마스킹 이미지
                Mat mask_clad = null;//클래드 이미지

                // mask_img is a filled disk of the cladding radius, and mask_clad is a disk whose
                // diameter is reduced by 6 before conversion. Both are centered on core_ori in a
                // template-sized image. The smaller disk limits the histogram and bright-area
                // steps to pixels inside the cladding edge.
                mask_img = new Mat(tmp_size.Y, tmp_size.X, MatType.CV_8UC1, new Scalar(0));
                mask_clad = mask_img.Clone();
                Cv2.Circle(mask_img, core_ori, cladding_radius0, new Scalar(255), -1);
                Cv2.Circle(mask_clad, core_ori, InspecCommon.um2px((_profile.claddingDiameter - 6) / 2), new Scalar(255), -1);

                // The centers are copied into a list once, so each fiber pass can index its center
                // by sd.
                List<CenterItem> centers = _centerList.ToList();

                // Each pass crops and corrects one fiber, measures its brightness, builds the dark
                // map adst and the bright map _areaImage, finds scratches, then checks every zone.
                // The MultiResult is added only after the whole pass succeeds.
                for (int sd = 0; sd < div_count; sd++)
                {
                    Mat fiberImage = null;
                    Mat coreImage = null;
                    Mat maskTemp = null;
                    Mat workImage = null;
                    Mat tempImage = null;
                    Mat coreThres = null;

                    MultiResult multiResult = new MultiResult(_profile.zoneCount);
                    // Ids count down: with four fibers, the first center gets "4" and the last
                    // gets "1".
                    multiResult.id = string.Format("{0}", div_count - sd);
                    multiResult.point = centers[sd].point;

                    CombinedGeometry clone_geo1 = new CombinedGeometry();

                    // The offsets move crop coordinates into image coordinates. A center at (600,
                    // 400) with core_ori (100, 80) gives a crop starting at (500, 320), so a point
                    // at (10, 5) in the crop lies at (510, 325) in stImageBase.
                    int offset_x = multiResult.point.X - core_ori.X;
                    int offset_y = multiResult.point.Y - core_ori.Y;
                    int core_left = multiResult.point.X - core_radius1;
                    int core_top = multiResult.point.Y - core_radius1;

                    // A crop reaching past the image border makes the Mat constructor throw, which
                    // ends the whole method with PROCESS_ERROR.
                    OpenCvSharp.Rect roi = new OpenCvSharp.Rect(offset_x, offset_y, tmp_size.X, tmp_size.Y);
                    OpenCvSharp.Rect roi_clad = new OpenCvSharp.Rect(offset_x, offset_y, cladding_diameter0, cladding_diameter0);

                    if (InspecCommon._coating_type != 3)
                    {
                        fiberImage = new Mat(stImageBase, roi);
                    }
                    else
                    {
                        fiberImage = new Mat(stImageBase, roi_clad);
                    }
                    // The corrected copy replaces the crop for all later fiber-space steps, while
                    // coreArea and coreImage read the uncorrected base image.
                    fiberImage = CorrectImage(fiberImage);

                    int coreMean = 0;
                    int cladMin = 0;
                    int cladThresG = 0;
                    int cladThresD = 0;

                    // coreMean is the mean of the whole square around the fiber center, with side
                    // twice core_radius1, taken from stImageBase.
                    Mat coreArea = new Mat(stImageBase, new OpenCvSharp.Rect(core_left, core_top, core_radius1 * 2, core_radius1 * 2));
                    maskTemp = new Mat(coreArea.Size(), MatType.CV_8UC1, new Scalar(0));
                    Cv2.Circle(maskTemp, new Point(core_radius1, core_radius1), core_radius1, new Scalar(255), -1);
                    workImage = new Mat(maskTemp.Size(), MatType.CV_8UC1, new Scalar(0));
                    coreArea.CopyTo(workImage, maskTemp);
                    coreMean = (int)Cv2.Mean(coreArea).Val0;

                    if (maskTemp != null)
                    {
                        maskTemp.Release();
                    }
                    // maskTemp becomes the inner cladding disk with the nominal core cut out, so
                    // tempImage holds only the cladding annulus. CheckHistogram fills cladMin,
                    // cladThresG and cladThresD from it.
                    maskTemp = mask_clad.Clone();
                    Cv2.Circle(maskTemp, core_ori, core_radius1, new Scalar(0), -1);
                    if (tempImage != null)
                    {
                        tempImage.Release();
                    }
                    tempImage = new Mat(maskTemp.Size(), MatType.CV_8UC1, new Scalar(0));
                    fiberImage.CopyTo(tempImage, maskTemp);
                    CheckHistogram(tempImage, ref cladMin, ref cladThresG, ref cladThresD);

                    int coreRadius = 0;
                    int coreCut = 0;
                    bool isCoreBright = false;
                    // _useCoreSpot is reset for every fiber and set only inside the bright-core
                    // branch, so a dark-core fiber never takes the previous fiber's core-spot
                    // path.
                    _useCoreSpot = false;

                    // The core counts as bright only when IsCoreBright agrees and the core mean
                    // differs from the cladding minimum by more than 15 grey levels; cladMin 40
                    // and coreMean 52 differ by 12 and stay on the normal path.
                    if (IsCoreBright(fiberImage, cladMin) && Math.Abs(cladMin - coreMean) > 15)
                    {
                        isCoreBright = true;
                        // coreImage is a window into this copy of stImageBase, so the in-place
                        // blur below does not alter stImageBase itself.
                        Mat baseClone = stImageBase.Clone();

                        // The measured spot is used when coreDiameter is under 65, unless
                        // _coreSpotSize exceeds 80% of the template width. Its radius is half the
                        // spot size but never below the nominal core radius: with core_radius1 20,
                        // a 30 px spot gives 20 and a 50 px spot gives 25.
                        _useCoreSpot = _profile.coreDiameter < 65;
                        if (_useCoreSpot)
                        {
                            if (InspecCommon._temp_width * 0.8 < _coreSpotSize)
                            {
                                _useCoreSpot = false;
                                coreRadius = core_radius1;
                            }
                            else
                            {
                                coreRadius = _coreSpotSize / 2;
                                if (coreRadius < core_radius1)
                                {
                                    coreRadius = core_radius1;
                                }
                            }
                        }
                        else
                        {
                            coreRadius = core_radius1;
                        }

                        // coreCut is the half-side of the core window and the radius of the core
                        // mask. For coreDiameter over 49, it equals coreRadius when
                        // _coreSpotBright is above 220 and coreRadius + 4 otherwise. For
                        // coreDiameter over 9 it is coreRadius + 4, and for smaller cores
                        // coreRadius + 8. A core of 62 with radius 20 and brightness 180 gives 24.
                        if (_profile.coreDiameter > 49)
                        {
                            if (_coreSpotBright > 220)
                            {
                                coreCut = coreRadius;
                            }
                            else if (_coreSpotBright > 150)
                            {
                                coreCut = coreRadius + 4;
                            }
                            else
                            {
                                coreCut = coreRadius + 4;
                            }
                        }
                        else if (_profile.coreDiameter > 9)
                        {
                            coreCut = coreRadius + 4;
                        }
                        else
                        {
                            coreCut = coreRadius + 8;
                        }

                        if (coreImage != null)
                        {
                            coreImage.Release();
                        }
                        coreImage = new Mat(baseClone, new OpenCvSharp.Rect(multiResult.point.X - coreCut, multiResult.point.Y - coreCut, coreCut * 2, coreCut * 2));
                        // _coreSpotBlur adds an 11 by 11 blur to the core window before the core
                        // map is made.
                        if (_coreSpotBlur)
                        {
                            Cv2.GaussianBlur(coreImage, coreImage, new OpenCvSharp.Size(11, 11), 5, 5, BorderTypes.Reflect101);
                        }
                        // coreThres is a separate binary map of the core window: blurred 5 by 5,
                        // then adaptive-thresholded with block size 11 and constant 7. It is
                        // merged into adst below.
                        coreThres = coreImage.Clone();
                        Cv2.GaussianBlur(coreThres, coreThres, new OpenCvSharp.Size(5, 5), 3, 3, BorderTypes.Reflect101);
                        Cv2.AdaptiveThreshold(coreThres, coreThres, 255, AdaptiveThresholdTypes.GaussianC, ThresholdTypes.Binary, 11, 7);
                    }

                    // adst is rebuilt from ainput on every fiber pass, so the core overlay added
                    // for the previous fiber does not carry over. Block size _athre_val1 must be
                    // odd and above 1. The constant subtracted from the local Gaussian mean is 2
                    // for modes 1 and 2, and 4 or 3 for modes 3 and 4 depending on
                    // _inspection_cam2.
                    switch (InspecCommon._athre_val2)
                    {
                        case 1:
                        case 2:
                            Cv2.AdaptiveThreshold(ainput, adst, 255, AdaptiveThresholdTypes.GaussianC, ThresholdTypes.Binary, InspecCommon._athre_val1, 2);
                            break;
                        case 3:
                        case 4:
                            if (InspecCommon._inspection_cam2)
                            {
                                Cv2.AdaptiveThreshold(ainput, adst, 255, AdaptiveThresholdTypes.GaussianC, ThresholdTypes.Binary, InspecCommon._athre_val1, 4);
                            }
                            else
                            {
                                Cv2.AdaptiveThreshold(ainput, adst, 255, AdaptiveThresholdTypes.GaussianC, ThresholdTypes.Binary, InspecCommon._athre_val1, 3);
                            }
                            break;
                    }

                    // Inside a disk of radius coreCut around the fiber center, the core map is
                    // added to adst with saturation, so a pixel becomes 255 if either map has it
                    // at 255 (255 + 255 clips to 255). Outside the disk, adst is unchanged.
                    if (isCoreBright)
                    {
                        if (maskTemp != null)
                        {
                            maskTemp.Release();
                        }
                        maskTemp = new Mat(adst.Size(), MatType.CV_8UC1, new Scalar(0));
                        Cv2.Circle(maskTemp, multiResult.point, coreCut, new Scalar(255), -1);
                        if (tempImage != null)
                        {
                            tempImage.Release();
                        }
                        tempImage = new Mat(adst.Size(), MatType.CV_8UC1, new Scalar(0));
                        // coreThres is pasted into a black full-image canvas at the same window
                        // used for coreImage, so the two maps line up pixel for pixel.
                        tempImage[new OpenCvSharp.Rect(multiResult.point.X - coreCut, multiResult.point.Y - coreCut, coreCut * 2, coreCut * 2)] = coreThres;
                        Cv2.Add(tempImage, adst, adst, maskTemp, -1);
                    }

                    if (_areaImage != null)
                    {
                        _areaImage.Release();
                    }
                    // _areaImage starts as a fiber-sized map and is moved into full-image
                    // coordinates after the threshold steps.
                    _areaImage = new Mat(fiberImage.Size(), MatType.CV_8UC1, new Scalar(0));

                    int bright_thres = 0;
                    // With a core spot, the bright map combines the cladding outside the coreCut
                    // disk with, in some cases, the core disk thresholded on its own.
                    if (_useCoreSpot)
                    {
                        if (workImage != null)
                        {
                            workImage.Release();
                        }
                        workImage = new Mat(fiberImage.Size(), MatType.CV_8UC1, new Scalar(0));
                        if (maskTemp != null)
                        {
                            maskTemp.Release();
                        }
                        maskTemp = mask_clad.Clone();
                        Cv2.Circle(maskTemp, core_ori, coreCut, new Scalar(0), -1);
                        Cv2.CopyTo(fiberImage, workImage, maskTemp);
                        if (tempImage != null)
                        {
                            tempImage.Release();
                        }
                        tempImage = _areaImage.Clone();
                        // The bright threshold adds (_corr_bright_area + _pits_difference) ×
                        // (_pits_val / 2) to a reference level, using integer division. For
                        // example, cladMin 40, values 3 and 2, and _pits_val 5 give 40 + 5 × 2 =
                        // 50. Here it applies to the cladding disk with the coreCut disk removed.
                        bright_thres = cladMin + (InspecCommon._corr_bright_area + InspecCommon._pits_difference) * (InspecCommon._pits_val / 2);
                        Cv2.Threshold(workImage, tempImage, bright_thres, 255, ThresholdTypes.Binary);

                        if (workImage != null)
                        {
                            workImage.Release();
                        }
                        workImage = new Mat(fiberImage.Size(), MatType.CV_8UC1, new Scalar(0));
                        // The core disk gets its own threshold from coreMean, raised to
                        // _coreSpotBright + 3 when the spot is brighter. When coreDiameter is 50
                        // or more and the spot is 220 or brighter, workImage stays black and only
                        // the cladding result reaches _areaImage.
                        if (_profile.coreDiameter < 50 || _coreSpotBright < 220)
                        {
                            if (maskTemp != null)
                            {
                                maskTemp.Release();
                            }
                            maskTemp = new Mat(fiberImage.Size(), MatType.CV_8UC1, new Scalar(0));
                            Cv2.Circle(maskTemp, core_ori, coreCut, new Scalar(255), -1);
                            Cv2.CopyTo(fiberImage, workImage, maskTemp);
                            bright_thres = coreMean + (InspecCommon._corr_bright_area + InspecCommon._pits_difference) * (InspecCommon._pits_val / 2);
                            if (_coreSpotBright > 0 && _coreSpotBright > bright_thres)
                            {
                                bright_thres = _coreSpotBright + 3;
                            }
                            Cv2.Threshold(workImage, workImage, bright_thres, 255, ThresholdTypes.Binary);
                        }
                        // The OR merges the core and cladding bright pixels into _areaImage.
                        Cv2.BitwiseOr(workImage, tempImage, _areaImage);
                    }
                    else
                    {
                        // Without a core spot, the whole inner cladding disk is thresholded once.
                        // The threshold rises to _coreSpotBright + 3 when that is higher, and by
                        // another 20 when _inspection_cam2 is set: a base of 50 with no spot gives
                        // 70 on that camera.
                        if (workImage != null)
                        {
                            workImage.Release();
                        }
                        workImage = new Mat(fiberImage.Size(), MatType.CV_8UC1, new Scalar(0));
                        Cv2.CopyTo(fiberImage, workImage, mask_clad);
                        bright_thres = cladMin + (InspecCommon._corr_bright_area + InspecCommon._pits_difference) * (InspecCommon._pits_val / 2);
                        if (_coreSpotBright > 0 && _coreSpotBright > bright_thres)
                        {
                            bright_thres = _coreSpotBright + 3;
                        }
                        if (InspecCommon._inspection_cam2)
                        {
                            bright_thres += 20;
                        }
                        Cv2.Threshold(workImage, _areaImage, bright_thres, 255, ThresholdTypes.Binary);
                    }

                    if (workImage != null)
                    {
                        workImage.Release();
                    }
                    // The fiber-sized bright map is pasted into a black image the size of
                    // stImageBase at the fiber's roi, so _areaImage shares coordinates with adst,
                    // the segments and the zone masks.
                    workImage = new Mat(stImageBase.Size(), MatType.CV_8UC1, new Scalar(0));
                    workImage[roi] = _areaImage;
                    _areaImage = workImage.Clone();

                    // Line segment detector
                    if (_profile.detect_scratches)
                    {
                        // A segment must be longer than _line_detector_per percent of the template
                        // width; width 200 and 10 give 20 px. _dld, the detector's scale, is 0.6
                        // plus _line_detector hundredths.
                        double tem_Dbl = InspecCommon._temp_width * InspecCommon._line_detector_per / 100;
                        double _dld = 0.6 + (InspecCommon._line_detector / 100.0);
                        double _dlds = 0.7;

                        // The arguments follow OpenCV's order: refine mode, scale, sigma scale,
                        // quantization error 2.0, angle tolerance 22.5 degrees, log epsilon 0,
                        // density threshold 0.7 and 1024 bins.
                        LineSegmentDetector detector = LineSegmentDetector.Create(LineSegmentDetectorModes.RefineStd, _dld, _dlds, 2.0, 22.5, 0.0, 0.7, 1024);
                        clone_geo1.Geometry1 = null;
                        clone_geo1.Geometry2 = null;
                        List<VectorItem> tmp_list = new List<VectorItem>();

                        if (workImage != null)
                        {
                            workImage.Release();
                        }
                        workImage = new Mat();
                        // workImage holds the corrected crop inside the cladding disk and is black
                        // elsewhere.
                        fiberImage.CopyTo(workImage, mask_img);

                        // For cores larger than 9, clone_geo1 becomes the union of two disks: one
                        // for zone 0's outer diameter, widened by 5 when it equals the core
                        // diameter, and one for the core diameter minus 5, both scaled by
                        // _img_ratio. Segments with an endpoint in this area are dropped below.
                        if (_profile.coreDiameter > 9)
                        {
                            EllipseGeometry geo = new EllipseGeometry();
                            EllipseGeometry geo2 = new EllipseGeometry();
                            geo.Center = new System.Windows.Point(multiResult.point.X, multiResult.point.Y);
                            geo2.Center = geo.Center;
                            double ang0_x = 0;
                            double ang1_x = 0;
                            if (_profile.zoneList[0].outerDiameter != _profile.coreDiameter)
                            {
                                ang0_x = (_profile.zoneList[0].outerDiameter * InspecCommon._img_ratio) / 2;
                            }
                            else
                            {
                                ang0_x = ((_profile.zoneList[0].outerDiameter + 5) * InspecCommon._img_ratio) / 2;
                            }
                            geo.RadiusX = ang0_x;
                            geo.RadiusY = ang0_x;
                            clone_geo1.Geometry1 = geo;
                            clone_geo1.Geometry1.Freeze();

                            ang1_x = ((_profile.coreDiameter - 5) * InspecCommon._img_ratio) / 2;
                            geo2.RadiusX = ang1_x;
                            geo2.RadiusY = ang1_x;
                            clone_geo1.Geometry2 = geo2;
                            clone_geo1.Geometry2.Freeze();

                            clone_geo1.GeometryCombineMode = GeometryCombineMode.Union;
                        }
                        // cirrr is a disk of the cladding diameter minus 20, scaled by _img_ratio;
                        // a segment is kept only if at least one of its endpoints lies within it.
                        EllipseGeometry cirrr = new EllipseGeometry();

                        cirrr.Center = new System.Windows.Point(multiResult.point.X, multiResult.point.Y);
                        double ang2_x = ((_profile.claddingDiameter - 20) * InspecCommon._img_ratio) / 2;
                        cirrr.RadiusX = ang2_x;
                        cirrr.RadiusY = ang2_x;
                        cirrr.Freeze();

                        bool Isfilter = true;
                        bool m_escal = true;
                        bool m_blur = false;
                        int setmin, setthres_g, setthres_d;
                        setmin = 0; setthres_g = 0; setthres_d = 0;

                        // The histogram thresholds measured on the masked crop are passed to
                        // DropFrame, whose result replaces workImage as the source of all eight
                        // edge images.
                        CheckHistogram(workImage, 5, ref setmin, ref setthres_g, ref setthres_d);
                        workImage = DropFrame(workImage, setthres_g, setthres_d, 1);

                        Mat Equalize = new Mat();
                        Mat New = new Mat();
                        Mat Mono = new Mat();
                        Mat SMono = new Mat();
                        Mat SHPMono = new Mat();
                        Mat SHPMono2 = new Mat();
                        Mat SHPMono3 = new Mat();
                        Mat LPMono = new Mat();

                        // Every direction follows the same recipe. The image is filtered with one
                        // of the eight edgeKernel fields into signed 16-bit, then converted to 8
                        // bits with scale o3 (1) and offset o4 (128), so a zero response becomes
                        // mid-grey, -50 maps to 78 and 200 saturates at 255. The result is
                        // histogram-equalized and inverted; the blur is skipped because m_blur is
                        // false.
                        Cv2.Filter2D(workImage, Equalize, MatType.CV_16S, edgeKernelTop, null, 0, BorderTypes.Reflect101);
                        Equalize.ConvertTo(Equalize, MatType.CV_8UC1, (double)o3, (double)o4);

                        if (Isfilter)
                        {
                            Cv2.EqualizeHist(Equalize, Equalize);
                        }

                        if (m_escal)
                        {
                            Cv2.BitwiseNot(Equalize, Equalize);
                        }

                        if (m_blur)
                        {
                            Cv2.GaussianBlur(Equalize, Equalize, new OpenCvSharp.Size(o1, o1), (double)o2, 0, BorderTypes.Reflect101);
                        }

                        Cv2.Filter2D(workImage, New, MatType.CV_16S, edgeKernelBottom, null, 0, BorderTypes.Reflect101);
                        New.ConvertTo(New, MatType.CV_8UC1, (double)o3, (double)o4);

                        if (Isfilter)
                        {
                            Cv2.EqualizeHist(New, New);
                        }

                        if (m_escal)
                        {
                            Cv2.BitwiseNot(New, New);
                        }

                        if (m_blur)
                        {
                            Cv2.GaussianBlur(New, New, new OpenCvSharp.Size(o1, o1), (double)o2, 0, BorderTypes.Reflect101);
                        }

                        Cv2.Filter2D(workImage, Mono, MatType.CV_16S, edgeKernelLeft, null, 0, BorderTypes.Reflect101);
                        Mono.ConvertTo(Mono, MatType.CV_8UC1, (double)o3, (double)o4);

                        if (Isfilter)
                        {
                            Cv2.EqualizeHist(Mono, Mono);
                        }

                        if (m_escal)
                        {
                            Cv2.BitwiseNot(Mono, Mono);
                        }

                        if (m_blur)
                        {
                            Cv2.GaussianBlur(Mono, Mono, new OpenCvSharp.Size(o1, o1), (double)o2, 0, BorderTypes.Reflect101);
                        }

                        Cv2.Filter2D(workImage, SMono, MatType.CV_16S, edgeKernelRight, null, 0, BorderTypes.Reflect101);
                        SMono.ConvertTo(SMono, MatType.CV_8UC1, (double)o3, (double)o4);

                        if (Isfilter)
                        {
                            Cv2.EqualizeHist(SMono, SMono);
                        }

                        if (m_escal)
                        {
                            Cv2.BitwiseNot(SMono, SMono);
                        }

                        if (m_blur)
                        {
                            Cv2.GaussianBlur(SMono, SMono, new OpenCvSharp.Size(o1, o1), (double)o2, 0, BorderTypes.Reflect101);
                        }

                        Cv2.Filter2D(workImage, SHPMono, MatType.CV_16S, edgeKernelTopLeft, null, 0, BorderTypes.Reflect101);
                        SHPMono.ConvertTo(SHPMono, MatType.CV_8UC1, (double)o3, (double)o4);

                        if (Isfilter)
                        {
                            Cv2.EqualizeHist(SHPMono, SHPMono);
                        }

                        if (m_escal)
                        {
                            Cv2.BitwiseNot(SHPMono, SHPMono);
                        }

                        if (m_blur)
                        {
                            Cv2.GaussianBlur(SHPMono, SHPMono, new OpenCvSharp.Size(o1, o1), (double)o2, 0, BorderTypes.Reflect101);
                        }

                        Cv2.Filter2D(workImage, SHPMono2, MatType.CV_16S, edgeKernelBottomRight, null, 0, BorderTypes.Reflect101);
                        SHPMono2.ConvertTo(SHPMono2, MatType.CV_8UC1, (double)o3, (double)o4);

                        if (Isfilter)
                        {
                            Cv2.EqualizeHist(SHPMono2, SHPMono2);
                        }

                        if (m_escal)
                        {
                            Cv2.BitwiseNot(SHPMono2, SHPMono2);
                        }

                        if (m_blur)
                        {
                            Cv2.GaussianBlur(SHPMono2, SHPMono2, new OpenCvSharp.Size(o1, o1), (double)o2, 0, BorderTypes.Reflect101);
                        }

                        Cv2.Filter2D(workImage, SHPMono3, MatType.CV_16S, edgeKernelTopRight, null, 0, BorderTypes.Reflect101);
                        SHPMono3.ConvertTo(SHPMono3, MatType.CV_8UC1, (double)o3, (double)o4);

                        if (Isfilter)
                        {
                            Cv2.EqualizeHist(SHPMono3, SHPMono3);
                        }

                        if (m_escal)
                        {
                            Cv2.BitwiseNot(SHPMono3, SHPMono3);
                        }

                        if (m_blur)
                        {
                            Cv2.GaussianBlur(SHPMono3, SHPMono3, new OpenCvSharp.Size(o1, o1), (double)o2, 0, BorderTypes.Reflect101);
                        }

                        Cv2.Filter2D(workImage, LPMono, MatType.CV_16S, edgeKernelBottomLeft, null, 0, BorderTypes.Reflect101);
                        LPMono.ConvertTo(LPMono, MatType.CV_8UC1, (double)o3, (double)o4);

                        if (Isfilter)
                        {
                            Cv2.EqualizeHist(LPMono, LPMono);
                        }

                        if (m_escal)
                        {
                            Cv2.BitwiseNot(LPMono, LPMono);
                        }

                        if (m_blur)
                        {
                            Cv2.GaussianBlur(LPMono, LPMono, new OpenCvSharp.Size(o1, o1), (double)o2, 0, BorderTypes.Reflect101);
                        }

                        // The same detector runs on each directional image in turn, and the
                        // segments from all eight are pooled in tmp_list.
                        for (int i = 0; i < 8; i++)
                        {
                            switch (i)
                            {
                                case 0:
                                    detector.Detect(Equalize, out r2, out wider, out precision, out nfa);
                                    break;
                                case 1:
                                    detector.Detect(New, out r2, out wider, out precision, out nfa);
                                    break;
                                case 2:
                                    detector.Detect(Mono, out r2, out wider, out precision, out nfa);
                                    break;
                                case 3:
                                    detector.Detect(SMono, out r2, out wider, out precision, out nfa);
                                    break;
                                case 4:
                                    detector.Detect(SHPMono, out r2, out wider, out precision, out nfa);
                                    break;
                                case 5:
                                    detector.Detect(SHPMono2, out r2, out wider, out precision, out nfa);
                                    break;
                                case 6:
                                    detector.Detect(SHPMono3, out r2, out wider, out precision, out nfa);
                                    break;
                                case 7:
                                    detector.Detect(LPMono, out r2, out wider, out precision, out nfa);
                                    break;
                                default:
                                    detector.Detect(workImage, out r2, out wider, out precision, out nfa);
                                    break;
                            }

                            if (r2.Length <= 0)
                            {
                                continue;
                            }

                            // Detected coordinates are relative to the crop, so the offsets move
                            // both endpoints into stImageBase coordinates before the length and
                            // hit tests. calcDistance's result is compared with tem_Dbl and later
                            // used for sorting.
                            for (int j = 0; j < r2.Length; j++)
                            {
                                r2[j].Item0 += offset_x;
                                r2[j].Item1 += offset_y;
                                r2[j].Item2 += offset_x;
                                r2[j].Item3 += offset_y;

                                m_temp = calcDistance(r2[j]);

                                // A segment is kept when an endpoint lies in cirrr, it is longer
                                // than tem_Dbl, and its width exceeds 1. In addition, either the
                                // core is 9 or smaller or neither endpoint falls inside
                                // clone_geo1. Kept segments start with chk -1, meaning not yet
                                // handled.
                                if (cirrr.FillContains(new System.Windows.Point(r2[j].Item0, r2[j].Item1)) || cirrr.FillContains(new System.Windows.Point(r2[j].Item2, r2[j].Item3)))
                                {
                                    if (m_temp > tem_Dbl && wider[j] > 1)
                                    {
                                        if ((_profile.coreDiameter <= 9) || (!clone_geo1.FillContains(new System.Windows.Point(r2[j].Item0, r2[j].Item1)) && !clone_geo1.FillContains(new System.Windows.Point(r2[j].Item2, r2[j].Item3))))
                                        {
                                            VectorItem no = new VectorItem();
                                            no.vec4 = r2[j];
                                            no.wid = wider[j];
                                            no.dist = m_temp;
                                            no.chk = -1;
                                            tmp_list.Add(no);
                                        }
                                    }
                                }
                            }
                        }

                        // clone_geo1's two children are cleared before the zone loop fills them
                        // zone by zone.
                        if (_profile.coreDiameter > 9)
                        {
                            clone_geo1.Geometry1 = null;
                            clone_geo1.Geometry2 = null;
                        }

                        // Sorting longest first makes each long segment an anchor that can absorb
                        // shorter ones. chk then means: -1 not yet handled, 999 kept as a scratch,
                        // -999 dropped, and any other value the index of the anchor that absorbed
                        // the segment.
                        tmp_list = tmp_list.OrderByDescending((VectorItem q) => q.dist).ToList();
                        for (int k = 0; k < tmp_list.Count; k++)
                        {
                            if (tmp_list[k].chk == -1)
                            {
                                // findClippedLine clips the anchor around the fiber center using
                                // core_ori.X + 10; a zero in any clipped coordinate drops the
                                // anchor. vec4ext keeps a second clip made with core_ori.X, and
                                // makePathGeometry builds a band of _line_detector_merge around
                                // the first clip.
                                Vec4f clip_line = findClippedLine(multiResult.point, core_ori.X + 10, tmp_list[k].vec4);
                                if (clip_line.Item0 != 0f && clip_line.Item1 != 0f && clip_line.Item2 != 0f && clip_line.Item3 != 0f)
                                {
                                    Vec4f line_ordering = new Vec4f(clip_line.Item2, clip_line.Item3, clip_line.Item0, clip_line.Item1);
                                    tmp_list[k].vec4ext = findClippedLine(multiResult.point, core_ori.X, tmp_list[k].vec4);
                                    tmp_list[k].chk = 999;
                                    System.Windows.Media.StreamGeometry maker_line = makePathGeometry(clip_line, line_ordering, InspecCommon._line_detector_merge);
                                    // Later segments still at -1 whose line is reported as
                                    // FullyInside or FullyContains against the band get the anchor
                                    // index k, so they are never reported on their own.
                                    for (int jj = k + 1; jj < tmp_list.Count; jj++)
                                    {
                                        if (tmp_list[jj].chk == -1)
                                        {
                                            IntersectionDetail k2 = IntersectionDetail.Empty;
                                            k2 = maker_line.FillContainsWithDetail(new System.Windows.Media.LineGeometry(new System.Windows.Point(tmp_list[jj].vec4.Item0, tmp_list[jj].vec4.Item1), new System.Windows.Point(tmp_list[jj].vec4.Item2, tmp_list[jj].vec4.Item3)));
                                            if (k2 == IntersectionDetail.FullyInside || k2 == IntersectionDetail.FullyContains)
                                            {
                                                tmp_list[jj].chk = k;
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    tmp_list[k].chk = -999;
                                }
                            }
                        }

                        // Only anchors become Scratches: origin keeps the detected segment, line
                        // keeps the clipped extent, and width keeps the detector width. Both lines
                        // are frozen before being stored.
                        for (int i = 0; i < tmp_list.Count; i++)
                        {
                            if (tmp_list[i].chk == 999)
                            {
                                Scratches l = new Scratches();
                                l.origin.StartPoint = new System.Windows.Point(tmp_list[i].vec4.Item0, tmp_list[i].vec4.Item1);
                                l.origin.EndPoint = new System.Windows.Point(tmp_list[i].vec4.Item2, tmp_list[i].vec4.Item3);

                                l.line.StartPoint = new System.Windows.Point(tmp_list[i].vec4ext.Item0, tmp_list[i].vec4ext.Item1);
                                l.line.EndPoint = new System.Windows.Point(tmp_list[i].vec4ext.Item2, tmp_list[i].vec4ext.Item3);

                                l.width = tmp_list[i].wid;

                                l.origin.Freeze();
                                l.line.Freeze();

                                multiResult.scratches.Add(l);
                            }
                        }
                    }

                    if (InspecCommon._coating_type == 3) //Clade 방식일 경우 코어 정보는 제외
                    {
                        // gray2 is the equalized crop inside the cladding disk,
                        // inverse-thresholded at 2 so only the darkest pixels become 255. masking
                        // keeps these within the nominal core disk. Subtracting them from the adst
                        // sub-matrix at roi_clad zeroes those pixels in adst itself, because the
                        // sub-matrix shares adst's data.
                        Mat gray2 = mask_img.Clone();
                        Cv2.CopyTo(fiberImage, gray2, mask_img);
                        Cv2.EqualizeHist(InputArray.Create(gray2), OutputArray.Create(gray2));
                        Cv2.Threshold(InputArray.Create(gray2), OutputArray.Create(gray2), 2, 255, ThresholdTypes.BinaryInv);
                        int temptouse = (int)InspecCommon.um2px(_profile.coreDiameter / 2);

                        Mat masking = new Mat(fiberImage.Size(), MatType.CV_8UC1, new Scalar(0));

                        Cv2.Circle(masking, core_ori, temptouse, new Scalar(255), -1, LineTypes.Link8);

                        Mat masking_result = new Mat();
                        Cv2.CopyTo(gray2, masking_result, masking);

                        Mat result = adst[roi_clad];

                        Cv2.Subtract(result, masking_result, result, null, -1);
                    }

                    // The loop runs zoneCount + 1 times. Indices below zoneCount build each
                    // profile zone's mask and scratch geometry. The last pass covers the ring from
                    // the last zone's outer diameter to _outside_diam, but only when
                    // _detect_outside is set.
                    for (int abch = 0; abch < _profile.zoneCount + 1; abch++)
                    {
                        if (maskTemp != null)
                        {
                            maskTemp.Release();
                        }
                        maskTemp = new Mat(adst.Size(), MatType.CV_8UC1, new Scalar(0));

                        if (abch < _profile.zoneCount) //일반존 정보 계산(INNER OUTER 등)
                        {
                            // A zone with inner diameter 0 is a filled disk for defects. For
                            // scratches, Geometry1 becomes a disk one pixel smaller in radius than
                            // the zone.
                            if (_profile.zoneList[abch].innerDiameter == 0)
                            {
                                if (_profile.zoneList[abch].chkDefects)
                                {
                                    Cv2.Circle(maskTemp, multiResult.point, InspecCommon.um2px(_profile.zoneList[abch].outerDiameter / 2), new Scalar(255), -1);
                                }
                                if (_profile.zoneList[abch].chkScratches)
                                {
                                    EllipseGeometry geo;
                                    geo = new EllipseGeometry();
                                    geo.Center = new System.Windows.Point(multiResult.point.X, multiResult.point.Y);
                                    double tempLong = ((_profile.zoneList[abch].outerDiameter * InspecCommon._img_ratio) / 2) - 1;
                                    geo.RadiusX = tempLong;
                                    geo.RadiusY = tempLong;
                                    clone_geo1.Geometry1 = geo;
                                }
                            }
                            else
                            {
                                if (_profile.zoneList[abch].chkDefects)
                                {
                                    // A zone ending inside the cladding has its outer edge pushed
                                    // out by _corr_inner pixels; a zone reaching the cladding
                                    // diameter or beyond does not.
                                    int iTemp = (_profile.zoneList[abch].outerDiameter < _profile.claddingDiameter) ? InspecCommon._corr_inner : 0;

                                    // The ring is drawn as two one-pixel circles and filled from a
                                    // seed 2 px inside the outer circle, to the right of the
                                    // center. If that flood fill throws, for example because the
                                    // seed lies outside the image, the seed on the left is tried,
                                    // and a failure there is ignored.
                                    Cv2.Circle(maskTemp, multiResult.point, InspecCommon.um2px(_profile.zoneList[abch].innerDiameter / 2), new Scalar(255), 1);
                                    Cv2.Circle(maskTemp, multiResult.point, InspecCommon.um2px(_profile.zoneList[abch].outerDiameter / 2) + iTemp, new Scalar(255), 1);
                                    try
                                    {
                                        Cv2.FloodFill(maskTemp, new Point((multiResult.point.X + InspecCommon.um2px(_profile.zoneList[abch].outerDiameter / 2) - 2) + iTemp, multiResult.point.Y), new Scalar(255));
                                        b1 = true;
                                    }
                                    catch { b1 = false; }
                                    if (!b1)
                                    {
                                        try
                                        {
                                            Cv2.FloodFill(maskTemp, new Point(multiResult.point.X - InspecCommon.um2px(_profile.zoneList[abch].outerDiameter / 2) + 2, multiResult.point.Y), new Scalar(255));
                                        }
                                        catch { }
                                    }
                                }
                                // For scratches the zone is an annulus. Geometry1 is the outer
                                // disk shrunk by 1 pixel in radius and Geometry2 is the inner disk
                                // with its diameter plus 1, combined with Exclude so only points
                                // between them test as inside. With ratio 2, outer 50 and inner
                                // 30, the radii are 49 and 31.
                                if (_profile.zoneList[abch].chkScratches)
                                {
                                    EllipseGeometry geo;
                                    geo = new EllipseGeometry();
                                    geo.Center = new System.Windows.Point(multiResult.point.X, multiResult.point.Y);
                                    double tempLong = ((_profile.zoneList[abch].outerDiameter * InspecCommon._img_ratio) / 2) - 1;
                                    geo.RadiusX = tempLong;
                                    geo.RadiusY = tempLong;
                                    clone_geo1.Geometry1 = geo;
                                    clone_geo1.Geometry1.Freeze();

                                    EllipseGeometry geo2 = new EllipseGeometry();
                                    geo2.Center = new System.Windows.Point(multiResult.point.X, multiResult.point.Y);
                                    double tempLong2 = ((_profile.zoneList[abch].innerDiameter + 1) * InspecCommon._img_ratio) / 2;
                                    geo2.RadiusX = tempLong2;
                                    geo2.RadiusY = tempLong2;
                                    clone_geo1.Geometry2 = geo2;
                                    clone_geo1.Geometry2.Freeze();

                                    clone_geo1.GeometryCombineMode = GeometryCombineMode.Exclude;
                                }
                            }
                        }
                        else                           //OD 밖 검출로직
                        {
                            if (InspecCommon._detect_outside)
                            {
                                // The outside ring is bounded by the last zone's outer diameter
                                // and _outside_diam and is filled with the same right-then-left
                                // seed scheme.
                                Cv2.Circle(maskTemp, multiResult.point, InspecCommon.um2px(_profile.zoneList[abch - 1].outerDiameter / 2), new Scalar(255), 1);
                                Cv2.Circle(maskTemp, multiResult.point, InspecCommon.um2px(InspecCommon._outside_diam / 2), new Scalar(255), 1);

                                try
                                {
                                    Cv2.FloodFill(maskTemp, new Point((multiResult.point.X + InspecCommon.um2px(InspecCommon._outside_diam / 2) - 2), multiResult.point.Y), new Scalar(255));
                                    b1 = true;
                                }
                                catch { b1 = false; }
                                if (!b1)
                                {
                                    try
                                    {
                                        Cv2.FloodFill(maskTemp, new Point(multiResult.point.X - InspecCommon.um2px(InspecCommon._outside_diam / 2) + 2, multiResult.point.Y), new Scalar(255));
                                    }
                                    catch { }
                                }
                            }
                        }
                        // Contours are taken only for profile zones and, when enabled, the outside
                        // ring. The region's inner edge must also not exceed the cladding
                        // diameter: that edge is the zone's inner diameter, or for the outside
                        // ring the last zone's outer diameter.
                        if ((abch < _profile.zoneCount) || InspecCommon._detect_outside)
                        {
                            if (workImage != null)
                            {
                                workImage.Release();
                            }
                            workImage = new Mat();
                            if ((abch < _profile.zoneCount ? _profile.zoneList[abch].innerDiameter : _profile.zoneList[abch - 1].outerDiameter) <= _profile.claddingDiameter)
                            {
                                // Inverting adst within the mask turns dark features into white
                                // blobs. A closing with an elliptical kernel of side 2 × _morph +
                                // 1 joins nearby pieces before the external contours become
                                // lstpt_1; _morph 2 gives a 5 by 5 kernel.
                                Cv2.BitwiseNot(adst, workImage, maskTemp);

                                int tempmopol = InspecCommon._morph;
                                Cv2.MorphologyEx(workImage, workImage, MorphTypes.Close, Cv2.GetStructuringElement(MorphShapes.Ellipse, new OpenCvSharp.Size((tempmopol * 2) + 1, (tempmopol * 2) + 1), new Point(tempmopol, tempmopol)), null, 1);
                                Point[][] lstpt_1 = Cv2.FindContoursAsArray(workImage, RetrievalModes.External, ContourApproximationModes.ApproxNone);

                                if (workImage != null)
                                {
                                    workImage.Release();
                                }
                                workImage = new Mat();
                                // Within the same mask, the bright map gets every scratch line
                                // painted black 3 pixels thick, so scratches do not count as
                                // bright areas. A closing with kernel side _morph + 1 then
                                // precedes the bright contours in lstpt_2.
                                _areaImage.CopyTo(workImage, maskTemp);

                                foreach (var item in multiResult.scratches)
                                {
                                    Cv2.Line(workImage, new Point(item.line.StartPoint.X, item.line.StartPoint.Y), new Point(item.line.EndPoint.X, item.line.EndPoint.Y), Scalar.Black, 3);
                                }
                                Cv2.MorphologyEx(workImage, workImage, MorphTypes.Close, Cv2.GetStructuringElement(MorphShapes.Ellipse, new OpenCvSharp.Size(tempmopol + 1, tempmopol + 1), new Point(tempmopol, tempmopol)), null, 1);
                                Point[][] lstpt_2 = Cv2.FindContoursAsArray(workImage, RetrievalModes.External, ContourApproximationModes.ApproxNone);

                                // CheckDefectArea receives both contour sets, the zone index, and
                                // clone_geo1 as set for this zone.
                                CheckDefectArea(_profile, multiResult, abch, lstpt_1, lstpt_2, clone_geo1);

                            }
                        }
                    }

                    // This line is reached only when the whole fiber pass succeeded, so multiList
                    // never holds a half-built result.
                    multiList.Add(multiResult);
                }

                // HIDE_PASSFAIL is returned only after all fibers are done; an exception from any
                // step returns PROCESS_ERROR instead.
                ret = InspectionState.HIDE_PASSFAIL;
            }
            catch (Exception)
            {
                ret = InspectionState.PROCESS_ERROR;
            }

            return ret;
        }
    }
}
