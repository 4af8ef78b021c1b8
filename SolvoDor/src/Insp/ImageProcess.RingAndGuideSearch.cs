/*
 * Finds circular features in the current inspection image: rings, centering targets and a guide
 * hole. It uses template matching, contour analysis, circle fitting and an ML object detector. The
 * template searches rely on shared fields. Each calls makeTemplate to set _template_img, matches
 * into _match_img and appends hits to _dummy_found_dlist, which is not cleared here. The ML path
 * crops the capture, runs the predictor and maps boxes back through _centering_pre_transform. It
 * then filters boxes by width against the reference cladding pixel sizes and returns centers in
 * the capture's coordinates.
 */
using Microsoft.ML;
using Microsoft.ML.Data;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvoDor.Insp
{
    public partial class ImageProcess
    {
        /// <summary>
        /// Finds the center of the largest bright region inside the inscribed circle of _color_img
        /// by fitting a circle to its contour points. Returns a default CenterItem when no contour
        /// exceeds 30000 px of area.
        /// </summary>
        CenterItem _center_confirm_do()
        {
            // Working on a clone keeps _color_img unchanged by the in-place blur below.
            Mat t = _color_img.Clone();
            int x = t.Width / 2;
            int y = t.Height / 2;
            // White everywhere except a black disk whose radius is half the image width; combined
            // with the border frame, it marks the area to blank after thresholding.
            Mat cir_img = new Mat(t.Size(), MatType.CV_8UC1, Scalar.White);
            Cv2.Circle(cir_img, new OpenCvSharp.Point(x, y), x, Scalar.Black, -1);

            // White disk 10 px smaller than the inscribed circle, with a thick black frame drawn
            // on it below. Only contour points on its white pixels go to the fit, so edges created
            // by the circular cut-off are left out.
            Mat cir_img_integrate = new Mat(t.Size(), MatType.CV_8UC1, Scalar.Black);
            Cv2.Circle(cir_img_integrate, new OpenCvSharp.Point(x, y), x - 10, Scalar.White, -1);

            Mat rec_img = new Mat(t.Size(), MatType.CV_8UC1, new Scalar(0));
            int color = 10;
            // `color` is used as the line thickness here, giving a white frame along the image
            // edge.
            Cv2.Rectangle(rec_img, new Rect(0, 0, t.Width, t.Height), new Scalar(255), color);
            Cv2.Rectangle(cir_img_integrate, new Rect(0, 0, t.Width, t.Height), new Scalar(0), 30);

            Mat keep_img = new Mat();
            // keep_img covers everything outside the inscribed circle plus the frame. Zeroing
            // these pixels after thresholding stops the outer boundary from forming the largest
            // contour.
            Cv2.BitwiseOr(cir_img, rec_img, keep_img);

            Cv2.GaussianBlur(t, t, new OpenCvSharp.Size(7, 7), 1.5);

            Mat thr_img = new Mat();
            // A pixel becomes 255 when it is brighter than the mean of its 21×21 neighborhood
            // minus 5.
            Cv2.AdaptiveThreshold(t, thr_img, 255, AdaptiveThresholdTypes.MeanC, ThresholdTypes.Binary, 21, 5);
            thr_img.SetTo(Scalar.All(0), keep_img);
            // Eight erosions followed by eight dilations remove thin bright strokes and small
            // specks while roughly restoring the size of large regions.
            Cv2.Erode(thr_img, thr_img, new Mat(), null, 8);
            Cv2.Dilate(thr_img, thr_img, new Mat(), null, 8);

            Point[][] contours;
            HierarchyIndex[] hier;
            Cv2.FindContours(thr_img, out contours, out hier, RetrievalModes.Tree, ContourApproximationModes.ApproxNone);
            // Only contours above 30000 px² qualify; the largest is taken, and the result is null
            // when none qualify.
            Point[] maxContour = contours.Where(c => Cv2.ContourArea(c) > 30000)
                                              .OrderByDescending(c => Cv2.ContourArea(c))
                                              .FirstOrDefault();
            if (maxContour != null)
            {
                List<Point2d> off_points = new List<Point2d>();
                foreach (Point pt in maxContour)
                {
                    // At takes the row first, hence Y before X.
                    if (cir_img_integrate.At<byte>(pt.Y, pt.X) > 0)
                    {
                        off_points.Add(new Point2d(pt.X, pt.Y));
                    }
                }
                var pts = off_points.Select(p => new Point2d(p.X, p.Y)).ToList();
                SolvoDor.Intf.SphereFitter fitter = new Intf.SphereFitter();
                var (center, radius) = fitter.FitCircle(pts);
                return new CenterItem(0, new Point(center.X, center.Y), radius);
            }
            else
            {
                // A default CenterItem tells the caller that no region was found.
                return new CenterItem();
            }
        }
        /// <summary>
        /// Finds one ring center with the template from makeTemplate and appends at most one hit to
        /// _dummy_found_dlist. Coating type 3 uses a contour-guided local match instead of a
        /// whole-image match.
        /// </summary>
        void _distance_ring_search()
        {
            Point maxLoc = new Point();
            Point center = new Point();
            makeTemplate();
            // Half the template size turns a match location, which is a top-left corner, into the
            // template center.
            Point half_img_size = new Point(InspecCommon._temp_width / 2.0, InspecCommon._temp_height / 2.0);
            double threshold_val = 0.93;
            if (InspecCommon._coating_type != 3)
            {
                // With CCoeffNormed the best match is the maximum, and only a score above 0.93 is
                // accepted.
                Cv2.MatchTemplate(_gaus_img, _template_img, _match_img, TemplateMatchModes.CCoeffNormed);
                Cv2.MinMaxLoc(_match_img, out _, out double maxVal, out _, out maxLoc);
                if (maxVal > threshold_val)
                {
                    center.X = maxLoc.X + half_img_size.X;
                    center.Y = maxLoc.Y + half_img_size.Y;
                    // The recorded radius is half the template width, not a measured value.
                    _dummy_found_dlist.Add(new CenterItem(0, center, half_img_size.X));
                }
            }
            else
            {
                Mat t1 = new Mat();
                // The inverse threshold turns pixels at or below 80 white, so dark blobs become
                // the contours.
                Cv2.Threshold(_color_img, t1, 80, 255, ThresholdTypes.BinaryInv);
                Point[][] contours = Cv2.FindContoursAsArray(t1, RetrievalModes.External, ContourApproximationModes.ApproxNone);
                Point2f fp = new Point2f();
                int add = 0;
                for (int i = 0; i < contours.Length; i++)
                {
                    double area = Cv2.ContourArea(contours[i]);
                    // Only the first external contour with area strictly between 35000 and 50000
                    // is used; the loop breaks after it in every case.
                    if (area > 35000 && area < 50000)
                    {
                        Cv2.MinEnclosingCircle(contours[i], out fp, out _dummy_radius);
                        // A circle whose center has both coordinates non-positive, or whose radius
                        // is not positive, ends the loop without shifting fp.
                        if ((fp.X <= 0 && fp.Y <= 0) || _dummy_radius <= 0)
                        {
                            break;
                        }
                        else
                        {
                            _dummy_radius += add;
                            // fp moves from the circle center to the top-left of a square window.
                            // Its half-side is the enclosing radius when that exceeds half the
                            // template, otherwise half the template, so the template still fits.
                            // Example: template 200 wide, enclosing radius 90 at (500,400) gives
                            // radius 100 and fp (400,300).
                            if (_dummy_radius > half_img_size.X)
                            {
                                fp.X -= _dummy_radius;
                                fp.Y -= _dummy_radius;
                            }
                            else
                            {
                                fp.X -= half_img_size.X;
                                fp.Y -= half_img_size.Y;
                                _dummy_radius = half_img_size.X;
                            }
                        }
                        break;
                    }
                }
                // fp stays (0,0) when no contour fell in the area band, and then nothing is
                // appended.
                if (fp.X > 0 || fp.Y > 0)
                {
                    int rad = (int)Math.Round(_dummy_radius);
                    int d = rad * 2;
                    // The square has a side of twice the rounded radius, starting at the shifted
                    // fp. It has to lie inside _color_img for Clone to succeed.
                    Rect r = new Rect(
                                (int)Math.Round(fp.X),    // x (int)
                                (int)Math.Round(fp.Y),    // y (int)
                                d, d);
                    Mat cp_img = _color_img.Clone(r);
                    // The circular mask keeps only the disk inscribed in the crop, so the corners
                    // of masked stay black.
                    var msk = new Mat(d, d, MatType.CV_8UC1, new Scalar(0));
                    Cv2.Circle(msk, new OpenCvSharp.Point(rad, rad), rad, new Scalar(255), -1);

                    var masked = new Mat();
                    cp_img.CopyTo(masked, msk);
                    // Histogram equalization and a light blur normalize the disk before matching.
                    Cv2.EqualizeHist(masked, masked);
                    Cv2.GaussianBlur(masked, masked, new Size(3, 3), 1.0);
                    Mat match_img = new Mat();
                    // In the example above, the crop is 200×200, the same as the template, so the
                    // match map is 1×1 and maxLoc is (0,0).
                    Cv2.MatchTemplate(masked, _template_img, match_img, TemplateMatchModes.CCoeffNormed);

                    Cv2.MinMaxLoc(match_img, out _, out double maxVal, out _, out maxLoc);
                    // Crop origin plus half the template plus the match offset gives image
                    // coordinates; in the example, 400 + 100 + 0 = 500, the circle center. No
                    // score threshold applies on this path.
                    center.X = (int)Math.Round(fp.X) + half_img_size.X + maxLoc.X - add;
                    center.Y = (int)Math.Round(fp.Y) + half_img_size.Y + maxLoc.Y - add;
                    _dummy_found_dlist.Add(new CenterItem(0, center));
                }
            }
        }
        /// <summary>
        /// Builds an edge image _wb_img, matches the focus-dependent template and appends hits to
        /// _dummy_found_dlist: several when _inspection_cam2 is set, at most one otherwise. It also
        /// resets _radius_diff_sum.
        /// </summary>
        void _distance_ring_search2()
        {
            Point maxLoc = new Point();
            Point center = new Point();
            _radius_diff_sum = 0;
            makeTemplate(InspecCommon._current_focus);
            Point half_img_size = new Point(InspecCommon._temp_width / 2.0, InspecCommon._temp_height / 2.0);
            Mat _wb_img = new Mat();
            Mat blur = new Mat();
            int x, y;
            Point offset;
            // The edge path runs when no profile is selected or claddingDiameter is below 300.
            // Short-circuit evaluation keeps profileList from being indexed with -1.
            if (InspecCommon._profile_idx == -1 || Data.DataList.profileList[InspecCommon._profile_idx].claddingDiameter < 300)
            {
                offset = new Point(_color_img.Cols / 2, _color_img.Rows / 2);
                Mat work_img = _gaus_img.Clone();
                Mat msk1 = new Mat(work_img.Rows, work_img.Cols, MatType.CV_8UC1, new Scalar(0));
                // A disk mask with radius half the rows, centered in the image; pixels outside it
                // stay 0 in blur.
                Cv2.Circle(msk1, offset, work_img.Rows / 2, new Scalar(255), -1);
                work_img.CopyTo(blur, msk1);
                // x is the adaptive block size and y the subtracted constant for all four
                // thresholds below.
                x = 7;
                y = 4;
                Mat adap_l = new Mat();
                // Each kernel is filtered into signed 16-bit so negative responses survive.
                // ConvertTo then adds 128, so a zero response becomes mid-gray, and saturates
                // values to 0..255.
                Cv2.Filter2D(blur, adap_l, MatType.CV_16S, _edge_Mat_ContourRemoveKernel);
                adap_l.ConvertTo(adap_l, MatType.CV_8U, 1.0, 128);
                Mat adap_r = new Mat();
                Cv2.Filter2D(blur, adap_r, MatType.CV_16S, _edge_Mat_ContourRemoveKernel2);
                adap_r.ConvertTo(adap_r, MatType.CV_8U, 1.0, 128);
                Mat adap_u = new Mat();
                Cv2.Filter2D(blur, adap_u, MatType.CV_16S, _edge_Mat_ContourRemoveKernel3);
                adap_u.ConvertTo(adap_u, MatType.CV_8U, 1.0, 128);
                Mat adap_b = new Mat();
                Cv2.Filter2D(blur, adap_b, MatType.CV_16S, _edge_Mat_CannyFilter);
                adap_b.ConvertTo(adap_b, MatType.CV_8U, 1.0, 128);
                // After the Binary threshold and BitwiseNot, a pixel is white only when it is at
                // most its Gaussian-weighted 7×7 mean minus 4.
                Cv2.AdaptiveThreshold(adap_l, adap_l, 255, AdaptiveThresholdTypes.GaussianC, ThresholdTypes.Binary, x, y);
                Cv2.BitwiseNot(adap_l, adap_l);
                Cv2.AdaptiveThreshold(adap_r, adap_r, 255, AdaptiveThresholdTypes.GaussianC, ThresholdTypes.Binary, x, y);
                Cv2.BitwiseNot(adap_r, adap_r);
                Cv2.AdaptiveThreshold(adap_u, adap_u, 255, AdaptiveThresholdTypes.GaussianC, ThresholdTypes.Binary, x, y);
                Cv2.BitwiseNot(adap_u, adap_u);
                Cv2.AdaptiveThreshold(adap_b, adap_b, 255, AdaptiveThresholdTypes.GaussianC, ThresholdTypes.Binary, x, y);
                Cv2.BitwiseNot(adap_b, adap_b);
                // The three ORs merge all four edge maps into adap_r.
                Cv2.BitwiseOr(adap_l, adap_r, adap_l);
                Cv2.BitwiseOr(adap_u, adap_b, adap_u);
                Cv2.BitwiseOr(adap_l, adap_u, adap_r);
                if (!InspecCommon._inspection_cam2)
                {
                    Mat edge = new Mat();
                    // Canny edges are added only when _inspection_cam2 is false.
                    Cv2.Canny(_gaus_img, edge, 50, 30,3,false);
                    Cv2.BitwiseOr(adap_r, edge, adap_r);
                }
                // _wb_img holds the inverse: dark edges on a white background, the form matched
                // against the template.
                Cv2.BitwiseNot(adap_r, _wb_img);
                if (!InspecCommon._inspection_cam2)
                {
                    // One erosion then one dilation with the default 3×3 element removes small
                    // white specks. The camera-2 branch dilates twice then erodes once, widening
                    // white areas and thinning dark edge lines.
                    Cv2.Erode(_wb_img, _wb_img, new Mat());
                    Cv2.Dilate(_wb_img, _wb_img, new Mat());
                }
                else
                {
                    Cv2.Dilate(_wb_img, _wb_img, new Mat(), null, 2);
                    Cv2.Erode(_wb_img, _wb_img, new Mat());
                }
            }
            else
            {
                // This path sets _jig_mode to 2 and overwrites _gray_img as side effects.
                InspecCommon._jig_mode = 2;
                Cv2.BitwiseNot(_color_img, _gray_img);
                Mat bin = new Mat();
                // InRange keeps inverted gray values from 60 to 170 inclusive; the AND copies
                // those pixel values and zeroes the rest.
                Cv2.InRange(_gray_img, new Scalar(60), new Scalar(170), bin);
                Cv2.BitwiseAnd(_gray_img, bin, _wb_img);
            }
            Cv2.MatchTemplate(_wb_img, _template_img, _match_img, TemplateMatchModes.CCoeffNormed);
            // Camera 2 accepts scores of at least 0.85 and may collect several hits; otherwise one
            // hit above 0.87 is taken.
            double th = InspecCommon._inspection_cam2 ? 0.85 : 0.87;
            int len = InspecCommon._inspection_cam2 ? 5 : 2;
            if (InspecCommon._inspection_cam2)
            {
                int mm = 0;
                while (true)
                {
                    Cv2.MinMaxLoc(_match_img, out _, out double maxVal, out _, out maxLoc);
                    if (maxVal >= th)
                    {
                        center.X = maxLoc.X + half_img_size.X;
                        center.Y = maxLoc.Y + half_img_size.Y;
                        _dummy_found_dlist.Add(new CenterItem(mm++, center, half_img_size.X));
                        // Zeroes a region of the match map starting half a template before the
                        // peak and spanning two template sizes. The next MinMaxLoc then lands on a
                        // different ring.
                        Rect mr = new Rect(new OpenCvSharp.Point(maxLoc.X - half_img_size.X, maxLoc.Y - half_img_size.Y), new Size(InspecCommon._temp_width * 2, InspecCommon._temp_height * 2));
                        Cv2.Rectangle(_match_img, mr, new Scalar(0), -1);
                        // The count includes entries already in _dummy_found_dlist, so the loop
                        // stops once the list holds more than len items. It also stops when the
                        // best remaining score falls below th.
                        if (_dummy_found_dlist.Count > len)
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                Cv2.MinMaxLoc(_match_img, out _, out double maxVal, out _, out maxLoc);
                if (maxVal > th)
                {
                    center.X = maxLoc.X + half_img_size.X;
                    center.Y = maxLoc.Y + half_img_size.Y;
                    _dummy_found_dlist.Add(new CenterItem(0, center, half_img_size.X));
                }
            }
        }
        /// <summary>
        /// Runs the detector on cap_img, cropped at its borders in some modes, and returns centers
        /// of boxes with the class and width expected for gathering. bb only changes the margins
        /// for mode 0.
        /// </summary>
        List<CenterItem> _centering_buffer_search(Mat cap_img, int gathering, bool bb = false)
        {
            List<CenterItem> dummy_buff_dlist = new List<CenterItem>();
            Mat crop_img = null;
            int sx = 0;
            int sy = 0;
            string _selected_class = string.Empty;
            // gathering sets the crop margins sx/sy and the label to keep: 0 and 7 use UpCl, 1
            // uses DnCl, and other values keep zero margins.
            switch (gathering)
            {
                case 0:
                    if (!bb)
                    {
                        if (!InspecCommon._inspection_sw_one_shot)
                        {
                            sx = 1000;
                            sy = 500;
                        }
                        else
                        {
                            sx = 1000;
                            sy = 800;
                        }
                    }
                    else
                    {
                        if (!InspecCommon._inspection_sw_one_shot)
                        {
                            // With bb set outside one-shot mode the margins are zero, so the whole
                            // image is used even in super-wide mode.
                            sx = 0;
                            sy = 0;
                        }
                        else
                        {
                            sx = 1000;
                            sy = 800;
                        }
                    }
                    _selected_class = Global.CnsMgr.Model.UpCl;
                    break;
                case 1:
                    sx = 500;
                    sy = 400;
                    _selected_class = Global.CnsMgr.Model.DnCl;
                    break;
                case 7:
                    sx = 400;
                    sy = 250;
                    _selected_class = Global.CnsMgr.Model.UpCl;
                    break;
            }
            // Cropping removes sx from the left and right and sy from the top and bottom. For
            // example, 5000×3000 with sx 1000 and sy 500 gives the rectangle (1000,500,3000,2000).
            // Width and height must stay positive.
            if (cap_img.Cols > 4000 && InspecCommon._inspection_super_wide || InspecCommon._inspection_sw_one_shot)
            {
                if (sx != 0 && sy != 0)
                {
                    int width = cap_img.Cols - sx * 2;
                    int height = cap_img.Rows - sy * 2;
                    crop_img = cap_img[new Rect(sx, sy, width, height)].Clone();
                }
                else
                {
                    crop_img = cap_img.Clone();
                }
            }
            else
            {
                crop_img = cap_img.Clone();
            }

            try
            {
                // The crop is PNG-encoded into a stream to build the MLImage the model input
                // takes.
                using (var stream = crop_img.ToMemoryStream(".png"))
                {
                    WelraRex.ModelInput sampleData = new WelraRex.ModelInput()
                    {
                        Image = MLImage.CreateFromStream(stream),
                    };
                    var items = new List<WelraRex.ModelInput>() { sampleData };
                    var input_data = _mlcontext_predict.Data.LoadFromEnumerable(items);
                    var pred_data = _predict_ai.Transform(input_data);
                    // Only the first prediction is used, since a single image is submitted.
                    var preds = _mlcontext_predict.Data.CreateEnumerable<WelraRex.ModelOutput>(pred_data, false).ToList();
                    var res = preds.FirstOrDefault();

                    if (res != null)
                    {
                        int big_loop = 4;
                        var is_sw_super_jig = InspecCommon._inspection_cam2 && InspecCommon._inspection_super_wide;
                        double core_w_ref = 0;
                        if (is_sw_super_jig)
                        {
                            core_w_ref = InspecCommon._sel_jig.dbl_spc;
                        }
                        int no_over_margin = 0, left_margin = 0, right_margin = 0;
                        // The margins are 10%, 20% and, for cam2 only, 30% of the active camera's
                        // reference cladding width; cam1 leaves no_over_margin at 0. Example:
                        // _ref_cladding_pixel2 200 gives 20, 40 and 60.
                        if (InspecCommon.cam1._active)
                        {
                            left_margin = (int)Math.Round(InspecCommon._ref_cladding_pixel1 * 0.1);
                            right_margin = (int)Math.Round(InspecCommon._ref_cladding_pixel1 * 0.2);
                        }
                        else if (InspecCommon.cam2._active)
                        {
                            left_margin = (int)Math.Round(InspecCommon._ref_cladding_pixel2 * 0.1);
                            right_margin = (int)Math.Round(InspecCommon._ref_cladding_pixel2 * 0.2);
                            no_over_margin = (int)Math.Round(InspecCommon._ref_cladding_pixel2 * 0.3);
                        }
                        int norm_x = 800;
                        int norm_y = 600;
                        // Gets the scale and padding used to fit the image into 800×600; the loop
                        // below inverts them to map boxes back to crop pixels.
                        _centering_pre_transform(sampleData.Image.Width, sampleData.Image.Height, norm_x, norm_y, out float px_ofs_x, out float px_ofs_y, out float norm_ratio);
                        if (res.PredictedBoundingBoxes != null && res.PredictedBoundingBoxes.Length > 0)
                        {
                            int ejam = 0;
                            // The score cut-off is 0.5 in one-shot mode and 0.7 otherwise.
                            float det_score = InspecCommon._inspection_sw_one_shot ? 0.5f : 0.7f;
                            // Boxes are packed four floats per detection, so l steps by 4 and
                            // outter = l/4 indexes the labels and scores.
                            for (int l = 0; l < res.PredictedBoundingBoxes.Length; l += big_loop)
                            {
                                int outter = l / big_loop;
                                if (res.PredictedLabel[outter].Equals(_selected_class))
                                {
                                    if (res.Score[outter] >= det_score)
                                    {
                                        // Removes the padding and divides by the ratio, then turns
                                        // the right and bottom values into width and height. With
                                        // ratio 0.4 and pad_y 100, a top of 150 maps to (150 −
                                        // 100) / 0.4 = 125.
                                        res.PredictedBoundingBoxes[l] = (res.PredictedBoundingBoxes[l] - px_ofs_x) / norm_ratio;
                                        res.PredictedBoundingBoxes[l + 1] = (res.PredictedBoundingBoxes[l + 1] - px_ofs_y) / norm_ratio;
                                        res.PredictedBoundingBoxes[l + 2] = (res.PredictedBoundingBoxes[l + 2] - px_ofs_x) / norm_ratio - res.PredictedBoundingBoxes[l];
                                        res.PredictedBoundingBoxes[l + 3] = (res.PredictedBoundingBoxes[l + 3] - px_ofs_y) / norm_ratio - res.PredictedBoundingBoxes[l + 1];
                                        Rect2f rbox = new Rect2f();
                                        rbox.Left = res.PredictedBoundingBoxes[l];
                                        rbox.Top = res.PredictedBoundingBoxes[l + 1];
                                        rbox.Width = res.PredictedBoundingBoxes[l + 2];
                                        rbox.Height = res.PredictedBoundingBoxes[l + 3];
                                        if (!InspecCommon._inspection_super_wide)
                                        {
                                            if (gathering < 7)
                                            {
                                                // Outside super-wide mode, for modes 0 and 1, the
                                                // width must lie strictly between ref2 − left_margin
                                                // and ref2 + no_over_margin; with ref2 200 on cam2
                                                // that is 180 to 260.
                                                if (InspecCommon._ref_cladding_pixel2 + no_over_margin > rbox.Width
                                                    && InspecCommon._ref_cladding_pixel2 - left_margin < rbox.Width)
                                                {
                                                    // The center is the box middle and the radius half
                                                    // the box width, rounded; ejam numbers the accepted
                                                    // boxes in order.
                                                    dummy_buff_dlist.Add(new CenterItem(ejam++, new Point((rbox.Left + (rbox.Width / 2.0)), (rbox.Top + (rbox.Height / 2.0))), (int)Math.Round(rbox.Width / 2.0)));
                                                }
                                            }
                                            else
                                            {
                                                // Mode 7 accepts widths strictly between 300 and 480
                                                // px, independent of the reference.
                                                if (rbox.Width < 480 && rbox.Width > 300)
                                                {
                                                    dummy_buff_dlist.Add(new CenterItem(ejam++, new Point((rbox.Left + (rbox.Width / 2.0)), (rbox.Top + (rbox.Height / 2.0))), (int)Math.Round(rbox.Width / 2.0)));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // In super-wide mode cam1 allows ±10% of ref1, while
                                            // cam2 allows −10% to +20% of ref2, e.g. 180 to 240
                                            // for ref2 200.
                                            if (InspecCommon.cam1._active)
                                            {
                                                if (InspecCommon._ref_cladding_pixel1 + left_margin > rbox.Width && InspecCommon._ref_cladding_pixel1 - left_margin < rbox.Width)
                                                {
                                                    dummy_buff_dlist.Add(new CenterItem(ejam++, new Point((rbox.Left + (rbox.Width / 2.0)), (rbox.Top + (rbox.Height / 2.0))), (int)Math.Round(rbox.Width / 2.0)));
                                                }
                                            }
                                            else
                                            {
                                                if (InspecCommon.cam2._active)
                                                {
                                                    if (InspecCommon._ref_cladding_pixel2 + right_margin > rbox.Width && InspecCommon._ref_cladding_pixel2 - left_margin < rbox.Width)
                                                    {
                                                        dummy_buff_dlist.Add(new CenterItem(ejam++, new Point((rbox.Left + (rbox.Width / 2.0)), (rbox.Top + (rbox.Height / 2.0))), (int)Math.Round(rbox.Width / 2.0)));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Adds the crop offset back so centers are in cap_img coordinates. The
                            // condition matches the one that chose to crop, and sx/sy are 0 when
                            // the full image was kept.
                            if ((cap_img.Cols > 4000 && InspecCommon._inspection_super_wide) || InspecCommon._inspection_sw_one_shot)
                            {
                                for (int i = 0; i < dummy_buff_dlist.Count; i++)
                                {
                                    dummy_buff_dlist[i].point.X += sx;
                                    dummy_buff_dlist[i].point.Y += sy;
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            return dummy_buff_dlist;
        }
        /// <summary>
        /// Fits an image into dw×dh while keeping its aspect. ratio is the smaller of the two
        /// scales, and the slack on the other axis is split evenly as padding. Example: 2000×1000
        /// into 800×600 gives rw 0.4, rh 0.6, ratio 0.4, pad_x 0 and pad_y (600 − 400) / 2 = 100.
        /// </summary>
        void _centering_pre_transform(float width, float height, float dw, float dh,
                                out float pad_x, out float pad_y, out float ratio)
        {
            float rw = dw / width;
            float rh = dh / height;
            pad_x = 0f; pad_y = 0f;
            // Equal scales take the else branch, where pad_y works out to 0.
            if (rh < rw)
            {
                ratio = rh;
                pad_x = (dw - width * ratio) / 2;
            }
            else
            {
                ratio = rw;
                pad_y = (dh - height * ratio) / 2;
            }
        }
        /// <summary>
        /// Sets _product_item to the center of camera 2's frame, using integer halves of its width
        /// and height, and returns that point.
        /// </summary>
        public Point forcedCenter()
        {
            _product_item = new CenterItem(0, new Point(InspecCommon.cam2._width / 2, InspecCommon.cam2._height / 2));
            return _product_item.point;
        }
        /// <summary>
        /// Passes the angle straight to the ML guide-hole search.
        /// </summary>
        public Point findGuideHoleCircle(double _angle)
        {
            return findGuideHoleML(_angle);
        }
        /// <summary>
        /// Matches _gaus_img against a synthetic dark disk to find the guide hole and returns (0,0)
        /// unless the score exceeds 0.85. Overwrites _gaus_img and _match_img.
        /// </summary>
        Point guide_hole_ellipse()
        {
            Cv2.GaussianBlur(_color_img, _gaus_img, new Size(InspecCommon._gaus_val1, InspecCommon._gaus_val1), InspecCommon._gaus_val2, InspecCommon._gaus_val2);
            // The disk diameter is 340 px for connector_id 10 and 700 otherwise. um2px(250) is
            // added to the template side so a gray margin surrounds the disk.
            int sz = InspecCommon._sel_jig.connector_id == 10 ? 340 : 700;
            int rad = sz / 2;
            sz += InspecCommon.um2px(250);
            // A background of 100 and a disk of 40 model a dark hole on a lighter surround.
            Mat cir_img = new Mat(new Size(sz, sz), MatType.CV_8UC1, Scalar.All(100));
            // sz now holds half the template side, which serves both as the disk center and as the
            // shift from match corner to center.
            sz = sz / 2;
            Cv2.Circle(cir_img, new OpenCvSharp.Point(sz, sz), rad, Scalar.All(40), -1);
            Point center = new Point();

            double threshold_val = 0.85;
            Cv2.MatchTemplate(_gaus_img, cir_img, _match_img, TemplateMatchModes.CCoeffNormed);
            Cv2.MinMaxLoc(_match_img, out _, out double maxVal, out _, out Point maxLoc);
            if (maxVal > threshold_val)
            {
                center.X = maxLoc.X + sz;
                center.Y = maxLoc.Y + sz;
            }
            return center;
        }
        /// <summary>
        /// Accepts the guide hole only when findCircleML(7) returns exactly one item and
        /// isMovedForAngleML approves its point for _angle. Zero items, several items or a rejected
        /// item all give (0,0).
        /// </summary>
        public Point findGuideHoleML(double _angle)
        {
            List<CenterItem> dummy_buff_dlist = findCircleML(7);

            Point center = new Point();
            if (dummy_buff_dlist.Count == 1)
            {
                Point _src_pt = dummy_buff_dlist[0].point;
                if (isMovedForAngleML(_src_pt, _angle))
                {
                    center.X = dummy_buff_dlist[0].point.X;
                    center.Y = dummy_buff_dlist[0].point.Y;
                    return center;
                }
                else
                {
                    return new Point();
                }
            }
            else
            {
                return new Point();
            }
        }

    }
}
