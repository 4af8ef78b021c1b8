/*
 * Judges one zone's defects, pits and scratches against the profile's limits, and draws the
 * inspection overlay. CheckDefectAreaInternal turns contour arrays into typed, measured entries.
 * It reclassifies them against the zone's diameter, count and width limits, clears pass flags on
 * the MultiResult zone, and appends one InspectResult to its inspectList. DrawIndex rebuilds
 * markZoom from temp2 and may blend a search-type rendering inside cladding-sized disks. It then
 * colors stored entries by type, draws scratch lines and rings via DrawMarkInfo, and in support
 * mode 1 collects and highlights position items. DrawIndex reuses _res_ratio as the most recent
 * check left it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SolvoDor.Data;
using OpenCvSharp;

namespace SolvoDor.Insp;

/// <summary>
/// 이미지 결함 검사 및 드로잉 메서드
/// - CheckDefectArea: 결함/스크래치 판정
/// - DrawMarkInfo: 중심 마커 표시 (Mat 버전)
/// - DrawIndex: 결함 인덱스 Text 표시 (Mat 버전)
/// - drawFindCenter: 디버깅용 센터 원 표시 (Mat 버전)
/// </summary>
public partial class ImageProcess
{
    /// <summary>Zone 결함/피트/스크래치 판정 -- 결과를 inspectList에 추가</summary>
    public void CheckDefectArea(ProfileItem _profile, MultiResult _mr, int _zone, Point[][] _point, Point[][]? _point2, System.Windows.Media.CombinedGeometry _cg)
    {
        // Forwards its arguments unchanged; all judging and every side effect on _mr happen in the
        // internal method.
        CheckDefectAreaInternal(_profile, _mr, _zone, _point, _point2, _cg);
    }

    /// <summary>
    /// Type codes used below: 0 and 10 are raw entries from s and t; 1 and 11 exceed the maximum
    /// diameter; 2 and 12 are counted; 3 and 13 fall under the minimum diameter and are not
    /// counted. Entries from t clear passesPits instead of passesDefects when they fail.
    /// </summary>
    private void CheckDefectAreaInternal(ProfileItem b, MultiResult c, int e, Point[][] s, Point[][]? t, System.Windows.Media.CombinedGeometry v)
    {
        // Scale factor from pixels to the profile's size unit, applied to every diameter and
        // scratch width. For example, a reference of 125 and a template width of 250 give 0.5, so
        // a 20 px side measures 10.
        _res_ratio = InspecCommon._ref_cladding_diameter / InspecCommon._temp_width;
        InspectResult inspectResult = new InspectResult();
        bool flag = false;
        bool flag2;
        StringBuilder msg = new StringBuilder();
        StringBuilder msg2 = new StringBuilder();
        StringBuilder summary = new StringBuilder();
        // Each contour gets its own DefectsList even when its entry is filtered out, so resultList
        // holds one list per contour of s, then one per contour of t.
        for (int i = 0; i < s.Length; i++)
        {
            DefectsList defectsList = new DefectsList();
            Defects defects = new Defects();
            for (int j = 0; j < s[i].Length; j++)
            {
                defects.pointList.Add(s[i][j]);
            }
            defects.type = 0;
            var rr = Cv2.MinAreaRect(defects.pointList).Size;
            // Diameter is the longer side of the minimum-area rectangle, scaled: a 12 x 4 px
            // rectangle at ratio 0.5 gives 6.
            defects.diameter = ((rr.Width > rr.Height) ? rr.Width : rr.Height) * _res_ratio;
            // Entries of 1.0 or less are dropped unless micro detection is on; the dropped contour
            // still leaves an empty list behind.
            if (defects.diameter > 1.0 || InspecCommon._micro_detection)
            {
                defectsList.defectsInfo.Add(defects);
            }
            inspectResult.resultList.Add(defectsList);
        }
        if (t != null)
        {
            for (int k = 0; k < t.Length; k++)
            {
                DefectsList defectsList2 = new DefectsList();
                Defects defects2 = new Defects();
                for (int l = 0; l < t[k].Length; l++)
                {
                    defects2.pointList.Add(t[k][l]);
                }
                // Same measurement as above, but type 10 routes later failures to the pit flag.
                defects2.type = 10;
                var rr2 = Cv2.MinAreaRect(defects2.pointList).Size;
                defects2.diameter = ((rr2.Width > rr2.Height) ? rr2.Width : rr2.Height) * _res_ratio;
                if (defects2.diameter > 1.0 || InspecCommon._micro_detection)
                {
                    defectsList2.defectsInfo.Add(defects2);
                }
                inspectResult.resultList.Add(defectsList2);
            }
        }
        // For a zone index at or past zoneCount nothing is judged; an InspectResult with no
        // message is still appended at the end.
        if (b.zoneCount > e)
        {
            if (b.zoneList[e].chkDefects)
            {
                if (b.zoneList[e].chkMaxDefectDiameter)
                {
                    flag2 = true;
                    for (int m = 0; m < inspectResult.resultList.Count; m++)
                    {
                        for (int n = 0; n < inspectResult.resultList[m].defectsInfo.Count; n++)
                        {
                            // The comparison is strict, so a diameter equal to the maximum passes.
                            if (b.zoneList[e].maxDefectsDiameter < inspectResult.resultList[m].defectsInfo[n].diameter)
                            {
                                // Only types 0 and 10 exist at this point, so the else branch
                                // handles the t entries.
                                if (inspectResult.resultList[m].defectsInfo[n].type == 0)
                                {
                                    inspectResult.resultList[m].defectsInfo[n].type = 1;
                                    c.zoneList[e].passesDefects = false;
                                }
                                else
                                {
                                    inspectResult.resultList[m].defectsInfo[n].type = 11;
                                    c.zoneList[e].passesPits = false;
                                }
                                inspectResult.resultList[m].passes = false;
                                flag2 = false;
                            }
                        }
                    }
                    // flag2 is false only if some entry exceeded the maximum; the reports use the
                    // resource format strings with the limit filled in.
                    if (!flag2)
                    {
                        msg.Append(string.Format(Res.Insp_Build_report_0, b.zoneList[e].maxDefectsDiameter));
                        summary.Append(string.Format(Res.Insp_Build_report_1, b.zoneList[e].maxDefectsDiameter));
                    }
                }

                // Second pass counts entries for the number limit. With min 2, max 5 and type 0
                // diameters 1.5, 3 and 6: 6 became 1 above and is counted, 3 becomes 2 and is
                // counted, 1.5 becomes 3 and is skipped, so num is 2.
                flag2 = true;
                int num = 0;
                for (int num2 = 0; num2 < inspectResult.resultList.Count; num2++)
                {
                    for (int num3 = 0; num3 < inspectResult.resultList[num2].defectsInfo.Count; num3++)
                    {
                        if (inspectResult.resultList[num2].defectsInfo[num3].type < 2)
                        {
                            if (b.zoneList[e].chkMinDefectDiameter)
                            {
                                // The minimum check runs after the maximum check and can overwrite
                                // type 1 with 3, which happens only when the minimum exceeds the
                                // maximum.
                                if (b.zoneList[e].minDefectDiameter > inspectResult.resultList[num2].defectsInfo[num3].diameter)
                                {
                                    inspectResult.resultList[num2].defectsInfo[num3].type = 3;
                                    continue;
                                }
                                // Type 1 keeps its fail mark; only a still-raw entry is promoted
                                // to 2.
                                if (inspectResult.resultList[num2].defectsInfo[num3].type != 1)
                                {
                                    inspectResult.resultList[num2].defectsInfo[num3].type = 2;
                                }
                                num++;
                            }
                            else
                            {
                                if (inspectResult.resultList[num2].defectsInfo[num3].type != 1)
                                {
                                    inspectResult.resultList[num2].defectsInfo[num3].type = 2;
                                }
                                num++;
                            }
                        }
                        else if (inspectResult.resultList[num2].defectsInfo[num3].type > 9 && inspectResult.resultList[num2].defectsInfo[num3].type < 12)
                        {
                            if (b.zoneList[e].chkMinDefectDiameter)
                            {
                                if (b.zoneList[e].minDefectDiameter > inspectResult.resultList[num2].defectsInfo[num3].diameter)
                                {
                                    inspectResult.resultList[num2].defectsInfo[num3].type = 13;
                                    continue;
                                }
                                if (inspectResult.resultList[num2].defectsInfo[num3].type != 11)
                                {
                                    inspectResult.resultList[num2].defectsInfo[num3].type = 12;
                                }
                                num++;
                                // Records that at least one t entry was counted, so a count
                                // overflow also clears passesPits.
                                flag = true;
                            }
                            else
                            {
                                if (inspectResult.resultList[num2].defectsInfo[num3].type != 11)
                                {
                                    inspectResult.resultList[num2].defectsInfo[num3].type = 12;
                                }
                                num++;
                                flag = true;
                            }
                        }
                    }
                }
                // Strictly more than the limit fails: with a limit of 3, four counted entries
                // clear passesDefects.
                if (b.zoneList[e].chkMaxNumberDefect && num > b.zoneList[e].maxNumberDefect)
                {
                    c.zoneList[e].passesDefects = false;
                    if (flag)
                    {
                        c.zoneList[e].passesPits = false;
                    }
                    flag2 = false;
                }
                if (!flag2)
                {
                    // Uses a separator resource if the diameter report already wrote to msg,
                    // otherwise an opening resource; summary parts are joined with
                    // Insp_Build_report_5.
                    if (msg.Length > 0)
                    {
                        msg.Append(Res.Insp_Build_report_2);
                    }
                    else
                    {
                        msg.Append(Res.Insp_Build_report_3);
                    }
                    msg.Append(string.Format(Res.Insp_Build_report_4, b.zoneList[e].maxNumberDefect));
                    if (summary.Length > 0)
                    {
                        summary.Append(Res.Insp_Build_report_5);
                    }
                    summary.Append(string.Format(Res.Insp_Build_report_6, b.zoneList[e].maxNumberDefect));
                    // When a minimum diameter is active, the count report also states it, because
                    // smaller entries were left out of the count.
                    if (b.zoneList[e].chkMinDefectDiameter)
                    {
                        msg.Append(string.Format(Res.Insp_Build_report_7, b.zoneList[e].minDefectDiameter));
                        if (summary.Length > 0)
                        {
                            summary.Append(Res.Insp_Build_report_5);
                        }
                        summary.Append(string.Format(Res.Insp_Build_report_8, b.zoneList[e].minDefectDiameter));
                    }
                }
            }
            // Scratches belong to the whole MultiResult, so each zone's call tests all of them
            // against its own geometry. A type set to 1 here stays on the shared scratch object.
            if (b.zoneList[e].chkScratches && c.scratches.Count > 0)
            {
                flag2 = true;
                int num = 0;
                int add = 0;
                bool Scratch = false;
                for (int i = 0; i < c.scratches.Count; i++)
                {
                    System.Windows.Media.IntersectionDetail intersectionDetail = System.Windows.Media.IntersectionDetail.Empty;
                    // Zone 0 tests only the first operand of the combined geometry; other zones
                    // test the combined geometry as built by the caller.
                    if (e == 0)
                    {
                        intersectionDetail = v.Geometry1.FillContainsWithDetail(c.scratches[i].line);
                    }
                    else
                    {
                        intersectionDetail = v.FillContainsWithDetail(c.scratches[i].line);
                    }
                    // Snapshot of the count, so the checks below apply only to a scratch that
                    // overlaps this zone.
                    var num2 = num;
                    // Any kind of overlap counts; Empty and NotCalculated leave the count
                    // unchanged.
                    switch (intersectionDetail)
                    {
                        case System.Windows.Media.IntersectionDetail.Intersects:
                            num++;
                            break;
                        case System.Windows.Media.IntersectionDetail.FullyInside:
                            num++;
                            break;
                        case System.Windows.Media.IntersectionDetail.FullyContains:
                            num++;
                            break;
                        case System.Windows.Media.IntersectionDetail.Empty:
                            break;
                        case System.Windows.Media.IntersectionDetail.NotCalculated:
                            break;
                    }
                    if (num2 < num)
                    {
                        // Scaled width above the maximum flags the zone and marks the scratch, yet
                        // the scratch stays in the count.
                        if (b.zoneList[e].chkMaxScratchWidth && b.zoneList[e].maxScratchWidth < c.scratches[i].width * _res_ratio)
                        {
                            Scratch = true;
                            c.scratches[i].type = 1;
                        }
                        // A scaled width at or below the minimum removes this scratch from the
                        // count again, so a width equal to the minimum is not counted.
                        if (b.zoneList[e].chkMinScratchWidth && b.zoneList[e].minScratchWidth >= c.scratches[i].width * _res_ratio)
                        {
                            num--;
                        }
                    }
                }
                if (b.zoneList[e].chkMaxScratches)
                {
                    // Fails only when strictly more scratches than allowed overlap the zone.
                    if (b.zoneList[e].maxScratches < num)
                    {
                        c.zoneList[e].passesScratches = false;
                        flag2 = false;
                    }
                    if (!flag2)
                    {
                        msg2.Append(string.Format(Res.Insp_Build_report_9, b.zoneList[e].maxScratches));
                        if (summary.Length > 0)
                        {
                            summary.Append(Res.Insp_Build_report_5);
                        }
                        summary.Append(string.Format(Res.Insp_Build_report_10, b.zoneList[e].maxScratches));
                        if (b.zoneList[e].chkMinScratchWidth)
                        {
                            msg2.Append(string.Format(Res.Insp_Build_report_11, b.zoneList[e].minScratchWidth));
                            if (summary.Length > 0)
                            {
                                summary.Append(Res.Insp_Build_report_5);
                            }
                            summary.Append(string.Format(Res.Insp_Build_report_12, b.zoneList[e].minScratchWidth));
                        }
                    }
                }
                if (e == 0 && flag2 && add > 0)
                {
                    c.zoneList[e].passesScratches = false;
                    if (msg2.Length > 0)
                    {
                        msg2.Append(Res.Insp_Build_report_2);
                    }
                    else
                    {
                        msg2.Append(Res.Insp_Build_report_13);
                    }
                    msg2.Append(Res.Insp_Build_report_14);
                    if (summary.Length > 0)
                    {
                        summary.Append(Res.Insp_Build_report_5);
                    }
                    summary.Append(Res.Insp_Build_report_15);
                }
                // One over-wide scratch fails the zone whatever the count.
                if (Scratch)
                {
                    c.zoneList[e].passesScratches = false;
                    if (msg2.Length > 0)
                    {
                        msg2.Append(Res.Insp_Build_report_2);
                    }
                    else
                    {
                        msg2.Append(Res.Insp_Build_report_13);
                    }
                    msg2.Append(string.Format(Res.Insp_Build_report_16, b.zoneList[e].maxScratchWidth));
                    if (summary.Length > 0)
                    {
                        summary.Append(Res.Insp_Build_report_5);
                    }
                    summary.Append(string.Format(Res.Insp_Build_report_17, b.zoneList[e].maxScratchWidth));
                }
            }

            // This method only clears these flags and never sets them true, so the zone verdict
            // also carries whatever state they held on entry.
            inspectResult.passes = (c.zoneList[e].passesDefects && c.zoneList[e].passesPits && c.zoneList[e].passesScratches);
            c.zoneList[e].passes = inspectResult.passes;
            // Summary is assigned only together with a message; when both reports exist they are
            // combined through one format string.
            if (msg.Length > 0 || msg2.Length > 0)
            {
                if (msg.Length > 0 && msg2.Length > 0)
                {
                    inspectResult.message = string.Format(Res.Insp_Build_report_18, msg.ToString(), msg2.ToString());
                }
                else if (msg.Length > 0)
                {
                    inspectResult.message = msg.ToString();
                }
                else
                {
                    inspectResult.message = msg2.ToString();
                }
                inspectResult.summary = summary.ToString();
            }
        }
        // Appended in every case, including an unconfigured zone; DrawIndex treats an entry's
        // position in inspectList as its zone index.
        c.inspectList.Add(inspectResult);
    }

    private void DrawMarkInfo(Point origin, ProfileItem _profile)
    {
        // um2px of half a diameter gives a pixel radius: core ring in white, cladding ring in
        // yellow.
        Cv2.Circle(markZoom, origin, InspecCommon.um2px(_profile.coreDiameter / 2.0), Scalar.White, 1);
        Cv2.Circle(markZoom, origin, InspecCommon.um2px(_profile.claddingDiameter / 2.0), Scalar.Yellow, 1);
        for (int i = 0; i < _profile.zoneCount; i++)
        {
            // ColorConverter throws on a string it cannot parse; the channels are passed as B, G,
            // R because OpenCV images use BGR order.
            var color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(_profile.zoneList[i].color);
            Cv2.Circle(markZoom, origin, InspecCommon.um2px(_profile.zoneList[i].outerDiameter / 2.0), new Scalar(color.B, color.G, color.R));
        }
    }

    /// <summary>디버깅용 -- 찾은 중심을 이미지에 그려줌 (Mat 버전)</summary>
    public Mat drawFindCenter(Point pt)
    {
        // Draws on a clone so temp stays unmarked. The radius is half the template width, and (50,
        // 50, 255) is red in BGR.
        var clone = temp.Clone();
        Cv2.Circle(clone, pt, (int)Math.Round((double)InspecCommon._temp_width / 2), new Scalar(50, 50, 255), 1);
        return clone;
    }

    private Mat DrawIndex(ProfileItem _profile)
    {
        // markZoom is rebuilt from temp2 on every call, so marks from a previous call are
        // discarded.
        Cv2.CvtColor(temp2, temp3, ColorConversionCodes.GRAY2BGR);
        markZoom = temp3.Clone();
        // Center of the template frame; scratch lines are stored relative to a frame centered here
        // and are shifted to each result below.
        Point origin = new Point
        {
            X = (int)Math.Round((double)InspecCommon._temp_width / 2),
            Y = (int)Math.Round((double)InspecCommon._temp_height / 2)
        };
        if (_searchType > 0)
        {
            // temp4 is a mask that is 255 inside a cladding-sized disk around every result; temp5
            // is its inverse.
            Mat temp4 = new Mat(temp.Rows, temp.Cols, MatType.CV_8UC1, new Scalar(0));
            Mat temp5 = new Mat();

            int digitPx = InspecCommon.um2px(_profile.claddingDiameter);
            // Integer halving keeps the square centered: 101 px gives a radius of 50 and a square
            // from X-50 to X+50.
            int digitR = digitPx / 2;
            for (int i = 0; i < resultMap.Count; i++)
            {
                Cv2.Circle(temp4, resultMap[i].point, digitR, new Scalar(255), -1);
            }
            Cv2.BitwiseNot(temp4, temp5);
            Mat temp7 = new Mat(temp.Rows, temp.Cols, MatType.CV_8UC3, new Scalar(0));
            // temp7 keeps markZoom outside the disks and is zero inside them, since OpenCV
            // zero-fills a destination that CopyTo with a mask allocates.
            markZoom.CopyTo(temp7, temp5);
            Mat temp6 = new Mat();

            switch (_searchType)
            {
                default:
                    break;
                case 1:
                    FillDefectToCheck();
                    // temp6 is zero outside the disks and temp7 zero inside, so Add merges the
                    // rendering from temp9 with the untouched surroundings.
                    temp9.CopyTo(temp6, temp4);
                    Cv2.CvtColor(temp6, temp6, ColorConversionCodes.GRAY2BGR);
                    Cv2.Add(temp7, temp6, markZoom);
                    break;
                case 2:
                    // Renders only the first result. The square must lie inside temp, or the
                    // region constructor throws, and resultMap must not be empty.
                    Mat mat31 = new Mat(temp, new Rect(resultMap[0].point.X - digitR, resultMap[0].point.Y - digitR, digitPx, digitPx));
                    temp4?.Release();
                    // Replaces the full-image mask with one disk centered in the square.
                    temp4 = new Mat(mat31.Rows, mat31.Cols, MatType.CV_8UC1, new Scalar(0));
                    Cv2.Circle(temp4, new Point(digitR, digitR), digitR, new Scalar(255), -1);
                    mat31.CopyTo(temp6, temp4);
                    Cv2.BitwiseNot(temp4, temp5);
                    int hMin = 0;
                    int minIdx = 0;
                    int maxIdx = 0;
                    CheckHistogram(temp6, 5, ref hMin, ref minIdx, ref maxIdx);
                    temp6 = SearchPNGWithIndex(temp6, minIdx, maxIdx, 1f);
                    // Restores the corners outside the disk from the original region, so only the
                    // disk shows the SearchPNGWithIndex output.
                    mat31.CopyTo(temp6, temp5);
                    Cv2.CvtColor(temp6, temp6, ColorConversionCodes.GRAY2BGR);
                    // Writes the converted square back into markZoom at the same rectangle.
                    markZoom[new Rect(resultMap[0].point.X - digitR, resultMap[0].point.Y - digitR, digitPx, digitPx)] = temp6;
                    break;
                case 3:
                    temp.CopyTo(temp6, temp4);
                    // Equalizes the copy that holds temp only inside the disks before it is merged
                    // like case 1.
                    Cv2.EqualizeHist(temp6, temp6);
                    Cv2.CvtColor(temp6, temp6, ColorConversionCodes.GRAY2BGR);
                    Cv2.Add(temp7, temp6, markZoom);
                    break;
            }
        }
        if (_showMark)
        {
            string text = "";
            int num12 = 0;
            for (int o = 0; o < resultMap.Count; o++)
            {
                DrawMarkInfo(resultMap[o].point, _profile);
                if (_profile.detect_defects)
                {
                    for (int p = 0; p < resultMap[o].inspectList.Count; p++)
                    {
                        for (int q = 0; q < resultMap[o].inspectList[p].resultList.Count; q++)
                        {
                            for (int r = 0; r < resultMap[o].inspectList[p].resultList[q].defectsInfo.Count; r++)
                            {
                                // Entries of a configured zone are colored by type. In zone 0,
                                // types 2 and 3 also take the fail color, and raw types 0 and 10
                                // are not drawn. Entries past zoneCount are filled cyan, which is
                                // (255, 255, 0) in BGR.
                                if (p < _profile.zoneCount)
                                {
                                    switch (resultMap[o].inspectList[p].resultList[q].defectsInfo[r].type)
                                    {
                                        case 1:
                                            Cv2.FillConvexPoly(markZoom, resultMap[o].inspectList[p].resultList[q].defectsInfo[r].pointList.ToArray(), scFail);
                                            break;
                                        case 2:
                                            Cv2.FillConvexPoly(markZoom, resultMap[o].inspectList[p].resultList[q].defectsInfo[r].pointList.ToArray(), (p > 0) ? scPass2 : scFail);
                                            break;
                                        case 3:
                                            Cv2.FillConvexPoly(markZoom, resultMap[o].inspectList[p].resultList[q].defectsInfo[r].pointList.ToArray(), (p > 0) ? scPass3 : scFail);
                                            break;
                                        case 11:
                                            Cv2.FillConvexPoly(markZoom, resultMap[o].inspectList[p].resultList[q].defectsInfo[r].pointList.ToArray(), scFail4);
                                            break;
                                        case 12:
                                            Cv2.FillConvexPoly(markZoom, resultMap[o].inspectList[p].resultList[q].defectsInfo[r].pointList.ToArray(), scPass4);
                                            break;
                                        case 13:
                                            Cv2.FillConvexPoly(markZoom, resultMap[o].inspectList[p].resultList[q].defectsInfo[r].pointList.ToArray(), scPass5);
                                            break;
                                    }
                                    // While the support list is not ready, every configured-zone
                                    // entry becomes a position item. num12 runs across all
                                    // results, so idx is unique within one pass.
                                    if (InspecCommon._support_mode == 1 && !_support_ready)
                                    {
                                        PositionItem positionItem = new PositionItem();
                                        positionItem.idx = num12++;
                                        positionItem.type = 0;
                                        positionItem.pl = new List<System.Windows.Point>();
                                        positionItem.um = resultMap[o].inspectList[p].resultList[q].defectsInfo[r].diameter;
                                        foreach (Point pt in resultMap[o].inspectList[p].resultList[q].defectsInfo[r].pointList)
                                        {
                                            positionItem.pl.Add(new System.Windows.Point(pt.X, pt.Y));
                                        }
                                        _support_listPoint.Add(positionItem);
                                    }
                                    continue;
                                }
                                Cv2.FillConvexPoly(markZoom, resultMap[o].inspectList[p].resultList[q].defectsInfo[r].pointList.ToArray(), new Scalar(255.0, 255.0, 0.0));
                            }
                        }
                    }
                }
                if (_profile.detect_scratches)
                {
                    // Offset from the template center to this result, applied to both scratch
                    // endpoints.
                    int num13 = resultMap[o].point.X - origin.X;
                    int num14 = resultMap[o].point.Y - origin.Y;
                    for (int s = 0; s < resultMap[o].scratches.Count; s++)
                    {
                        System.Windows.Point start = new System.Windows.Point(resultMap[o].scratches[s].line.StartPoint.X + num13, resultMap[o].scratches[s].line.StartPoint.Y + num14);
                        System.Windows.Point end = new System.Windows.Point(resultMap[o].scratches[s].line.EndPoint.X + num13, resultMap[o].scratches[s].line.EndPoint.Y + num14);
                        Cv2.Line(markZoom, new Point(start.X, start.Y), new Point(end.X, end.Y), scScratch);
                        if (InspecCommon._scratches_origin == 1)
                        {
                            Cv2.Line(markZoom, new Point(resultMap[o].scratches[s].origin.StartPoint.X + num13, resultMap[o].scratches[s].origin.StartPoint.Y + num14), new Point(resultMap[o].scratches[s].origin.EndPoint.X + num13, resultMap[o].scratches[s].origin.EndPoint.Y + num14), Scalar.Blue);
                        }
                        // The cutoff uses the raw pixel width, while the stored um value uses the
                        // scaled width.
                        if (InspecCommon._support_mode == 1 && !_support_ready && resultMap[o].scratches[s].width > 1.0)
                        {
                            PositionItem positionItem2 = new PositionItem();
                            positionItem2.idx = num12++;
                            positionItem2.type = 1;
                            positionItem2.pl = new List<System.Windows.Point>();
                            positionItem2.um = resultMap[o].scratches[s].width * _res_ratio;
                            positionItem2.pl.Add(new System.Windows.Point((int)Math.Round(start.X), (int)Math.Round(start.Y)));
                            positionItem2.pl.Add(new System.Windows.Point((int)Math.Round(end.X), (int)Math.Round(end.Y)));
                            _support_listPoint.Add(positionItem2);
                        }
                    }
                    if (InspecCommon._support_mode == 3)
                    {
                        // Each _vectTmp item is drawn as a closed quadrilateral: corners from
                        // vec4p1 and vec4p2, joined in order and back to the first.
                        for (int t = 0; t < _vectTmp.Count; t++)
                        {
                            Cv2.Line(markZoom, new Point(_vectTmp[t].vec4p1.Item0, _vectTmp[t].vec4p1.Item1), new Point(_vectTmp[t].vec4p1.Item2, _vectTmp[t].vec4p1.Item3), scPass2);
                            Cv2.Line(markZoom, new Point(_vectTmp[t].vec4p1.Item2, _vectTmp[t].vec4p1.Item3), new Point(_vectTmp[t].vec4p2.Item0, _vectTmp[t].vec4p2.Item1), scPass2);
                            Cv2.Line(markZoom, new Point(_vectTmp[t].vec4p2.Item0, _vectTmp[t].vec4p2.Item1), new Point(_vectTmp[t].vec4p2.Item2, _vectTmp[t].vec4p2.Item3), scPass2);
                            Cv2.Line(markZoom, new Point(_vectTmp[t].vec4p2.Item2, _vectTmp[t].vec4p2.Item3), new Point(_vectTmp[t].vec4p1.Item0, _vectTmp[t].vec4p1.Item1), scPass2);
                        }
                    }
                }
                text = resultMap[o].id;
                // Places the id label 40 px left of the center and 18 px above the top of the
                // template-sized area.
                Cv2.PutText(markZoom, text, new Point(resultMap[o].point.X - 40, resultMap[o].point.Y - InspecCommon._temp_height / 2.0 - 18.0), HersheyFonts.HersheyDuplex, 1.4, Scalar.White, 2, LineTypes.AntiAlias, false);
            }
            // Marks the list built and selects nothing; later calls skip collection while
            // _support_ready stays true.
            if (InspecCommon._support_mode == 1 && !_support_ready)
            {
                _support_ready = true;
                InspecCommon._support_index = -1;
            }
        }
        // _support_index must be a valid index into _support_listPoint when it is above -1.
        if (InspecCommon._support_mode == 1 && _support_ready && InspecCommon._support_index > -1)
        {
            Point prev = default;
            foreach (System.Windows.Point p2 in _support_listPoint[InspecCommon._support_index].pl)
            {
                // X equal to 0 serves as the no-previous-point marker, so a point at X 0 restarts
                // the line. Outlines are drawn open, with no closing segment.
                if (prev.X == 0)
                {
                    prev.X = (int)p2.X;
                    prev.Y = (int)p2.Y;
                    continue;
                }
                Point point2 = new Point(p2.X, p2.Y);
                Cv2.Line(markZoom, prev, point2, Scalar.RoyalBlue, 3);
                prev = point2;
            }
        }
        // Returns the markZoom field itself, which the next call replaces.
        return markZoom;
    }
}
