/*
 * Draws inspection results onto a BGR copy of the grayscale frame and, for reports, crops and
 * saves one labelled result image per mark. Matcolorize(ProfileItem) builds the on-screen result.
 * It can first boost contrast inside a cladding-sized circle around each mark, then overlays
 * defects, scratches and identifiers. In support mode 1 it fills positionList on the first overlay
 * pass and, once isIfData is set, highlights the entry chosen by _support_index. The two-argument
 * overload redraws from scratch without contrast, crops around each mark and writes PNG files and
 * rviewList bitmaps. Both overloads share grayImage, colorImage, baseImage and multiList.
 */
using SolvoDor.Algo;
using SolvoDor.Data;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;

namespace SolvoDor.Insp;

public partial class ImageProcess
{
    /// <summary>
    /// 결과 이미지 처리
    /// </summary>
    /// <param name="b">프로파일 정보</param>
    /// <returns>컬러 이미지</returns>
    private Mat Matcolorize(ProfileItem b)
    {
        // colorImage stays an unannotated BGR copy of the frame; all drawing goes to the clone in
        // baseImage, which is what the raw save in the thumbnail overload relies on.
        Cv2.CvtColor(grayImage, colorImage, ColorConversionCodes.GRAY2BGR); baseImage = colorImage.Clone();
        if (contrast > 0)
        {
            // The mask is 255 inside a filled circle around every mark and 0 elsewhere, so each
            // contrast mode changes only the fibre faces and leaves the background as it was.
            Mat mask_img = new Mat(grayImage.Rows, grayImage.Cols, MatType.CV_8UC1, new Scalar(0));
            // The cladding diameter is given in micrometres; its pixel size becomes both the
            // circle diameter and the side of the square region used by mode 2.
            int pixSize = InspecCommon.um2px(b.claddingDiameter);
            int radius = pixSize / 2;

            for (int i = 0; i < multiList.Count; i++)
            {
                Cv2.Circle(mask_img, multiList[i].point, radius, new Scalar(255), -1, LineTypes.Link8, 0);
            }

            // The inverted mask selects the background, so img_out holds the colour frame with
            // every circle blacked out, ready to be added to an image that is non-zero only inside
            // the circles.
            Mat mask_not = new Mat();
            Cv2.BitwiseNot(mask_img, mask_not);
            Mat img_out = new Mat(grayImage.Rows, grayImage.Cols, MatType.CV_8UC3, new Scalar(0));
            // CopyTo with a mask into a new Mat allocates the destination zero-filled, so pixels
            // outside the mask stay 0; the Add calls below depend on this to combine the two
            // halves without overlap.
            baseImage.CopyTo(img_out, mask_not);

            Mat proc_img = new Mat();

            switch (contrast)
            {
                case 1: // 랜덤 프로파일(컬러 이미지)
                    // The result of MakeRandProfilImage is read from afImage; only the part inside
                    // the circles is kept and then summed with the blacked-out background.
                    MakeRandProfilImage();    // 랜덤 프로파일
                    afImage.CopyTo(proc_img, mask_img);
                    Cv2.CvtColor(proc_img, proc_img, ColorConversionCodes.GRAY2BGR);
                    Cv2.Add(img_out, proc_img, baseImage);
                    break;
                case 2: // PC 템플릿(다중)
                    // Mode 2 works only on the first mark, using a pixSize square centred on it;
                    // the other circles in baseImage keep their unmodified colour pixels.
                    Mat ori = new Mat(grayImage, new Rect(multiList[0].point.X - radius, multiList[0].point.Y - radius, pixSize, pixSize));
                    if (mask_img != null) mask_img.Release();
                    // The full-frame mask is replaced by one sized to the square, with a circle
                    // centred at (radius, radius), so the mask matches the region-of-interest
                    // coordinates.
                    mask_img = new Mat(ori.Rows, ori.Cols, MatType.CV_8UC1, new Scalar(0));
                    Cv2.Circle(mask_img, new Point(radius, radius), radius, new Scalar(255), -1, LineTypes.Link8, 0);
                    ori.CopyTo(proc_img, mask_img);
                    Cv2.BitwiseNot(mask_img, mask_not);
                    int dx = 0, dy = 0, id = 0;
                    // CheckHistogram fills dx, dy and id from the masked face, and HistMatching
                    // uses dy and id to remap it; dx is not used here.
                    CheckHistogram(proc_img, 5, ref dx, ref dy, ref id);
                    proc_img = HistMatching(proc_img, dy, id);
                    // After matching, the original pixels outside the circle are copied back so
                    // the square's corners show the unaltered image.
                    ori.CopyTo(proc_img, mask_not);   // copy inverse
                    Cv2.CvtColor(proc_img, proc_img, ColorConversionCodes.GRAY2BGR);
                    // The processed square is written back into baseImage at the same rectangle it
                    // was cut from.
                    baseImage[new Rect(multiList[0].point.X - radius, multiList[0].point.Y - radius, pixSize, pixSize)] = proc_img;

                    break;
                case 3: // 단순 이퀄라이징
                    Mat ori_img = new Mat();
                    grayImage.CopyTo(ori_img, mask_img);    // 원본 데이터
                    // Equalization runs on the whole masked frame, so the zeroed pixels outside
                    // the circles are part of the histogram it equalizes.
                    Cv2.EqualizeHist(ori_img, ori_img);   // 평활화
                    Cv2.CvtColor(ori_img, ori_img, ColorConversionCodes.GRAY2BGR);
                    Cv2.Add(img_out, ori_img, baseImage);
                    break;
            }
        }

        // 불량 정보 이미지 그리기
        if (overlay)
        {
            // zIdx numbers positionList entries across all marks, defects and scratches alike; it
            // advances only when an entry is actually recorded.
            int zIdx = 0;

            for (int m = 0; m < multiList.Count; m++)
            {
                DrawMarkInfo(multiList[m].point, b);

                if (b.detect_defects)
                {
                    for (int i = 0; i < multiList[m].inspectList.Count; i++)
                    {
                        for (int j = 0; j < multiList[m].inspectList[i].resultList.Count; j++)
                        {
                            for (int k = 0; k < multiList[m].inspectList[i].resultList[j].defectsInfo.Count; k++)
                            {
                                // Only zones below zoneCount get type colours. Bright-large and
                                // dark-small defects are red in zone 0 and yellow or lime in later
                                // zones, and defects in zones at or beyond zoneCount get a fixed
                                // BGR colour of (255,255,0).
                                if (i < b.zoneCount)
                                {
                                    switch (multiList[m].inspectList[i].resultList[j].defectsInfo[k].type)
                                    {
                                        case DefectType.BrightSmall: Cv2.FillConvexPoly(baseImage, multiList[m].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), redColor, LineTypes.Link8, 0); break;
                                        case DefectType.BrightLarge: Cv2.FillConvexPoly(baseImage, multiList[m].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), (i > 0) ? yellowColor : redColor, LineTypes.Link8, 0); break;
                                        case DefectType.DarkSmall: Cv2.FillConvexPoly(baseImage, multiList[m].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), (i > 0) ? limeColor : redColor, LineTypes.Link8, 0); break;
                                        case DefectType.DarkLarget: Cv2.FillConvexPoly(baseImage, multiList[m].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), orangeColor, LineTypes.Link8, 0); break;
                                        case DefectType.Edge: Cv2.FillConvexPoly(baseImage, multiList[m].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), cyanColor, LineTypes.Link8, 0); break;
                                        case DefectType.Contamination: Cv2.FillConvexPoly(baseImage, multiList[m].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), magentaColor, LineTypes.Link8, 0); break;
                                    }

                                    // v2.0.0 class
                                    if (InspecCommon._support_mode == 1 && !isIfData)
                                    {
                                        PositionItem pi = new PositionItem();
                                        pi.idx = zIdx++;
                                        pi.type = 0;
                                        pi.pl = new List<System.Windows.Point>();
                                        // Type 0 marks a defect entry; its outline is kept in full
                                        // so the support view can trace it later.
                                        pi.um = multiList[m].inspectList[i].resultList[j].defectsInfo[k].diameter;

                                        foreach (Point pnt in multiList[m].inspectList[i].resultList[j].defectsInfo[k].pointList)
                                        {
                                            pi.pl.Add(new System.Windows.Point(pnt.X, pnt.Y));
                                        }

                                        positionList.Add(pi);
                                    }
                                }
                                else Cv2.FillConvexPoly(baseImage, multiList[m].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), new Scalar(255, 255, 0), LineTypes.Link8, 0);
                            }
                        }
                    }
                }

                // scratch
                if (b.detect_scratches)
                {
                    {
                        for (int j = 0; j < multiList[m].scratches.Count; j++)
                        {
                            Cv2.Line(baseImage, new Point(multiList[m].scratches[j].line.StartPoint.X, multiList[m].scratches[j].line.StartPoint.Y),
                                new Point(multiList[m].scratches[j].line.EndPoint.X, multiList[m].scratches[j].line.EndPoint.Y), legendaryColor, 1, LineTypes.Link8, 0);

                            // The origin segment is drawn in blue on top of the scratch line only
                            // when _scratches_origin is 1.
                            if (InspecCommon._scratches_origin == 1)
                            {
                                Cv2.Line(baseImage, new Point(multiList[m].scratches[j].origin.StartPoint.X, multiList[m].scratches[j].origin.StartPoint.Y),
                                    new Point(multiList[m].scratches[j].origin.EndPoint.X, multiList[m].scratches[j].origin.EndPoint.Y), Scalar.Blue, 1, LineTypes.Link8, 0);
                            }

                            // v2.0.0 class
                            if (InspecCommon._support_mode == 1 && !isIfData && multiList[m].scratches[j].width > 1)
                            {
                                PositionItem pi = new PositionItem();
                                pi.idx = zIdx++;
                                pi.type = 1;
                                pi.pl = new List<System.Windows.Point>();
                                pi.um = multiList[m].scratches[j].width * imageRatio;

                                pi.pl.Add(new System.Windows.Point((int)Math.Round(multiList[m].scratches[j].line.StartPoint.X), (int)Math.Round(multiList[m].scratches[j].line.StartPoint.Y)));
                                pi.pl.Add(new System.Windows.Point((int)Math.Round(multiList[m].scratches[j].line.EndPoint.X), (int)Math.Round(multiList[m].scratches[j].line.EndPoint.Y)));

                                positionList.Add(pi);
                            }
                        }

                        // Each kMatrixList entry is drawn as a closed quadrilateral: both
                        // endpoints of vec4p1, then both of vec4p2, then back to the first point.
                        // This block sits inside the per-mark loop, so the same shapes are redrawn
                        // once for every mark.
                        if (InspecCommon._support_mode == 3) // vector
                        {
                            for (int i = 0; i < kMatrixList.Count; i++)
                            {
                                Cv2.Line(baseImage, new Point(kMatrixList[i].vec4p1.Item0, kMatrixList[i].vec4p1.Item1), new Point(kMatrixList[i].vec4p1.Item2, kMatrixList[i].vec4p1.Item3), yellowColor, 1, LineTypes.Link8, 0);
                                Cv2.Line(baseImage, new Point(kMatrixList[i].vec4p1.Item2, kMatrixList[i].vec4p1.Item3), new Point(kMatrixList[i].vec4p2.Item0, kMatrixList[i].vec4p2.Item1), yellowColor, 1, LineTypes.Link8, 0);
                                Cv2.Line(baseImage, new Point(kMatrixList[i].vec4p2.Item0, kMatrixList[i].vec4p2.Item1), new Point(kMatrixList[i].vec4p2.Item2, kMatrixList[i].vec4p2.Item3), yellowColor, 1, LineTypes.Link8, 0);
                                Cv2.Line(baseImage, new Point(kMatrixList[i].vec4p2.Item2, kMatrixList[i].vec4p2.Item3), new Point(kMatrixList[i].vec4p1.Item0, kMatrixList[i].vec4p1.Item1), yellowColor, 1, LineTypes.Link8, 0);
                            }
                        }
                    }
                }

                // 식별코드
                string id = multiList[m].id;
                // The identifier is placed above the mark, 40 px left of centre and 18 px beyond
                // half the template height upward.
                Cv2.PutText(baseImage, id, new Point(multiList[m].point.X - 40, multiList[m].point.Y - InspecCommon._temp_height / 2 - 18), HersheyFonts.HersheyDuplex, 1.4, Scalar.White, 2, LineTypes.AntiAlias, false);
            }

            // Setting isIfData ends collection, and resetting _support_index to -1 means nothing
            // is highlighted until an index is chosen.
            if (InspecCommon._support_mode == 1 && !isIfData)
            {
                isIfData = true;
                InspecCommon._support_index = -1;
            }
            
        }

        // support image
        if (InspecCommon._support_mode == 1 && isIfData && InspecCommon._support_index > -1)
        {
            // prev starts at (0,0), and an X of 0 means "no start point yet". The first point only
            // sets the start, and each later point draws a segment from the previous one, so the
            // path is left open. A two-point scratch entry gives a single line.
            Point prev = new Point();
            foreach (System.Windows.Point pnt in positionList[InspecCommon._support_index].pl)
            {
                if (prev.X == 0)
                {
                    prev.X = (int)pnt.X;
                    prev.Y = (int)pnt.Y;
                }
                else
                {
                    Point point = new Point(pnt.X, pnt.Y);
                    Cv2.Line(baseImage, prev, point, Scalar.RoyalBlue, 3, LineTypes.Link8, 0);
                    prev = point;
                }
            }
        }

        // The returned Mat is the shared baseImage field, so it is overwritten by the next call to
        // either overload.
        return baseImage;
    }

    public void SaveResultImage(ProfileItem _profile, int _port_order)
    {
        // Calls the overload taking a port order, which writes the files and rviewList entries and
        // returns nothing.
        Matcolorize(_profile, _port_order);
    }

    /// <summary>
    /// 썸네일 이미지 생성
    /// </summary>
    private void Matcolorize(ProfileItem b, int c)
    {
        // The thumbnail is rebuilt from grayImage without any contrast mode, the support highlight
        // or identifier text, so it depends only on the inspection results.
        Cv2.CvtColor(grayImage, colorImage, ColorConversionCodes.GRAY2BGR); baseImage = colorImage.Clone();
        for (int p = 0; p < multiList.Count; p++)
        {
            DrawMarkInfo(multiList[p].point, b);

            if (b.detect_defects)
            {
                for (int i = 0; i < multiList[p].inspectList.Count; i++)
                {
                    for (int j = 0; j < multiList[p].inspectList[i].resultList.Count; j++)
                    {
                        for (int k = 0; k < multiList[p].inspectList[i].resultList[j].defectsInfo.Count; k++)
                        {
                            if (i < b.zoneCount)
                            {
                                switch (multiList[p].inspectList[i].resultList[j].defectsInfo[k].type)
                                {
                                    case DefectType.BrightSmall: Cv2.FillConvexPoly(baseImage, multiList[p].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), redColor, LineTypes.Link8, 0); break;
                                    case DefectType.BrightLarge: Cv2.FillConvexPoly(baseImage, multiList[p].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), (i > 0) ? yellowColor : redColor, LineTypes.Link8, 0); break;
                                    case DefectType.DarkSmall: Cv2.FillConvexPoly(baseImage, multiList[p].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), (i > 0) ? limeColor : redColor, LineTypes.Link8, 0); break;
                                    case DefectType.DarkLarget: Cv2.FillConvexPoly(baseImage, multiList[p].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), orangeColor, LineTypes.Link8, 0); break;
                                    case DefectType.Edge: Cv2.FillConvexPoly(baseImage, multiList[p].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), cyanColor, LineTypes.Link8, 0); break;
                                    case DefectType.Contamination: Cv2.FillConvexPoly(baseImage, multiList[p].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), magentaColor, LineTypes.Link8, 0); break;
                                }
                            }
                            else Cv2.FillConvexPoly(baseImage, multiList[p].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), new Scalar(255, 255, 0), LineTypes.Link8, 0);
                        }
                    }
                }
            }

            // scratch
            if (b.detect_scratches)
            {
                for (int j = 0; j < multiList[p].scratches.Count; j++)
                {
                    Cv2.Line(baseImage, new Point(multiList[p].scratches[j].line.StartPoint.X, multiList[p].scratches[j].line.StartPoint.Y),
                        new Point(multiList[p].scratches[j].line.EndPoint.X, multiList[p].scratches[j].line.EndPoint.Y), legendaryColor, 1, LineTypes.Link8, 0);
                }
            }

            // The crop is a window of twice the template size centred on the mark. For example,
            // with X=100 and _temp_width=150, x is -50, which clamps to 0 while w stays 300, so
            // the window covers 0..300. The far edge is then trimmed to the image width.
            int x = (int)Math.Round(multiList[p].point.X - InspecCommon._temp_width), y = (int)Math.Round(multiList[p].point.Y - InspecCommon._temp_height),
                w = (int)Math.Round(InspecCommon._temp_width * 2), h = (int)Math.Round(InspecCommon._temp_height * 2);
            x = (x < 0) ? 0 : x; y = (y < 0) ? 0 : y;
            w = ((x + w) > baseImage.Cols) ? baseImage.Cols - x : w; h = ((y + h) > baseImage.Rows) ? baseImage.Rows - y : h; // 폭 높이가 이미지 영역보다 넘어서지 않았는지 확인

            double scale_val; int pen_val;
            // Text size follows the template width: above 300 gives scale 2.4 with pen 2, above
            // 200 gives 1.8, otherwise 1.4 with pen 1.
            if (InspecCommon._temp_width > 300) { scale_val = 2.4; pen_val = 2; }
            else if (InspecCommon._temp_width > 200) { scale_val = 1.8; pen_val = 1; }
            else { scale_val = 1.4; pen_val = 1; };

            Scalar Usecolor = new Scalar();
            bool usePass = true; // 결함과 스크래치 모두 불량 판정이 나지 않았으면
            bool usePass_defect = true; // 결함 판정
            bool usePass_sc = true; // 스크래치 판정
            // One zone failing either check fails the whole mark; a value other than true counts
            // as a failure.
            for (int j = 0; j < multiList[p].zoneList.Count; j++)
            {
                if (multiList[p].zoneList[j].passesDefects != true) // 결함 판정이 불합격이면
                {
                    usePass = false; // 전체 결과 불합격
                    usePass_defect = false; // 결함 판정 불합격
                }
                if (multiList[p].zoneList[j].passesScratches != true) // 긁힘 판정이 불합격이면
                {
                    usePass = false; // 전체 결과 불합격
                    usePass_sc = false; // 긁힘 판정 불합격
                }
            }
            if (InspecCommon._jig_mode == 0)
            {
                // A defect failure takes priority over a scratch failure, giving orange before
                // red. A pass uses dark grey in this mode and light grey in the other.
                if (usePass && usePass_sc) //전부 합격 : 회색
                    Usecolor = new Scalar(55, 55, 55);
                else if (!usePass_defect) //결함 불합격
                    Usecolor = orangeColor;
                else if (!usePass_sc) // 긁힘 불합격
                    Usecolor = redColor;

                // Port 3 gives "P03".
                string str = string.Format("P{0:D2}", InspecCommon._sel_jig.portList[c].port);

                Cv2.PutText(baseImage, str, new Point(x + 5 * scale_val, y + 28 * scale_val), HersheyFonts.HersheyDuplex, scale_val, Usecolor, pen_val, LineTypes.AntiAlias, false);
            }
            else
            {
                if (usePass && usePass_sc) //전부 합격 : 회색
                    Usecolor = new Scalar(235, 235, 235);
                else if (!usePass_defect) //결함 불합격
                    Usecolor = orangeColor;
                else if (!usePass_sc) // 긁힘 불합격
                    Usecolor = redColor;

                // The label combines port and the one-based _mpo_index, so port 3 with _mpo_index
                // 1 gives "C03:02".
                string str = string.Format("C{0:D2}:{1:D2}", InspecCommon._sel_jig.portList[c].port, InspecCommon._mpo_index + 1);

                Cv2.PutText(baseImage, str, new Point(x + 5 * scale_val, y + 28 * scale_val), HersheyFonts.HersheyDuplex, scale_val, Usecolor, pen_val, LineTypes.AntiAlias, false);
            }

            // The annotated frame is cropped through a WPF bitmap and converted back to a Mat for
            // saving and for the view.
            System.Windows.Media.Imaging.CroppedBitmap cropped = new System.Windows.Media.Imaging.CroppedBitmap(baseImage.ToBitmapSource(), new System.Windows.Int32Rect(x, y, w, h));
            int saveSlotIdx = 0;
            if (InspecCommon._jig_mode == 0) saveSlotIdx = InspecCommon._sel_jig.portList[c].port;
            else saveSlotIdx = (((int)InspecCommon._sel_jig.dbl_spc) * c) + InspecCommon._mpo_index + 1;
            // The file name joins the measurement time, product, serial number and a two-digit
            // slot. Every mark in multiList uses the same c, so each iteration writes the same
            // path and rviewList slot, and the last mark's image remains.
            string imagePath = string.Format(@"{0}\{1}_{2}_{3}_{4:D2}_RESULT.png", InspecCommon._report_folder, InspecCommon._msr_datetime.ToString("yyyyMMddHHmmss"), InspecCommon._product_name, InspecCommon._serial_no, saveSlotIdx);
            Cv2.ImWrite(imagePath, cropped.ToMat());

            if (InspecCommon._raw_save)
            {
                string rawImagePath = string.Format(@"{0}\{1}_{2}_{3}_{4:D2}_RAW.png", InspecCommon._report_folder, InspecCommon._msr_datetime.ToString("yyyyMMddHHmmss"), InspecCommon._product_name, InspecCommon._serial_no, saveSlotIdx);
                // The raw image is cut from colorImage with the same rectangle, so it matches the
                // result crop without any overlays.
                Cv2.ImWrite(rawImagePath, new Mat(colorImage, new Rect(x, y, w, h)));
            }

            // rviewList is indexed from zero while slots start at 1, so saveSlotIdx must be at
            // least 1 to address an entry.
            rviewList[saveSlotIdx - 1].image_n = cropped.ToMat().ToWriteableBitmap();
        }
    }

    public void SaveMTResultImage(ProfileItem _profile, int _port_order, int[] _port_state)
    {
        // Passes the profile, port order and port states straight to LayoutReport.
        LayoutReport(_profile, _port_order, _port_state);
    }


}
