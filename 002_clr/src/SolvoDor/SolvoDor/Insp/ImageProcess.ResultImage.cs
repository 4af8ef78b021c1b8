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
        Cv2.CvtColor(jh, jf, ColorConversionCodes.GRAY2BGR); jg = jf.Clone();
        if (ma > 0)
        {
            Mat mask_img = new Mat(jh.Rows, jh.Cols, MatType.CV_8UC1, new Scalar(0));
            int pixSize = InspecCommon.um2px(b.claddingDiameter);
            int radius = pixSize / 2;

            for (int i = 0; i < li.Count; i++)
            {
                Cv2.Circle(mask_img, li[i].point, radius, new Scalar(255), -1, LineTypes.Link8, 0);
            }

            Mat mask_not = new Mat();
            Cv2.BitwiseNot(mask_img, mask_not);
            Mat img_out = new Mat(jh.Rows, jh.Cols, MatType.CV_8UC3, new Scalar(0));
            jg.CopyTo(img_out, mask_not);

            Mat proc_img = new Mat();

            switch (ma)
            {
                case 1: // 랜덤 프로파일(컬러 이미지)
                    MakeRandProfilImage();    // 랜덤 프로파일
                    ji.CopyTo(proc_img, mask_img);
                    Cv2.CvtColor(proc_img, proc_img, ColorConversionCodes.GRAY2BGR);
                    Cv2.Add(img_out, proc_img, jg);
                    break;
                case 2: // PC 템플릿(다중)
                    Mat ori = new Mat(jh, new Rect(li[0].point.X - radius, li[0].point.Y - radius, pixSize, pixSize));
                    if (mask_img != null) mask_img.Release();
                    mask_img = new Mat(ori.Rows, ori.Cols, MatType.CV_8UC1, new Scalar(0));
                    Cv2.Circle(mask_img, new Point(radius, radius), radius, new Scalar(255), -1, LineTypes.Link8, 0);
                    ori.CopyTo(proc_img, mask_img);
                    Cv2.BitwiseNot(mask_img, mask_not);
                    int dx = 0, dy = 0, id = 0;
                    CheckHistogram(proc_img, 5, ref dx, ref dy, ref id);
                    proc_img = HistMatching(proc_img, dy, id);
                    ori.CopyTo(proc_img, mask_not);   // copy inverse
                    Cv2.CvtColor(proc_img, proc_img, ColorConversionCodes.GRAY2BGR);
                    jg[new Rect(li[0].point.X - radius, li[0].point.Y - radius, pixSize, pixSize)] = proc_img;

                    break;
                case 3: // 단순 이퀄라이징
                    Mat ori_img = new Mat();
                    jh.CopyTo(ori_img, mask_img);    // 원본 데이터
                    Cv2.EqualizeHist(ori_img, ori_img);   // 평활화
                    Cv2.CvtColor(ori_img, ori_img, ColorConversionCodes.GRAY2BGR);
                    Cv2.Add(img_out, ori_img, jg);
                    break;
            }
        }

        // 불량 정보 이미지 그리기
        if (lz)
        {
            int zIdx = 0;

            for (int m = 0; m < li.Count; m++)
            {
                CheckValidityMaker(li[m].point, b);

                if (b.detect_defects)
                {
                    for (int i = 0; i < li[m].inspectList.Count; i++)
                    {
                        for (int j = 0; j < li[m].inspectList[i].resultList.Count; j++)
                        {
                            for (int k = 0; k < li[m].inspectList[i].resultList[j].defectsInfo.Count; k++)
                            {
                                if (i < b.zoneCount)
                                {
                                    switch (li[m].inspectList[i].resultList[j].defectsInfo[k].type)
                                    {
                                        case DefectType.BrightSmall: Cv2.FillConvexPoly(jg, li[m].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), lk, LineTypes.Link8, 0); break;
                                        case DefectType.BrightLarge: Cv2.FillConvexPoly(jg, li[m].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), (i > 0) ? ll : lk, LineTypes.Link8, 0); break;
                                        case DefectType.DarkSmall: Cv2.FillConvexPoly(jg, li[m].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), (i > 0) ? lm : lk, LineTypes.Link8, 0); break;
                                        case DefectType.DarkLarget: Cv2.FillConvexPoly(jg, li[m].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), ln, LineTypes.Link8, 0); break;
                                        case DefectType.Edge: Cv2.FillConvexPoly(jg, li[m].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), lo, LineTypes.Link8, 0); break;
                                        case DefectType.Contamination: Cv2.FillConvexPoly(jg, li[m].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), lp, LineTypes.Link8, 0); break;
                                    }

                                    // v2.0.0 class
                                    if (InspecCommon._support_mode == 1 && !nc)
                                    {
                                        PositionItem pi = new PositionItem();
                                        pi.idx = zIdx++;
                                        pi.type = 0;
                                        pi.pl = new List<System.Windows.Point>();
                                        pi.um = li[m].inspectList[i].resultList[j].defectsInfo[k].diameter;

                                        foreach (Point pnt in li[m].inspectList[i].resultList[j].defectsInfo[k].pointList)
                                        {
                                            pi.pl.Add(new System.Windows.Point(pnt.X, pnt.Y));
                                        }

                                        nb.Add(pi);
                                    }
                                }
                                else Cv2.FillConvexPoly(jg, li[m].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), new Scalar(255, 255, 0), LineTypes.Link8, 0);
                            }
                        }
                    }
                }

                // scratch
                if (b.detect_scratches)
                {
                    {
                        for (int j = 0; j < li[m].scratches.Count; j++)
                        {
                            Cv2.Line(jg, new Point(li[m].scratches[j].line.StartPoint.X, li[m].scratches[j].line.StartPoint.Y),
                                new Point(li[m].scratches[j].line.EndPoint.X, li[m].scratches[j].line.EndPoint.Y), lj, 1, LineTypes.Link8, 0);

                            if (InspecCommon._scratches_origin == 1)
                            {
                                Cv2.Line(jg, new Point(li[m].scratches[j].origin.StartPoint.X, li[m].scratches[j].origin.StartPoint.Y),
                                    new Point(li[m].scratches[j].origin.EndPoint.X, li[m].scratches[j].origin.EndPoint.Y), Scalar.Blue, 1, LineTypes.Link8, 0);
                            }

                            // v2.0.0 class
                            if (InspecCommon._support_mode == 1 && !nc && li[m].scratches[j].width > 1)
                            {
                                PositionItem pi = new PositionItem();
                                pi.idx = zIdx++;
                                pi.type = 1;
                                pi.pl = new List<System.Windows.Point>();
                                pi.um = li[m].scratches[j].width * lg;

                                pi.pl.Add(new System.Windows.Point((int)Math.Round(li[m].scratches[j].line.StartPoint.X), (int)Math.Round(li[m].scratches[j].line.StartPoint.Y)));
                                pi.pl.Add(new System.Windows.Point((int)Math.Round(li[m].scratches[j].line.EndPoint.X), (int)Math.Round(li[m].scratches[j].line.EndPoint.Y)));

                                nb.Add(pi);
                            }
                        }

                        if (InspecCommon._support_mode == 3) // vector
                        {
                            for (int i = 0; i < nd.Count; i++)
                            {
                                Cv2.Line(jg, new Point(nd[i].vec4p1.Item0, nd[i].vec4p1.Item1), new Point(nd[i].vec4p1.Item2, nd[i].vec4p1.Item3), ll, 1, LineTypes.Link8, 0);
                                Cv2.Line(jg, new Point(nd[i].vec4p1.Item2, nd[i].vec4p1.Item3), new Point(nd[i].vec4p2.Item0, nd[i].vec4p2.Item1), ll, 1, LineTypes.Link8, 0);
                                Cv2.Line(jg, new Point(nd[i].vec4p2.Item0, nd[i].vec4p2.Item1), new Point(nd[i].vec4p2.Item2, nd[i].vec4p2.Item3), ll, 1, LineTypes.Link8, 0);
                                Cv2.Line(jg, new Point(nd[i].vec4p2.Item2, nd[i].vec4p2.Item3), new Point(nd[i].vec4p1.Item0, nd[i].vec4p1.Item1), ll, 1, LineTypes.Link8, 0);
                            }
                        }
                    }
                }

                // 식별코드
                string id = li[m].id;
                Cv2.PutText(jg, id, new Point(li[m].point.X - 40, li[m].point.Y - InspecCommon._temp_height / 2 - 18), HersheyFonts.HersheyDuplex, 1.4, Scalar.White, 2, LineTypes.AntiAlias, false);
            }

            if (InspecCommon._support_mode == 1 && !nc)
            {
                nc = true;
                InspecCommon._support_index = -1;
            }
            
        }

        // support image
        if (InspecCommon._support_mode == 1 && nc && InspecCommon._support_index > -1)
        {
            Point prev = new Point();
            foreach (System.Windows.Point pnt in nb[InspecCommon._support_index].pl)
            {
                if (prev.X == 0)
                {
                    prev.X = (int)pnt.X;
                    prev.Y = (int)pnt.Y;
                }
                else
                {
                    Point point = new Point(pnt.X, pnt.Y);
                    Cv2.Line(jg, prev, point, Scalar.RoyalBlue, 3, LineTypes.Link8, 0);
                    prev = point;
                }
            }
        }

        return jg;
    }

    public void SaveResultImage(ProfileItem _profile, int _port_order)
    {
        Matcolorize(_profile, _port_order);
    }

    /// <summary>
    /// 썸네일 이미지 생성
    /// </summary>
    private void Matcolorize(ProfileItem b, int c)
    {
        Cv2.CvtColor(jh, jf, ColorConversionCodes.GRAY2BGR); jg = jf.Clone();
        for (int p = 0; p < li.Count; p++)
        {
            CheckValidityMaker(li[p].point, b);

            if (b.detect_defects)
            {
                for (int i = 0; i < li[p].inspectList.Count; i++)
                {
                    for (int j = 0; j < li[p].inspectList[i].resultList.Count; j++)
                    {
                        for (int k = 0; k < li[p].inspectList[i].resultList[j].defectsInfo.Count; k++)
                        {
                            if (i < b.zoneCount)
                            {
                                switch (li[p].inspectList[i].resultList[j].defectsInfo[k].type)
                                {
                                    case DefectType.BrightSmall: Cv2.FillConvexPoly(jg, li[p].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), lk, LineTypes.Link8, 0); break;
                                    case DefectType.BrightLarge: Cv2.FillConvexPoly(jg, li[p].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), (i > 0) ? ll : lk, LineTypes.Link8, 0); break;
                                    case DefectType.DarkSmall: Cv2.FillConvexPoly(jg, li[p].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), (i > 0) ? lm : lk, LineTypes.Link8, 0); break;
                                    case DefectType.DarkLarget: Cv2.FillConvexPoly(jg, li[p].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), ln, LineTypes.Link8, 0); break;
                                    case DefectType.Edge: Cv2.FillConvexPoly(jg, li[p].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), lo, LineTypes.Link8, 0); break;
                                    case DefectType.Contamination: Cv2.FillConvexPoly(jg, li[p].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), lp, LineTypes.Link8, 0); break;
                                }
                            }
                            else Cv2.FillConvexPoly(jg, li[p].inspectList[i].resultList[j].defectsInfo[k].pointList.ToArray(), new Scalar(255, 255, 0), LineTypes.Link8, 0);
                        }
                    }
                }
            }

            // scratch
            if (b.detect_scratches)
            {
                for (int j = 0; j < li[p].scratches.Count; j++)
                {
                    Cv2.Line(jg, new Point(li[p].scratches[j].line.StartPoint.X, li[p].scratches[j].line.StartPoint.Y),
                        new Point(li[p].scratches[j].line.EndPoint.X, li[p].scratches[j].line.EndPoint.Y), lj, 1, LineTypes.Link8, 0);
                }
            }

            int x = (int)Math.Round(li[p].point.X - InspecCommon._temp_width), y = (int)Math.Round(li[p].point.Y - InspecCommon._temp_height),
                w = (int)Math.Round(InspecCommon._temp_width * 2), h = (int)Math.Round(InspecCommon._temp_height * 2);
            x = (x < 0) ? 0 : x; y = (y < 0) ? 0 : y;
            w = ((x + w) > jg.Cols) ? jg.Cols - x : w; h = ((y + h) > jg.Rows) ? jg.Rows - y : h; // 폭 높이가 이미지 영역보다 넘어서지 않았는지 확인

            double scale_val; int pen_val;
            if (InspecCommon._temp_width > 300) { scale_val = 2.4; pen_val = 2; }
            else if (InspecCommon._temp_width > 200) { scale_val = 1.8; pen_val = 1; }
            else { scale_val = 1.4; pen_val = 1; };

            Scalar Usecolor = new Scalar();
            bool usePass = true; // 결함과 스크래치 모두 불량 판정이 나지 않았으면
            bool usePass_defect = true; // 결함 판정
            bool usePass_sc = true; // 스크래치 판정
            for (int j = 0; j < li[p].zoneList.Count; j++)
            {
                if (li[p].zoneList[j].passesDefects != true) // 결함 판정이 불합격이면
                {
                    usePass = false; // 전체 결과 불합격
                    usePass_defect = false; // 결함 판정 불합격
                }
                if (li[p].zoneList[j].passesScratches != true) // 긁힘 판정이 불합격이면
                {
                    usePass = false; // 전체 결과 불합격
                    usePass_sc = false; // 긁힘 판정 불합격
                }
            }
            if (InspecCommon._jig_mode == 0)
            {
                if (usePass && usePass_sc) //전부 합격 : 회색
                    Usecolor = new Scalar(55, 55, 55);
                else if (!usePass_defect) //결함 불합격
                    Usecolor = ln;
                else if (!usePass_sc) // 긁힘 불합격
                    Usecolor = lk;

                string str = string.Format("P{0:D2}", InspecCommon._sel_jig.portList[c].port);

                Cv2.PutText(jg, str, new Point(x + 5 * scale_val, y + 28 * scale_val), HersheyFonts.HersheyDuplex, scale_val, Usecolor, pen_val, LineTypes.AntiAlias, false);
            }
            else
            {
                if (usePass && usePass_sc) //전부 합격 : 회색
                    Usecolor = new Scalar(235, 235, 235);
                else if (!usePass_defect) //결함 불합격
                    Usecolor = ln;
                else if (!usePass_sc) // 긁힘 불합격
                    Usecolor = lk;

                string str = string.Format("C{0:D2}:{1:D2}", InspecCommon._sel_jig.portList[c].port, InspecCommon._mpo_index + 1);

                Cv2.PutText(jg, str, new Point(x + 5 * scale_val, y + 28 * scale_val), HersheyFonts.HersheyDuplex, scale_val, Usecolor, pen_val, LineTypes.AntiAlias, false);
            }

            System.Windows.Media.Imaging.CroppedBitmap cropped = new System.Windows.Media.Imaging.CroppedBitmap(jg.ToBitmapSource(), new System.Windows.Int32Rect(x, y, w, h));
            int saveSlotIdx = 0;
            if (InspecCommon._jig_mode == 0) saveSlotIdx = InspecCommon._sel_jig.portList[c].port;
            else saveSlotIdx = (((int)InspecCommon._sel_jig.dbl_spc) * c) + InspecCommon._mpo_index + 1;
            string imagePath = string.Format(@"{0}\{1}_{2}_{3}_{4:D2}_RESULT.png", InspecCommon._report_folder, InspecCommon._msr_datetime.ToString("yyyyMMddHHmmss"), InspecCommon._product_name, InspecCommon._serial_no, saveSlotIdx);
            Cv2.ImWrite(imagePath, cropped.ToMat());

            if (InspecCommon._raw_save)
            {
                string rawImagePath = string.Format(@"{0}\{1}_{2}_{3}_{4:D2}_RAW.png", InspecCommon._report_folder, InspecCommon._msr_datetime.ToString("yyyyMMddHHmmss"), InspecCommon._product_name, InspecCommon._serial_no, saveSlotIdx);
                Cv2.ImWrite(rawImagePath, new Mat(jf, new Rect(x, y, w, h)));
            }

            rviewList[saveSlotIdx - 1].image_n = cropped.ToMat().ToWriteableBitmap();
        }
    }

    public void SaveMTResultImage(ProfileItem _profile, int _port_order, int[] _port_state)
    {
        Matcolorize(_profile, _port_order, _port_state);
    }


}
