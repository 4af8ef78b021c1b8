/*
 * Cuts the merged result frame out of grayImage and keeps it as an interferometry base image. It
 * also stitches periodic crops of a source image side by side into multiImage, using centers in
 * ribbonList and alignPoint to cancel the offset between neighbouring crops. Those centers are
 * then refined with FindEIPosition_DoG in windows around each point. The resulting point lists are
 * checked against a straight, evenly pitched row model, and the corrections go into point_2. The
 * methods share state on the partial class: multiImage, ribbonList, alignPoint, alignSimulPoint,
 * subPhase and intfOffsetDiv. RefineMergedCenters can move alignPoint, and MergePeriodicFrame
 * steps 11, 13, 21 and 22 read it when computing the next offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SolvoDor.Insp.Common;
using Support = SolvoDor.Insp.Common.Support;
using OpenCvSharp;

namespace SolvoDor.Insp {
    public partial class ImageProcess {
        // 왼쪽 상단 기준으로 결과 프레임 클립
        private void ClipResultFrame(int index) {
            // Any index outside 0.._interf_image_count-1 returns before anything is touched. For
            // example, with a count of 3, both -1 and 3 leave intfBaseImages and the center points
            // as they were.
            if (index < 0 || index > InspecCommon._interf_image_count - 1) {
                return;
            }
            // GetResultFrameRect fills topLeft in camera coordinates, without the camera ROI shift
            // that it applies only to the returned rectangle. The relative center computed below
            // depends on that.
            Point topLeft = new Point(0, 0);
            Rect frameRect = GetResultFrameRect(ref topLeft);
            // Clone detaches the crop from grayImage, so the stored base image does not follow
            // later changes to grayImage. The conversion then turns the single-channel crop into
            // three channels in place.
            Mat clipped = this.grayImage[frameRect].Clone();
            Cv2.CvtColor(clipped, clipped, ColorConversionCodes.GRAY2BGR);

            // The image previously held in this slot is released before the new clone replaces it,
            // so each slot owns exactly one native buffer.
            if (null != this.intfBaseImages[index]) {
                this.intfBaseImages[index].Release();
            }
            this.intfBaseImages[index] = clipped.Clone();
            // Only the first image defines intfCenterPoint, relative to the clip origin, and
            // resets intfCorrPoint. For example, centerPoint (1024,768) with topLeft (524,368)
            // gives (500,400). With no centerPoint, or X ≤ 0, it stays (0,0).
            if (index == 0) {
                this.intfCenterPoint = new Point(0, 0);
                if (null != this.centerPoint && this.centerPoint.point.X > 0) {
                    this.intfCenterPoint.X = this.centerPoint.point.X - topLeft.X;
                    this.intfCenterPoint.Y = this.centerPoint.point.Y - topLeft.Y;
                }
                this.intfCorrPoint = new Point(0, 0);
            }
        }
        // 왼쪽 상단 기준으로 결과 프레임 클립
        private Rect GetResultFrameRect(ref Point topLeft) {
            // 병합 결과 프레임 크기
            int width, height;
            // Multi-shot frames take the nm size when _jig_mode is 0, otherwise the mt size, or
            // the mt_super size in super-wide mode. One-shot frames always use the unwrap size.
            if (InspecCommon._inspection_sw_one_shot == false) {
                // ref) 1~12슬롯, 1~3차 병합
                width = (InspecCommon._jig_mode == 0) 
                    ? InspecCommon._interf_fringe_nm_size.Width : (!InspecCommon._inspection_super_wide)
                    ? InspecCommon._interf_fringe_mt_size.Width : InspecCommon._interf_fringe_mt_super_size.Width; 
                height = (InspecCommon._jig_mode == 0)
                    ? InspecCommon._interf_fringe_nm_size.Height : (!InspecCommon._inspection_super_wide)
                    ? InspecCommon._interf_fringe_mt_size.Height : InspecCommon._interf_fringe_mt_super_size.Height;
            } else {
                // ref) 원샷, 1차 병합
                width = InspecCommon._interf_unwrap_size.Width;
                height = InspecCommon._interf_unwrap_size.Height;
            }
            // Oversize grows both sides by intfBaseSize. For example, 1000×800 with intfBaseSize
            // 20 becomes 1020×820.
            if (InspecCommon._interf_fringe_oversize == true) {
                width += this.intfBaseSize;
                height += this.intfBaseSize;
            }
            int roiH1 = 0, roiV1 = 0;
            if (InspecCommon._camera_roi == true) {
                // With a camera ROI, the image is treated as a centered square 55% of _res_width1
                // wide, and roiH1/roiV1 are its offsets. For example, 2000×1500 gives roiDim 1100,
                // roiH1 450 and roiV1 200, and the rectangle is moved back by those amounts.
                int roiDim = InspecCommon._res_width1 * 55 / 100;
                roiH1 = (InspecCommon._res_width1) / 2 - roiDim / 2;
                roiV1 = (InspecCommon._res_height1) / 2 - roiDim / 2;
            }
            // 병합 결과 프레임 영역 좌상단 좌표
            if (InspecCommon._jig_mode == 0) {
                // For _jig_mode 0 the frame is centered on the detected centerPoint. Other modes
                // center it on the cam1 image center, or on winAlignPoint when cam2 is used.
                topLeft.X = this.centerPoint.point.X - width / 2;
                topLeft.Y = this.centerPoint.point.Y - height / 2;
            } else {
                if (InspecCommon._inspection_cam2 == false) {
                    topLeft.X = (InspecCommon.cam1._width) / 2 - width / 2;
                    topLeft.Y = (InspecCommon.cam1._height) / 2 - height / 2;
                } else {
                    topLeft.X = this.winAlignPoint.X - width / 2;
                    topLeft.Y = this.winAlignPoint.Y - height / 2;
                }
            }
            // 왼쪽 상단 기준으로 결과 프레임 클립
            Rect rect = new Rect(topLeft.X - roiH1, topLeft.Y - roiV1, width, height);
            // If the rectangle sticks out of grayImage on any side, it is rebuilt around the
            // center of the active camera's image. topLeft is overwritten as well, so callers see
            // the fallback origin.
            if (rect.Left + rect.Width > this.grayImage.Cols
             || rect.Top + rect.Height > this.grayImage.Rows
             || rect.Left < 0 || rect.Top < 0) {
                if (InspecCommon._inspection_cam2 == true) {
                    topLeft.X = (InspecCommon.cam2._width) / 2 - width / 2;
                    topLeft.Y = (InspecCommon.cam2._height) / 2 - height / 2;
                } else {
                    topLeft.X = (InspecCommon.cam1._width) / 2 - width / 2;
                    topLeft.Y = (InspecCommon.cam1._height) / 2 - height / 2;
                }
                rect = new Rect(topLeft.X - roiH1, topLeft.Y - roiV1, width, height);
            }
            return rect;
        }
        // 주기 변환 감지, p = periodic
        private void MergePeriodicFrame(int step, Mat source, int p1, int p2) { // p1 = 주기 병합(작은것) 가로 길이, p2 = 세로
            // Crops a dx×dy window from source, centered like GetResultFrameRect's non-zero jig
            // modes, and pastes it into multiImage at a slot chosen by step, dbl_spc and subPhase.
            // p1×p2 is the size of one pasted tile.
            int dx = p1;
            int dy = p2;
            if (InspecCommon._interf_fringe_oversize == true) {
                dx += this.intfBaseSize;
                dy += this.intfBaseSize;
            }

            // Without cam2 the crop is centered on the cam1 image center. With cam2 it is centered
            // on winAlignPoint. For example, a 2048 wide image and dx 1020 give cx 514.
            int cx = 0;
            int cy = 0;
            if (InspecCommon._inspection_cam2 == false) {
                cx = (InspecCommon.cam1._width) / 2 - dx / 2;
                cy = (InspecCommon.cam1._height) / 2 - dy / 2;
            } else {
                cx = this.winAlignPoint.X - dx / 2;
                cy = this.winAlignPoint.Y - dy / 2;
            }
            Rect rect = new Rect(cx, cy, dx, dy);
            // The clone makes the tile independent of source, so pasting it into multiImage does
            // not alias the caller's image.
            Mat bufferMat = source[rect].Clone();
            // Step 0 places the first tile unchanged. Steps 1, 2, 11, 13, 21 and 22 first compute
            // alignSimulPoint, the offset between neighbouring tiles, and paste only when it is
            // inside the margin. Any other step, or a dbl_spc with no case, only crops.
            switch (step) {
                case 0:
                    switch ((int)InspecCommon._sel_jig.dbl_spc) {
                        case 12:
                            if (InspecCommon._inspection_sw_one_shot == false) {
                                // For 12 the tile goes to the second column at x=p1. For 16 (not
                                // super wide) it goes to p1+intfMt16MidWidth, leaving a gap that
                                // step 13 fills. One-shot replaces multiImage with the tile
                                // itself.
                                this.multiImage[new Rect(p1, 0, p1, p2)] = bufferMat;
                            } else {
                                this.multiImage = bufferMat;
                            }
                            break;
                        case 16:
                            if (InspecCommon._inspection_sw_one_shot == false) {
                                if (InspecCommon._inspection_super_wide == false) {
                                    this.multiImage[new Rect(p1 + this.intfMt16MidWidth, 0, p1, p2)] = bufferMat;
                                } else {
                                    this.multiImage[new Rect(p1, 0, p1, p2)] = bufferMat;
                                }
                            } else {
                                this.multiImage = bufferMat;
                            }
                            break;
                    }
                    break;
                case 1:
                    switch ((int)InspecCommon._sel_jig.dbl_spc) {
                        case 12: {
                            // p1 cancels in prevX+nextX, so X = ribbonList[5].X − ribbonList[6].X
                            // − alignPoint.X and Y = ribbonList[5].Y − ribbonList[6].Y −
                            // alignPoint.Y. For example, (1300,400), (150,402) and alignPoint
                            // (1148,0) give (2,−2).
                            int prevX = this.ribbonList[5].point.X - p1;
                            int prevY = this.ribbonList[5].point.Y;
                            int nextX = p1 - this.ribbonList[6].point.X;
                            int nextY = this.ribbonList[6].point.Y;
                            this.alignSimulPoint.X = prevX + nextX - this.alignPoint.X;
                            this.alignSimulPoint.Y = prevY - nextY - this.alignPoint.Y;
                            // The tile is pasted only when both offset components are within
                            // ±(intfOffsetDiv−1). The crop origin moves opposite to the offset.
                            // For example, intfOffsetDiv 10 and offset (2,−2) read from (8,12) in
                            // bufferMat.
                            if (Math.Abs(this.alignSimulPoint.X) < this.intfOffsetDiv && Math.Abs(this.alignSimulPoint.Y) < this.intfOffsetDiv) {
                                this.multiImage[new Rect(0, 0, p1, p2)] = bufferMat[new Rect(this.intfOffsetDiv - this.alignSimulPoint.X, this.intfOffsetDiv - this.alignSimulPoint.Y, p1, p2)];
                            }
                            break;
                        }
                        case 16: {
                            int prevX = this.ribbonList[4].point.X - p1;
                            int prevY = this.ribbonList[4].point.Y;
                            int nextX = p1 - this.ribbonList[5].point.X;
                            int nextY = this.ribbonList[5].point.Y;
                            this.alignSimulPoint.X = prevX + nextX - this.alignPoint.X;
                            this.alignSimulPoint.Y = prevY - nextY - this.alignPoint.Y;
                            if (Math.Abs(this.alignSimulPoint.X) < this.intfOffsetDiv && Math.Abs(this.alignSimulPoint.Y) < this.intfOffsetDiv) {
                                this.multiImage[new Rect(0, 0, p1, p2)] = bufferMat[new Rect(this.intfOffsetDiv - this.alignSimulPoint.X, this.intfOffsetDiv - this.alignSimulPoint.Y, p1, p2)];
                            }
                            break;
                        }
                    }
                    break;
                case 2:
                    switch ((int)InspecCommon._sel_jig.dbl_spc) {
                        case 16:
                            // Step 2 uses the same entries 4 and 5 as step 1 for 16 slots, but
                            // pastes at x=p1. A 12-slot jig has no case here, so nothing is
                            // pasted.
                            int prevX = this.ribbonList[4].point.X - p1;
                            int prevY = this.ribbonList[4].point.Y;
                            int nextX = p1 - this.ribbonList[5].point.X;
                            int nextY = this.ribbonList[5].point.Y;
                            this.alignSimulPoint.X = prevX + nextX - this.alignPoint.X;
                            this.alignSimulPoint.Y = prevY - nextY - this.alignPoint.Y;
                            if (Math.Abs(this.alignSimulPoint.X) < this.intfOffsetDiv && Math.Abs(this.alignSimulPoint.Y) < this.intfOffsetDiv) {
                                this.multiImage[new Rect(p1, 0, p1, p2)] = bufferMat[new Rect(this.intfOffsetDiv - this.alignSimulPoint.X, this.intfOffsetDiv - this.alignSimulPoint.Y, p1, p2)];
                            }
                            break;
                    }
                    break;
                case 11:
                    switch ((int)InspecCommon._sel_jig.dbl_spc) {
                        case 12: {
                            // In step 11 alignPoint replaces the earlier ribbon entry. The offset
                            // is alignPoint minus ribbonList[6], e.g. (1150,400) and (1148,403)
                            // give (2,−3).
                            int prevX = this.alignPoint.X - p1;
                            int prevY = this.alignPoint.Y;
                            int nextX = p1 - this.ribbonList[6].point.X;
                            int nextY = this.ribbonList[6].point.Y;
                            this.alignSimulPoint.X = prevX + nextX;
                            this.alignSimulPoint.Y = prevY - nextY;
                            if (Math.Abs(this.alignSimulPoint.X) < this.intfOffsetDiv && Math.Abs(this.alignSimulPoint.Y) < this.intfOffsetDiv) {
                                this.multiImage[new Rect(0, 0, p1, p2)] = bufferMat[new Rect(this.intfOffsetDiv - this.alignSimulPoint.X, this.intfOffsetDiv - this.alignSimulPoint.Y, p1, p2)];
                                // After a paste, entries 6..11 are moved by the same offset, but
                                // only when the list holds exactly 12 entries. This keeps the
                                // later centers consistent with the shifted tile.
                                if (this.ribbonList.Count == 12) {
                                    for (int k = 6; k < 12; ++k) {
                                        this.ribbonList[k].point.X += this.alignSimulPoint.X;
                                        this.ribbonList[k].point.Y += this.alignSimulPoint.Y;
                                    }
                                }
                            }
                            break;
                        }
                        case 16: {
                            // The reference entry is 8 in super-wide mode and 10 otherwise. Every
                            // entry from it up to 15 is shifted when the list holds 16.
                            int sx = InspecCommon._inspection_super_wide ? 8 : 10;
                            int prevX = this.alignPoint.X - p1;
                            int prevY = this.alignPoint.Y;
                            int nextX = p1 - this.ribbonList[sx].point.X;
                            int nextY = this.ribbonList[sx].point.Y;
                            this.alignSimulPoint.X = prevX + nextX;
                            this.alignSimulPoint.Y = prevY - nextY;
                            if (Math.Abs(this.alignSimulPoint.X) < this.intfOffsetDiv && Math.Abs(this.alignSimulPoint.Y) < this.intfOffsetDiv) {
                                this.multiImage[new Rect(0, 0, p1, p2)] = bufferMat[new Rect(this.intfOffsetDiv - this.alignSimulPoint.X, this.intfOffsetDiv - this.alignSimulPoint.Y, p1, p2)];
                                if (this.ribbonList.Count == 16) {
                                    for (int k = sx; k < 16; ++k) {
                                        this.ribbonList[k].point.X += this.alignSimulPoint.X;
                                        this.ribbonList[k].point.Y += this.alignSimulPoint.Y;
                                    }
                                }
                            }
                            break;
                        }
                    }
                    break;
                case 13:
                    switch ((int)InspecCommon._sel_jig.dbl_spc) {
                        case 12:
                            break;
                        case 16:
                            // Step 13 measures against the boundary at p1+intfMt16MidWidth, so the
                            // offset again reduces to alignPoint minus ribbonList[6].
                            int prevX = this.alignPoint.X - (p1 + this.intfMt16MidWidth);
                            int prevY = this.alignPoint.Y;
                            int nextX = p1 + this.intfMt16MidWidth - this.ribbonList[6].point.X;
                            int nextY = this.ribbonList[6].point.Y;
                            this.alignSimulPoint.X = prevX + nextX;
                            this.alignSimulPoint.Y = prevY - nextY;
                            if (Math.Abs(this.alignSimulPoint.X) < this.intfOffsetDiv && Math.Abs(this.alignSimulPoint.Y) < this.intfOffsetDiv) {
                                // Only an intfMt16MidWidth-wide strip is pasted, at
                                // x=_interf_fringe_mt_size.Width. This fills the gap that step 0
                                // left for 16 slots. Entries 6..10 move when the list holds 11.
                                this.multiImage[new Rect(InspecCommon._interf_fringe_mt_size.Width, 0, this.intfMt16MidWidth, p2)] = bufferMat[new Rect(this.intfOffsetDiv - this.alignSimulPoint.X, this.intfOffsetDiv - this.alignSimulPoint.Y, this.intfMt16MidWidth, p2)];
                                if (this.ribbonList.Count == 11) {
                                    for (int k = 6; k < 11; ++k) {
                                        this.ribbonList[k].point.X += this.alignSimulPoint.X;
                                        this.ribbonList[k].point.Y += this.alignSimulPoint.Y;
                                    }
                                }
                            }
                            break;
                    }
                    break;
                case 21:
                    switch ((int)InspecCommon._sel_jig.dbl_spc) {
                        case 12:
                            break;
                        case 16:
                            // The reference entry index is (3−subPhase)*4. For example, subPhase 1
                            // gives entry 8, and the tile lands at x=p1; subPhase 2 gives entry 4
                            // at x=2·p1.
                            int n1 = (3 - this.subPhase) * 4;
                            int prevX = this.alignPoint.X - p1 * this.subPhase;
                            int prevY = this.alignPoint.Y;
                            int nextX = p1 * this.subPhase - this.ribbonList[n1].point.X;
                            int nextY = this.ribbonList[n1].point.Y;
                            this.alignSimulPoint.X = prevX + nextX;
                            this.alignSimulPoint.Y = prevY - nextY;
                            if (Math.Abs(this.alignSimulPoint.X) < this.intfOffsetDiv && Math.Abs(this.alignSimulPoint.Y) < this.intfOffsetDiv) {
                                this.multiImage[new Rect(p1 * this.subPhase, 0, p1, p2)] = bufferMat[new Rect(this.intfOffsetDiv - this.alignSimulPoint.X, this.intfOffsetDiv - this.alignSimulPoint.Y, p1, p2)];
                                if (this.ribbonList.Count == 16) {
                                    for (int k = n1; k < 16; ++k) {
                                        this.ribbonList[k].point.X += this.alignSimulPoint.X;
                                        this.ribbonList[k].point.Y += this.alignSimulPoint.Y;
                                    }
                                }
                            }
                            break;
                    }
                    break;
                case 22:
                    switch ((int)InspecCommon._sel_jig.dbl_spc) {
                        case 12:
                            break;
                        case 16:
                            // Below subPhase 3 this matches step 21. The shift, though, needs a
                            // list of exactly (4−subPhase)*4+1 entries, e.g. 13 for subPhase 1 or
                            // 9 for subPhase 2, and covers entries n2 through that count minus
                            // one.
                            if (this.subPhase < 3) {
                                int n2 = (3 - this.subPhase) * 4;
                                int prevX = this.alignPoint.X - p1 * this.subPhase;
                                int prevY = this.alignPoint.Y;
                                int nextX = p1 * this.subPhase - this.ribbonList[n2].point.X;
                                int nextY = this.ribbonList[n2].point.Y;
                                this.alignSimulPoint.X = prevX + nextX;
                                this.alignSimulPoint.Y = prevY - nextY;
                                if (Math.Abs(this.alignSimulPoint.X) < this.intfOffsetDiv && Math.Abs(this.alignSimulPoint.Y) < this.intfOffsetDiv) {
                                    this.multiImage[new Rect(p1 * this.subPhase, 0, p1, p2)] = bufferMat[new Rect(this.intfOffsetDiv - this.alignSimulPoint.X, this.intfOffsetDiv - this.alignSimulPoint.Y, p1, p2)];
                                    if (this.ribbonList.Count == (((4 - this.subPhase) * 4) + 1)) {
                                        for (int k = n2; k < (((4 - this.subPhase) * 4) + 1); ++k) {
                                            this.ribbonList[k].point.X += this.alignSimulPoint.X;
                                            this.ribbonList[k].point.Y += this.alignSimulPoint.Y;
                                        }
                                    }
                                }
                            } else {
                                // At subPhase 3 or above, the tile is pasted at x=p1·subPhase with
                                // no offset check or ribbon shift.
                                this.multiImage[new Rect(p1 * this.subPhase, 0, p1, p2)] = bufferMat;
                            }
                            break;
                    }
                    break;
            }
        }
        // p = point, 좌표
        private void CorrectCenterItems(Mat c1, List<CenterItem> p) { // c = center, 중심점(좌표)
            // An empty list is left untouched. Otherwise each point is re-centered inside a search
            // window of c1, and the whole list is then compared against a row model; offsets go
            // into point_2.
            if (p.Count > 0) {
                int center1_x = (int)Math.Round((double)InspecCommon._temp_width / 2);
                int center1_y = (int)Math.Round((double)InspecCommon._temp_height / 2);
                Point center1 = new Point(center1_x, center1_y);
                int bufferW = (int)Math.Round((double)InspecCommon._temp_width);
                int bufferH = (int)Math.Round((double)InspecCommon._temp_height);
                Point bufferD = new Point(bufferW, bufferH);

                // The search margin is 60% of the template half-width for multi-shot and the full
                // half-width for one-shot. For example, _temp_width 40 gives center1.X 20 and
                // center_b 12 or 20. The X-based margin is also used vertically.
                int center_b = (int)Math.Round(center1.X * (InspecCommon._inspection_sw_one_shot == false ? 0.6 : 1.0));

                int temp_x = 0;
                int temp_y = 0;

                int f1 = 0;
                int f2 = 0;
                for (int i = 0; i < p.Count; i++) {
                    // The window starts one half-template plus margin above and left of the point,
                    // so the point sits at (center1+center_b) inside it.
                    temp_x = p[i].point.X - center1.X - center_b;
                    temp_y = p[i].point.Y - center1.Y - center_b;

                    f1 = 0;
                    f2 = 0;
                    p[i].point_b = p[i].point; // 비교용 2

                    try {
                        // 이 윈도우틀 안에서 야매로 바이트를 밀거나 엇갈리게해 최적 위치 찾기
                        Rect rect1 = new Rect(temp_x, temp_y, bufferD.X + center_b * 2, bufferD.Y + center_b * 2);
                        Mat bufferMat1 = new Mat(c1, rect1);
                        Point2d point = FindEIPosition_DoG(bufferMat1, i);
                        // The displacement is the DoG position minus where the point sat in the
                        // window. For example, template 40, margin 12 and a result (35,30) give
                        // (3,−2).
                        f1 = (int)Math.Round(point.X - (center1.X + center_b));
                        f2 = (int)Math.Round(point.Y - (center1.Y + center_b));
                        if (f1 != 0 || f2 != 0) {
                            // 최종 보정, 1옵셋 이하
                            if (Math.Abs(f1) < center1.X || Math.Abs(f2) < center1.Y) {
                                p[i].point.X += f1;
                                p[i].point.Y += f2;
                            }
                        }

                        // Only the last item is flagged, and only if its cropping and search did
                        // not throw. A throw at any item is swallowed and leaves that point
                        // unchanged.
                        if (i == p.Count - 1) { // 마지막 위치만
                            p[i].corrected = true;
                        }
                    } catch { }
                }

                // A separate Point2d list is built, so the model functions below can overwrite
                // entries without moving p's points.
                List<Point2d> towPoints = new List<Point2d>();
                for (int i = 0; i < p.Count; i++) {
                    towPoints.Add(new Point2d(Convert.ToDouble(p[i].point.X), Convert.ToDouble(p[i].point.Y)));
                }

                if (InspecCommon._inspection_sw_one_shot == false) {
                    // Only items flagged as corrected get point_2, set to expected minus original
                    // position. Fewer than 3 items yield an empty result, so no point_2 is
                    // written.
                    List<Support.PointCorrectionResult> correctedPoints = DetectAndCorrectOutlierMidpoints(towPoints, 1.5);
                    for (int i = 0; i < correctedPoints.Count; i++) {
                        if (correctedPoints[i].IsCorrected) {
                            p[i].point_2 = (Point)(correctedPoints[i].ExpectedPoint - (Point)correctedPoints[i].OriginalPoint);
                        }
                    }
                } else {
                    // One-shot lists go to MatchBaseline, which throws for a single item; this
                    // call is outside the try. Slots with error above 2.5 px and a matched point
                    // get point_2; unmatched slots carry a null match and are skipped.
                    MatchResult results = MatchBaseline(towPoints, 0.5);
                    foreach (SlotMatchResult match in results.Matches) {
                        if (match.Error > 2.5) {
                            if (match.MatchedPoint != null) {
                                p[match.SlotIndex].point_2 = (Point)(match.ExpectedPoint - (Point)match.MatchedPoint.Value);
                            }
                        }
                    }
                }
            }
        }
        // [START] 중점 보간/보정 관련 메서드
        // 하이브리드 선형 회귀 - MatchBaseline
        private MatchResult MatchBaseline(IReadOnlyList<Point2d> points, double c = 0.5) {
            // A null list throws ArgumentNullException, and fewer than 2 points throw
            // ArgumentException.
            if (points == null) throw new ArgumentNullException(nameof(points));
            if (points.Count < 2) throw new ArgumentException("[IP:nr] 최소 2개 점 필요");

            // The list is copied in input order. Slot i below is compared against the points in
            // that order, not in order of X.
            var sortedPoints = points.ToList();
            
            // 피치 벡터 계산
            var pitchVectors = new List<double>();
            for (int i = 0; i < sortedPoints.Count - 1; i++) {
                pitchVectors.Add(sortedPoints[i + 1].X - sortedPoints[i].X);
            }

            // 고정 피치값 사용 (각도 증발의 근본 해결책)
            double slope = -147.0;
            // The pitch is fixed at −147 px per slot and the baseline Y is the median Y. The
            // intercept is the median of X+147·i. For example, X = 1000, 853, 709 gives 1000,
            // 1000, 1003, so the intercept is 1000.
            double refY = this.Median(sortedPoints.Select(p => p.Y));
            double intercept = this.Median(sortedPoints.Select((p, i) => p.X - (slope * i)));

            // 슬롯 매칭 수행
            int slotCount = sortedPoints.Count;
            // One slot is made per input point, stepping 147 px to the left from the intercept at
            // the shared Y.
            var slotPoints = Enumerable.Range(0, slotCount)
                                      .Select(i => new Point2d(intercept + (slope * i), refY))
                                      .ToList();

            var used = new HashSet<int>();
            var result = new MatchResult {
                Pitch = slope,
                BaseX = intercept,
                ReferenceY = refY
            };

            // 오차 허용 범위 설정 (피치의 절대값 기준)
            double maxAllowedError = Math.Abs(slope) * c;

            // Matching is greedy in slot order. Each slot takes the nearest point not yet used, so
            // an earlier slot can take a point that lies closer to a later one.
            for (int slotIdx = 0; slotIdx < slotPoints.Count; slotIdx++) {
                var slot = slotPoints[slotIdx];
                int bestIdx = -1;
                double bestError = double.MaxValue;

                for (int i = 0; i < sortedPoints.Count; i++) {
                    if (!used.Contains(i)) {
                        double dist = calcDistance(slot, sortedPoints[i]);
                        if (dist < bestError) {
                            bestError = dist;
                            bestIdx = i;
                        }
                    }
                }

                // A match is accepted within |pitch|·c, which is 73.5 px for c=0.5. Otherwise the
                // slot is recorded as an outlier with error double.MaxValue and no matched point.
                if (bestIdx >= 0 && bestError <= maxAllowedError) {
                    used.Add(bestIdx);
                    result.Matches.Add(new SlotMatchResult {
                        SlotIndex = slotIdx,
                        ExpectedPoint = slot,
                        MatchedPoint = sortedPoints[bestIdx],
                        Error = bestError,
                        IsMatched = true,
                        IsOutlier = false
                    });
                } else {
                    result.Matches.Add(new SlotMatchResult {
                        SlotIndex = slotIdx,
                        ExpectedPoint = slot,
                        MatchedPoint = null,
                        Error = double.MaxValue,
                        IsMatched = false,
                        IsOutlier = true
                    });
                }
            }

            // Points claimed by no slot are listed in UnusedPoints, in input order.
            for (int i = 0; i < sortedPoints.Count; i++) {
                if (!used.Contains(i)) {
                    result.UnusedPoints.Add(sortedPoints[i]);
                }
            }

            return result;
        }
        // [END]

        // x기준으로 보간. 기학습된 광학 피치 좌표 비교/보정함수, ex) fringe_nm.rght를 보니 12슬롯 모듈 검은색 사각형 포지션이 단조성을 보이는것을 이용
        private List<Support.PointCorrectionResult> DetectAndCorrectOutlierMidpoints(IList<Point2d> points, double thresholdRatio = 1.5) {
            // A null list throws. Fewer than 3 points return an empty list, so callers see no
            // results rather than an exception.
            if (points == null) {
                throw new ArgumentNullException(nameof(points));
            }

            if (points.Count < 3) {
                return new List<SolvoDor.Insp.Common.Support.PointCorrectionResult>();
            }

            int n = points.Count;
            var results = new List<SolvoDor.Insp.Common.Support.PointCorrectionResult>(n);
            double[] errors = new double[n];
            Point2d[] expectedPoints = new Point2d[n];

            // ===== 1단계: 가로로 길게 늘어진 상황 통계 기반 회귀 =====
            var layoutModel = this.BuildLayoutModel(points);
            
            // Each point's error is its distance to where the row model puts index i.
            for (int i = 0; i < n; i++) {
                Point2d expected = GetExpectedPoint(layoutModel, i);
                expectedPoints[i] = expected;
                errors[i] = calcDistance(points[i], expected);
            }

            // ===== 2단계: 중간값 계산 =====
            // 주의: 오차가 0인 점이 많으면 중간값이 0이 되어 모든 정상 점이 아웃라이어로 판정되는 부작용 발생.
            // 따라서 0일 경우 최소값으로 보정하여 계산합니다.
            double medianError = this.Median(errors);
            if (medianError < 1e-6) medianError = 1e-6;
            
            // ===== 3단계: 아웃라이어 감지 =====
            var detectedOutlierIndices = new List<int>();
            // A point is flagged when its error exceeds thresholdRatio times the median error. For
            // example, errors 1,2,1,10,1 have median 1, so with 1.5 points 1 and 3 are flagged.
            for (int i = 0; i < n; i++) {
                double errorRatio = errors[i] / medianError;
                bool isOutlier = errorRatio > thresholdRatio;
                if (isOutlier) detectedOutlierIndices.Add(i);

                results.Add(new SolvoDor.Insp.Common.Support.PointCorrectionResult {
                    Index = i,
                    OriginalPoint = points[i],
                    ExpectedPoint = expectedPoints[i],
                    MidpointError = errors[i],
                    ErrorRatio = errorRatio,
                    IsOutlier = isOutlier,
                    IsCorrected = false
                });
            }

            // ===== 4단계: 한 번에 보정 =====
            foreach (int idx in detectedOutlierIndices) {
                // Flagged entries in the caller's list are overwritten with their expected
                // positions after all points are judged, so one correction cannot change another's
                // verdict.
                points[idx] = expectedPoints[idx];
                results[idx].IsCorrected = true;
            }

            return results;
        }
        // ========== [베이스라인 모델링 분석 및 이상값 탐색 알고리즘] ==========
        // 점들은 일정 간격(수평 베이스라인)으로 정렬되어 있으므로, 각 점의 x좌표 차이(간격)를 수집하여 
        // 그리고 점들의 y값 중앙값이 가로선 역할을 합니다.
        private PointLayoutModel BuildLayoutModel(IList<Point2d> points) {
            // Pitch, row height and start X are each a median, so one stray point barely moves
            // them. For example, X 100,250,400,560,700 gives pitch 150 and base 100, which puts
            // point 3 at 550, 10 px off.
            var pitchVectors = new List<double>();
            for (int i = 0; i < points.Count - 1; i++) {
                pitchVectors.Add(points[i + 1].X - points[i].X);
            }

            double medianPitchX = Median(pitchVectors);
            // 중간값을 계산하여 튀어나온 값에 견고함을 줍니다.
            double medianY = this.Median(points.Select(p => p.Y));
            double baseX = this.Median(points.Select((p, i) => p.X - (medianPitchX * i)));
            
            return new PointLayoutModel {
                MedianPitch = medianPitchX,
                MedianY = medianY,
                BaseX = baseX
            };
        }
        /// <summary>
        /// Index i is placed at BaseX + i·MedianPitch on the row height MedianY; the sign of the
        /// pitch follows the input order.
        /// </summary>
        private Point2d GetExpectedPoint(PointLayoutModel model, int index) {
            return new Point2d(model.BaseX + (index * model.MedianPitch), model.MedianY);
        }
        // 값 배열 중 중앙값, 튀는 값이 껴들어도 정상적인 패턴에 대한 크기 지표
        private double Median(IEnumerable<double> values) {
            // Works on a sorted copy, so the input order is kept. An even count averages the
            // middle two, e.g. 1,2,3,10 gives 2.5, and an empty input gives 0.
            double[] sorted = values.OrderBy(v => v).ToArray();
            int count = sorted.Length;
            int mid = count / 2;

            if (count == 0) {
                return 0.0;
            }

            return (count % 2 == 0) ? (sorted[mid - 1] + sorted[mid]) * 0.5 : sorted[mid];
        }
        //이상값 점을 감지하기
        private List<PointAnomalyResult> DetectAnomalies(IReadOnlyList<Point2d> points,
                                            double maxMidpointDist = 5.0,      // 최대 중점 거리 (픽셀)
                                            double maxAngleDeviation = 3.0,   // 최대 각도 편차 (도)
                                            double maxSpacingError = 5.0)     // 최대 간격 오차 (픽셀) 
                                            {
            // Fewer than 3 points return an empty list, because every measure below needs three
            // neighbours.
            var results = new List<PointAnomalyResult>();

            if (points.Count < 3)
                return results;

            // 각 점의 이상도 평가
            for (int i = 0; i < points.Count; i++) {
                // 1. 중점 거리 계산
                double midDist = this.CalcMidpointDistance(points, i);

                // 2. 각도 편차 계산
                double angleDev = CalcAngleDeviation(points, i);

                // 3. 간격 오차 계산
                double spacingError = this.CalcSpacingError(points, i);

                // 4. 가중 평균 이상도 점수 (중점 거리에 높은 가중치)
                double anomalyScore = midDist * 3.0 + angleDev + spacingError;

                // A point is an outlier when any single measure exceeds its limit; the score does
                // not decide this. The results come back sorted by score, highest first, so Index
                // identifies the position.
                results.Add(new PointAnomalyResult {
                    Index = i,
                    MidpointError = midDist,
                    AngleError = angleDev,
                    SpacingError = spacingError,
                    Score = anomalyScore,
                    IsOutlier = (midDist > maxMidpointDist) ||
                               (angleDev > maxAngleDeviation) ||
                               (spacingError > maxSpacingError)
                });
            }

            // 이상도 점수 역순 정렬
            return results.OrderByDescending(r => r.Score).ToList();
        }
        // 두 점 또는 세 점의 중점을 계산하고 데숭치와 중점 간 거리를 측정
        private double CalcMidpointDistance(IReadOnlyList<Point2d> points, int index) {
            int n = points.Count;
            Point2d mid;

            // At the ends the reference point is extrapolated by continuing the spacing of the two
            // nearest points. For example, p1 (10,0) and p2 (20,0) put index 0's reference at
            // (0,0).
            if (index == 0) {
                // 첫 점: 가상의 이전 점을 기반으로 중점 계산
                mid = new Point2d(2.0 * points[1].X - points[2].X,
                                  2.0 * points[1].Y - points[2].Y);
            } else if (index == n - 1) {
                // 마지막 점: 가상의 다음 점을 기반으로 중점 계산
                mid = new Point2d(2.0 * points[n - 2].X - points[n - 3].X,
                                  2.0 * points[n - 2].Y - points[n - 3].Y);
            } else {
                // 중간 점: 이전과 다음 점의 중점
                mid = new Point2d((points[index - 1].X + points[index + 1].X) * 0.5,
                                  (points[index - 1].Y + points[index + 1].Y) * 0.5);
            }

            return calcDistance(points[index], mid);
        }
        // 세 점에 대한 각도를 측정
        private double CalcAngleDeviation(IReadOnlyList<Point2d> points, int index) {
            int n = points.Count;

            // The end points reuse the first or last triple, so indexes 0 and 1 get the same
            // angle, and so do n−2 and n−1.
            if (index == 0) {
                return this.CalcTurnAngle(points[0], points[1], points[2]);
            } else if (index == n - 1) {
                return this.CalcTurnAngle(points[n - 3], points[n - 2], points[n - 1]);
            } else {
                return this.CalcTurnAngle(points[index - 1], points[index], points[index + 1]);
            }
        }
        // 두 인접 세그먼트의 간격 계산
        private double CalcSpacingError(IReadOnlyList<Point2d> points, int index) {
            int n = points.Count;
            double d1;

            // Each point is scored by how much its two adjoining segment lengths differ. The ends
            // reuse the first or last two segments, so index 0 equals index 1.
            if (index == 0) {
                double d0 = calcDistance(points[0], points[1]);
                d1 = calcDistance(points[1], points[2]);
                return Math.Abs(d0 - d1);
            } else if (index == n - 1) {
                double d1_prev = calcDistance(points[n - 2], points[n - 1]);
                double d2_prev = calcDistance(points[n - 3], points[n - 2]);
                return Math.Abs(d1_prev - d2_prev);
            } else {
                double d1_prev = calcDistance(points[index - 1], points[index]);
                d1 = calcDistance(points[index], points[index + 1]);
                return Math.Abs(d1_prev - d1);
            }
        }
        // 세 점에 대한 각도를 측정
        private double CalcTurnAngle(Point2d a, Point2d b, Point2d c) {
            // 벡터 AB와 BC의 각도 차이
            double angle1 = Math.Atan2(b.Y - a.Y, b.X - a.X);
            // The turn is the change in heading from AB to BC. For example, (0,0), (1,0), (1,1)
            // gives 90°, and a straight line gives 0°.
            double angle2 = Math.Atan2(c.Y - b.Y, c.X - b.X);

            double deltaAngle = angle2 - angle1;

            // 각도 정규화 (-π ~ +π)
            deltaAngle = this.NormalizeAngle(deltaAngle);

            // 라디안을 도(degree)로 변환
            return Math.Abs(deltaAngle) * 180.0 / Math.PI;
        }
        // 각도 정규화
        private double NormalizeAngle(double angle) {
            while (angle > Math.PI) angle -= 2.0 * Math.PI;
            while (angle < -Math.PI) angle += 2.0 * Math.PI;
            // Each loop adds or removes a full turn until the angle lies in [−π, π]. For example,
            // headings of 170° and −170° give −340°, which becomes 20°.
            return angle;
        }
        // 기준선 계산 (Line Fitting: Y = aX + b)
        private (double Slope, double Sigma, double Offset) FitLine(IReadOnlyList<Point2d> points) {
            // LINQ Average throws on an empty list, so FitLine needs at least one point.
            double meanX = points.Average(p => p.X);
            double meanY = points.Average(p => p.Y);

            // 최소제곱법으로 기울기(a) 계산
            double sumSqDiffX = 0;
            double sumDiffXY = 0;

            foreach (var p in points) {
                double diffX = p.X - meanX;
                double diffY = p.Y - meanY;
                sumSqDiffX += diffX * diffX;
                sumDiffXY += diffX * diffY;
            }

            // If all X values are equal, the double division gives infinity or NaN instead of
            // throwing.
            double slope = sumDiffXY / sumSqDiffX; // a

            // Ax + By + C = 0 형태로 변환
            // Y = aX + b => aX - Y + b = 0 => A = a, B = -1, C = b
            // b = meanY - a * meanX

            double offset = meanY - slope * meanX;

            // Sigma is always −1 here; only the slope and the intercept are computed.
            return (Slope: slope, Sigma: -1, Offset: offset);
        }
        private List<(int Index, double Distance)> FindMidpointOutliers(List<Point2d> points, double distThreshold) {
            var results = new List<(int, double)>();

            // Only interior points are tested against the midpoint of their neighbours, so the
            // first and last points are never reported, and fewer than 3 points give an empty
            // list.
            for (int i = 1; i < points.Count - 1; i++) {
                Point2d prev = points[i - 1];
                Point2d curr = points[i];
                Point2d next = points[i + 1];

                // 이상적인 위치: 이전/다음 점의 중점
                Point2d midpoint = new Point2d(
                    (prev.X + next.X) * 0.5,
                    (prev.Y + next.Y) * 0.5
                );

                // 거리 계산
                double dx = curr.X - midpoint.X;
                double dy = curr.Y - midpoint.Y;
                double dist = Math.Sqrt(dx * dx + dy * dy);

                if (dist > distThreshold) {
                    results.Add((i, dist));
                }
            }

            return results;
        }
        // ========== [알고리즘 코드 끝] ==========

        private void RefineMergedCenters(int step) {
            // Each center in ribbonList that is not yet corrected is re-centered in a window of
            // multiImage. When the list has just reached a step's last channel, the last entry's
            // move is also applied to alignPoint.
            if (this.ribbonList.Count > 0) {
                int corrDia = (int)InspecCommon._sel_jig.dbl_spc;
                int centerX = (int)Math.Round((double)InspecCommon._temp_width / 2);
                int centerY = (int)Math.Round((double)InspecCommon._temp_height / 2);
                Point center1 = new Point(centerX, centerY);
                int tempW = (int)Math.Round((double)InspecCommon._temp_width);
                int tempH = (int)Math.Round((double)InspecCommon._temp_height);
                Point tempSize = new Point(tempW, tempH);
                // The margin here is always 60% of the template half-width, unlike the one-shot
                // margin in CorrectCenterItems.
                int extension = (int)Math.Round(center1.X * 0.6);

                for (int cnt = 0; cnt < this.ribbonList.Count; ++cnt) {
                    // Entries flagged earlier, including ones shifted by an offset, are skipped,
                    // so each is refined only once.
                    if (this.ribbonList[cnt].corrected) continue;

                    int buffer_x = this.ribbonList[cnt].point.X - center1.X - extension;
                    int buffer_y = this.ribbonList[cnt].point.Y - center1.Y - extension;
                    int cam1Disp_x = 0, cam1Disp_y = 0;

                    this.ribbonList[cnt].point_b = this.ribbonList[cnt].point;

                    try  {
                        Rect rect1 = new Rect(buffer_x, buffer_y, tempSize.X + extension * 2, tempSize.Y + extension * 2);
                        Mat c1 = new Mat(this.multiImage, rect1);
                        Point2d cam1Disp = FindEIPosition_DoG(c1, cnt);
                        
                        // Same offset rule as CorrectCenterItems. For example, template 40 (center
                        // 20) and margin 12 turn a DoG result of (33,32) into a move of (1,0).
                        cam1Disp_x = (int)Math.Round(cam1Disp.X - (center1.X + extension));
                        cam1Disp_y = (int)Math.Round(cam1Disp.Y - (center1.Y + extension));

                        // An entry whose search lands exactly on its current position stays
                        // unflagged and is searched again on the next call.
                        if (cam1Disp_x != 0 || cam1Disp_y != 0) {
                            this.ribbonList[cnt].point.X += cam1Disp_x;
                            this.ribbonList[cnt].point.Y += cam1Disp_y;
                            this.ribbonList[cnt].corrected = true;
                        }

                        if (this.ribbonList[cnt].corrected && step > 0) {
                            int lastChIdx = -1;
                            switch (corrDia) {
                                case 12:
                                    lastChIdx = 6;
                                    break;
                                case 16:
                                    if (step == 1)
                                        lastChIdx = InspecCommon._inspection_super_wide == true ? 8 : 6;
                                    else if (step == 2)
                                        lastChIdx = 10;
                                    break;
                            }
                            // The move is applied to alignPoint only if the list length equals
                            // lastChIdx and this is the last entry. For example, 12 slots at step
                            // 1 with 6 entries, where entry 5 moves (2,−1), shift alignPoint by
                            // (2,−1), which the next merge step reads.
                            if (this.ribbonList.Count == lastChIdx && cnt == lastChIdx - 1) {
                                this.alignPoint.X += cam1Disp_x;
                                this.alignPoint.Y += cam1Disp_y;
                            }
                        }
                    } catch {}
                }
            }
        }
    }
}
