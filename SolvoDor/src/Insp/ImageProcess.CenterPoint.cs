/*
 * Finds the center of the reference or cladding spot in grayImage and stores it in centerPoint,
 * which is also returned. Without a jig (_jig_mode 0), the blurred image is matched against a
 * template by normalized cross-correlation; for coating type 3, a thresholded contour's enclosing
 * circle is used instead. In jig mode, the image is masked and the centers found by
 * _centering_buffer_search are filtered, ordered and expanded by buildCenterGrid. The results go
 * into the shared centerList, ribbonList, alignList and guideList, and some modes also set
 * alignPoint, reallocate multiImage and call Save_img. Finally the method sets the clamped
 * template bounds (cam1Default, cam2Default, cam1HighMode, cam2HighMode) and measures histCladding
 * inside a circular cladding mask.
 */
using MathNet.Numerics.LinearAlgebra.Double;
using Microsoft.ML;
using Microsoft.ML.Data;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Math;

namespace SolvoDor.Insp {
	public partial class ImageProcess {
		/// <summary>
		/// mode 0 keeps the image center in jig mode, and higher values choose grid size, ordering
		/// and image saving. ccgCam selects the mask, and 77 and 99 also change the search and
		/// guide handling. bMiddle skips grid building and records the detected centers themselves.
		/// The returned point is (0,0) when no match passes.
		/// </summary>
		private Point GetCenterPt(int mode, int ccgCam, bool bMiddle = false) {
			// Blurring a clone leaves grayImage untouched; sp stays unblurred and is reused below
			// for the coating-3 threshold and for the ccgCam 0, 77 and 99 masks.
			Mat sp = grayImage.Clone();
			// OpenCV requires the kernel size _gaus_val1 to be odd and positive when given
			// explicitly, so settings must keep it that way.
			Cv2.GaussianBlur(sp, gaussImage, new Size(InspecCommon._gaus_val1, InspecCommon._gaus_val1), InspecCommon._gaus_val2, InspecCommon._gaus_val2);

			double minVal;
			double maxVal;
			Point minLoc;
			Point maxLoc;
			Point tCenter;

			// Without a jig, ttIntensity.Val0 comes from CheckHistogram; in jig mode, all of
			// ttIntensity is replaced by the per-channel mean of the blurred image.
			if (InspecCommon._jig_mode == 0) {
				if (!InspecCommon._ref_mirror_transparent) {
					// The min-max stretch to 0..255 is skipped for a transparent reference mirror.
					Cv2.Normalize(gaussImage, gaussImage, 255, 0, NormTypes.MinMax);
				}

				if (!InspecCommon._camera_roi) {
					// The filled circle's radius is half the camera height, centered in the frame,
					// e.g. a 1920x1080 camera gives radius 540 at (960,540). Pixels outside it are
					// zeroed so they do not weigh in the histogram.
					Mat mask = new Mat(gaussImage.Size(), MatType.CV_8UC1, new Scalar(0));
					if (!InspecCommon._inspection_cam2) {
						Cv2.Circle(mask, new Point(InspecCommon.cam1._width / 2, InspecCommon.cam1._height / 2), InspecCommon.cam1._height / 2, new Scalar(255), -1, LineTypes.Link8, 0);
					} else {
						Cv2.Circle(mask, new Point(InspecCommon.cam2._width / 2, InspecCommon.cam2._height / 2), InspecCommon.cam2._height / 2, new Scalar(255), -1, LineTypes.Link8, 0);
					}
					Mat imgMask = new Mat(gaussImage.Size(), MatType.CV_8UC1, new Scalar(0));
					Cv2.CopyTo(gaussImage, imgMask, mask);
					ttIntensity.Val0 = CheckHistogram(imgMask);
				} else {
					ttIntensity.Val0 = CheckHistogram(gaussImage);
				}
			} else {
				ttIntensity = Cv2.Mean(gaussImage);
			}

			// A fresh CenterItem on every call keeps a previous result from leaking into this one.
			centerPoint = new CenterItem();
			Point resultLoc = new Point();
			Point2f minEnCccenter = new Point2f();
			float minEnCcradius = 0;

			if (InspecCommon._jig_mode == 0) {
				//jig가 없을 때
				//ref 면에서
				makeTemplate(InspecCommon._current_focus, (int)ttIntensity.Val0);

				tCenter = new Point(InspecCommon._temp_width / 2, InspecCommon._temp_height / 2);
				// The correlation peak must exceed 0.92 for BSS inspection and 0.85 otherwise, or
				// no center is accepted.
				double thspv = InspecCommon._inspection_bss ? 0.92 : 0.85;

				if (InspecCommon._coating_type != 3) {
					// With CCorrNormed, bpMaskImage holds one score per template position, and
					// each score's location is the template's top-left corner.
					Cv2.MatchTemplate(gaussImage, tempImage, bpMaskImage, TemplateMatchModes.CCorrNormed);
				} else {
					Mat thImg = new Mat();
					// Coating type 3: BinaryInv makes pixels at or below 80 white. The first
					// external contour with an area between 20000 and 50000 pixels supplies the
					// enclosing circle. If none qualifies, minEnCccenter stays (0,0) and the
					// center is reported as (0,0).
					Cv2.Threshold(sp, thImg, 80, 255, ThresholdTypes.BinaryInv);
					Point[][] contors = Cv2.FindContoursAsArray(thImg, RetrievalModes.External, ContourApproximationModes.ApproxNone);

					for (int i = 0; i < contors.Length; i++) {
						double area = Cv2.ContourArea(contors[i]);
						if (area > 20000 && area < 50000) {
							Cv2.MinEnclosingCircle(contors[i], out minEnCccenter, out minEnCcradius);
							break;
						}
					}
				}

				if (InspecCommon._coating_type != 3) {
					Cv2.MinMaxLoc(bpMaskImage, out minVal, out maxVal, out minLoc, out maxLoc);

					if (maxVal > thspv) {
						// The top-left match location is shifted to the template center, e.g.
						// maxLoc (300,200) with a 240x240 template gives center (420,320) and
						// radius 120.
						resultLoc.X = maxLoc.X + tCenter.X; resultLoc.Y = maxLoc.Y + tCenter.Y;
						centerPoint.point.X = resultLoc.X;
						centerPoint.point.Y = resultLoc.Y;
						centerPoint.radius = tCenter.X;
					} else {
						Cv2.MinMaxLoc(bpMaskImage, out minVal, out maxVal, out minLoc, out maxLoc);
						if (maxVal > thspv) {
							resultLoc.X = maxLoc.X + tCenter.X; resultLoc.Y = maxLoc.Y + tCenter.Y;
							centerPoint.point.X = resultLoc.X;
							centerPoint.point.Y = resultLoc.Y;
							centerPoint.radius = tCenter.X;
						} else {
							// A zero center also disables the cladding histogram at the end, which
							// requires both coordinates to be positive.
							centerPoint.point.X = 0;
							centerPoint.point.Y = 0;
							centerPoint.radius = 0;
						}
					}
				} else {
					centerPoint.point.X = (int)Round(minEnCccenter.X);
					centerPoint.point.Y = (int)Round(minEnCccenter.Y);
					// The radius is half the template width, not the enclosing circle's radius.
					centerPoint.radius = tCenter.X;
				}
			} else {
				Mat maskImg = new Mat();
				//ref 면에서
				//jig mode
				makeTemplate();

				tCenter = new Point(InspecCommon._temp_width / 2, InspecCommon._temp_height / 2);
				// Only centerList is cleared here; ribbonList, alignList and guideList are
				// appended to below, and the count checks further down depend on what they already
				// hold.
				centerList.Clear();

				switch (ccgCam) {
					case 0:
					case 77:
					case 99:
						// ccgCam 0, 77 and 99 search the whole unblurred image.
						maskImg = sp.Clone();
						break;
					default:
						Point screen_c = new Point(sp.Cols / 2, sp.Rows / 2);
						Mat rsSrc = gaussImage.Clone();

						Mat maskImgO = new Mat(rsSrc.Rows, rsSrc.Cols, MatType.CV_8UC1, new Scalar(0));

						if (ccgCam < 100) {
							Cv2.Circle(maskImgO, screen_c, rsSrc.Rows / 2, new Scalar(255), -1, LineTypes.Link8, 0);
						} else {
							// For ccgCam 100 and above, the mask radius is ccgCam pixels, doubled
							// on cameras wider than 3072, e.g. 400 becomes 800 on a 4096-wide
							// sensor.
							Cv2.Circle(maskImgO, screen_c, InspecCommon.cam2._width > 3072 ? ccgCam * 2 : ccgCam, new Scalar(255), -1, LineTypes.Link8, 0);
						}

						// When the destination is empty, OpenCV allocates it and zero-fills it
						// before a masked copy, so pixels outside the circle are black.
						rsSrc.CopyTo(maskImg, maskImgO);
						break;
				}

				if (mode == 0) {
					//cc glass가 아닐 때의 처리
					centerPoint.point.X = sp.Width / 2; centerPoint.point.Y = sp.Height / 2;
				} else if (mode > 0) {
					//cc glass의 중심을 찾아주는 곳

					var rsIndex = _centering_buffer_search(maskImg, 0, ccgCam == 77);
					List<CenterItem> rsList = new List<CenterItem>();

					// For modes above 10, only centers within ±10 px of the mean Y are kept. For
					// example, Ys 500, 505 and 540 give a mean of 515, so only 505 survives. The
					// loop runs backwards so RemoveAt does not skip entries.
					int eg = 10; //filter
					if (mode > 10 && rsIndex.Count > 0) {
						int getCy = (int)Round(rsIndex.Select(x => x.point.Y).Average());
						for (int i = rsIndex.Count - 1; i > -1; i--) {
							if (rsIndex[i].point.Y < getCy - eg || rsIndex[i].point.Y > getCy + eg) { rsIndex.RemoveAt(i); }
						}
					}

					if (rsIndex.Count > 0) {
						int _dblspc = (int)InspecCommon._sel_jig.dbl_spc;
						// The jig port index is order times spacing plus MPO index, e.g. order 1,
						// dbl_spc 12 and MPO 3 give 15. _refPort is that port's 1-based number
						// minus one.
						int port_idx = InspecCommon._port_order * _dblspc + InspecCommon._mpo_index;
						int _refPort = port_idx > -1 ? InspecCommon._sel_jig.portList[port_idx].port - 1 : -1;

						//jig mode, jig infomation가 없을 때, portorder에 맞추어서 center point가 순서대로 배치되도록 하는 것으로 변경.
						if (rsIndex.Count > 1) {
							if (InspecCommon._port_order > -1 && InspecCommon._mpo_index > -1) {
								double dd = 0;
								// dd is the reference angle parsed from the port's ref_val; it
								// stays 0 when parsing fails or no reference port exists.
								if (_refPort > -1) { double.TryParse(InspecCommon._sel_jig.portList[_refPort].ref_val, out dd); }
								centerPoint = getEdgeCenter(rsIndex, dd);
								if (ccgCam == 99) {
									// For ccgCam 99, the guide list gets the center rotated by dd
									// about claddingRoi.point, followed by the unrotated center.
									var _a = rotatePoint(centerPoint.point, claddingRoi.point, dd);
									guideList.Add(_a);
									guideList.Add(centerPoint);
								}

								// Mode 1 orders the centers by angle relative to dd; modes 2 and
								// up order them by Y, largest first.
								if (mode < 2) {
									rsIndex = sortCentersByAngle(rsIndex, dd);
								} else {
									rsIndex = (from center in rsIndex orderby center.point.Y descending select center).ToList();
								}
							} else {
								// Without port information, the center is whichever of the first
								// two entries has the larger X, and the list is then sorted by X,
								// largest first.
								if (rsIndex[0].point.X < rsIndex[1].point.X) {
									//later jig
									centerPoint.point.X = rsIndex[1].point.X; centerPoint.point.Y = rsIndex[1].point.Y;
								} else {
									//early jig
									centerPoint.point.X = rsIndex[0].point.X; centerPoint.point.Y = rsIndex[0].point.Y;
								}
								rsIndex = (from center in rsIndex orderby center.point.X descending select center).ToList();
							}

							//exception 4/8inch deploy 4/8 inch
							int ct = 0;

							if (!bMiddle) {
								switch (mode) {
									case 3:
										if (_dblspc == 12) {
											ct = InspecCommon._inspection_cam2 ? 4 : 3;
										} else if (_dblspc == 16) {
											ct = InspecCommon._inspection_cam2 ? 6 : 3;
										}
										break;
									case 11:
									case 12:
										if (InspecCommon._inspection_super_wide) {
											if (_dblspc == 12) {
												ct = InspecCommon._inspection_cam2 ? 6 : 3;
											} else if (_dblspc == 16) {
												ct = InspecCommon._inspection_cam2 ? 8 : 3;
											}
										} else {
											ct = InspecCommon._inspection_cam2 ? 6 : 3;
										}
										break;
									case 13:
										if (_dblspc == 16) {
											ct = InspecCommon._inspection_cam2 ? 4 : 3;
										}
										break;
									case 21:
									case 22:
										ct = 4;
										break;
									default:
										if (ccgCam != 77) {
											ct = InspecCommon._inspection_cam2 ? 6 : 3;
										} else {
											ct = 10;
										}
										break;
								}

								// Below mode 10, the last argument is always 0. With cam2 in
								// one-shot mode, the jig spacing replaces ct. If neither camera is
								// active, rsList stays empty.
								if (mode < 10) {
									if (InspecCommon.cam1._active) {
										rsList = buildCenterGrid(grayImage, rsIndex, ct, mode > 10 ? mode - 10 : 0);
									} else if (InspecCommon.cam2._active) {
										rsList = buildCenterGrid(grayImage, rsIndex, InspecCommon._inspection_sw_one_shot ? _dblspc : ct, mode > 10 ? mode - 10 : 0);
									}
								} else if (mode < 20) {
									// Modes 10 to 19 pass mode-10, e.g. 12 gives 2.
									rsList = buildCenterGrid(grayImage, rsIndex, ct, mode > 10 ? mode - 10 : 0);
								} else {
									// Modes 21 and up pass mode-20, e.g. 22 gives 2.
									rsList = buildCenterGrid(grayImage, rsIndex, ct, mode > 10 ? mode - 20 : 0);
								}
							} else {
								rsList = rsIndex.OrderByDescending(x => x.point.Y).ToList();
							}

						} else if (rsIndex.Count == 1) {
							// With a single detection, only centerPoint is set; rsList stays
							// empty, so no list entries are added below.
							centerPoint.point.X = rsIndex[0].point.X; centerPoint.point.Y = rsIndex[0].point.Y;
						}

						int editWidth, editHeight;
						// editWidth and editHeight are the per-port interferometer window size.
						// cam1 uses a fixed 930x300, and on cam2 spacings other than 12 and 16
						// give 0x0 in super-wide mode.
						if (InspecCommon.cam2._active) {

							if (!InspecCommon._inspection_sw_one_shot) {
								if (!InspecCommon._inspection_super_wide) {
									editWidth = InspecCommon._interf_fringe_mt_size.Width;
									editHeight = InspecCommon._interf_fringe_mt_size.Height;
								} else {
									switch (_dblspc) {
										case 12://4inch
											editWidth = InspecCommon._interf_fringe_mt_super_size.Width;
											editHeight = InspecCommon._interf_fringe_mt_super_size.Height;
											break;
										case 16://8inch
											editWidth = InspecCommon._interf_fringe_mt_super_size.Width;
											editHeight = InspecCommon._interf_fringe_mt_super_size.Height;
											break;
										default:
											editWidth = 0;
											editHeight = 0;
											break;
									}
								}
							} else {
								editWidth = InspecCommon._interf_unwrap_size.Width;
								editHeight = InspecCommon._interf_unwrap_size.Height;
							}

						} else if (InspecCommon.cam1._active) {
							editWidth = 930;
							editHeight = 300;
						} else { editWidth = 0; editHeight = 0; }

						for (int i = 0; i < rsList.Count; i++) {
							// The flag is true when a detected center lies within 16 px in Y of
							// this grid point.
							centerList.Add(new CenterItem(i, rsList[i].point, rsList[i].radius, rsIndex.Any(x => Abs(x.point.Y - rsList[i].point.Y) < 16)));

							// alignList feeds mode 3 below, which reads indices 1 and 2 for 4-inch
							// and 0 and 1 for 8-inch, so those entries must exist.
							if (ccgCam > 99 && mode == 3) { alignList.Add(new CenterItem(i, rsList[i].point)); }

							if (mode > 1) {
								//실제 좌표값 입력, offset적용된 정보들 회전시 필요한 정보
								int x = 0; int y = 0;
								// x and y give the window's top-left corner in the camera frame
								// and are subtracted below to get window coordinates. For example,
								// a 4096x3000 cam2 with a 1000x300 window at 4-inch and not
								// one-shot gives x = 1548-1000 = 548 and y = 1350, using integer
								// division.
								if (mode != 3) {
									//fringe chatter일 때 각 포트별 interf 이미지들의 x,y 좌표
									if (InspecCommon._interf_fringe_oversize) {
										if (InspecCommon.cam2._active) {
											switch (_dblspc) {
												case 12://4inch
													// In oversize mode the window is enlarged by
													// intfBaseSize, and the corner is moved by
													// intfOffsetDiv.
													x = (InspecCommon.cam2._width - (editWidth + intfBaseSize)) / 2 + intfOffsetDiv;
													y = (InspecCommon.cam2._height - (editHeight + intfBaseSize)) / 2 + intfOffsetDiv;
													break;
												case 16://8inch
													if (mode == 13) {
														x = (InspecCommon.cam2._width - (intfMt16MidWidth + intfBaseSize)) / 2 + intfOffsetDiv - editWidth;
														y = (InspecCommon.cam2._height - (editHeight + intfBaseSize)) / 2 + intfOffsetDiv;
													} else if (mode == 11) {
														x = (InspecCommon.cam2._width - (editWidth + intfBaseSize)) / 2 + intfOffsetDiv;
														y = (InspecCommon.cam2._height - (editHeight + intfBaseSize)) / 2 + intfOffsetDiv;
													}
													break;
											}
										} else if (InspecCommon.cam1._active && mode > 20) {//[200623] 4/8in 검사 단일카메라
											// On the single camera, each subPhase shifts the
											// window left by one window width.
											x = (InspecCommon.cam1._width - (editWidth + intfBaseSize)) / 2 - editWidth * subPhase + intfOffsetDiv;
											y = (InspecCommon.cam1._height - (editHeight + intfBaseSize)) / 2 + intfOffsetDiv;
										}

									} else {
										if (InspecCommon.cam2._active) {
											switch (_dblspc) {
												case 12://4inch
													if (!InspecCommon._inspection_sw_one_shot) {
														x = (InspecCommon.cam2._width - editWidth) / 2 - editWidth;
													} else { x = (InspecCommon.cam2._width - editWidth) / 2; }
													y = (InspecCommon.cam2._height - editHeight) / 2;
													break;
												case 16://8inch
													if (!InspecCommon._inspection_sw_one_shot) {
														if (!InspecCommon._inspection_super_wide) {
															x = (InspecCommon.cam2._width - editWidth) / 2 - editWidth - intfMt16MidWidth;
														} else {
															x = (InspecCommon.cam2._width - editWidth) / 2 - editWidth;
														}
													} else { x = (InspecCommon.cam2._width - editWidth) / 2; }
													y = (InspecCommon.cam2._height - editHeight) / 2;
													break;
											}
										} else if (InspecCommon.cam1._active && mode > 20) {//[200623] 4/8in 검사 단일카메라
											x = (InspecCommon.cam1._width - editWidth) / 2 - editWidth * subPhase;//full 영상 size
											y = (InspecCommon.cam1._height - editHeight) / 2;
										}
									}

									// Unlike centerList, this flag is true when no detected center
									// lies within 16 px in Y.
									CenterItem adjItem = new CenterItem(i, new Point(rsList[i].point.X - x - winIntfAlignPoint.X, rsList[i].point.Y - y - winIntfAlignPoint.Y), rsList[i].radius, !rsIndex.Any(item => Abs(item.point.Y - rsList[i].point.Y) < 16));

									// A nonzero point_2 moves the point by that offset, keeps the
									// uncorrected point in point_b, and sets corrected.
									if (rsList[i].point_2.X != 0 || rsList[i].point_2.Y != 0) {
										adjItem.point_b = adjItem.point;
										adjItem.point = new Point(adjItem.point.X + rsList[i].point_2.X, adjItem.point.Y + rsList[i].point_2.Y);
										adjItem.corrected = true;
									}

									ribbonList.Add(adjItem);
								}
							} else if (bMiddle) {
								//FINDRIBCEN: 간섭계 프레임 좌표 (UnwrapPhaseMap과 같이 프레임 좌상단 기준), 행을 따른 순서 (rsIndex, Y 정렬 전)
								Point refPoint = new Point();
								// refPoint is filled by CalcUm2Pxs and subtracted from each
								// detected center. rsList was built from rsIndex with the same
								// count, so index i is valid here.
								CalcUm2Pxs(ref refPoint);
								ribbonList.Add(new CenterItem(i, new Point(rsIndex[i].point.X - refPoint.X, rsIndex[i].point.Y - refPoint.Y), rsIndex[i].radius));
							}
						}

						// Image capture and alignment bookkeeping are skipped entirely when
						// _inspection_mode is 3.
						if (InspecCommon._inspection_mode != 3) {
							switch (mode) {
								case 2:
									if (multiImage != null) {
										// The previous buffer is released before a differently
										// sized one replaces it.
										multiImage.Release();
									}

									//20221107, capture image의 interf image size를 결정하는 것을 아래와 같이 변경함
									if (!InspecCommon._inspection_sw_one_shot) {
										switch (_dblspc) {
											case 12://4inch
												// Two windows side by side for 4-inch;
												// non-super-wide 8-inch adds the middle strip
												// intfMt16MidWidth.
												multiImage = new Mat(new Size(editWidth * 2, editHeight), MatType.CV_8UC1);
												break;
											case 16://8inch
												if (!InspecCommon._inspection_super_wide) {
													multiImage = new Mat(new Size(editWidth * 2 + intfMt16MidWidth, editHeight), MatType.CV_8UC1);
												} else {
													multiImage = new Mat(new Size(editWidth * 2, editHeight), MatType.CV_8UC1);
												}
												break;
										}
									} else {
										multiImage = new Mat(new Size(editWidth, editHeight), MatType.CV_8UC1);
									}

									Save_img(0, grayImage, editWidth, editHeight);
									break;
								case 3:
									switch (_dblspc) {
										case 12:
											// alignPoint is the offset between two aligned
											// centers: the second and third for 4-inch, and the
											// first and second for 8-inch.
											alignPoint.X = alignList[1].point.X - alignList[2].point.X;
											alignPoint.Y = alignList[1].point.Y - alignList[2].point.Y;
											break;
										case 16:
											alignPoint.X = alignList[0].point.X - alignList[1].point.X;
											alignPoint.Y = alignList[0].point.Y - alignList[1].point.Y;

											Save_img(2, grayImage, editWidth, editHeight);
											break;
									}
									break;
								case 4:
									Save_img(1, grayImage, editWidth, editHeight);
									break;
								case 11:
									//20230613, center목록 갯수에 따라 실행하도록 수정함
									if (ribbonList.Count == _dblspc) {
										Save_img(11, grayImage, editWidth, editHeight);//first mat
									}
									break;
								case 12:
									if (multiImage != null) {
										multiImage.Release();
									}
									alignPoint = new Point();
									int maxValue = 6;
									switch (_dblspc) {
										case 12:
											// A seventh entry is taken as the alignment reference
											// and removed, leaving 6, which is what maxValue
											// expects; super-wide 8-inch does the same with 9
											// entries and 8.
											if (ribbonList.Count == 7) {//20221115
												alignPoint.X = ribbonList.Last().point.X; alignPoint.Y = ribbonList.Last().point.Y;
												ribbonList.RemoveAt(6);
											}
											multiImage = new Mat(new Size(editWidth * 2, editHeight), MatType.CV_8UC1);
											break;
										case 16:
											if (!InspecCommon._inspection_super_wide) {
												if (ribbonList.Count == 7) {//20221115
													alignPoint.X = ribbonList.Last().point.X; alignPoint.Y = ribbonList.Last().point.Y;
													ribbonList.RemoveAt(6);
												}
												multiImage = new Mat(new Size(editWidth * 2 + intfMt16MidWidth, editHeight), MatType.CV_8UC1);
											} else {
												if (ribbonList.Count == 9) {
													alignPoint.X = ribbonList.Last().point.X; alignPoint.Y = ribbonList.Last().point.Y;
													ribbonList.RemoveAt(8);
												}
												multiImage = new Mat(new Size(editWidth * 2, editHeight), MatType.CV_8UC1);
												maxValue = 8;
											}
											break;
									}

									if (ribbonList.Count == maxValue) {
										Save_img(0, grayImage, editWidth, editHeight);
									}
									break;
								case 13:
									// With 11 entries, the middle-width image is saved, and the
									// eleventh entry becomes alignPoint and is removed.
									if (ribbonList.Count == 11) {//20221115
										Save_img(13, grayImage, intfMt16MidWidth, editHeight);//first mat
										alignPoint.X = ribbonList.Last().point.X; alignPoint.Y = ribbonList.Last().point.Y;
										ribbonList.RemoveAt(10);
									}
									break;
								case 21:
									if (ribbonList.Count == _dblspc) {
										Save_img(21, grayImage, editWidth, editHeight);//first mat
									}
									break;
								case 22:
									switch (_dblspc) {
										case 12:
											if (subPhase == 2) {
												if (multiImage != null) {//프린지 합칠 mat
													multiImage.Release();
												}
												multiImage = new Mat(new Size(editWidth * 3, editHeight), MatType.CV_8UC1);
											}
											// The expected count shrinks with subPhase, e.g.
											// subPhase 1 expects 8 and subPhase 2 expects 4. The
											// three-window buffer is allocated only at subPhase 2.
											if (ribbonList.Count == (3 - subPhase) * 4) {//20221115
												Save_img(22, grayImage, editWidth, editHeight);
											}
											break;
										case 16:
											if (subPhase == 3) {
												if (multiImage != null) {
													multiImage.Release();
												}
												multiImage = new Mat(new Size(editWidth * 4, editHeight), MatType.CV_8UC1);
											}
											// For 8-inch, one extra entry is expected, e.g.
											// subPhase 3 expects 5. That last entry becomes
											// alignPoint and is removed at index 4.
											if (ribbonList.Count == (4 - subPhase) * 4 + 1) {
												Save_img(22, grayImage, editWidth, editHeight);
											}

											if (ribbonList.Count == (4 - subPhase) * 4 + 1) {
												alignPoint.X = ribbonList.Last().point.X; alignPoint.Y = ribbonList.Last().point.Y;
												ribbonList.RemoveAt((4 - subPhase) * 4);
											}
											break;
									}
									break;
							}
						}
					}
				}
			}

			//tion_d, mask count start
			int _r = (int)Round(InspecCommon._temp_width / 2);
			// The template-sized box around the center is clamped to the image, e.g. center X 50
			// with width 240 gives cam1Default 0 and cam2Default 170.
			int _r2 = (int)Round(InspecCommon._temp_height / 2);
			cam1Default = centerPoint.point.X - _r; cam1Default = cam1Default < 0 ? 0 : cam1Default;
			cam2Default = centerPoint.point.X + _r; cam2Default = cam2Default > gaussImage.Cols ? gaussImage.Cols : cam2Default;
			cam1HighMode = centerPoint.point.Y - _r2; cam1HighMode = cam1HighMode < 0 ? 0 : cam1HighMode;
			cam2HighMode = centerPoint.point.Y + _r2; cam2HighMode = cam2HighMode > gaussImage.Rows ? gaussImage.Rows : cam2HighMode;

			// The cladding histogram is measured only when a center was found.
			if (centerPoint.point.X > 0 && centerPoint.point.Y > 0) {
				histCladding = 0;
				int whitePix = 0;
				int blackPix = 0;
				try {
					int w = centerPoint.point.X - tCenter.X + (int)Round(InspecCommon._temp_width);
					w = w > gaussImage.Cols ? w - gaussImage.Cols : (int)Round(InspecCommon._temp_width);
					int h = centerPoint.point.Y - tCenter.Y + (int)Round(InspecCommon._temp_height);
					h = h > gaussImage.Rows ? h - gaussImage.Rows : (int)Round(InspecCommon._temp_height);

					// The ROI starts at the center minus half the template size. If it falls
					// outside the image, the exception goes to the catch, and histCladding stays
					// 0.
					Mat rsSrc = new Mat(grayImage, new Rect(centerPoint.point.X - tCenter.X, centerPoint.point.Y - tCenter.Y, w, h));//new size
					Mat maskImg = new Mat(rsSrc.Rows, rsSrc.Cols, MatType.CV_8UC1, new Scalar(0));

					if (InspecCommon._profile_idx > -1) {
						// The mask radius is half of the profile's cladding diameter less 6 µm,
						// converted to pixels, e.g. 125 µm gives 59.5 µm before conversion.
						// Without a profile, 59 µm is used.
						Cv2.Circle(maskImg, tCenter, InspecCommon.um2px((Data.DataList.profileList[InspecCommon._profile_idx].claddingDiameter - 6) / 2), new Scalar(255), -1, LineTypes.Link8, 0);
					} else {
						Cv2.Circle(maskImg, tCenter, InspecCommon.um2px(59), new Scalar(255), -1, LineTypes.Link8, 0);
					}

					Mat imgMask = new Mat(maskImg.Rows, maskImg.Cols, MatType.CV_8UC1, new Scalar(0));
					rsSrc.CopyTo(imgMask, maskImg);
					// Only histCladding is kept; the white and black pixel counts are local and
					// discarded.
					CheckHistogram(imgMask, ref histCladding, ref whitePix, ref blackPix);
				} catch {

				}
			}

			return centerPoint.point;
		}
	}
}
