/*
 * Inspects every fiber position of a multi-fiber image. For each center copied from ribbonList it
 * cuts two windows out of the shared image thresh_img_gray: one the size of the template and one
 * padded by 30 pixels per side. CheckHistogram derives brightness levels from the core disk and
 * the cladding annulus, and the padded window is binarized into the fields thresh_img_gray_c and
 * final_img_gray. When ws.detect_scratches is set, a line segment detector run on eight filtered
 * images yields merged scratches. Zones starting within the cladding, plus an optional outer ring,
 * are cut from both binary images and their contours go to CheckDefectArea.
 */
using SolvoDor.Data;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using System.Xml.Linq;
using System.Windows.Media.Media3D;
using SolvoDor.Result;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Statistics;
using TorchSharp.Modules;

namespace SolvoDor.Insp
{
    /// <summary>
    /// 顕微鏡の画像処理クラス
    /// </summary>
    public partial class ImageProcess
    {
        /// <summary>
        /// ws supplies the core and cladding diameters, zoneCount, zoneList and the
        /// detect_scratches switch; cnid is only passed on to MethodProsess. The result is
        /// HIDE_PASSFAIL once every fiber has been processed. It is PROCESS_ERROR when the hash
        /// values differ or any step throws, for example when a cut-out rectangle leaves the image
        /// or cent_list holds fewer than cnt entries.
        /// </summary>
        private InspectionState Multi2Val(ProfileItem ws, int cnid)
        {
            // Every exception in the loop ends in the catch below, including OpenCV errors from
            // rectangles that fall outside thresh_img_gray. MultiResult entries already appended
            // for earlier fibers stay in result_list.
            try
            {
                #region 変数
                // Each earlier result empties its own lists through ClearList before the list
                // itself is cleared. This and the clearing below run before the hash comparison,
                // so a PROCESS_ERROR from a hash mismatch still leaves result_list and
                // spot_all_list empty.
                for (int i = 0; i < result_list.Count; i++) result_list[i].ClearList();
                result_list.Clear();
                
                // chk_succ is shared by all zones and fibers. It only records whether the first
                // flood fill of the current ring threw, and every such attempt overwrites it.
                bool chk_succ = false;

                //検出された線分リストをクリア
                spot_all_list.Clear();
                // The abnormal-spot list and its flag are reset only when _support_mode is
                // positive; otherwise they keep whatever an earlier run left in them.
                if (InspecCommon._support_mode > 0)
                {
                    spot_abnormal_all_list.Clear();
                    result_spot_abnormal = false;
                }

                //HashCode₌比較
                if (InspecCommon._hm_code != HASHCODE) return InspectionState.PROCESS_ERROR;


                // Fixed settings for the filtered images. lsd_alpha and lsd_low are the scale and
                // offset of the 16-bit to 8-bit conversion, so a filter response r becomes r + 128
                // clipped to 0..255. lsd_gaus and lsd_belta only matter to the blur that bln_gaus
                // keeps switched off.
                int lsd_gaus = 3;
                int lsd_alpha = 1;
                int lsd_belta = 1;
                int lsd_low = 128;
                // dist is shared by all eight detection passes and holds the value calcDistance
                // returned for the segment currently being examined.
                double dist = 0;
                // Core radius in pixels: the diameter is halved before um2px converts it.
                int core_dia_c = InspecCommon.um2px((ws.coreDiameter) / 2);
                // Cladding radius in pixels: here the full diameter is converted first and the
                // integer pixel value is then halved with integer division.
                int cld_dia_c = InspecCommon.um2px(ws.claddingDiameter) / 2;
                // Number of fiber positions to inspect, truncated from the jig's dbl_spc.
                // cent_list below must hold at least this many centers, or indexing throws and the
                // whole call returns PROCESS_ERROR.
                int cnt = (int)InspecCommon._sel_jig.dbl_spc;
                // When pos_x1f equals 1, loop indices 4 to 7 are not inspected and are marked X1F
                // instead.
                bool is_pos1 = ((int)InspecCommon._sel_jig.pos_x1f == 1);
                OpenCvSharp.Point cp = new();
                // cp is the center of the template-sized window; for example, a width of 401 gives
                // X = 200. The template-frame masks, the exclusion disks and the cladding disk of
                // the line detection are all drawn around this point.
                cp.X = (int)Math.Round(InspecCommon._temp_width / 2);
                cp.Y = (int)Math.Round(InspecCommon._temp_height / 2);
                // imgs holds the template width and height as a point. Both the template-frame
                // masks and the per-fiber template window use this size.
                OpenCvSharp.Point imgs = new();
                imgs.X = (int)Math.Round(InspecCommon._temp_width);
                imgs.Y = (int)Math.Round(InspecCommon._temp_height);

                //ブロブ比較用
                //画像準備
                OpenCvSharp.Point pos = new();
                // pos is the same center shifted into the padded windows, which are 60 pixels
                // larger in each dimension (30 per side). With cp at (200, 200) and a 401 by 401
                // template, pos is (230, 230) in a 461 by 461 window.
                pos.X = cp.X + 30;
                pos.Y = cp.Y + 30;

                Mat roi_circle1_dilate = null;
                Mat roi_circle2_xor1 = null;
                Mat roi_all1 = null;
                Mat roi_all2_xor1 = null;

                //背景用円
                roi_circle1_dilate = new (imgs.Y, imgs.X, MatType.CV_8UC1, new Scalar(0));
                // Cloning keeps size and type identical to the mask above before a second, smaller
                // disk is drawn into it.
                roi_circle2_xor1 = roi_circle1_dilate.Clone();

                //被写体用円
                roi_all1 = new (imgs.Y + 60, imgs.X + 60, MatType.CV_8UC1, new Scalar(0));
                roi_all2_xor1 = roi_all1.Clone();

                // Filled cladding disk in the template frame. It later limits the pixels handed to
                // the line filters.
                OpenCvSharp.Cv2.Circle(roi_circle1_dilate, cp, cld_dia_c, new Scalar(255), -1);
                // Filled disk for a diameter of claddingDiameter - 6. With the core disk cut out,
                // it becomes the annulus whose pixels yield idx2, idx3 and idx4.
                OpenCvSharp.Cv2.Circle(roi_circle2_xor1, cp, InspecCommon.um2px((ws.claddingDiameter - 6) / 2), new Scalar(255), -1);

                OpenCvSharp.Cv2.Circle(roi_all1, pos, cld_dia_c, new Scalar(255), -1);
                // Padded-frame disk for a diameter of claddingDiameter - 6. It is the copy mask
                // for the non-multi threshold and the cladding check, and, with the av2 disk
                // removed, the annulus of the multi branch.
                OpenCvSharp.Cv2.Circle(roi_all2_xor1, pos, InspecCommon.um2px((ws.claddingDiameter - 6) / 2), new Scalar(255), -1);

                #region 位置の調整
                // A list copy of ribbonList, so the loop indexes a fixed snapshot; entry y
                // supplies the center of fiber y.
                List<CenterItem> cent_list = ribbonList.ToList();
                #endregion
                #endregion

                for (int y = 0; y < cnt; y++)
                {
                    #region 画像切り出し
                    // Each fiber starts as SKIP and is turned into GOOD at the end only if no step
                    // set another status.
                    MultiResult ResultTemp = new(ws.zoneCount);
                    // Ids count down: with cnt = 12, y = 0 gets the id 12 and y = 11 gets the id
                    // 1.
                    ResultTemp.id = (cnt - y).ToString("0");
                    ResultTemp.status = DefectsJudgment.SKIP;

                    // The fiber center from the snapshot; every window below is positioned
                    // relative to it.
                    ResultTemp.point = cent_list[y].point;

                    // Indices 4 to 7 are appended with status X1F and no image work at all, so
                    // their entries carry only id, point and status.
                    if (is_pos1 && y > 3 && y < 8)
                    {
                        // 半径位置1固定
                        ResultTemp.status = DefectsJudgment.X1F;
                        result_list.Add(ResultTemp);
                        continue;
                    }

                    Mat img_src1_a1 = null;
                    Mat img_src1_b1 = null;
                    Mat img_src1_a1_c = null;
                    Mat roi_circle1_xor = null;
                    Mat roi_all1_xor = null;
                    Mat roi_all2_xor = null;

                    // canvas serves two purposes. During line detection it is the region that
                    // discards segments near the core; afterwards, per zone, it is the scratch
                    // region passed to CheckDefectArea. Its geometries persist from zone to zone
                    // until they are replaced.
                    CombinedGeometry canvas = new();

                    OpenCvSharp.Point c = new();
                    c.X = ResultTemp.point.X - cp.X; //画像中心点からの各ファイバ中心への差分(正解値との)
                    c.Y = ResultTemp.point.Y - cp.Y;

                    OpenCvSharp.Point c2 = new();
                    // Top-left of a square of side 2 * core_dia_c around the fiber center, the
                    // bounding square of the core disk.
                    c2.X = ResultTemp.point.X - core_dia_c;
                    c2.Y = ResultTemp.point.Y - core_dia_c;

                    OpenCvSharp.Point c3 = new();
                    // Top-left of the padded window, which reaches 30 pixels further in every
                    // direction than the template window. A fiber center closer than pos to the
                    // image border therefore makes the padded cut-out throw.
                    c3.X = ResultTemp.point.X - pos.X;
                    c3.Y = ResultTemp.point.Y - pos.Y;
                    // Template-sized window centered on the fiber. It must lie inside
                    // thresh_img_gray, or the view constructor throws.
                    OpenCvSharp.Rect rect1_a1 = new(c.X, c.Y, imgs.X, imgs.Y);
                    OpenCvSharp.Rect rect1_b1 = new(c3.X, c3.Y, imgs.X + 60, imgs.Y + 60);

                    //背景部分を取り出し(円)
                    img_src1_a1 = new(thresh_img_gray, rect1_a1);
                    // Both windows are views into thresh_img_gray, not copies. Anything written
                    // into them, or into ROIs taken from them, changes the shared image.
                    img_src1_b1 = new(thresh_img_gray, rect1_b1);
                    // These stay 0 unless CheckHistogram assigns them. idx1 comes from the core
                    // disk; idx2 to idx4 come from the cladding annulus.
                    int idx1 = 0;
                    int idx2 = 0;
                    int idx3 = 0;
                    int idx4 = 0;
                    //円での比較
                    Mat roi_circle_dilate = new Mat(thresh_img_gray, new OpenCvSharp.Rect(c2.X, c2.Y, core_dia_c * 2, core_dia_c * 2));
                    roi_circle1_xor = new Mat(roi_circle_dilate.Size(), MatType.CV_8UC1, new Scalar(0));
                    OpenCvSharp.Cv2.Circle(roi_circle1_xor, new OpenCvSharp.Point(core_dia_c, core_dia_c), core_dia_c, new Scalar(255), -1);
                    roi_all1_xor = new Mat(roi_circle1_xor.Size(), MatType.CV_8UC1, new Scalar(0));
                    //ブロブ
                    roi_circle_dilate.CopyTo(roi_all1_xor, roi_circle1_xor);
                    idx1 = CheckHistogram(roi_all1_xor, 50);

                    //背景部分を取り出し(リング)
                    if (roi_circle1_xor != null) roi_circle1_xor.Release();
                    // Mask that is white everywhere in the padded window except the cladding disk,
                    // so the copy below takes only the background around the fiber.
                    roi_circle1_xor = new Mat(img_src1_b1.Size(), MatType.CV_8UC1, new Scalar(255));
                    OpenCvSharp.Cv2.Circle(roi_circle1_xor, pos, cld_dia_c, new Scalar(0), -1);
                    if (roi_all1_xor != null) roi_all1_xor.Release();
                    roi_all1_xor = new Mat(thresh_img_gray, rect1_b1);
                    if (roi_all2_xor != null) roi_all2_xor.Release();
                    roi_all2_xor = new Mat();
                    roi_all1_xor.CopyTo(roi_all2_xor, roi_circle1_xor);
                    CheckHistogram(roi_all2_xor, 50);

                    if (roi_circle1_xor != null) roi_circle1_xor.Release();
                    // Starts from the narrowed cladding disk and erases the core disk. This leaves
                    // the annulus between the core edge and the narrowed cladding edge.
                    roi_circle1_xor = roi_circle2_xor1.Clone();

                    OpenCvSharp.Cv2.Circle(roi_circle1_xor, cp, core_dia_c, new Scalar(0), -1);
                    if (roi_all2_xor != null) roi_all2_xor.Release();
                    roi_all2_xor = new Mat(roi_circle1_xor.Size(), MatType.CV_8UC1, new Scalar(0));
                    // Copy of the template window restricted to that annulus, with pixels
                    // elsewhere left at 0; the overloaded CheckHistogram reads idx2, idx3 and idx4
                    // from it.
                    img_src1_a1.CopyTo(roi_all2_xor, roi_circle1_xor); //外周部分

                    //取得
                    CheckHistogram(roi_all2_xor, ref idx2, ref idx3, ref idx4);

                    // When the condition below fails, A3_0, av2 and rect_c stay zero or empty, and
                    // every later step guarded by chk_c3 is skipped.
                    int A3_0 = 0;
                    int av2 = 0;
                    bool chk_c3 = false;
                    OpenCvSharp.Rect rect_c = new();

                    // 外周部の画素ヒストグラムを取って閾値処理をするのでそれだけで外置き限界ラインができはずだが・・・
                    if (CheckOutArea(img_src1_b1, idx2) && Math.Abs(idx2 - idx1) > 15)
                    {
                        // The refined core square is built only when CheckOutArea accepts the
                        // padded window at level idx2 and the annulus level differs from the core
                        // level by more than 15. For example, idx1 = 120 with idx2 = 140
                        // qualifies, but idx2 = 130 does not.
                        chk_c3 = true;

                        //半径切り出し
                        is_multi = ws.coreDiameter < 65;
                        // is_multi is a field that is assigned only inside this branch. When the
                        // condition above fails, the later is_multi test uses the value left by an
                        // earlier fiber or call. A core diameter below 65 starts as multi.
                        if (is_multi)
                        {
                            // If fibrW exceeds 80 percent of the template width, the fiber falls
                            // back to the non-multi path with the nominal core radius; otherwise
                            // half of fibrW is used, but never less than core_dia_c. For example,
                            // with a width of 400, fibrW = 330 exceeds 320 and falls back, while
                            // fibrW = 60 with core_dia_c = 35 gives A3_0 = 35.
                            if (InspecCommon._temp_width * 0.8 < fibrW)
                            {
                                is_multi = false;
                                A3_0 = core_dia_c;
                            }
                            else
                            {
                                A3_0 = fibrW / 2;
                                if (A3_0 < core_dia_c) A3_0 = core_dia_c;
                            }
                        }
                        else
                        {
                            A3_0 = core_dia_c;
                        }

                        // av2 widens A3_0 into the radius of the refined square. Core diameters
                        // above 49 keep A3_0 when fibrM2 exceeds 220 and scale it by 1.030
                        // otherwise; diameters above 9 up to 49 scale by 1.030, and 9 or less by
                        // 1.060. With A3_0 = 40, 1.030 gives 41.2, rounded to 41, and 1.060 gives
                        // 42.4, rounded to 42.
                        if (ws.coreDiameter > 49)
                        {
                            if (fibrM2 > 220)
                            {
                                av2 = A3_0;
                            }
                            else if (fibrM2 > 150)
                            {
                                av2 = (int)Math.Round(A3_0 * 1.030);
                            }
                            else
                            {
                                av2 = (int)Math.Round(A3_0 * 1.030);
                            }
                        }
                        else
                        {
                            if (ws.coreDiameter > 9)
                            {
                                av2 = (int)Math.Round(A3_0 * 1.030);
                            }
                            else
                            {
                                av2 = (int)Math.Round(A3_0 * 1.060);
                            }
                        }

                        // Square of side 2 * av2 centered on the fiber in the padded frame. It
                        // must lie inside img_src1_b1, or the ROI constructor throws.
                        rect_c = new(pos.X - av2, pos.Y - av2, av2 * 2, av2 * 2);

                        if (roi_all2_xor != null) roi_all2_xor.Release();
                        roi_all2_xor = new (img_src1_b1, rect_c);
                        // roi_all2_xor is a view into thresh_img_gray, so the blurs and the
                        // threshold work on this clone to leave the shared image as it is.
                        img_src1_a1_c = roi_all2_xor.Clone();

                        // The 11 by 11 blur is applied only when bln_thresh_s is set; the 5 by 5
                        // blur always follows.
                        if (bln_thresh_s) OpenCvSharp.Cv2.GaussianBlur(img_src1_a1_c, img_src1_a1_c, new OpenCvSharp.Size(11, 11), 5, 5);
                        OpenCvSharp.Cv2.GaussianBlur(img_src1_a1_c, img_src1_a1_c, new OpenCvSharp.Size(5, 5), 3, 3);
                        // Binary adaptive threshold over an 11-pixel block with offset 7: a pixel
                        // becomes 255 only when it is brighter than its Gaussian-weighted
                        // neighborhood mean minus 7.
                        OpenCvSharp.Cv2.AdaptiveThreshold(img_src1_a1_c, img_src1_a1_c, 255, AdaptiveThresholdTypes.GaussianC, ThresholdTypes.Binary, 11, 7);
                    }

                    //二値化　A1
                    OpenCvSharp.Mat img_src1_a1_b1 = img_src1_b1.Clone();

                    // Pre-blur of a private copy of the padded window. Modes 1 and 3 use sigma
                    // _gaus_val2, modes 2 and 4 add 1 to it, and any other mode leaves the copy
                    // unblurred. _gaus_val1 is the kernel side and has to be odd and positive for
                    // OpenCV to accept it.
                    switch (InspecCommon._athre_val2)
                    {
                        case 1:
                        case 3:
                            OpenCvSharp.Cv2.GaussianBlur(img_src1_a1_b1, img_src1_a1_b1, new OpenCvSharp.Size(InspecCommon._gaus_val1, InspecCommon._gaus_val1), InspecCommon._gaus_val2, InspecCommon._gaus_val2);
                            break;
                        case 2:
                        case 4:
                            OpenCvSharp.Cv2.GaussianBlur(img_src1_a1_b1, img_src1_a1_b1, new OpenCvSharp.Size(InspecCommon._gaus_val1, InspecCommon._gaus_val1), InspecCommon._gaus_val2 + 1, InspecCommon._gaus_val2 + 1);
                            break;
                    }
                    // thresh_img_gray_c is a field holding the fiber's binary padded window and is
                    // replaced for every inspected fiber. Only the modes 1 to 4 below fill it; any
                    // other mode leaves it an empty Mat.
                    if (thresh_img_gray_c != null) thresh_img_gray_c.Release();
                    thresh_img_gray_c = new();
                    switch (InspecCommon._athre_val2)
                    {
                        case 1:
                        case 2:
                            // The block size comes from _athre_val1, which OpenCV requires to be
                            // odd and above 1. The offset is 2 for modes 1 and 2 and 3 for modes 3
                            // and 4, or 4 for modes 3 and 4 when _inspection_cam2 is set. A larger
                            // offset lowers the local threshold, so more pixels turn white.
                            OpenCvSharp.Cv2.AdaptiveThreshold(img_src1_a1_b1, thresh_img_gray_c, 255, AdaptiveThresholdTypes.GaussianC, ThresholdTypes.Binary, InspecCommon._athre_val1, 2);
                            break;
                        case 3:
                        case 4:
                            if (!InspecCommon._inspection_cam2)
                                OpenCvSharp.Cv2.AdaptiveThreshold(img_src1_a1_b1, thresh_img_gray_c, 255, AdaptiveThresholdTypes.GaussianC, ThresholdTypes.Binary, InspecCommon._athre_val1, 3);
                            else
                                OpenCvSharp.Cv2.AdaptiveThreshold(img_src1_a1_b1, thresh_img_gray_c, 255, AdaptiveThresholdTypes.GaussianC, ThresholdTypes.Binary, InspecCommon._athre_val1, 4);
                            break;
                    }
                    

                    if (chk_c3 == true)
                    {
                        if (roi_all2_xor != null) roi_all2_xor.Release();
                        // This ROI is a view into thresh_img_gray_c, so the AND below writes
                        // straight back into it. Inside the core square, only pixels white in both
                        // the global and the refined local threshold stay white.
                        roi_all2_xor = new Mat(thresh_img_gray_c, rect_c);
                        OpenCvSharp.Cv2.BitwiseAnd(roi_all2_xor, img_src1_a1_c, roi_all2_xor);
                    }

                    // そのあとにこの処理で外置き限界ラインを実施してる
                    #region 統合ロジック_開始
                    if (final_img_gray != null) final_img_gray.Release(); //出力用
                    // final_img_gray is a field reset to black for every inspected fiber. The
                    // brightness thresholds below fill it, and the zone loop copies its zone parts
                    // for the second contour set.
                    final_img_gray = new Mat(img_src1_b1.Size(), MatType.CV_8UC1, new Scalar(0));
                    int t1 = 0;
                    // Multi path: the annulus from av2 out to the narrowed cladding edge is
                    // thresholded against the cladding level idx2. For small cores, or fibrM2
                    // below 220, the inner av2 disk is also thresholded against the core level
                    // idx1, and the two results are ORed.
                    if (is_multi)
                    {
                        if (roi_all1_xor != null) roi_all1_xor.Release();
                        roi_all1_xor = new Mat(img_src1_b1.Size(), MatType.CV_8UC1, new Scalar(0));

                        if (roi_circle1_xor != null) roi_circle1_xor.Release();
                        roi_circle1_xor = roi_all2_xor1.Clone();
                        // Erasing the av2 disk from the narrowed cladding disk leaves the annulus
                        // outside the refined core radius.
                        OpenCvSharp.Cv2.Circle(roi_circle1_xor, pos, av2, new Scalar(0), -1);
                        OpenCvSharp.Cv2.CopyTo(img_src1_b1, roi_all1_xor, roi_circle1_xor);
                        if (roi_all2_xor != null) roi_all2_xor.Release();
                        roi_all2_xor = new Mat();
                        // Threshold level above the annulus level. With idx2 = 100,
                        // _corr_bright_area = 5, _pits_difference = 3 and _pits_val = 4, it is 100
                        // + 8 * 2 = 116. Masked-out pixels are 0 and never exceed a non-negative
                        // level.
                        t1 = idx2 + ((InspecCommon._corr_bright_area + InspecCommon._pits_difference) * (InspecCommon._pits_val / 2));
                        OpenCvSharp.Cv2.Threshold(roi_all1_xor, roi_all2_xor, t1, 255, ThresholdTypes.Binary);

                        if (roi_all1_xor != null) roi_all1_xor.Release();
                        // This image is left black when the condition below fails, so the OR then
                        // carries only the annulus result.
                        roi_all1_xor = new Mat(img_src1_b1.Size(), MatType.CV_8UC1, new Scalar(0));
                        if (ws.coreDiameter < 50 || fibrM2 < 220)
                        {
                            if (roi_circle1_xor != null) roi_circle1_xor.Release();
                            roi_circle1_xor = new Mat(img_src1_b1.Size(), MatType.CV_8UC1, new Scalar(0));
                            // Filled av2 disk: the region inside the refined core radius, which is
                            // thresholded against the core level idx1.
                            OpenCvSharp.Cv2.Circle(roi_circle1_xor, pos, av2, new Scalar(255), -1);
                            OpenCvSharp.Cv2.CopyTo(img_src1_b1, roi_all1_xor, roi_circle1_xor);
                            t1 = idx1 + ((InspecCommon._corr_bright_area + InspecCommon._pits_difference) * (InspecCommon._pits_val / 2));
                            // A positive fibrM2 above the computed level replaces it with fibrM2 +
                            // 3; for example, t1 = 116 with fibrM2 = 130 gives 133.
                            if (fibrM2 > 0 && fibrM2 > t1) t1 = fibrM2 + 3;
                            OpenCvSharp.Cv2.Threshold(roi_all1_xor, roi_all1_xor, t1, 255, ThresholdTypes.Binary);
                        }
                        // final_img_gray becomes the annulus result ORed with the inner-disk
                        // result; pixels outside the narrowed cladding disk stay 0.
                        OpenCvSharp.Cv2.BitwiseOr(roi_all1_xor, roi_all2_xor, final_img_gray);
                    }
                    else
                    {
                        if (roi_all1_xor != null) roi_all1_xor.Release();
                        roi_all1_xor = new Mat(img_src1_b1.Size(), MatType.CV_8UC1, new Scalar(0));
                        // Non-multi path: the whole narrowed cladding disk is thresholded once
                        // against the annulus level. The same fibrM2 override applies, and with
                        // _inspection_cam2 the level rises by another 20.
                        OpenCvSharp.Cv2.CopyTo(img_src1_b1, roi_all1_xor, roi_all2_xor1);
                        t1 = idx2 + ((InspecCommon._corr_bright_area + InspecCommon._pits_difference) * (InspecCommon._pits_val / 2));
                        
                        if (fibrM2 > 0 && fibrM2 > t1) t1 = fibrM2 + 3;

                        if (InspecCommon._inspection_cam2)
                        {
                            t1 += 20;
                        }

                        OpenCvSharp.Cv2.Threshold(roi_all1_xor, final_img_gray, t1, 255, ThresholdTypes.Binary);
                    }
                    #endregion

                    #region クラッドだけ
                    if (threshold_img != null) threshold_img.Release();
                    // threshold_img is black by default and is filled only by the cladding branch
                    // below.
                    threshold_img = new Mat(img_src1_b1.Size(), MatType.CV_8UC1, new Scalar(0));
                    //クラッド内をチェック

                    if (idx2 > 80 && (idx2 - idx3) > 40)
                    {
                        // Cladding branch, taken when idx2 exceeds 80 and beats idx3 by more than
                        // 40. Narrowed-disk pixels not above idx2 - 40 are cleared; for idx2 = 120
                        // a pixel must exceed 80. ANDing the result into thresh_img_gray_c in
                        // place also blackens everything outside that disk.
                        if (roi_all1_xor != null) roi_all1_xor.Release();
                        roi_all1_xor = new Mat(img_src1_b1.Size(), MatType.CV_8UC1, new Scalar(0));
                        OpenCvSharp.Cv2.CopyTo(img_src1_b1, roi_all1_xor, roi_all2_xor1);

                        OpenCvSharp.Cv2.Threshold(roi_all1_xor, threshold_img, idx2 - 40, 255, ThresholdTypes.Binary);
                        OpenCvSharp.Cv2.BitwiseAnd(threshold_img, thresh_img_gray_c, thresh_img_gray_c);
                    }
                    else
                    {
                        // Otherwise, a dark, flat annulus marks the fiber NONE: idx2 below 50,
                        // idx4 less than 25 above idx2 and less than 30 above idx3. The
                        // SKIP-to-GOOD step at the end leaves that status alone.
                        if (idx2 < 50 && (idx4 - idx2) < 25 && (idx4 - idx3) < 30)
                        {
                            ResultTemp.status = DefectsJudgment.NONE;
                        }
                    }
                    #endregion
                    #endregion

                    #region ライン
                    // Scratch detection runs only when the profile asks for it. Otherwise no
                    // segments are added to ResultTemp.scratches here, and no scratch lines are
                    // masked in the zone loop.
                    if (ws.detect_scratches)
                    {
                        // Minimum calcDistance value a segment must exceed, as a percentage of the
                        // template width: a width of 400 and _line_detector_per = 10 give 40
                        // pixels.
                        double gaus_dst_mask = (InspecCommon._temp_width * InspecCommon._line_detector_per) / 100d;

                        #region ライン検出
                        double gaus_thresh_min = 0.6 + (InspecCommon._line_detector / 100d);
                        double gaus_thresh_max = 0.7;

                        // The first two numeric arguments are the detector's scale and sigma
                        // scale, so _line_detector = 20 gives a scale of 0.8, and gaus_thresh_max
                        // is the sigma factor. The rest are quantization 2.0, an angle tolerance
                        // of 22.5 degrees, log epsilon 0, density threshold 0.7 and 1024 bins.
                        var fld2 = OpenCvSharp.LineSegmentDetector.Create(LineSegmentDetectorModes.RefineStd, gaus_thresh_min, gaus_thresh_max, 2.00, 22.5, 0, 0.7, 1024);//default=LSD_REFINE_STD
                        // Cleared so that segments are excluded by the core region only when the
                        // branch below sets it, which happens for core diameters above 9.
                        canvas.Geometry1 = null;
                        canvas.Geometry2 = null;

                        var mylist = new List<VectorItem>();

                        if (roi_all1_xor != null) roi_all1_xor.Release();
                        roi_all1_xor = new Mat();
                        // Template-window pixels inside the cladding disk, with everything else 0;
                        // copying with a mask into an empty Mat allocates a zero-filled target.
                        img_src1_a1.CopyTo(roi_all1_xor, roi_circle1_dilate);

                        // For cores above 9, the exclusion region is the union of two concentric
                        // disks around cp. In effect this is the larger of zone 0's outer disk and
                        // the core disk narrowed by 5 in diameter. Any segment with an endpoint
                        // inside it is dropped.
                        if (ws.coreDiameter > 9)
                        {
                            EllipseGeometry ellipse1 = new();
                            EllipseGeometry ellipse2 = new();
                            ellipse1.Center = new System.Windows.Point(cp.X, cp.Y);
                            ellipse2.Center = ellipse1.Center;

                            double radix1 = 0;
                            double radix2 = 0;

                            // When zone 0 ends exactly at the core, its diameter is widened by 5,
                            // so the excluded disk reaches slightly past the core edge.
                            if(ws.zoneList[0].outerDiameter != ws.coreDiameter)
                            {
                                radix1 = InspecCommon.um2px(ws.zoneList[0].outerDiameter / 2);
                            }
                            else
                            {
                                radix1 = InspecCommon.um2px((ws.zoneList[0].outerDiameter + 5) / 2);
                            }
                            
                            ellipse1.RadiusX = radix1;
                            ellipse1.RadiusY = radix1;
                            canvas.Geometry1 = ellipse1;
                            canvas.Geometry1.Freeze();

                            // Second disk, of diameter coreDiameter - 5, a little inside the core
                            // edge.
                            radix2 = InspecCommon.um2px((ws.coreDiameter - 5) / 2);
                            ellipse2.RadiusX = radix2;
                            ellipse2.RadiusY = radix2;
                            canvas.Geometry2 = ellipse2; ;
                            canvas.Geometry2.Freeze();

                            canvas.GeometryCombineMode = GeometryCombineMode.Union;
                        }

                        //クラッドの範囲
                        EllipseGeometry ellipseClad = new();
                        ellipseClad.Center = new System.Windows.Point(cp.X, cp.Y);
                        // Segments count only if at least one endpoint lies in this disk, whose
                        // diameter is claddingDiameter - 20.
                        double radixClad = InspecCommon.um2px((ws.claddingDiameter - 20) / 2);
                        ellipseClad.RadiusX = radixClad;
                        ellipseClad.RadiusY = radixClad;
                        ellipseClad.Freeze();

                        //ラプラシアン処理
                        int bln_laplacian = 1;
                        bool bln_invert = true;
                        bool bln_gaus = false;
                        int bln_equalizeHist_peak = 0;
                        int bln_equalizeHist = 0;
                        int bln_equalizeHist_judge = 0;
                        // The values CheckHistogram derives with argument 5 set how AdjustGray
                        // adjusts the cladding pixels before filtering, and AdjustGray's result
                        // replaces roi_all1_xor.
                        CheckHistogram(roi_all1_xor, 5, ref bln_equalizeHist_peak, ref bln_equalizeHist, ref bln_equalizeHist_judge);
                        roi_all1_xor = AdjustGray(roi_all1_xor, bln_equalizeHist, bln_equalizeHist_judge, 1f);

                        OpenCvSharp.Mat dst_laplacian = new OpenCvSharp.Mat();
                        // Each of the eight kernels, lsd_gaus_k1 to lsd_gaus_k8, is applied with a
                        // 16-bit signed result so that negative responses survive. The conversion
                        // then adds 128: a response of -50 becomes 78, and 200 saturates at 255.
                        OpenCvSharp.Cv2.Filter2D(roi_all1_xor, dst_laplacian, MatType.CV_16S, lsd_gaus_k1, null, 0, BorderTypes.Default);
                        dst_laplacian.ConvertTo(dst_laplacian, MatType.CV_8UC1, lsd_alpha, lsd_low);
                        // Equalization spreads the values over 0..255, and BitwiseNot inverts
                        // them, so responses that came out bright are dark in the image the
                        // detector sees.
                        if (bln_laplacian != 0) OpenCvSharp.Cv2.EqualizeHist(dst_laplacian, dst_laplacian);
                        if (bln_invert) OpenCvSharp.Cv2.BitwiseNot(dst_laplacian, dst_laplacian);
                        if (bln_gaus == true) OpenCvSharp.Cv2.GaussianBlur(dst_laplacian, dst_laplacian, new OpenCvSharp.Size(lsd_gaus, lsd_gaus), lsd_belta, 0);

                        OpenCvSharp.Mat dst_laplacian2 = new OpenCvSharp.Mat();
                        OpenCvSharp.Cv2.Filter2D(roi_all1_xor, dst_laplacian2, MatType.CV_16S, lsd_gaus_k2, null, 0, BorderTypes.Default);
                        dst_laplacian2.ConvertTo(dst_laplacian2, MatType.CV_8UC1, lsd_alpha, lsd_low);
                        if (bln_laplacian != 0) OpenCvSharp.Cv2.EqualizeHist(dst_laplacian2, dst_laplacian2);
                        if (bln_invert) OpenCvSharp.Cv2.BitwiseNot(dst_laplacian2, dst_laplacian2);
                        if (bln_gaus == true) OpenCvSharp.Cv2.GaussianBlur(dst_laplacian2, dst_laplacian2, new OpenCvSharp.Size(lsd_gaus, lsd_gaus), lsd_belta, 0);

                        OpenCvSharp.Mat dst_laplacian3 = new OpenCvSharp.Mat();
                        OpenCvSharp.Cv2.Filter2D(roi_all1_xor, dst_laplacian3, MatType.CV_16S, lsd_gaus_k3, null, 0, BorderTypes.Default);
                        dst_laplacian3.ConvertTo(dst_laplacian3, MatType.CV_8UC1, lsd_alpha, lsd_low);
                        if (bln_laplacian != 0) OpenCvSharp.Cv2.EqualizeHist(dst_laplacian3, dst_laplacian3);
                        if (bln_invert) OpenCvSharp.Cv2.BitwiseNot(dst_laplacian3, dst_laplacian3);
                        if (bln_gaus == true) OpenCvSharp.Cv2.GaussianBlur(dst_laplacian3, dst_laplacian3, new OpenCvSharp.Size(lsd_gaus, lsd_gaus), lsd_belta, 0);

                        OpenCvSharp.Mat dst_laplacian4 = new OpenCvSharp.Mat();
                        OpenCvSharp.Cv2.Filter2D(roi_all1_xor, dst_laplacian4, MatType.CV_16S, lsd_gaus_k4, null, 0, BorderTypes.Default);
                        dst_laplacian4.ConvertTo(dst_laplacian4, MatType.CV_8UC1, lsd_alpha, lsd_low);
                        if (bln_laplacian != 0) OpenCvSharp.Cv2.EqualizeHist(dst_laplacian4, dst_laplacian4);
                        if (bln_invert) OpenCvSharp.Cv2.BitwiseNot(dst_laplacian4, dst_laplacian4);
                        if (bln_gaus == true) OpenCvSharp.Cv2.GaussianBlur(dst_laplacian4, dst_laplacian4, new OpenCvSharp.Size(lsd_gaus, lsd_gaus), lsd_belta, 0);

                        OpenCvSharp.Mat dst_laplacian5 = new OpenCvSharp.Mat();
                        OpenCvSharp.Cv2.Filter2D(roi_all1_xor, dst_laplacian5, MatType.CV_16S, lsd_gaus_k5, null, 0, BorderTypes.Default);
                        dst_laplacian5.ConvertTo(dst_laplacian5, MatType.CV_8UC1, lsd_alpha, lsd_low);
                        if (bln_laplacian != 0) OpenCvSharp.Cv2.EqualizeHist(dst_laplacian5, dst_laplacian5);
                        if (bln_invert) OpenCvSharp.Cv2.BitwiseNot(dst_laplacian5, dst_laplacian5);
                        if (bln_gaus == true) OpenCvSharp.Cv2.GaussianBlur(dst_laplacian5, dst_laplacian5, new OpenCvSharp.Size(lsd_gaus, lsd_gaus), lsd_belta, 0);

                        OpenCvSharp.Mat dst_laplacian6 = new OpenCvSharp.Mat();
                        OpenCvSharp.Cv2.Filter2D(roi_all1_xor, dst_laplacian6, MatType.CV_16S, lsd_gaus_k6, null, 0, BorderTypes.Default);
                        dst_laplacian6.ConvertTo(dst_laplacian6, MatType.CV_8UC1, lsd_alpha, lsd_low);
                        if (bln_laplacian != 0) OpenCvSharp.Cv2.EqualizeHist(dst_laplacian6, dst_laplacian6);
                        if (bln_invert) OpenCvSharp.Cv2.BitwiseNot(dst_laplacian6, dst_laplacian6);
                        if (bln_gaus == true) OpenCvSharp.Cv2.GaussianBlur(dst_laplacian6, dst_laplacian6, new OpenCvSharp.Size(lsd_gaus, lsd_gaus), lsd_belta, 0);

                        OpenCvSharp.Mat dst_laplacian7 = new OpenCvSharp.Mat();
                        OpenCvSharp.Cv2.Filter2D(roi_all1_xor, dst_laplacian7, MatType.CV_16S, lsd_gaus_k7, null, 0, BorderTypes.Default);
                        dst_laplacian7.ConvertTo(dst_laplacian7, MatType.CV_8UC1, lsd_alpha, lsd_low);
                        if (bln_laplacian != 0) OpenCvSharp.Cv2.EqualizeHist(dst_laplacian7, dst_laplacian7);
                        if (bln_invert) OpenCvSharp.Cv2.BitwiseNot(dst_laplacian7, dst_laplacian7);
                        if (bln_gaus == true) OpenCvSharp.Cv2.GaussianBlur(dst_laplacian7, dst_laplacian7, new OpenCvSharp.Size(lsd_gaus, lsd_gaus), lsd_belta, 0);

                        OpenCvSharp.Mat dst_laplacian8 = new OpenCvSharp.Mat();
                        OpenCvSharp.Cv2.Filter2D(roi_all1_xor, dst_laplacian8, MatType.CV_16S, lsd_gaus_k8, null, 0, BorderTypes.Default);
                        dst_laplacian8.ConvertTo(dst_laplacian8, MatType.CV_8UC1, lsd_alpha, lsd_low);
                        if (bln_laplacian != 0) OpenCvSharp.Cv2.EqualizeHist(dst_laplacian8, dst_laplacian8);
                        if (bln_invert) OpenCvSharp.Cv2.BitwiseNot(dst_laplacian8, dst_laplacian8);
                        if (bln_gaus == true) OpenCvSharp.Cv2.GaussianBlur(dst_laplacian8, dst_laplacian8, new OpenCvSharp.Size(lsd_gaus, lsd_gaus), lsd_belta, 0);

                        // One pass per filtered image. The same acceptance rules apply to the
                        // segments of every pass, and all survivors collect in mylist.
                        for (int val = 0; val < 8; val++)
                        {
                            switch (val) 
                            {
                                case 0:
                                    // Detect returns each segment as (x1, y1, x2, y2) in the pixel
                                    // coordinates of the filtered image, plus a width per segment;
                                    // those coordinates are tested against the disks centered on
                                    // cp.
                                    fld2.Detect(dst_laplacian, out var lineseg0, out var width0, out var lefts, out _);
                                    if (lineseg0.Length != 0)
                                    {
                                        for (int l = 0; l < lineseg0.Length; l++)
                                        {
                                            dist = calcDistance(lineseg0[l]);
                                            // contaionsはポリゴン内にある場合にtrueを返す　外周外の場合はfalse
                                            // LineSegmentの始点・終点どちらも円形エリアの外にある場合
                                            if (ellipseClad.FillContains(new System.Windows.Point(lineseg0[l].Item0, lineseg0[l].Item1)) ||
                                                ellipseClad.FillContains(new System.Windows.Point(lineseg0[l].Item2, lineseg0[l].Item3)))
                                            {
                                                // 基準にする線分より長い場合
                                                if (dist > gaus_dst_mask && width0[l] > 1)
                                                {
                                                    // コアをぬく場合はコアの内部に線分が入っている場合も検出しない
                                                    if (ws.coreDiameter > 9
                                                        && (canvas.FillContains(new System.Windows.Point(lineseg0[l].Item0, lineseg0[l].Item1))
                                                            || canvas.FillContains(new System.Windows.Point(lineseg0[l].Item2, lineseg0[l].Item3))))
                                                    {

                                                    }
                                                    else
                                                    {
                                                        // A segment reaches here only when it passes every
                                                        // filter. One endpoint must lie in the cladding
                                                        // disk, dist must exceed gaus_dst_mask and the width
                                                        // must be above 1. For cores above 9, neither
                                                        // endpoint may lie in canvas. chk = -1 marks it as
                                                        // not yet merged.
                                                        VectorItem addItem = new VectorItem();
                                                        addItem.vec4 = lineseg0[l];
                                                        addItem.wid = width0[l];
                                                        addItem.dist = dist;
                                                        addItem.chk = -1;

                                                        mylist.Add(addItem);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                case 1:
                                    // Same acceptance rules as the first pass, applied to the
                                    // second filtered image; the passes that follow repeat them
                                    // for the remaining images.
                                    fld2.Detect(dst_laplacian2, out var lineseg, out var width, out _, out _);
                                    if (lineseg.Length != 0)
                                    {
                                        for (int j = 0; j < lineseg.Length; j++)
                                        {
                                            dist = calcDistance(lineseg[j]);
                                            if (ellipseClad.FillContains(new System.Windows.Point(lineseg[j].Item0, lineseg[j].Item1)) ||
                                                ellipseClad.FillContains(new System.Windows.Point(lineseg[j].Item2, lineseg[j].Item3)))
                                            {
                                                if (dist > gaus_dst_mask && width[j] > 1)
                                                {
                                                    if (ws.coreDiameter > 9
                                                        && (canvas.FillContains(new System.Windows.Point(lineseg[j].Item0, lineseg[j].Item1))
                                                            || canvas.FillContains(new System.Windows.Point(lineseg[j].Item2, lineseg[j].Item3))))
                                                    {

                                                    }
                                                    else
                                                    {
                                                        VectorItem addItem = new VectorItem();
                                                        addItem.vec4 = lineseg[j];
                                                        addItem.wid = width[j];
                                                        addItem.dist = dist;
                                                        addItem.chk = -1;

                                                        mylist.Add(addItem);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                case 2:
                                    fld2.Detect(dst_laplacian3, out var lineseg2, out var width2, out _, out _);
                                    if (lineseg2.Length != 0)
                                    {
                                        for (int k = 0; k < lineseg2.Length; k++)
                                        {
                                            dist = calcDistance(lineseg2[k]);
                                            if (ellipseClad.FillContains(new System.Windows.Point(lineseg2[k].Item0, lineseg2[k].Item1)) ||
                                                ellipseClad.FillContains(new System.Windows.Point(lineseg2[k].Item2, lineseg2[k].Item3)))
                                            {
                                                if (dist > gaus_dst_mask && width2[k] > 1)
                                                {
                                                    if (ws.coreDiameter > 9
                                                        && (canvas.FillContains(new System.Windows.Point(lineseg2[k].Item0, lineseg2[k].Item1))
                                                            || canvas.FillContains(new System.Windows.Point(lineseg2[k].Item2, lineseg2[k].Item3))))
                                                    {

                                                    }
                                                    else
                                                    {
                                                        VectorItem addItem = new VectorItem();
                                                        addItem.vec4 = lineseg2[k];
                                                        addItem.wid = width2[k];
                                                        addItem.dist = dist;
                                                        addItem.chk = -1;

                                                        mylist.Add(addItem);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                case 3:
                                    fld2.Detect(dst_laplacian4, out var lineseg3, out var width3, out _, out _);
                                    if (lineseg3.Length != 0)
                                    {
                                        for (int l = 0; l < lineseg3.Length; l++)
                                        {
                                            dist = calcDistance(lineseg3[l]);
                                            if (ellipseClad.FillContains(new System.Windows.Point(lineseg3[l].Item0, lineseg3[l].Item1)) ||
                                                ellipseClad.FillContains(new System.Windows.Point(lineseg3[l].Item2, lineseg3[l].Item3)))
                                            {
                                                if (dist > gaus_dst_mask && width3[l] > 1)
                                                {
                                                    if (ws.coreDiameter > 9
                                                        && (canvas.FillContains(new System.Windows.Point(lineseg3[l].Item0, lineseg3[l].Item1))
                                                            || canvas.FillContains(new System.Windows.Point(lineseg3[l].Item2, lineseg3[l].Item3))))
                                                    {

                                                    }
                                                    else
                                                    {
                                                        VectorItem addItem = new VectorItem();
                                                        addItem.vec4 = lineseg3[l];
                                                        addItem.wid = width3[l];
                                                        addItem.dist = dist;
                                                        addItem.chk = -1;

                                                        mylist.Add(addItem);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                case 4:
                                    fld2.Detect(dst_laplacian5, out var lineseg4, out var width4, out _, out _);
                                    if (lineseg4.Length != 0)
                                    {
                                        for (int l = 0; l < lineseg4.Length; l++)
                                        {
                                            dist = calcDistance(lineseg4[l]);
                                            if (ellipseClad.FillContains(new System.Windows.Point(lineseg4[l].Item0, lineseg4[l].Item1)) ||
                                                ellipseClad.FillContains(new System.Windows.Point(lineseg4[l].Item2, lineseg4[l].Item3)))
                                            {
                                                if (dist > gaus_dst_mask && width4[l] > 1)
                                                {
                                                    if (ws.coreDiameter > 9
                                                        && (canvas.FillContains(new System.Windows.Point(lineseg4[l].Item0, lineseg4[l].Item1))
                                                            || canvas.FillContains(new System.Windows.Point(lineseg4[l].Item2, lineseg4[l].Item3))))
                                                    {

                                                    }
                                                    else
                                                    {
                                                        VectorItem addItem = new VectorItem();
                                                        addItem.vec4 = lineseg4[l];
                                                        addItem.wid = width4[l];
                                                        addItem.dist = dist;
                                                        addItem.chk = -1;

                                                        mylist.Add(addItem);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                case 5:
                                    fld2.Detect(dst_laplacian6, out var lineseg5, out var width5, out _, out _);
                                    if (lineseg5.Length != 0)
                                    {
                                        for (int l = 0; l < lineseg5.Length; l++)
                                        {
                                            dist = calcDistance(lineseg5[l]);
                                            if (ellipseClad.FillContains(new System.Windows.Point(lineseg5[l].Item0, lineseg5[l].Item1)) ||
                                                ellipseClad.FillContains(new System.Windows.Point(lineseg5[l].Item2, lineseg5[l].Item3)))
                                            {
                                                if (dist > gaus_dst_mask && width5[l] > 1)
                                                {
                                                    if (ws.coreDiameter > 9
                                                        && (canvas.FillContains(new System.Windows.Point(lineseg5[l].Item0, lineseg5[l].Item1))
                                                            || canvas.FillContains(new System.Windows.Point(lineseg5[l].Item2, lineseg5[l].Item3))))
                                                    {

                                                    }
                                                    else
                                                    {
                                                        VectorItem addItem = new VectorItem();
                                                        addItem.vec4 = lineseg5[l];
                                                        addItem.wid = width5[l];
                                                        addItem.dist = dist;
                                                        addItem.chk = -1;

                                                        mylist.Add(addItem);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                case 6:
                                    fld2.Detect(dst_laplacian7, out var lineseg6, out var width6, out _, out _);
                                    if (lineseg6.Length != 0)
                                    {
                                        for (int l = 0; l < lineseg6.Length; l++)
                                        {
                                            dist = calcDistance(lineseg6[l]);
                                            if (ellipseClad.FillContains(new System.Windows.Point(lineseg6[l].Item0, lineseg6[l].Item1)) ||
                                                ellipseClad.FillContains(new System.Windows.Point(lineseg6[l].Item2, lineseg6[l].Item3)))
                                            {
                                                if (dist > gaus_dst_mask && width6[l] > 1)
                                                {
                                                    if (ws.coreDiameter > 9
                                                        && (canvas.FillContains(new System.Windows.Point(lineseg6[l].Item0, lineseg6[l].Item1))
                                                            || canvas.FillContains(new System.Windows.Point(lineseg6[l].Item2, lineseg6[l].Item3))))
                                                    {

                                                    }
                                                    else
                                                    {
                                                        VectorItem addItem = new VectorItem();
                                                        addItem.vec4 = lineseg6[l];
                                                        addItem.wid = width6[l];
                                                        addItem.dist = dist;
                                                        addItem.chk = -1;

                                                        mylist.Add(addItem);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                case 7:
                                    fld2.Detect(dst_laplacian8, out var lineseg7, out var width7, out _, out _);
                                    if (lineseg7.Length != 0)
                                    {
                                        for (int l = 0; l < lineseg7.Length; l++)
                                        {
                                            dist = calcDistance(lineseg7[l]);
                                            if (ellipseClad.FillContains(new System.Windows.Point(lineseg7[l].Item0, lineseg7[l].Item1)) ||
                                                ellipseClad.FillContains(new System.Windows.Point(lineseg7[l].Item2, lineseg7[l].Item3)))
                                            {
                                                if (dist > gaus_dst_mask && width7[l] > 1)
                                                {
                                                    if (ws.coreDiameter > 9
                                                        && (canvas.FillContains(new System.Windows.Point(lineseg7[l].Item0, lineseg7[l].Item1))
                                                            || canvas.FillContains(new System.Windows.Point(lineseg7[l].Item2, lineseg7[l].Item3))))
                                                    {

                                                    }
                                                    else
                                                    {
                                                        VectorItem addItem = new VectorItem();
                                                        addItem.vec4 = lineseg7[l];
                                                        addItem.wid = width7[l];
                                                        addItem.dist = dist;
                                                        addItem.chk = -1;

                                                        mylist.Add(addItem);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                default:
                                    fld2.Detect(roi_all1_xor, out var lineseg8, out var width8, out _, out _);
                                    if (lineseg8.Length != 0)
                                    {
                                        for (int l = 0; l < lineseg8.Length; l++)
                                        {
                                            dist = calcDistance(lineseg8[l]);
                                            if (ellipseClad.FillContains(new System.Windows.Point(lineseg8[l].Item0, lineseg8[l].Item1)) ||
                                                ellipseClad.FillContains(new System.Windows.Point(lineseg8[l].Item2, lineseg8[l].Item3)))
                                            {
                                                if (dist > gaus_dst_mask && width8[l] > 1)
                                                {
                                                    if (ws.coreDiameter > 9
                                                        && (canvas.FillContains(new System.Windows.Point(lineseg8[l].Item0, lineseg8[l].Item1))
                                                            || canvas.FillContains(new System.Windows.Point(lineseg8[l].Item2, lineseg8[l].Item3))))
                                                    {

                                                    }
                                                    else
                                                    {
                                                        VectorItem addItem = new VectorItem();
                                                        addItem.vec4 = lineseg8[l];
                                                        addItem.wid = width8[l];
                                                        addItem.dist = dist;
                                                        addItem.chk = -1;

                                                        mylist.Add(addItem);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                            }
                        }

                        // For cores above 9, the exclusion disks are removed so that the zone loop
                        // does not inherit them.
                        if (ws.coreDiameter > 9)
                        {
                            canvas.Geometry1 = null;
                            canvas.Geometry2 = null;
                        }

                        // Sorting by dist, largest first, means each merge group is led by its
                        // largest segment.
                        mylist = mylist.OrderByDescending(m => m.dist).ToList();

                        for (int n = 0; n < mylist.Count; n++)
                        {
                            // chk codes: -1 is not yet handled, 999 is kept as a scratch, -999 is
                            // rejected, and a value n of 0 or more means absorbed by the kept
                            // segment at index n.
                            if (mylist[n].chk == -1)
                            {
                                Vec4f vec4 = findClippedLine(cp, cp.X + 10, mylist[n].vec4);
                                // findClippedLine is called with cp and cp.X + 10 for the merge
                                // band, and with cp and cp.X for the stored line. A band result
                                // with any coordinate exactly 0 rejects the segment.
                                if (vec4.Item0 != 0 && vec4.Item1 != 0 && vec4.Item2 != 0 && vec4.Item3 != 0)
                                {
                                    // The same clipped line with its endpoints swapped.
                                    // makePathGeometry builds the merge region pg from both lines
                                    // and _line_detector_merge.
                                    Vec4f vec4f = new Vec4f(vec4.Item2, vec4.Item3, vec4.Item0, vec4.Item1);
                                    mylist[n].vec4ext = findClippedLine(cp, cp.X, mylist[n].vec4);

                                    mylist[n].chk = 999;
                                    var pg = makePathGeometry(vec4, vec4f, InspecCommon._line_detector_merge);

                                    // Only later, still unhandled segments are tested. One counts
                                    // as a duplicate only for a full-containment result in either
                                    // direction; partial overlap leaves it free to become its own
                                    // scratch. For example, with sorted values 80, 50 and 30, if
                                    // the 50 segment lies inside the 80 segment's region it gets
                                    // chk = 0 and is never reported.
                                    for (int m = n + 1; m < mylist.Count; m++)
                                    {
                                        if (mylist[m].chk == -1)
                                        {
                                            IntersectionDetail interResult = IntersectionDetail.Empty;
                                            interResult = pg.FillContainsWithDetail(
                                                new LineGeometry(
                                                    new System.Windows.Point(mylist[m].vec4.Item0, mylist[m].vec4.Item1),
                                                    new System.Windows.Point(mylist[m].vec4.Item2, mylist[m].vec4.Item3)));
                                            if (interResult == IntersectionDetail.FullyInside || interResult == IntersectionDetail.FullyContains)
                                            {
                                                mylist[m].chk = n;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A rejected segment neither becomes a scratch nor absorbs
                                    // others, so shorter segments near it are left for later
                                    // iterations.
                                    mylist[n].chk = -999;
                                }

                            }
                        }

                        for (int n = 0; n < mylist.Count; n++)
                        {
                            // Only kept segments become scratches. origin is the raw detected
                            // segment and line the clipped one, and both are frozen, making them
                            // read-only.
                            if (mylist[n].chk == 999)
                            {
                                Scratches addScratch = new();
                                addScratch.origin.StartPoint = new System.Windows.Point(mylist[n].vec4.Item0, mylist[n].vec4.Item1);
                                addScratch.origin.EndPoint = new System.Windows.Point(mylist[n].vec4.Item2, mylist[n].vec4.Item3);
                                addScratch.line.StartPoint = new System.Windows.Point(mylist[n].vec4ext.Item0, mylist[n].vec4ext.Item1);
                                addScratch.line.EndPoint = new System.Windows.Point(mylist[n].vec4ext.Item2, mylist[n].vec4ext.Item3);
                                addScratch.width = mylist[n].wid;
                                addScratch.origin.Freeze();
                                addScratch.line.Freeze();
                                ResultTemp.scratches.Add(addScratch);
                            }
                        }
                        #endregion
                    }
                    #endregion

                    #region カテゴリ判定

                    #region ゾーンごとに判定

                    // Zones 0 to zoneCount - 1 come from ws.zoneList. The extra last iteration is
                    // the ring outside the last zone and does work only when _detect_outside is
                    // set. It reads zoneList[z - 1], so outside detection needs at least one zone.
                    for (int z = 0; z < ws.zoneCount + 1; z++)
                    {
                        if (roi_circle1_xor != null) roi_circle1_xor.Release();
                        // Fresh black mask in the padded frame for each zone. thresh_img_gray_c
                        // has the padded size because it was thresholded from a copy of
                        // img_src1_b1.
                        roi_circle1_xor = new Mat(thresh_img_gray_c.Size(), MatType.CV_8UC1, new Scalar(0));
                        if (z < ws.zoneCount)
                        {
                            // A zone with inner diameter 0 is a full disk. The scratch region is
                            // then a single circle set without freezing, without touching
                            // Geometry2 or the combine mode, so those keep their earlier values.
                            if (ws.zoneList[z].innerDiameter == 0)
                            {
                                if (ws.zoneList[z].chkDefects)
                                {
                                    // Filled disk of the zone's outer radius, drawn only when
                                    // defects are checked. Otherwise the mask stays black, and
                                    // nothing of final_img_gray is copied for this zone.
                                    OpenCvSharp.Cv2.Circle(roi_circle1_xor, pos, InspecCommon.um2px(ws.zoneList[z].outerDiameter / 2), new Scalar(255), -1);
                                }

                                if (ws.zoneList[z].chkScratches)
                                {
                                    EllipseGeometry ellipse1 = new();
                                    ellipse1.Center = new System.Windows.Point(pos.X, pos.Y);// 中心
                                    // Radius from _img_ratio, one pixel less than half the scaled
                                    // diameter; a ratio of 2 and a diameter of 50 give 49.
                                    double radix1 = ((ws.zoneList[z].outerDiameter * InspecCommon._img_ratio) / 2) - 1;
                                    ellipse1.RadiusX = radix1;
                                    ellipse1.RadiusY = radix1;
                                    canvas.Geometry1 = ellipse1;
                                }
                            }
                            else
                            {
                                //円で切り出してチェックする
                                if (ws.zoneList[z].chkDefects)
                                {
                                    // Ring zones that end inside the cladding extend their outer
                                    // edge by _corr_inner pixels; a zone reaching the cladding
                                    // diameter or beyond gets no extension.
                                    int clad1 = ws.zoneList[z].outerDiameter < ws.claddingDiameter ? InspecCommon._corr_inner : 0;
                                    // Both edges are drawn as 1-pixel outlines. The flood fill
                                    // below then paints the gap between them, turning the mask
                                    // into a filled ring.
                                    OpenCvSharp.Cv2.Circle(roi_circle1_xor, pos, InspecCommon.um2px(ws.zoneList[z].innerDiameter / 2), new Scalar(255), 1);
                                    OpenCvSharp.Cv2.Circle(roi_circle1_xor, pos, InspecCommon.um2px(ws.zoneList[z].outerDiameter / 2) + clad1, new Scalar(255), 1);
                                    try
                                    {
                                        // The seed sits 2 pixels inside the outer outline, to the
                                        // right of the center; for an outer radius of 150 with no
                                        // extension it is 148 pixels right. FloodFill throws when
                                        // the seed lies outside the image, and the left-hand seed
                                        // is then tried. A failure there is ignored, and the mask
                                        // keeps just the outlines.
                                        OpenCvSharp.Cv2.FloodFill(roi_circle1_xor, new OpenCvSharp.Point(pos.X + InspecCommon.um2px(ws.zoneList[z].outerDiameter / 2) - 2 + clad1, pos.Y), new Scalar(255));
                                        chk_succ = true;
                                    }
                                    catch
                                    {
                                        chk_succ = false;
                                    }

                                    if (chk_succ == false)
                                    {
                                        try
                                        {
                                            OpenCvSharp.Cv2.FloodFill(roi_circle1_xor, new OpenCvSharp.Point(pos.X - InspecCommon.um2px(ws.zoneList[z].outerDiameter / 2) + 2, pos.Y), new Scalar(255));
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }


                                // For ring zones the scratch region is the outer disk minus the
                                // inner disk, both frozen.
                                if (ws.zoneList[z].chkScratches)
                                {
                                    EllipseGeometry ellipse1 = new();
                                    ellipse1.Center = new System.Windows.Point(pos.X, pos.Y);// 中心
                                    double radix1 = ((ws.zoneList[z].outerDiameter * InspecCommon._img_ratio) / 2) - 1;
                                    ellipse1.RadiusX = radix1;
                                    ellipse1.RadiusY = radix1;
                                    canvas.Geometry1 = ellipse1;
                                    canvas.Geometry1.Freeze();

                                    EllipseGeometry ellipse2 = new();
                                    ellipse2.Center = new System.Windows.Point(pos.X, pos.Y);// 中心
                                    // The inner radius adds 1 to the diameter before scaling: a
                                    // ratio of 2 and an inner diameter of 50 give 51, so the
                                    // excluded hole reaches slightly past the inner edge.
                                    double radix2 = (((ws.zoneList[z].innerDiameter + 1) * InspecCommon._img_ratio) / 2);
                                    ellipse2.RadiusX = radix2;
                                    ellipse2.RadiusY = radix2;
                                    canvas.Geometry2 = ellipse2;
                                    canvas.Geometry2.Freeze();

                                    canvas.GeometryCombineMode = GeometryCombineMode.Exclude; // 差集合を切り取り範囲にする
                                }
                            }
                        }
                        else if (InspecCommon._detect_outside)
                        {
                            // 外周
                            {
                                // 円で切り出してチェックする
                                OpenCvSharp.Cv2.Circle(roi_circle1_xor, pos, InspecCommon.um2px(ws.zoneList[z - 1].outerDiameter / 2), new Scalar(255), 1);
                                // The outside ring runs from the last zone's outer diameter to
                                // _outside_diam. It is filled the same way: a right-hand seed 2
                                // pixels inside the outer outline, with a left-hand fallback.
                                OpenCvSharp.Cv2.Circle(roi_circle1_xor, pos, InspecCommon.um2px(InspecCommon._outside_diam / 2), new Scalar(255), 1);
                                try
                                {
                                    OpenCvSharp.Cv2.FloodFill(roi_circle1_xor, new OpenCvSharp.Point(pos.X + (InspecCommon.um2px(InspecCommon._outside_diam / 2) - 2), pos.Y), new Scalar(255));
                                    chk_succ = true;
                                }
                                catch
                                {
                                    chk_succ = false;
                                }

                                if (chk_succ == false)
                                {
                                    try
                                    {
                                        OpenCvSharp.Cv2.FloodFill(roi_circle1_xor, new OpenCvSharp.Point(pos.X - (InspecCommon.um2px(InspecCommon._outside_diam / 2) - 2), pos.Y), new Scalar(255));
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                        }

                        // Contours are extracted only for real zones and, when _detect_outside is
                        // set, for the outside ring.
                        if (z < ws.zoneCount || InspecCommon._detect_outside)
                        {
                            if (roi_all1_xor != null) roi_all1_xor.Release();
                            roi_all1_xor = new Mat();

                            // Some regions get a mask but no contours and no CheckDefectArea call.
                            // This happens when a zone's inner edge lies beyond the cladding
                            // diameter, or, for the outside ring, when the last zone's outer edge
                            // does.
                            if ((z < ws.zoneCount ? ws.zoneList[z].innerDiameter : ws.zoneList[z - 1].outerDiameter) <= ws.claddingDiameter)
                            {
                                //二値化後の画像を反転してゾーン円で合成
                                OpenCvSharp.Cv2.BitwiseNot(thresh_img_gray_c, roi_all1_xor, roi_circle1_xor);

                                // First contour set: the inverted binary image, restricted to the
                                // zone, is closed with an elliptical kernel of side 2 * _morph + 1
                                // anchored at its center; _morph = 2 gives 5 by 5 anchored at (2,
                                // 2). Closing bridges white regions separated by gaps narrower
                                // than the kernel.
                                OpenCvSharp.Cv2.MorphologyEx(roi_all1_xor, roi_all1_xor, OpenCvSharp.MorphTypes.Close, OpenCvSharp.Cv2.GetStructuringElement(OpenCvSharp.MorphShapes.Ellipse, new OpenCvSharp.Size(InspecCommon._morph * 2 + 1, InspecCommon._morph * 2 + 1), new OpenCvSharp.Point(InspecCommon._morph, InspecCommon._morph)), null, 1, BorderTypes.Constant);

                                // Only outer contours are kept, with every boundary point stored.
                                var contours = OpenCvSharp.Cv2.FindContoursAsArray(roi_all1_xor, RetrievalModes.External, ContourApproximationModes.ApproxNone);

                                for (int a = 0; a < contours.Length; a++)
                                {
                                    contours[a] = contours[a].Select(p_c => p_c).ToArray();
                                }

                                if (roi_all1_xor != null) roi_all1_xor.Release();
                                roi_all1_xor = new();
                                // The second contour set starts from the brightness result
                                // final_img_gray, cut to the same zone mask.
                                final_img_gray.CopyTo(roi_all1_xor, roi_circle1_xor);

                                //ラインの上にマスク
                                for (int x = 0; x < ResultTemp.scratches.Count; x++)
                                {
                                    // Each scratch's clipped line is painted black, 3 pixels wide,
                                    // so pixels along scratches do not feed the second contour
                                    // set.
                                    OpenCvSharp.Cv2.Line(roi_all1_xor, new OpenCvSharp.Point(ResultTemp.scratches[x].line.StartPoint.X, ResultTemp.scratches[x].line.StartPoint.Y), new OpenCvSharp.Point(ResultTemp.scratches[x].line.EndPoint.X, ResultTemp.scratches[x].line.EndPoint.Y), Scalar.Black, 3);
                                }

                                // The second closing uses a smaller kernel, of side _morph + 1,
                                // with the anchor at (_morph, _morph), its last row and column;
                                // _morph = 2 gives 3 by 3 anchored at (2, 2).
                                OpenCvSharp.Cv2.MorphologyEx(roi_all1_xor, roi_all1_xor, OpenCvSharp.MorphTypes.Close, OpenCvSharp.Cv2.GetStructuringElement(OpenCvSharp.MorphShapes.Ellipse, new OpenCvSharp.Size(InspecCommon._morph + 1, InspecCommon._morph + 1), new OpenCvSharp.Point(InspecCommon._morph, InspecCommon._morph)), null, 1, BorderTypes.Constant);

                                // These contours, the first set, the zone index and canvas are
                                // then passed to CheckDefectArea together with ResultTemp.
                                var contours2 = OpenCvSharp.Cv2.FindContoursAsArray(roi_all1_xor, RetrievalModes.External, ContourApproximationModes.ApproxNone);

                                for (int b = 0; b < contours2.Length; b++)
                                {
                                    contours2[b] = contours2[b].Select(p_d => p_d).ToArray();
                                }

                                //判定
                                CheckDefectArea(ws, ResultTemp, z, contours, contours2, canvas);
                            }
                        }
                    }
                    #endregion
                    #endregion
                    // Only a fiber still marked SKIP becomes GOOD. X1F fibers never reach here,
                    // and NONE or any status set during the zone checks stays as it is.
                    if (ResultTemp.status == DefectsJudgment.SKIP)
                    {
                        ResultTemp.status = DefectsJudgment.GOOD;
                    }
                    // Entries are appended in loop order, so result_list runs from id cnt down to
                    // 1.
                    result_list.Add(ResultTemp);
                }

                //WS_MT_2D_INFO
                if (InspecCommon._inspection_mt_2d_info)
                {
                    // Runs only after result_list holds every fiber, and receives the same profile
                    // and the cnid given to this method.
                    MethodProsess(ws, cnid);
                }
                
                // A completed run always reports HIDE_PASSFAIL; the per-fiber outcomes are only in
                // result_list.
                return InspectionState.HIDE_PASSFAIL;
            }
            catch (Exception)
            {
                // The exception itself is not kept; the caller sees only PROCESS_ERROR and
                // whatever result_list held when it was thrown.
                return InspectionState.PROCESS_ERROR;
            }
        }
   }
}
