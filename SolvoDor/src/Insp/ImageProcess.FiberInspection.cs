/*
 * Runs one fiber end-face inspection on the shared image island_I2 and stores the outcome as a
 * single MultiResult in _inspResultItems. After the device-code, devwork() and Setmask() checks,
 * it crops around the first entry of island_CirclesList and measures gray levels around the core.
 * It then builds three binary images: island2_I2 and island3_I2 from adaptive thresholds of
 * copyI2, where island2_I2 may get a replaced patch over a distinct core island, and mask3_I2 from
 * fixed thresholds of bright pixels. When the recipe asks for scratches, line segments found on
 * eight filtered copies are filtered, merged and stored as scratches. Each recipe zone, plus an
 * optional outside band, then gets a ring mask, two contour sets and a call to CheckDefectArea.
 */
using SolvoDor.Data;
using SolvoDor.EDS;
using MathNet.Numerics.LinearAlgebra;
using Microsoft.ML;
using OpenCvSharp;
using OpenCvSharp.Dnn;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows.Interop;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Point = OpenCvSharp.Point;
using Rect = OpenCvSharp.Rect;

namespace SolvoDor.Insp
{
    public partial class ImageProcess
    {
        /// <summary>
        /// Returns INSPECTION_OK or COPY_OK, chosen by isCopy, once a result is stored. It returns
        /// INSPECTION_NG or COPY_NG when devwork() is false, DIRTY_CIRCLE when Setmask() fails, and
        /// PROCESS_ERROR on a device-code mismatch or any exception. It reads and overwrites shared
        /// fields such as island2_I2, island3_I2, mask3_I2 and bl_crv_65, so two calls running at
        /// once would write the same images.
        /// </summary>
        private InspectionState _inspection_type(ProfileItem _recipe_value, bool isCopy)
        {
            try
            {
                // These receive the LineSegmentDetector outputs for each filtered image. The
                // second set is filled only by the single-image detection branch.
                Vec4f[] lineSegments;
                double[] lineWidths, lineDistances, lineNFAs;
                Vec4f[] linesegments2;
                double[] lineWidths2, lineDistances2, lineNFAs2;

                // Each old result gets ClearList() before the list itself is emptied, so results
                // never pile up across calls. After a successful run, the list holds only the
                // result built below.
                for (int i = 0; i < _inspResultItems.Count; i++)
                {
                    _inspResultItems[i].ClearList();
                }
                _inspResultItems.Clear();
                bool chk_cre = false;
                _inspWorkList.Clear();
                             
                // In support mode, the ito_IMGs collection and i_to_flag are reset at the start of
                // every inspection.
                if (InspecCommon._support_mode > 0) {
                    ito_IMGs.Clear();
                    i_to_flag = false;
                }
                // A mismatch stops the run before any image work, and _inspResultItems is already
                // empty at that point.
                if (InspecCommon._hm_code != _DEVICE_CODE)  {
                    return InspectionState.PROCESS_ERROR;
                }
                // devwork() is called first and Setmask() second. A false from devwork() skips
                // straight to the NG return at the end of the method.
                if (devwork())
                {
                    if (!Setmask())
                    {
                        return InspectionState.DIRTY_CIRCLE;
                    }
                    Mat cropplus = null;
                    Mat mask1 = null, mask2 = null;
                    Mat plusMask = null;
                    Mat mask_I2 = null;
                    Mat tempImg1 = null, tempImg2 = null, tempImg3 = null;
                    Mat tempImgIsland = null;
                    Mat copyImgIsland = null;
                    // island_CirclesList[0] supplies the fiber center used for every crop, ellipse
                    // and zone circle below. An empty list throws here, and the run ends in
                    // PROCESS_ERROR.
                    MultiResult inspResultItem = new MultiResult(_recipe_value.zoneCount);
                    inspResultItem.id = UtilityFunctions.GetFileId();
                    inspResultItem.point = island_CirclesList[0].point;
                    System.Windows.Media.CombinedGeometry _InspectionMask = new System.Windows.Media.CombinedGeometry();
                    // mask and sigma set the Gaussian kernel size and sigma for the edge images.
                    // gam and offset are the scale and shift passed to ConvertTo after filtering.
                    int mask = 5;                                               // マスクサイズ   値は 5～3以下で荒さが目立つ
                    int sigma = 3;                                              // 標準偏差       値の正当性は未確認値は 1～3
                    int gam = 1;                                                // γ値
                    int offset = 128;                                           //オフセット
                    // Holds each candidate segment's length as returned by calcDistance, and is
                    // reused for every segment.
                    double distance = 0.0;

                    // Core and cladding sizes are converted from micrometres to pixels with um2px,
                    // and the radius is half the converted diameter.
                    int core_radius = InspecCommon.um2px(_recipe_value.coreDiameter / 2);
                    int cladding_diameter = InspecCommon.um2px(_recipe_value.claddingDiameter);
                    int cladding_radius = cladding_diameter / 2;
                    OpenCvSharp.Point cropCenter = new OpenCvSharp.Point();
                    // For coating type 3, the crop is a cladding-diameter square with its center
                    // at cladding_radius. Otherwise the crop is template-sized and centered on
                    // half the template size, for example (150,150) for a 300x300 template.
                    if (InspecCommon._coating_type != 3)
                    {
                        cropCenter.X = (int)Math.Round(InspecCommon._temp_width / 2);
                        cropCenter.Y = (int)Math.Round(InspecCommon._temp_height / 2);
                    }
                    else
                    {
                        cropCenter.X = cladding_radius; cropCenter.Y = cladding_radius;
                    }
                    OpenCvSharp.Point cropSize = new OpenCvSharp.Point();
                    cropSize.X = (int)Math.Round(InspecCommon._temp_width);
                    cropSize.Y = (int)Math.Round(InspecCommon._temp_height);

                    // These give the crop origin in full-image pixels. For example, a center of
                    // (500,400) with cropCenter (150,150) gives an origin of (350,250). The same
                    // offsets are later added to line segments to return them to full-image
                    // coordinates.
                    int cropStartX = inspResultItem.point.X - cropCenter.X;
                    int cropStartY = inspResultItem.point.Y - cropCenter.Y;

                    // This is the top-left corner of the square that just encloses the core
                    // circle.
                    int cropCoreX = inspResultItem.point.X - core_radius;
                    int cropCoreY = inspResultItem.point.Y - core_radius;

                    // Both rectangles start at the same origin. cropRect keeps the template size,
                    // while extendRect is a square with the cladding diameter as its side.
                    Rect cropRect = new Rect(cropStartX, cropStartY, cropSize.X, cropSize.Y);
                    Rect extendRect = new Rect(cropStartX, cropStartY, cladding_diameter, cladding_diameter);
                    


                    if (InspecCommon._coating_type != 3)
                    {
                        // The Mat(Mat, Rect) constructor gives an ROI view into island_I2, not a
                        // copy. It throws if the rectangle leaves the image, and the outer catch
                        // turns that into PROCESS_ERROR.
                        cropplus = new Mat(island_I2, cropRect);
                    }
                    else
                    {
                        cropplus = new Mat(island_I2, extendRect);
                    }

                    // mask1 is the full cladding disk and mask2 is a disk 6 µm smaller in
                    // diameter. Both are in crop coordinates, centered on cropCenter.
                    mask1 = new Mat(cropplus.Size(), MatType.CV_8UC1, Scalar.All(0));
                    mask2 = mask1.Clone();
                    Cv2.Circle(mask1, cropCenter, cladding_radius, Scalar.All(255), -1);
                    Cv2.Circle(mask2, cropCenter, InspecCommon.um2px((_recipe_value.claddingDiameter - 6) / 2), Scalar.All(255), -1);

                    int maskClad = 0;
                    int maskCore = 0, iMin = 0, iMax = 0;
                    // maskClad is the mean of the whole square around the core, taken without any
                    // mask, so the corners outside the core circle also count.
                    Mat cropcl = new Mat(island_I2, new Rect(cropCoreX, cropCoreY, core_radius * 2, core_radius * 2));
                    mask_I2 = new Mat(cropcl.Size(), MatType.CV_8UC1, Scalar.All(0));
                    Cv2.Circle(mask_I2, new Point(core_radius, core_radius), core_radius, Scalar.All(255), -1);
                    tempImg3 = new Mat(mask_I2.Size(), MatType.CV_8UC1, Scalar.All(0));
                    cropcl.CopyTo(tempImg3, mask_I2);
                    maskClad = (int)Cv2.Mean(cropcl).Val0;
                    if (mask_I2 != null) { mask_I2.Release(); }
                    // This ring runs from core_radius out to the mask2 edge. CheckHistogram then
                    // reads only the ring pixels that were copied into tempImg1.
                    mask_I2 = mask2.Clone();
                    Cv2.Circle(mask_I2, cropCenter, core_radius, Scalar.All(0), -1);
                    if (tempImg1 != null) { tempImg1.Release(); }
                    tempImg1 = new Mat(mask_I2.Size(), MatType.CV_8UC1, Scalar.All(0));
                    cropplus.CopyTo(tempImg1, mask_I2);
                    // CheckHistogram fills maskCore, iMin and iMax through ref. maskCore then
                    // serves as the reference level for the island test, the dark-pixel cut and
                    // the bright thresholds below.
                    CheckHistogram(tempImg1, ref maskCore, ref iMin, ref iMax);

                    bool island_chk = false;
                    int island_jugg = 0;
                    int island_jugg2 = 0;
                    Rect crop_island = new Rect();

                    // An island is handled only when CheckIsland agrees and the two levels differ
                    // by more than 15. For example, maskCore 120 and maskClad 140 give a
                    // difference of 20, which passes.
                    if (CheckIsland(inspResultItem.point, maskCore) && Math.Abs(maskCore - maskClad) > 15)
                    {
                        island_chk = true;
                        // The clone keeps the blur and threshold applied to the island patch from
                        // changing island_I2 itself.
                        Mat copyImg = island_I2.Clone();
                        // bl_crv_65 is set for cores under 65 µm. It is cleared again when the
                        // island is wider than 80% of the template; for example, a 400-pixel
                        // template gives a limit of 320. Otherwise island_jugg is half the island
                        // width, but never less than core_radius.
                        bl_crv_65 = _recipe_value.coreDiameter < 65;
                        if (bl_crv_65)
                        {
                            if (InspecCommon._temp_width * 0.8 < island_width)
                            {
                                bl_crv_65 = false;
                                island_jugg = core_radius;
                            }
                            else
                            {
                                island_jugg = island_width / 2;
                                if (island_jugg < core_radius) { island_jugg = core_radius; }
                            }
                        }
                        else
                        {
                            island_jugg = core_radius;
                        }
                        // The extra margin is chosen as follows. Cores over 49 µm get 0 pixels if
                        // island_brightness is above 220 and 4 pixels otherwise. Cores over 9 µm
                        // up to 49 µm get 4 pixels, and cores of 9 µm or less get 8 pixels.
                        if (_recipe_value.coreDiameter > 49)
                        {
                            if (island_brightness > 220)
                            {
                                island_jugg2 = island_jugg;
                            }
                            else
                            {
                                island_jugg2 = island_jugg + 4;
                            }

                        }
                        else if (_recipe_value.coreDiameter > 9)
                        {
                            island_jugg2 = island_jugg + 4;
                        }
                        else
                        {
                            island_jugg2 = island_jugg + 8;
                        }
                        // This is a square of side 2*island_jugg2 centered on the fiber center.
                        // For example, an island_jugg2 of 29 gives a 58x58 patch.
                        crop_island = new Rect(inspResultItem.point.X - island_jugg2, inspResultItem.point.Y - island_jugg2, island_jugg2 * 2, island_jugg2 * 2);


                        if (tempImgIsland != null) { tempImgIsland.Release(); }
                        tempImgIsland = new Mat(copyImg, crop_island);
                        // With iv_mono2 set, the patch is smoothed with an 11x11 kernel before
                        // thresholding. The patch stays a view of copyImg, so this blur changes
                        // only the clone.
                        if (iv_mono2)
                        {
                            Cv2.GaussianBlur(tempImgIsland, tempImgIsland, new OpenCvSharp.Size(11, 11), 5, 5, BorderTypes.Default);
                        }
                        copyImgIsland = tempImgIsland.Clone();
                        // The patch gets its own local threshold, with a 5x5 pre-blur, blockSize
                        // 11 and C 7. This is independent of the global _athre_val settings.
                        Cv2.GaussianBlur(copyImgIsland, copyImgIsland, new OpenCvSharp.Size(5, 5), 3, 3, BorderTypes.Default);
                        Cv2.AdaptiveThreshold(copyImgIsland, copyImgIsland, 255, AdaptiveThresholdTypes.GaussianC, (ThresholdTypes.Binary), 11, 7);
                        // Every patch pixel darker than maskCore-10 is forced to 0 in the binary
                        // patch. For example, with maskCore 120, any pixel below 110 is forced to
                        // 0, so dark areas cannot pass as foreground.
                        for (int y = 0; y < tempImgIsland.Rows; y++)
                        {
                            for (int x = 0; x < tempImgIsland.Cols; x++)
                            {
                                if (tempImgIsland.At<byte>(y, x) < (maskCore - 10))
                                {
                                    copyImgIsland.At<byte>(y, x) = 0;
                                }
                            }
                        }
                    }

                    // Values 1-2 use C 2 and values 3-4 use C 3, with _athre_val1 as the block
                    // size. Any other value leaves island2_I2 as it was before this call.
                    switch (InspecCommon._athre_val2)
                    {
                        case 1:
                        case 2:
                            Cv2.AdaptiveThreshold(copyI2, island2_I2, 255, AdaptiveThresholdTypes.GaussianC, (ThresholdTypes.Binary), InspecCommon._athre_val1, 2);
                            break;
                        case 3:
                        case 4:
                            Cv2.AdaptiveThreshold(copyI2, island2_I2, 255, AdaptiveThresholdTypes.GaussianC, (ThresholdTypes.Binary), InspecCommon._athre_val1, 3);
                            break;
                    }
                    // The island patch overwrites the matching region of island2_I2. crop_island
                    // has exactly the patch size, so the ROI assignment lines up pixel for pixel.
                    if (island_chk)
                    {
                        island2_I2[crop_island] = copyImgIsland;
                    }
                    // island3_I2 uses C = _athre_val2+2 with no island patch. It is used later for
                    // zones lying outside the cladding.
                    Cv2.AdaptiveThreshold(copyI2, island3_I2, 255, AdaptiveThresholdTypes.GaussianC, (ThresholdTypes.Binary), InspecCommon._athre_val1, (InspecCommon._athre_val2 + 2));

                    // mask3_I2 is rebuilt at crop size here and expanded to full-image size after
                    // the thresholds.
                    if (mask3_I2 != null) { mask3_I2.Release(); }
                    mask3_I2 = new Mat(cropplus.Size(), MatType.CV_8UC1, Scalar.All(0));
                    int iMax2 = 0;
                    // When bl_crv_65 is set, the ring outside island_jugg2 and the disk inside it
                    // are thresholded separately and then combined with OR.
                    if (bl_crv_65)
                    {
                        if (tempImg1 != null){ tempImg1.Release(); }
                        tempImg1 = new Mat(cropplus.Size(), MatType.CV_8UC1, Scalar.All(0));
                        if (mask_I2 != null) { mask_I2.Release(); }
                        mask_I2 = mask2.Clone();
                        Cv2.Circle(mask_I2, cropCenter, island_jugg2, Scalar.All(0), -1);
                        Cv2.CopyTo(cropplus, tempImg1, mask_I2);
                        if (tempImg2 != null) { tempImg2.Release(); }
                        tempImg2 = mask3_I2.Clone();
                        // iMax2 is computed in integers, so _pits_val/2 truncates. For example,
                        // maskCore 100, _corr_bright_area 5, _pits_difference 5 and _pits_val 4
                        // give 100 + 10*2 = 120.
                        iMax2 = (maskCore + (InspecCommon._corr_bright_area + InspecCommon._pits_difference) * (InspecCommon._pits_val / 2));
                        Cv2.Threshold(tempImg1, tempImg2, iMax2, 255, ThresholdTypes.Binary);
                        if (tempImg1 != null) { tempImg1.Release(); }
                        tempImg1 = new Mat(cropplus.Size(), MatType.CV_8UC1, Scalar.All(0));
                        // The inner disk is thresholded only for cores under 50 µm or islands
                        // dimmer than 220. Otherwise tempImg1 stays all zero, and only the ring
                        // result reaches mask3_I2.
                        if (_recipe_value.coreDiameter < 50 || island_brightness < 220)
                        {
                            if (mask_I2 != null) { mask_I2.Release(); }
                            mask_I2 = new Mat(cropplus.Size(), MatType.CV_8UC1, Scalar.All(0));
                            Cv2.Circle(mask_I2, cropCenter, island_jugg2, Scalar.All(255), -1);
                            Cv2.CopyTo(cropplus, tempImg1, mask_I2);
                            iMax2 = (maskClad + (InspecCommon._corr_bright_area + InspecCommon._pits_difference) * (InspecCommon._pits_val / 2));
                            // A bright island raises the cut to island_brightness+3, so the island
                            // itself is not marked as a bright defect. For example, a brightness
                            // of 200 against an iMax2 of 150 gives a cut of 203.
                            if (island_brightness > 0 && island_brightness > iMax2)
                            {
                                iMax2 = island_brightness + 3;
                            }
                            Cv2.Threshold(tempImg1, tempImg1, iMax2, 255, ThresholdTypes.Binary);
                        }
                        // Ring and disk results are combined into mask3_I2 at crop size.
                        Cv2.BitwiseOr(tempImg1, tempImg2, mask3_I2);
                    }
                    else
                    {
                        // Without bl_crv_65, the whole mask2 disk is thresholded once, using a
                        // maskCore-based cut that is raised the same way for bright islands.
                        if (tempImg1 != null) { tempImg1.Release(); }
                        tempImg1 = new Mat(cropplus.Size(), MatType.CV_8UC1, Scalar.All(0));
                        mask2 = mask2.Clone();
                        Cv2.CopyTo(cropplus, tempImg1, mask2);
                        iMax2 = (maskCore + (InspecCommon._corr_bright_area + InspecCommon._pits_difference) * (InspecCommon._pits_val / 2));
                        if (island_brightness > 0 && island_brightness > iMax2)
                        {
                            iMax2 = island_brightness + 3;
                        }
                        Cv2.Threshold(tempImg1, mask3_I2, iMax2, 255, ThresholdTypes.Binary);
                    }
                    // The crop-size mask3_I2 is pasted into a zero image of the full island_I2
                    // size at the crop position. This keeps it aligned with the full-size plusMask
                    // used in the zone loop.
                    if (tempImg1 != null) { tempImg1.Release(); }
                    tempImg1 = new Mat(island_I2.Size(), MatType.CV_8UC1, Scalar.All(0));
                    tempImg1[InspecCommon._coating_type != 3 ? cropRect : extendRect] = mask3_I2;
                    mask3_I2 = tempImg1.Clone();

                    // The whole scratch stage runs only when the recipe enables it. Its results
                    // are stored in inspResultItem.scratches and used to erase scratch pixels in
                    // each zone.
                    if (_recipe_value.detect_scratches)
                    {
                        // This is the minimum segment length, taken as a percentage of the
                        // template width. For example, a 400-pixel width with _line_detector_per
                        // 10 gives 40 pixels.
                        double linewidth = InspecCommon._temp_width *
                                 InspecCommon._line_detector_per / 100d;
                        // By OpenCV's parameter order, LDthreshold is passed as the detector's
                        // scale and _scale as its sigma scale. For example, _line_detector 20
                        // gives a scale of 0.8.
                        double LDthreshold = 0.6 + InspecCommon._line_detector / 100d;

                        double _scale = 0.6;
                        OpenCvSharp.LineSegmentDetector lineSegmentDetector =
                            OpenCvSharp.LineSegmentDetector.Create(
                                OpenCvSharp.LineSegmentDetectorModes.RefineStd, LDthreshold, _scale);
                        _InspectionMask.Geometry1 = null;
                        _InspectionMask.Geometry2 = null;
                        
                        List<VectorItem> vectorList = new List<VectorItem>();
                        if (tempImg2 != null) { tempImg2.Release(); }
                        tempImg2 = new Mat();
                        // Copying into an empty Mat with a mask allocates a zero-filled image, so
                        // tempImg2 holds only the cladding disk on black.
                        cropplus.CopyTo(tempImg2, mask1);

                        // For cores over 9 µm, this union of two concentric disks covers the
                        // larger one. Its radius comes from the first zone's outer diameter, or
                        // from the core diameter plus 5 µm when the two are equal. Segments with
                        // an endpoint inside this area are later dropped.
                        if (_recipe_value.coreDiameter > 9)
                        {
                            System.Windows.Media.EllipseGeometry Ellipse1 = new System.Windows.Media.EllipseGeometry();
                            System.Windows.Media.EllipseGeometry Ellipse2 = new System.Windows.Media.EllipseGeometry();
                            Ellipse1.Center = new System.Windows.Point(inspResultItem.point.X, inspResultItem.point.Y);
                            Ellipse2.Center = new System.Windows.Point(Ellipse1.Center.X, Ellipse1.Center.Y);

                            double radius1 = 0.0;
                            double radius2 = 0.0;
                            if (_recipe_value.zoneList[0].outerDiameter != _recipe_value.coreDiameter)
                            {
                                radius1 = (_recipe_value.zoneList[0].outerDiameter * InspecCommon._img_ratio) / 2;
                            }
                            else
                            {
                                radius1 = ((_recipe_value.zoneList[0].outerDiameter + 5) * InspecCommon._img_ratio) / 2;
                            }
                            Ellipse1.RadiusX = radius1;
                            Ellipse1.RadiusY = radius1;
                            _InspectionMask.Geometry1 = Ellipse1;
                            _InspectionMask.Geometry1.Freeze();
                            radius2 = ((_recipe_value.coreDiameter - 5) * InspecCommon._img_ratio) / 2;
                            Ellipse2.RadiusX = radius2 ;
                            Ellipse2.RadiusY = radius2 ;
                            _InspectionMask.Geometry2 = Ellipse2;
                            _InspectionMask.Geometry2.Freeze();
                            _InspectionMask.GeometryCombineMode = System.Windows.Media.GeometryCombineMode.Union;
                        }

                        // Only segments touching this disk are kept. For example, a 125 µm
                        // cladding at _img_ratio 2 gives a radius of (125-20)*2/2 = 105 pixels.
                        System.Windows.Media.EllipseGeometry Ellipse = new System.Windows.Media.EllipseGeometry();
                        Ellipse.Center = new System.Windows.Point(inspResultItem.point.X, inspResultItem.point.Y);
                        double radius4 = ((_recipe_value.claddingDiameter - 20) * InspecCommon._img_ratio) / 2;
                        Ellipse.RadiusX = radius4;
                        Ellipse.RadiusY = radius4;
                        Ellipse.Freeze();

                        // These settings are fixed here, so the eight-filter branch runs with
                        // equalization, inversion and blur all applied.
                        int EdgeSwitch = 1;
                        bool EdgeBitwiseNot = true;
                        bool EdgeEqualizeHist = true;
                        bool EdgeGaussianBlur = true;


                        if (EdgeSwitch != 0)
                        {
                            //Edge
                            int maskCore_2 = 0;
                            int iMin_2 = 0, iMax_2 = 0;
                            // This CheckHistogram overload takes an extra argument of 5 and fills
                            // iMin_2 and iMax_2. edgeCheck returns a new image built from those
                            // values, which replaces tempImg2.
                            CheckHistogram(tempImg2, 5, ref maskCore_2, ref iMin_2, ref iMax_2);
                            tempImg2 = edgeCheck(tempImg2, iMin_2, iMax_2, 1);

                            Mat matDest_1 = new Mat();
                            // Filtering into CV_16S keeps negative responses from kernel1, and the
                            // same happens for kernel2 to kernel8 below.
                            Cv2.Filter2D(tempImg2, matDest_1, MatType.CV_16S, kernel1, null, 0, BorderTypes.Default);
                            // ConvertTo computes saturate(r*gam + offset), so a zero response
                            // becomes mid-gray 128. For example, -200 maps to 0 and 50 maps to
                            // 178.
                            matDest_1.ConvertTo(matDest_1, MatType.CV_8U, gam, offset);
                            // Each filtered image goes through the same chain: histogram
                            // equalization, inversion, then a mask x mask Gaussian blur with the
                            // given sigma, before line detection.
                            if (EdgeEqualizeHist) { Cv2.EqualizeHist(matDest_1, matDest_1); }
                            if (EdgeBitwiseNot) { Cv2.BitwiseNot(matDest_1, matDest_1); }
                            if (EdgeGaussianBlur) { Cv2.GaussianBlur(matDest_1, matDest_1, new OpenCvSharp.Size(mask, mask), sigma, 0, BorderTypes.Default); }

                            Mat matDest_2 = new Mat();
                            Cv2.Filter2D(tempImg2, matDest_2, MatType.CV_16S, kernel2, null, 0, BorderTypes.Default);
                            matDest_2.ConvertTo(matDest_2, MatType.CV_8U, gam, offset);
                            if (EdgeEqualizeHist) { Cv2.EqualizeHist(matDest_2, matDest_2); }
                            if (EdgeBitwiseNot) { Cv2.BitwiseNot(matDest_2, matDest_2); }
                            if (EdgeGaussianBlur) { Cv2.GaussianBlur(matDest_2, matDest_2, new OpenCvSharp.Size(mask, mask), sigma, 0, BorderTypes.Default); }
                                
                            Mat matDest_3 = new Mat();
                            Cv2.Filter2D(tempImg2, matDest_3, MatType.CV_16S, kernel3, null, 0, BorderTypes.Default);
                            matDest_3.ConvertTo(matDest_3, MatType.CV_8U, gam, offset);
                            if (EdgeEqualizeHist) { Cv2.EqualizeHist(matDest_3, matDest_3); }
                            if (EdgeBitwiseNot) { Cv2.BitwiseNot(matDest_3, matDest_3); }
                            if (EdgeGaussianBlur) { Cv2.GaussianBlur(matDest_3, matDest_3, new OpenCvSharp.Size(mask, mask), sigma, 0, BorderTypes.Default); }

                            Mat matDest_4 = new Mat();
                            Cv2.Filter2D(tempImg2, matDest_4, MatType.CV_16S, kernel4, null, 0, BorderTypes.Default);
                            matDest_4.ConvertTo(matDest_4, MatType.CV_8U, gam, offset);
                            if (EdgeEqualizeHist) { Cv2.EqualizeHist(matDest_4, matDest_4); }
                            if (EdgeBitwiseNot) { Cv2.BitwiseNot(matDest_4, matDest_4); }
                            if (EdgeGaussianBlur) { Cv2.GaussianBlur(matDest_4, matDest_4, new OpenCvSharp.Size(mask, mask), sigma, 0, BorderTypes.Default); }

                            Mat matDest_5 = new Mat();
                            Cv2.Filter2D(tempImg2, matDest_5, MatType.CV_16S, kernel5, null, 0, BorderTypes.Default);
                            matDest_5.ConvertTo(matDest_5, MatType.CV_8U, gam, offset);
                            if (EdgeEqualizeHist) { Cv2.EqualizeHist(matDest_5, matDest_5); }
                            if (EdgeBitwiseNot) { Cv2.BitwiseNot(matDest_5, matDest_5); }
                            if (EdgeGaussianBlur) { Cv2.GaussianBlur(matDest_5, matDest_5, new OpenCvSharp.Size(mask, mask), sigma, 0, BorderTypes.Default); }

                            Mat matDest_6 = new Mat();
                            Cv2.Filter2D(tempImg2, matDest_6, MatType.CV_16S, kernel6, null, 0, BorderTypes.Default);
                            matDest_6.ConvertTo(matDest_6, MatType.CV_8U, gam, offset);
                            if (EdgeEqualizeHist) { Cv2.EqualizeHist(matDest_6, matDest_6); }
                            if (EdgeBitwiseNot) { Cv2.BitwiseNot(matDest_6, matDest_6); }
                            if (EdgeGaussianBlur) { Cv2.GaussianBlur(matDest_6, matDest_6, new OpenCvSharp.Size(mask, mask), sigma, 0, BorderTypes.Default); }

                            Mat matDest_7 = new Mat();
                            Cv2.Filter2D(tempImg2, matDest_7, MatType.CV_16S, kernel7, null, 0, BorderTypes.Default);
                            matDest_7.ConvertTo(matDest_7, MatType.CV_8U, gam, offset);
                            if (EdgeEqualizeHist) { Cv2.EqualizeHist(matDest_7, matDest_7); }
                            if (EdgeBitwiseNot) { Cv2.BitwiseNot(matDest_7, matDest_7); }
                            if (EdgeGaussianBlur) { Cv2.GaussianBlur(matDest_7, matDest_7, new OpenCvSharp.Size(mask, mask), sigma, 0, BorderTypes.Default); }

                            Mat matDest_8 = new Mat();
                            Cv2.Filter2D(tempImg2, matDest_8, MatType.CV_16S, kernel8, null, 0, BorderTypes.Default);
                            matDest_8.ConvertTo(matDest_8, MatType.CV_8U, gam, offset);
                            if (EdgeEqualizeHist) { Cv2.EqualizeHist(matDest_8, matDest_8); }
                            if (EdgeBitwiseNot) { Cv2.BitwiseNot(matDest_8, matDest_8); }
                            if (EdgeGaussianBlur) { Cv2.GaussianBlur(matDest_8, matDest_8, new OpenCvSharp.Size(mask, mask), sigma, 0, BorderTypes.Default); }

                            // The same detector and output arrays are reused for all eight images.
                            // Segments from every image go into one list, so a single scratch can
                            // appear several times until the merge step below.
                            for (int i = 0; i < 8; i++)
                            {
                                switch(i)
                                {
                                    case 0: lineSegmentDetector.Detect(matDest_1, out lineSegments, out lineWidths, out lineDistances, out lineNFAs); break;
                                    case 1: lineSegmentDetector.Detect(matDest_2, out lineSegments, out lineWidths, out lineDistances, out lineNFAs); break;
                                    case 2: lineSegmentDetector.Detect(matDest_3, out lineSegments, out lineWidths, out lineDistances, out lineNFAs); break;
                                    case 3: lineSegmentDetector.Detect(matDest_4, out lineSegments, out lineWidths, out lineDistances, out lineNFAs); break;
                                    case 4: lineSegmentDetector.Detect(matDest_5, out lineSegments, out lineWidths, out lineDistances, out lineNFAs); break;
                                    case 5: lineSegmentDetector.Detect(matDest_6, out lineSegments, out lineWidths, out lineDistances, out lineNFAs); break;
                                    case 6: lineSegmentDetector.Detect(matDest_7, out lineSegments, out lineWidths, out lineDistances, out lineNFAs); break;
                                    case 7: lineSegmentDetector.Detect(matDest_8, out lineSegments, out lineWidths, out lineDistances, out lineNFAs); break;
                                    default: lineSegmentDetector.Detect(tempImg2, out lineSegments, out lineWidths, out lineDistances, out lineNFAs); break;
                                }
                                if (lineSegments.Length > 0)
                                {
                                    for (int j = 0; j < lineSegments.Length; j++)
                                    {
                                        // This adds the crop origin back so that segments share
                                        // full-image coordinates with Ellipse, _InspectionMask and
                                        // the fiber center.
                                        lineSegments[j].Item0 += cropStartX;
                                        lineSegments[j].Item1 += cropStartY;
                                        lineSegments[j].Item2 += cropStartX;
                                        lineSegments[j].Item3 += cropStartY;
                                        distance = calcDistance(lineSegments[j]);

                                        // A segment is kept only if at least one endpoint lies
                                        // inside the cladding-minus-20-µm disk.
                                        if(Ellipse.FillContains(new System.Windows.Point(lineSegments[j].Item0, lineSegments[j].Item1))
                                            || Ellipse.FillContains(new System.Windows.Point(lineSegments[j].Item2, lineSegments[j].Item3)))
                                        { 
                                            // The segment must also be longer than linewidth and
                                            // have a detector width above 1 pixel.
                                            if (distance > linewidth && lineWidths[j] > 1)
                                            {
                                                // For cores of 9 µm or less, every segment passes
                                                // this test. For larger cores, a segment passes only
                                                // if neither endpoint lies inside _InspectionMask.
                                                if ((_recipe_value.coreDiameter > 9 && !_InspectionMask.FillContains(new System.Windows.Point(lineSegments[j].Item0, lineSegments[j].Item1)))
                                                && (_recipe_value.coreDiameter > 9 && !_InspectionMask.FillContains(new System.Windows.Point(lineSegments[j].Item2, lineSegments[j].Item3)))
                                                || _recipe_value.coreDiameter <= 9)
                                                {
                                                    VectorItem item = new VectorItem();
                                                    item.vec4 = lineSegments[j];
                                                    item.wid = lineWidths[j];
                                                    item.dist = distance;
                                                    // chk -1 marks a segment as not yet classified. The
                                                    // merge step later sets it to 999 for a kept
                                                    // scratch, -999 for a rejected one, or the index of
                                                    // the longer segment that absorbed it.
                                                    item.chk = -1;
                                                    vectorList.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // This branch detects on a single blurred copy of the edge image and
                            // applies the same offset, disk, length and mask rules as the
                            // eight-filter branch.
                            int maskCore_2 = 0;
                            int iMin_2=0, iMax_2 = 0;
                            CheckHistogram(tempImg2, 5, ref maskCore_2, ref iMin_2, ref iMax_2);
                            tempImg2 = edgeCheck(tempImg2, iMin_2, iMax_2, 1);

                            Cv2.GaussianBlur(tempImg2, tempImg2, new OpenCvSharp.Size(mask, mask), sigma, 0, BorderTypes.Default);

                            lineSegmentDetector.Detect(tempImg2, out linesegments2, out lineWidths2, out lineDistances2, out lineNFAs2);
                            if (linesegments2.Length > 0)
                            {
                                for (int j = 0; j < linesegments2.Length; j++)
                                {
                                    linesegments2[j].Item0 += cropStartX;
                                    linesegments2[j].Item1 += cropStartY;
                                    linesegments2[j].Item2 += cropStartX;
                                    linesegments2[j].Item3 += cropStartY;
                                    distance = calcDistance(linesegments2[j]);

                                    if (Ellipse.FillContains(new System.Windows.Point(linesegments2[j].Item0, linesegments2[j].Item1))
                                        || Ellipse.FillContains(new System.Windows.Point(linesegments2[j].Item2, linesegments2[j].Item3)))
                                    {
                                        if (distance > linewidth && lineWidths2[j] > 1)
                                        {
                                            if ((_recipe_value.coreDiameter > 9 && !_InspectionMask.FillContains(new System.Windows.Point(linesegments2[j].Item0, linesegments2[j].Item1)))
                                            && (_recipe_value.coreDiameter > 9 && !_InspectionMask.FillContains(new System.Windows.Point(linesegments2[j].Item2, linesegments2[j].Item3)))
                                            || _recipe_value.coreDiameter <= 9)
                                            {
                                                VectorItem item = new VectorItem();
                                                item.vec4 = linesegments2[j];
                                                item.wid = lineWidths2[j];
                                                item.dist = distance;
                                                item.chk = -1;
                                                vectorList.Add(item);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The temporary core mask is cleared so the zone loop can set its own
                        // geometry.
                        if (_recipe_value.coreDiameter > 9)
                        {
                            _InspectionMask.Geometry1 = null;
                            _InspectionMask.Geometry2 = null;
                        }
                        // Sorting by length, longest first, makes each surviving segment represent
                        // the shorter ones that fall along it.
                        vectorList = vectorList.OrderByDescending(x => x.dist).ToList();
                        for (int j = 0; j < vectorList.Count; j++)
                        {
                            if (vectorList[j].chk == -1)
                            {
                                // findClippedLine extends the segment against a circle of radius
                                // cropCenter.X+10 around the fiber center. A result with any zero
                                // coordinate marks the segment -999 and it is not used.
                                Vec4f newExt2 = findClippedLine(inspResultItem.point, cropCenter.X + 10, vectorList[j].vec4);
                                if (newExt2.Item0 != 0 && newExt2.Item1 != 0 && newExt2.Item2 != 0 && newExt2.Item3 != 0)
                                {
                                    // newExt is the same clipped line with its ends swapped. Both
                                    // are passed to makePathGeometry with _line_detector_merge to
                                    // build the area used for merging. The stored vec4ext is
                                    // clipped at the smaller radius cropCenter.X.
                                    Vec4f newExt = new Vec4f(newExt2.Item2, newExt2.Item3, newExt2.Item0, newExt2.Item1);
                                    vectorList[j].vec4ext = findClippedLine(inspResultItem.point, cropCenter.X, vectorList[j].vec4);
                                    vectorList[j].chk = 999;
                                    StreamGeometry pathGeo = makePathGeometry(newExt2, newExt, InspecCommon._line_detector_merge);
                                    for (int i = j + 1; i < vectorList.Count; i++)
                                    {
                                        if (vectorList[i].chk == -1)
                                        {
                                            IntersectionDetail intersectionSum = IntersectionDetail.Empty;
                                            // A later unclassified segment whose line lies fully
                                            // inside the merge area gets chk = j, which removes it
                                            // from the output as a duplicate of segment j.
                                            intersectionSum = pathGeo.FillContainsWithDetail(new System.Windows.Media.LineGeometry(
                                                    new System.Windows.Point(vectorList[i].vec4.Item0, vectorList[i].vec4.Item1),
                                                    new System.Windows.Point(vectorList[i].vec4.Item2, vectorList[i].vec4.Item3)));
                                            if (intersectionSum == IntersectionDetail.FullyInside || intersectionSum == IntersectionDetail.FullyContains)
                                            {
                                                vectorList[i].chk = j;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A segment that could not be clipped is marked -999, so it is
                                    // never shown and never absorbs other segments.
                                    vectorList[j].chk = -999;
                                }
                            }
                        }
                         
                        // Only representatives marked 999 become Scratches. origin keeps the
                        // detected segment, and line keeps the clipped extension used for drawing
                        // and erasing.
                        for (int i = 0; i < vectorList.Count; i++)
                        {
                            if (vectorList[i].chk == 999)
                            {
                                Scratches item = new Scratches();
                                item.origin.StartPoint = new System.Windows.Point(vectorList[i].vec4.Item0, vectorList[i].vec4.Item1);
                                item.origin.EndPoint = new System.Windows.Point(vectorList[i].vec4.Item2, vectorList[i].vec4.Item3);
                                item.line.StartPoint = new System.Windows.Point(vectorList[i].vec4ext.Item0, vectorList[i].vec4ext.Item1);
                                item.line.EndPoint = new System.Windows.Point(vectorList[i].vec4ext.Item2, vectorList[i].vec4ext.Item3);
                                item.width = vectorList[i].wid;
                                item.origin.Freeze();
                                item.line.Freeze();
                                inspResultItem.scratches.Add(item);
                            }
                        }
                    }

                    // For coating type 3, after equalizing the cladding crop, pixels at or below 2
                    // become 255 with BinaryInv. Those inside the core circle are then subtracted
                    // from island2_I2 so they become 0 there.
                    if (InspecCommon._coating_type == 3)
                    {
                        Mat tempMask = mask1.Clone();
                        Cv2.CopyTo(cropplus, tempMask, mask1);
                        Cv2.EqualizeHist(tempMask, tempMask);
                        Cv2.Threshold(tempMask, tempMask, 2, 255, ThresholdTypes.BinaryInv);

                        int coreHalf = InspecCommon.um2px(_recipe_value.coreDiameter / 2);
                        Mat tempMask2 = new Mat(cropplus.Rows, cropplus.Cols, MatType.CV_8UC1, Scalar.All(0));
                        Cv2.Circle(tempMask2, cropCenter, coreHalf, Scalar.All(255), -1);
                        Mat tempMask3 = new Mat();
                        Cv2.CopyTo(tempMask, tempMask3, tempMask2);
                        // mask4 is an ROI view of island2_I2, so the saturating Subtract writes
                        // straight into island2_I2 over extendRect.
                        Mat mask4 = island2_I2[extendRect];
                        Cv2.Subtract(mask4, tempMask3, mask4);
                    }

                    // The loop runs zoneCount+1 times. The extra pass handles the band outside the
                    // last zone and does nothing unless _detect_outside is set.
                    for (int i = 0; i < _recipe_value.zoneCount + 1; i++)
                    {
                        if (plusMask != null) { plusMask.Release(); }
                        plusMask = new Mat(island2_I2.Size(), MatType.CV_8UC1, Scalar.All(0));
                        if (i < _recipe_value.zoneCount)
                        {
                            // A zone with an inner diameter of 0 is a filled disk, so its defect
                            // mask is drawn directly without flood filling.
                            if (_recipe_value.zoneList[i].innerDiameter == 0)
                            {
                                if (_recipe_value.zoneList[i].chkDefects)
                                {
                                    Cv2.Circle(plusMask, inspResultItem.point, InspecCommon.um2px(_recipe_value.zoneList[i].outerDiameter / 2), Scalar.All(255), -1);
                                }
                                // This sets only Geometry1 to the zone disk, shrunk by 1 pixel.
                                // Geometry2 and the combine mode keep whatever they last held.
                                if (_recipe_value.zoneList[i].chkScratches)
                                {
                                    System.Windows.Media.EllipseGeometry Ellipse = new System.Windows.Media.EllipseGeometry();
                                    Ellipse.Center = new System.Windows.Point(inspResultItem.point.X, inspResultItem.point.Y);
                                    double radius4 = ((_recipe_value.zoneList[i].outerDiameter * InspecCommon._img_ratio) / 2) -1;
                                    Ellipse.RadiusX = radius4;
                                    Ellipse.RadiusY = radius4;
                                    _InspectionMask.Geometry1 = Ellipse;
                                }

                            }
                            else
                            {
                                if (_recipe_value.zoneList[i].chkDefects)
                                {
                                    // kougenHan widens the outer circle by _corr_inner pixels, but
                                    // only for zones that end inside the cladding.
                                    int kougenHan = 0;
                                    if (_recipe_value.zoneList[i].outerDiameter < _recipe_value.claddingDiameter)
                                    {
                                        kougenHan = InspecCommon._corr_inner;
                                    }
                                    // Two 1-pixel circle outlines bound the ring, and a flood fill
                                    // from inside the ring then turns it solid.
                                    Cv2.Circle(plusMask, inspResultItem.point, InspecCommon.um2px(_recipe_value.zoneList[i].innerDiameter / 2), Scalar.All(255), 1);
                                    Cv2.Circle(plusMask, inspResultItem.point, InspecCommon.um2px(_recipe_value.zoneList[i].outerDiameter / 2) + kougenHan, Scalar.All(255), 1);                
                                    try
                                    {

                                        // The seed is 2 pixels inside the outer circle, on the
                                        // fiber center's row and to its right. For example, a
                                        // center X of 500 with an outer radius of 100 gives a seed
                                        // at X 598.
                                        Cv2.FloodFill(plusMask, new Point(inspResultItem.point.X + InspecCommon.um2px(_recipe_value.zoneList[i].outerDiameter / 2) - 2 + kougenHan, inspResultItem.point.Y), Scalar.All(255));
                                        chk_cre = true;
                                    }
                                    catch { chk_cre = false; }
                                    // If the right-hand fill throws, for example because the seed
                                    // lies off the image, a second seed 2 pixels inside the outer
                                    // circle on the left is tried. Failures there are ignored.
                                    if(!chk_cre)
                                    {
                                        try{
                                            Cv2.FloodFill(plusMask, new Point(inspResultItem.point.X - InspecCommon.um2px(_recipe_value.zoneList[i].outerDiameter / 2) + 2, inspResultItem.point.Y), Scalar.All(255));
                                        }
                                        catch { }
                                    }
                                }
                                // For scratch zones, the mask becomes the outer disk minus the
                                // inner disk, combined with Exclude. Each edge is moved 0.5 µm
                                // inward from the zone boundary.
                                if (_recipe_value.zoneList[i].chkScratches)
                                {
                                    System.Windows.Media.EllipseGeometry Ellipse1 = new System.Windows.Media.EllipseGeometry();
                                    Ellipse1.Center = new System.Windows.Point(inspResultItem.point.X, inspResultItem.point.Y);
                                    double radius1 = ((_recipe_value.zoneList[i].outerDiameter - 1) * InspecCommon._img_ratio) / 2;
                                    Ellipse1.RadiusX = radius1;
                                    Ellipse1.RadiusY = radius1;
                                    _InspectionMask.Geometry1 = Ellipse1;
                                    _InspectionMask.Geometry1.Freeze();
                                    System.Windows.Media.EllipseGeometry Ellipse2 = new System.Windows.Media.EllipseGeometry();
                                    Ellipse2.Center = new System.Windows.Point(inspResultItem.point.X, inspResultItem.point.Y);
                                    double radius2 = ((_recipe_value.zoneList[i].innerDiameter + 1) * InspecCommon._img_ratio) / 2;
                                    Ellipse2.RadiusX = radius2;
                                    Ellipse2.RadiusY = radius2;
                                    _InspectionMask.Geometry2 = Ellipse2;
                                    _InspectionMask.Geometry2.Freeze();
                                    _InspectionMask.GeometryCombineMode = System.Windows.Media.GeometryCombineMode.Exclude;
                                }
                            }

                        }
                        else if (InspecCommon._detect_outside)
                        {
                            // The outside band runs from the last zone's outer circle to
                            // _outside_diam, and is filled the same way from a seed on the right
                            // with a fallback on the left.
                            Cv2.Circle(plusMask, inspResultItem.point, InspecCommon.um2px(_recipe_value.zoneList[i - 1].outerDiameter / 2), Scalar.All(255), 1);
                            Cv2.Circle(plusMask, inspResultItem.point, InspecCommon.um2px(InspecCommon._outside_diam / 2), Scalar.All(255), 1);

                            try
                            {
                                Cv2.FloodFill(plusMask, new Point(inspResultItem.point.X + InspecCommon.um2px(InspecCommon._outside_diam / 2) - 2, inspResultItem.point.Y), Scalar.All(255));
                                chk_cre = true;
                            }
                            catch { chk_cre = false; }
                            if (!chk_cre)
                            {
                                try
                                {
                                    Cv2.FloodFill(plusMask, new Point(inspResultItem.point.X - InspecCommon.um2px(InspecCommon._outside_diam / 2) + 2, inspResultItem.point.Y), Scalar.All(255));
                                }
                                catch { }
                            }
                        }
                        // This pass is skipped only for the extra band when _detect_outside is
                        // off.
                        if (i < _recipe_value.zoneCount || InspecCommon._detect_outside)
                        {
                            if (tempImg1 != null) { tempImg1.Release(); }
                            tempImg1 = new Mat();
                            // Rings starting at or inside the cladding use island2_I2, which
                            // carries the island patch and the coating-3 subtraction. Rings
                            // starting beyond it use island3_I2.
                            if ((i < _recipe_value.zoneCount ? _recipe_value.zoneList[i].innerDiameter : _recipe_value.zoneList[i - 1].outerDiameter) <= _recipe_value.claddingDiameter)
                            {
                                // Inverting the threshold image turns dark pixels inside the ring
                                // into foreground for the contour search.
                                Cv2.BitwiseNot(island2_I2, tempImg1, plusMask);
                            }
                            else
                            {
                                Cv2.BitwiseNot(island3_I2, tempImg1, plusMask);
                            }
                            // A closing with an ellipse of size 2*_morph+1 joins nearby dark
                            // pixels. For example, _morph 2 gives a 5x5 kernel.
                            Cv2.MorphologyEx(tempImg1, tempImg1, MorphTypes.Close,
                                Cv2.GetStructuringElement(MorphShapes.Ellipse, new OpenCvSharp.Size(InspecCommon._morph * 2 + 1, InspecCommon._morph * 2 + 1), new Point(InspecCommon._morph, InspecCommon._morph)),
                                null, 1, BorderTypes.Constant);
                            Point[][] contours1, contours2;
                            // contours1 holds only the outer outlines of the dark regions in this
                            // ring.
                            OpenCvSharp.Cv2.FindContours(tempImg1, out contours1, out _, RetrievalModes.External, ContourApproximationModes.ApproxNone);

                            if (tempImg1 != null) { tempImg1.Release(); }
                            tempImg1 = new Mat();
                            // Copying with a mask into an empty Mat zero-fills the rest, so only
                            // the bright-defect pixels of this ring remain.
                            mask3_I2.CopyTo(tempImg1, plusMask);
                            // Each scratch's extended line is drawn in black, 3 pixels wide, so
                            // scratch pixels are not counted again as bright defects.
                            for (int j = 0; j < inspResultItem.scratches.Count; j++)
                            { 
                                OpenCvSharp.Cv2.Line(tempImg1, new OpenCvSharp.Point(inspResultItem.scratches[j].line.StartPoint.X, inspResultItem.scratches[j].line.StartPoint.Y),
                                    new OpenCvSharp.Point(inspResultItem.scratches[j].line.EndPoint.X, inspResultItem.scratches[j].line.EndPoint.Y), OpenCvSharp.Scalar.Black, 3);
                            }
                           
                            // This closing uses a smaller ellipse of size _morph+1; for example,
                            // _morph 2 gives 3x3.
                            Cv2.MorphologyEx(tempImg1, tempImg1, MorphTypes.Close,
                                Cv2.GetStructuringElement(MorphShapes.Ellipse, new OpenCvSharp.Size(InspecCommon._morph + 1, InspecCommon._morph + 1), new Point(InspecCommon._morph, InspecCommon._morph)),
                                null, 1, BorderTypes.Constant);
                            OpenCvSharp.Cv2.FindContours(tempImg1, out contours2, out _, RetrievalModes.External, ContourApproximationModes.ApproxNone);
                                                     
                            // The dark contours, the bright contours, the zone index and the
                            // current scratch mask are passed on to CheckDefectArea, which works
                            // on inspResultItem.
                            CheckDefectArea(_recipe_value, inspResultItem, i, contours1, contours2,  _InspectionMask);
                        }
                    }

                    // The result is added only after every zone pass has finished, so an exception
                    // earlier leaves _inspResultItems empty.
                    _inspResultItems.Add(inspResultItem);

                    return isCopy? InspectionState.COPY_OK : InspectionState.INSPECTION_OK;
                }
                return isCopy ? InspectionState.COPY_NG : InspectionState.INSPECTION_NG;
            }
            catch
            {
                // Any exception from OpenCV, WPF geometry or the helper calls is turned into
                // PROCESS_ERROR. Mats created up to that point are not released here.
                return InspectionState.PROCESS_ERROR;
            }
        }
    }
}
