/*
 * Measures the grey-level ripple on four one-pixel probes laid along the edges of a _temp_width by
 * _temp_height box centered in the image, and publishes the strongest ripple and its trend through
 * InspecCommon._interf_fringe_detect and _interf_fringe_state. Each probe is cloned, blurred and
 * scanned for slope turns, which become crest items (state 1) and trough items (state -1). Those
 * items are split into a before part and an after part on either side of the box, and the box band
 * itself is ignored. The first call, made while _baselinePeaks is empty, only records deviating
 * pixel positions for each probe and reports zero; later calls drop any peak lying near a recorded
 * position. The top and bottom probes are plotted onto _fringeProfileImage, and all four probes
 * print their amplitude and trend sign on it.
 */
using System.Collections.Generic;

namespace SolvoDor.Insp {
    public partial class ImageProcess {

        /// <summary>
        /// Needs _sourceImage as an 8-bit single-channel image large enough to hold all four probe
        /// rectangles, because each rectangle is cut from it without clipping. Replaces
        /// _fringeProfileImage on every call, and may append to _baselinePeaks.
        /// </summary>
        void UpdateInterferenceFringe() {

            #region 이미지 센터 연산
            // Every probe is laid out around this point. Integer halves of the dimensions are
            // used, so a 1920x1080 camera gives (960, 540).
            OpenCvSharp.Point center;
            // Without a camera ROI, the center comes from the full size of the selected camera:
            // cam2 when _inspection_cam2 is set, cam1 otherwise. With a ROI, the columns and rows
            // of _sourceImage are used instead.
            if (!InspecCommon._camera_roi) {
                if (!InspecCommon._inspection_cam2) {
                    center = new OpenCvSharp.Point(InspecCommon.cam1._width / 2, InspecCommon.cam1._height / 2);
                } else {
                    center = new OpenCvSharp.Point(InspecCommon.cam2._width / 2, InspecCommon.cam2._height / 2);
                }
            } else {
                center = new OpenCvSharp.Point(_sourceImage.Cols / 2, _sourceImage.Rows / 2);
            }
            #endregion

            // Cleared before any probe runs. Both branches at the end set it again, so it stays 0
            // from this line only if the method stops before reaching them.
            InspecCommon._interf_fringe_state = 0;
            // Per-probe results. An amplitude is a crest-to-trough span in grey levels. A state is
            // 0 for no trend, 1 for a trend printed as '+', and 2 for one printed as '-'.
            int topAmplitude = 0;
            int bottomAmplitude = 0;
            int topState = 0;
            int bottomState = 0;
            int leftAmplitude = 0;
            int rightAmplitude = 0;
            int leftState = 0;
            int rightState = 0;

            #region 새 결과 이미지 시트지 초기화
            // Frees the native buffer of the previous graph before the field is pointed at a new
            // matrix.
            if (_fringeProfileImage != null) {
                _fringeProfileImage.Release();
            }
            // 256 rows hold every byte value, because each sample is plotted at row 255 minus its
            // value. The width equals the length of the horizontal probes, so graph column x is
            // pixel x of the top and bottom probes.
            const int GraphHeight = 256;
            // 결과 이미지 시트지 초기화
            _fringeProfileImage = new OpenCvSharp.Mat(GraphHeight, (int)System.Math.Round(InspecCommon._temp_width * 3d), OpenCvSharp.MatType.CV_8UC3, OpenCvSharp.Scalar.All(255));
            #endregion

            #region 간섭줄 처리 지역 변수
            // Track the current ascending and descending runs: pos1/val1 hold where a run started
            // and pos2/val2 where it ended. Only a direct turn from one direction to the other
            // sets pos2/val2, so after a flat stretch these keep older values.
            PeakItem riseSegment = new PeakItem();
            PeakItem fallSegment = new PeakItem();
            // Slope of the previous sample: -1, 0 or 1. It starts at 0 for each probe, so the
            // first non-flat sample always opens a run.
            int previousSlope = 0;
            int slope, previousValue, currentValue;
            // Reused by every probe and cleared before each scan, so it only ever holds items of
            // the probe being processed.
            List<PeakItem> peaks = new List<PeakItem>();
            // Widens the excluded box band by 5 pixels on each side. It is also the half-width of
            // the window used to suppress peaks near baseline positions.
            int margin = 5;

            // Statistics indexed by probe: 0 top, 1 bottom, 2 left, 3 right. 'before' covers
            // positions ahead of the box and 'after' positions past it. The first and last arrays
            // hold the first and the most recent crest or trough value in scan order, and 0 means
            // none has been seen yet.
            int[] beforeFirstRise = new int[4];
            int[] beforeMinFall = new int[4];
            int[] beforeLastRise = new int[4];
            int[] beforeLastFall = new int[4];
            int[] beforeMaxRise = new int[4];
            int[] beforeFirstFall = new int[4];
            int[] afterMaxRise = new int[4];
            int[] afterMinFall = new int[4];

            // Trough minimums start at 255 so that any lower trough replaces them. A value still
            // at 255 later means no trough was recorded, which the amplitude check tests.
            for (int i = 0; i < 4; i++) {
                beforeMinFall[i] = 255;
                afterMinFall[i] = 255;
            }

            // Both the index into the statistics arrays and the state stored on baseline items. On
            // those items, state therefore holds a probe number rather than a slope direction.
            int segment = 0;
            // Decided once per call, so all four probes either collect a baseline or filter
            // against it together. Nothing here clears _baselinePeaks. If the collecting call
            // finds no deviating pixel, the list stays empty, and the next call collects again and
            // also reports zero.
            bool collectBaseline = _baselinePeaks.Count == 0;

            // Reference level from maxClusterAverage, recomputed for each probe. It is used only
            // to pick baseline pixels.
            double meanValue = 0;
            #endregion

            #region 인터페어런스 줄(간섭줄) 연산
            // 검사 화면 상단부
            using (OpenCvSharp.Mat line = new OpenCvSharp.Mat(_sourceImage, new OpenCvSharp.Rect((int)System.Math.Round(center.X - InspecCommon._temp_width - InspecCommon._temp_width / 2d), (int)System.Math.Round(center.Y - InspecCommon._temp_height / 2d), (int)System.Math.Round(InspecCommon._temp_width * 3d), 1)).Clone()) {
                // 노이즈를 줄이기 위해 가우시안 블러 처리 (5x5, Sigma=2)
                OpenCvSharp.Cv2.GaussianBlur(line, line, new OpenCvSharp.Size(5, 5), 2);

                // 원본 데이터 포인터 획득 (0~255)
                System.Span<byte> pixels = line.RowSpan<byte>(0);

                // The probe row lies at center.Y - _temp_height/2, the top edge of the box. It
                // spans three template widths starting 1.5 widths left of center: center.X 960
                // with _temp_width 100 gives columns 810..1109, and the middle third, 910..1009,
                // is the box. The row is cloned, so the in-place blur does not alter _sourceImage.
                meanValue = maxClusterAverage(line);

                // Slot 0 in every statistics array, and the state written on baseline items from
                // this probe.
                segment = 0;

                // The polyline starts at graph origin (0,0); each sample then extends it in dark
                // grey.
                OpenCvSharp.Point previousPoint = new OpenCvSharp.Point();

                // line.Cols만큼 반복 (가로축)
                for (int x = 0; x < line.Cols; x++) {
                    // Values come from the blurred copy. Indexing by column assumes one byte per
                    // pixel.
                    int value = pixels[x];

                    // Y축 반전: 255 - value (위로 갈수록 밝은 값)
                    OpenCvSharp.Point point = new OpenCvSharp.Point(x, 255 - value);

                    // 이전 점에서 현재 점으로 회색 선 그리기
                    OpenCvSharp.Cv2.Line(_fringeProfileImage, previousPoint, point, OpenCvSharp.Scalar.DarkGray, 1, OpenCvSharp.LineTypes.Link8, 0);

                    previousPoint = point;

                    // Only on the collecting call. Every pixel more than 10 grey levels away from
                    // meanValue is stored if it lies outside the box band; with _temp_width 100
                    // that means x < 95 or x > 205. A run of such pixels adds one item per pixel.
                    if (collectBaseline) {
                        if (System.Math.Abs(value - meanValue) > 10) {
                            if (x < InspecCommon._temp_width - margin || x > InspecCommon._temp_width * 2d + margin) {
                                _baselinePeaks.Add(new PeakItem() {
                                    pos1 = x,
                                    state = segment
                                });
                            }
                        }
                    }
                }

                // Resets slope tracking for this probe. This first probe uses the run items
                // created above; each later probe recreates its own.
                previousSlope = 0;
                slope = 0;
                peaks.Clear();

                // Both end pixels are skipped so that x-1 and x+1 always exist. The slope at x is
                // the sign of pixel[x+1] - pixel[x-1], a central difference. A symmetric summit
                // such as 30,40,30 therefore reads as slope 0 at its top.
                for (int x = 1; x < line.Cols - 1; x++) {
                    previousValue = pixels[x - 1];
                    currentValue = pixels[x];

                    int nextValue = pixels[x + 1];

                    if (previousValue < nextValue) {
                        slope = 1;
                    } else if (previousValue > nextValue) {
                        slope = -1;
                    } else {
                        slope = 0;
                    }

                    // 새로운 봉우리 모양 시작, 첫번째 봉우리
                    if (previousSlope == 0) {
                        // After a flat or starting stretch, a new run opens at x with the value at
                        // x.
                        if (slope == 1) {
                            riseSegment.pos1 = x;
                            riseSegment.val1 = currentValue;
                        } else if (slope == -1) {
                            fallSegment.pos1 = x;
                            fallSegment.val1 = currentValue;
                        }
                    } else if (previousSlope == 1) {
                        // A direct turn from rising to falling closes the rise at x-1 and opens
                        // the fall at x. The turn from falling to rising below does the same with
                        // the roles swapped.
                        if (slope == -1) {
                            riseSegment.pos2 = x - 1;
                            riseSegment.val2 = pixels[x - 1];
                            fallSegment.pos1 = x;
                            fallSegment.val1 = currentValue;
                        }
                    } else if (previousSlope == -1) {
                        if (slope == 1) {
                            fallSegment.pos2 = x - 1;
                            fallSegment.val2 = pixels[x - 1];
                            riseSegment.pos1 = x;
                            riseSegment.val1 = currentValue;
                        }
                    }

                    // When a descent stops (slope goes from -1 to 1 or 0), a crest item is added
                    // at the later of the last rise end and the current fall start, normally the
                    // fall start. Example with pixels 10,20,30,40,35,20,10,25,40: at x=4 the rise
                    // closes at 3 and the fall opens at 4 with value 35. At x=6 the slope becomes
                    // 1, so a crest is recorded at x=4 with value 35.
                    if (previousSlope == -1) {
                        if (slope == 1 || slope == 0) {
                            PeakItem risePeak = new PeakItem();
                            risePeak.pos1 = riseSegment.pos2 < fallSegment.pos1 ? fallSegment.pos1 : riseSegment.pos2;
                            risePeak.val1 = riseSegment.pos2 < fallSegment.pos1 ? fallSegment.val1 : riseSegment.val2;
                            risePeak.state = 1;
                            peaks.Add(risePeak);
                        }
                    } else if (previousSlope == 1) {
                        // When an ascent stops, a trough item is added at the earlier of the rise
                        // start and the last fall end, normally that fall end. In the example
                        // above, the fall closes at x=5 with value 20 when the rise opens at 6.
                        // Once that rise stops, the trough is placed at x=5 with value 20.
                        if (slope == -1 || slope == 0) {
                            PeakItem fallPeak = new PeakItem();
                            fallPeak.pos1 = riseSegment.pos1 > fallSegment.pos2 ? fallSegment.pos2 : riseSegment.pos1;
                            fallPeak.val1 = riseSegment.pos1 > fallSegment.pos2 ? fallSegment.val2 : riseSegment.val1;
                            fallPeak.state = -1;
                            peaks.Add(fallPeak);
                        }
                    }

                    // Stored so the next sample can detect a change of direction.
                    previousSlope = slope;
                }

                // Removes peaks strictly inside the box band, between _temp_width - margin and
                // 2*_temp_width + margin; with _temp_width 100 that is 96..204. Iterating
                // backwards keeps the remaining indices valid while items are removed.
                for (int i = peaks.Count - 1; i > -1; i--) {
                    if (peaks[i].pos1 > InspecCommon._temp_width - margin && peaks[i].pos1 < InspecCommon._temp_width * 2d + margin) {
                        peaks.RemoveAt(i);
                    }
                }

                // On filtering calls, removes peaks within 4 pixels of any baseline position
                // recorded for this probe. The window is strict on both sides, so a baseline at 40
                // removes peaks at 36..44.
                if (!collectBaseline) {
                    for (int i = 0; i < _baselinePeaks.Count; i++) {
                        if (_baselinePeaks[i].state == segment) {
                            for (int j = peaks.Count - 1; j > -1; j--) {
                                if (peaks[j].pos1 > _baselinePeaks[i].pos1 - margin && peaks[j].pos1 < _baselinePeaks[i].pos1 + margin) {
                                    peaks.RemoveAt(j);
                                }
                            }
                        }
                    }
                }

                // Only items with a positive value are counted. Positions strictly below
                // _temp_width - margin feed the before statistics, and positions strictly above
                // 2*_temp_width + margin feed the after statistics. With width 100, items at
                // exactly 95 or 205 survive the band removal but are counted in neither.
                for (int i = 0; i < peaks.Count; i++) {
                    if (peaks[i].val1 > 0) {
                        if (peaks[i].pos1 < InspecCommon._temp_width - margin) {
                            // Each crest gets a green 5-pixel vertical tick at its plotted height.
                            // The before side keeps the highest crest as well as the first and
                            // latest crest values.
                            if (peaks[i].state == 1) {
                                OpenCvSharp.Cv2.Line(_fringeProfileImage, new OpenCvSharp.Point(peaks[i].pos1, 255 - peaks[i].val1 + 2), new OpenCvSharp.Point(peaks[i].pos1, 255 - peaks[i].val1 - 2), OpenCvSharp.Scalar.Green, 1, OpenCvSharp.LineTypes.Link8, 0);

                                if (beforeMaxRise[segment] < peaks[i].val1) {
                                    beforeMaxRise[segment] = peaks[i].val1;
                                }

                                // The 0 sentinel can only be replaced once, since counted values
                                // are above 0. This fixes the first crest in scan order.
                                if (beforeFirstRise[segment] == 0) {
                                    beforeFirstRise[segment] = peaks[i].val1;
                                }

                                beforeLastRise[segment] = peaks[i].val1;
                            } else if (peaks[i].state == -1) {
                                // Each trough gets a red tick. The minimum drops from its 255
                                // start, and the first and latest trough values feed the trend
                                // test.
                                OpenCvSharp.Cv2.Line(_fringeProfileImage, new OpenCvSharp.Point(peaks[i].pos1, 255 - peaks[i].val1 + 2), new OpenCvSharp.Point(peaks[i].pos1, 255 - peaks[i].val1 - 2), OpenCvSharp.Scalar.Red, 1, OpenCvSharp.LineTypes.Link8, 0);

                                if (beforeMinFall[segment] > peaks[i].val1) {
                                    beforeMinFall[segment] = peaks[i].val1;
                                }

                                if (beforeFirstFall[segment] == 0) {
                                    beforeFirstFall[segment] = peaks[i].val1;
                                }

                                beforeLastFall[segment] = peaks[i].val1;
                            }
                        } else if (peaks[i].pos1 > InspecCommon._temp_width * 2d + margin) {
                            // The after side keeps only the highest crest and the lowest trough.
                            // It has no first or last values, so the trend is judged from the
                            // before side alone.
                            if (peaks[i].state == 1) {
                                OpenCvSharp.Cv2.Line(_fringeProfileImage, new OpenCvSharp.Point(peaks[i].pos1, 255 - peaks[i].val1 + 2), new OpenCvSharp.Point(peaks[i].pos1, 255 - peaks[i].val1 - 2), OpenCvSharp.Scalar.Green, 1, OpenCvSharp.LineTypes.Link8, 0);

                                if (afterMaxRise[segment] < peaks[i].val1) {
                                    afterMaxRise[segment] = peaks[i].val1;
                                }
                            } else if (peaks[i].state == -1) {
                                OpenCvSharp.Cv2.Line(_fringeProfileImage, new OpenCvSharp.Point(peaks[i].pos1, 255 - peaks[i].val1 + 2), new OpenCvSharp.Point(peaks[i].pos1, 255 - peaks[i].val1 - 2), OpenCvSharp.Scalar.Red, 1, OpenCvSharp.LineTypes.Link8, 0);

                                if (afterMinFall[segment] > peaks[i].val1) {
                                    afterMinFall[segment] = peaks[i].val1;
                                }
                            }
                        }
                    }
                }

                // The side with the wider crest-to-trough span supplies the amplitude. Example: a
                // before crest of 180 and trough of 120 span 60, an after crest of 150 and trough
                // of 140 span 10, so the before side gives topAmplitude 60. The sentinel check
                // runs only on the side chosen. A span of 250 or more also yields 0.
                if (System.Math.Abs(beforeMaxRise[segment] - beforeMinFall[segment]) > System.Math.Abs(afterMaxRise[segment] - afterMinFall[segment])) {
                    if (beforeMinFall[segment] < 255 && beforeMaxRise[segment] > 0) {
                        topAmplitude = System.Math.Abs(beforeMaxRise[segment] - beforeMinFall[segment]) < 250 ? System.Math.Abs(beforeMaxRise[segment] - beforeMinFall[segment]) : 0;
                    } else {
                        topAmplitude = 0;
                    }
                } else {
                    if (afterMinFall[segment] < 255 && afterMaxRise[segment] > 0) {
                        topAmplitude = System.Math.Abs(afterMaxRise[segment] - afterMinFall[segment]) < 250 ? System.Math.Abs(afterMaxRise[segment] - afterMinFall[segment]) : 0;
                    } else {
                        topAmplitude = 0;
                    }
                }

                // The trend needs at least one crest before the box. If crests rose or troughs
                // dropped from first to last, the state is 1 when the change exceeds 5; a trough
                // drop is checked first and, if present, decides alone. The mirror case of crests
                // falling or troughs rising gives 2. Example: crests 150 then 170 with troughs 100
                // then 100 rise by 20, so topState is 1.
                if (0 < beforeFirstRise[segment] && 0 < beforeLastRise[segment]) {
                    if (beforeFirstRise[segment] < beforeLastRise[segment] || beforeFirstFall[segment] > beforeLastFall[segment]) {
                        if (beforeFirstFall[segment] > beforeLastFall[segment]) {
                            topState = System.Math.Abs(beforeFirstFall[segment] - beforeLastFall[segment]) > 5 ? 1 : 0;
                        } else if (beforeFirstRise[segment] < beforeLastRise[segment]) {
                            topState = System.Math.Abs(beforeLastRise[segment] - beforeFirstRise[segment]) > 5 ? 1 : 0;
                        }
                    } else if (beforeFirstRise[segment] > beforeLastRise[segment] || beforeFirstFall[segment] < beforeLastFall[segment]) {
                        if (beforeFirstFall[segment] < beforeLastFall[segment]) {
                            topState = System.Math.Abs(beforeLastFall[segment] - beforeFirstFall[segment]) > 5 ? 2 : 0;
                        } else if (beforeFirstRise[segment] > beforeLastRise[segment]) {
                            topState = System.Math.Abs(beforeFirstRise[segment] - beforeLastRise[segment]) > 5 ? 2 : 0;
                        }
                    }
                }

                // Printed in blue at row 20, above the later probes' labels at 16-row steps. Any
                // state other than 0 or 1 is shown as '-'.
                OpenCvSharp.Cv2.PutText(_fringeProfileImage, string.Format("TOP : {0} ({1})", topAmplitude, topState == 1 ? "+" : topState == 0 ? "0" : "-"), new OpenCvSharp.Point(10, 20), OpenCvSharp.HersheyFonts.HersheySimplex, 0.5, OpenCvSharp.Scalar.Blue, 1, OpenCvSharp.LineTypes.Link8);
            }


            // 검사 화면 하단부
            using (OpenCvSharp.Mat line = new OpenCvSharp.Mat(_sourceImage, new OpenCvSharp.Rect((int)System.Math.Round(center.X - InspecCommon._temp_width - InspecCommon._temp_width / 2d), (int)System.Math.Round(center.Y + InspecCommon._temp_height / 2d), (int)System.Math.Round(InspecCommon._temp_width * 3d), 1)).Clone()) {
                // 노이즈를 줄이기 위해 가우시안 블러 처리 (5x5, Sigma=2)
                OpenCvSharp.Cv2.GaussianBlur(line, line, new OpenCvSharp.Size(5, 5), 2);

                // 원본 데이터 포인터 획득 (0~255)
                System.Span<byte> pixels = line.RowSpan<byte>(0);

                // Same procedure as the top probe, on the row at center.Y + _temp_height/2 (the
                // bottom edge of the box), using slot 1 of the statistics.
                meanValue = maxClusterAverage(line);

                segment = 1;
                // The run items are recreated so that runs left over from the top scan cannot
                // supply positions in this one.
                riseSegment = new PeakItem();
                fallSegment = new PeakItem();

                // This profile is drawn onto the same graph as the top profile, over it.
                OpenCvSharp.Point previousPoint = new OpenCvSharp.Point();

                // line.Cols만큼 반복 (가로축)
                for (int x = 0; x < line.Cols; x++) {
                    int value = pixels[x];

                    // Y축 반전: 255 - value (위로 갈수록 밝은 값)
                    OpenCvSharp.Point point = new OpenCvSharp.Point(x, 255 - value);

                    // 이전 점에서 현재 점으로 회색 선 그리기
                    OpenCvSharp.Cv2.Line(_fringeProfileImage, previousPoint, point, OpenCvSharp.Scalar.DarkGray, 1, OpenCvSharp.LineTypes.Link8, 0);

                    previousPoint = point;

                    if (collectBaseline) {
                        if (System.Math.Abs(value - meanValue) > 10) {
                            // Same band test as the top probe; the positions are tagged with probe
                            // 1.
                            if (x < InspecCommon._temp_width - margin || x > InspecCommon._temp_width * 2d + margin) {
                                _baselinePeaks.Add(new PeakItem() {
                                    pos1 = x,
                                    state = segment
                                });
                            }
                        }
                    }
                }

                previousSlope = 0;
                slope = 0;
                // Clears the top probe's items before this row is scanned.
                peaks.Clear();

                for (int x = 1; x < line.Cols - 1; x++) {
                    previousValue = pixels[x - 1];
                    currentValue = pixels[x];

                    int nextValue = pixels[x + 1];

                    if (previousValue < nextValue) {
                        slope = 1;
                    } else if (previousValue > nextValue) {
                        slope = -1;
                    } else {
                        slope = 0;
                    }

                    // 새로운 봉우리 모양 시작, 첫번째 봉우리
                    if (previousSlope == 0) {
                        if (slope == 1) {
                            riseSegment.pos1 = x;
                            riseSegment.val1 = currentValue;
                        } else if (slope == -1) {
                            fallSegment.pos1 = x;
                            fallSegment.val1 = currentValue;
                        }
                    } else if (previousSlope == 1) {
                        if (slope == -1) {
                            riseSegment.pos2 = x - 1;
                            riseSegment.val2 = pixels[x - 1];
                            fallSegment.pos1 = x;
                            fallSegment.val1 = currentValue;
                        }
                    } else if (previousSlope == -1) {
                        if (slope == 1) {
                            fallSegment.pos2 = x - 1;
                            fallSegment.val2 = pixels[x - 1];
                            riseSegment.pos1 = x;
                            riseSegment.val1 = currentValue;
                        }
                    }

                    if (previousSlope == -1) {
                        if (slope == 1 || slope == 0) {
                            PeakItem risePeak = new PeakItem();
                            risePeak.pos1 = riseSegment.pos2 < fallSegment.pos1 ? fallSegment.pos1 : riseSegment.pos2;
                            risePeak.val1 = riseSegment.pos2 < fallSegment.pos1 ? fallSegment.val1 : riseSegment.val2;
                            risePeak.state = 1;
                            peaks.Add(risePeak);
                        }
                    } else if (previousSlope == 1) {
                        if (slope == -1 || slope == 0) {
                            PeakItem fallPeak = new PeakItem();
                            fallPeak.pos1 = riseSegment.pos1 > fallSegment.pos2 ? fallSegment.pos2 : riseSegment.pos1;
                            fallPeak.val1 = riseSegment.pos1 > fallSegment.pos2 ? fallSegment.val2 : riseSegment.val1;
                            fallPeak.state = -1;
                            peaks.Add(fallPeak);
                        }
                    }

                    previousSlope = slope;
                }

                // Removes this probe's peaks inside the box band.
                for (int i = peaks.Count - 1; i > -1; i--) {
                    if (peaks[i].pos1 > InspecCommon._temp_width - margin && peaks[i].pos1 < InspecCommon._temp_width * 2d + margin) {
                        peaks.RemoveAt(i);
                    }
                }

                // Only baseline items tagged 1 suppress peaks of this probe.
                if (!collectBaseline) {
                    for (int i = 0; i < _baselinePeaks.Count; i++) {
                        if (_baselinePeaks[i].state == segment) {
                            for (int j = peaks.Count - 1; j > -1; j--) {
                                if (peaks[j].pos1 > _baselinePeaks[i].pos1 - margin && peaks[j].pos1 < _baselinePeaks[i].pos1 + margin) {
                                    peaks.RemoveAt(j);
                                }
                            }
                        }
                    }
                }

                // Classification and tick drawing as for the top probe, into slot 1.
                for (int i = 0; i < peaks.Count; i++) {
                    if (peaks[i].val1 > 0) {
                        if (peaks[i].pos1 < InspecCommon._temp_width - margin) {
                            if (peaks[i].state == 1) {
                                OpenCvSharp.Cv2.Line(_fringeProfileImage, new OpenCvSharp.Point(peaks[i].pos1, 255 - peaks[i].val1 + 2), new OpenCvSharp.Point(peaks[i].pos1, 255 - peaks[i].val1 - 2), OpenCvSharp.Scalar.Green, 1, OpenCvSharp.LineTypes.Link8, 0);

                                if (beforeMaxRise[segment] < peaks[i].val1) {
                                    beforeMaxRise[segment] = peaks[i].val1;
                                }

                                if (beforeFirstRise[segment] == 0) {
                                    beforeFirstRise[segment] = peaks[i].val1;
                                }

                                beforeLastRise[segment] = peaks[i].val1;
                            } else if (peaks[i].state == -1) {
                                OpenCvSharp.Cv2.Line(_fringeProfileImage, new OpenCvSharp.Point(peaks[i].pos1, 255 - peaks[i].val1 + 2), new OpenCvSharp.Point(peaks[i].pos1, 255 - peaks[i].val1 - 2), OpenCvSharp.Scalar.Red, 1, OpenCvSharp.LineTypes.Link8, 0);

                                if (beforeMinFall[segment] > peaks[i].val1) {
                                    beforeMinFall[segment] = peaks[i].val1;
                                }

                                if (beforeFirstFall[segment] == 0) {
                                    beforeFirstFall[segment] = peaks[i].val1;
                                }

                                beforeLastFall[segment] = peaks[i].val1;
                            }
                        } else if (peaks[i].pos1 > InspecCommon._temp_width * 2d + margin) {
                            if (peaks[i].state == 1) {
                                OpenCvSharp.Cv2.Line(_fringeProfileImage, new OpenCvSharp.Point(peaks[i].pos1, 255 - peaks[i].val1 + 2), new OpenCvSharp.Point(peaks[i].pos1, 255 - peaks[i].val1 - 2), OpenCvSharp.Scalar.Green, 1, OpenCvSharp.LineTypes.Link8, 0);

                                if (afterMaxRise[segment] < peaks[i].val1) {
                                    afterMaxRise[segment] = peaks[i].val1;
                                }
                            } else if (peaks[i].state == -1) {
                                OpenCvSharp.Cv2.Line(_fringeProfileImage, new OpenCvSharp.Point(peaks[i].pos1, 255 - peaks[i].val1 + 2), new OpenCvSharp.Point(peaks[i].pos1, 255 - peaks[i].val1 - 2), OpenCvSharp.Scalar.Red, 1, OpenCvSharp.LineTypes.Link8, 0);

                                if (afterMinFall[segment] > peaks[i].val1) {
                                    afterMinFall[segment] = peaks[i].val1;
                                }
                            }
                        }
                    }
                }

                // Picks the wider of the before and after spans for the bottom probe, with the
                // same sentinel and 250 checks.
                if (System.Math.Abs(beforeMaxRise[segment] - beforeMinFall[segment]) > System.Math.Abs(afterMaxRise[segment] - afterMinFall[segment])) {
                    if (beforeMinFall[segment] < 255 && beforeMaxRise[segment] > 0) {
                        bottomAmplitude = System.Math.Abs(beforeMaxRise[segment] - beforeMinFall[segment]) < 250 ? System.Math.Abs(beforeMaxRise[segment] - beforeMinFall[segment]) : 0;
                    } else {
                        bottomAmplitude = 0;
                    }
                } else {
                    if (afterMinFall[segment] < 255 && afterMaxRise[segment] > 0) {
                        bottomAmplitude = System.Math.Abs(afterMaxRise[segment] - afterMinFall[segment]) < 250 ? System.Math.Abs(afterMaxRise[segment] - afterMinFall[segment]) : 0;
                    } else {
                        bottomAmplitude = 0;
                    }
                }

                // Trend of the bottom probe, judged from the before side only.
                if (0 < beforeFirstRise[segment] && 0 < beforeLastRise[segment]) {
                    if (beforeFirstRise[segment] < beforeLastRise[segment] || beforeFirstFall[segment] > beforeLastFall[segment]) {
                        if (beforeFirstFall[segment] > beforeLastFall[segment]) {
                            bottomState = System.Math.Abs(beforeFirstFall[segment] - beforeLastFall[segment]) > 5 ? 1 : 0;
                        } else if (beforeFirstRise[segment] < beforeLastRise[segment]) {
                            bottomState = System.Math.Abs(beforeLastRise[segment] - beforeFirstRise[segment]) > 5 ? 1 : 0;
                        }
                    } else if (beforeFirstRise[segment] > beforeLastRise[segment] || beforeFirstFall[segment] < beforeLastFall[segment]) {
                        if (beforeFirstFall[segment] < beforeLastFall[segment]) {
                            bottomState = System.Math.Abs(beforeLastFall[segment] - beforeFirstFall[segment]) > 5 ? 2 : 0;
                        } else if (beforeFirstRise[segment] > beforeLastRise[segment]) {
                            bottomState = System.Math.Abs(beforeFirstRise[segment] - beforeLastRise[segment]) > 5 ? 2 : 0;
                        }
                    }
                }

                // Second label line, at row 36.
                OpenCvSharp.Cv2.PutText(_fringeProfileImage, string.Format("BOTTOM : {0} ({1})", bottomAmplitude, bottomState == 1 ? "+" : bottomState == 0 ? "0" : "-"), new OpenCvSharp.Point(10, 36), OpenCvSharp.HersheyFonts.HersheySimplex, 0.5, OpenCvSharp.Scalar.Blue, 1, OpenCvSharp.LineTypes.Link8);
            }


            // 검사 화면 좌측부
            using (OpenCvSharp.Mat line = new OpenCvSharp.Mat(_sourceImage, new OpenCvSharp.Rect((int)System.Math.Round(center.X - InspecCommon._temp_width / 2d), (int)System.Math.Round(center.Y - InspecCommon._temp_height - InspecCommon._temp_height / 2d), 1, (int)System.Math.Round(InspecCommon._temp_height * 3d))).Clone()) {
                // 노이즈를 줄이기 위해 가우시안 블러 처리 (5x5, Sigma=2)
                OpenCvSharp.Cv2.GaussianBlur(line, line, new OpenCvSharp.Size(5, 5), 2);

                // Vertical probe on column center.X - _temp_width/2, the left edge of the box. It
                // spans three template heights starting 1.5 heights above center, so rows
                // _temp_height - 5 through 2*_temp_height + 5 bound the box band. This probe is
                // labelled but not plotted.
                meanValue = maxClusterAverage(line);

                // Slot 2 of the statistics arrays.
                segment = 2;
                riseSegment = new PeakItem();
                fallSegment = new PeakItem();

                for (int y = 0; y < line.Rows; y++) {
                    // Pixels are read as bytes through At<byte>(y, 0) on the single-column clone.
                    int value = line.At<byte>(y, 0);

                    if (collectBaseline) {
                        if (System.Math.Abs(value - meanValue) > 10) {
                            // Baseline positions here are row offsets inside the probe, tested
                            // against template heights instead of widths.
                            if (y < InspecCommon._temp_height - margin || y > InspecCommon._temp_height * 2d + margin) {
                                _baselinePeaks.Add(new PeakItem() {
                                    pos1 = y,
                                    state = segment
                                });
                            }
                        }
                    }
                }

                previousSlope = 0;
                slope = 0;
                peaks.Clear();

                // Same turn detection as the horizontal probes, walking rows instead of columns.
                for (int y = 1; y < line.Rows - 1; y++) {
                    previousValue = line.At<byte>(y - 1, 0);
                    currentValue = line.At<byte>(y, 0);

                    int nextValue = line.At<byte>(y + 1, 0);

                    if (previousValue < nextValue) {
                        slope = 1;
                    } else if (previousValue > nextValue) {
                        slope = -1;
                    } else {
                        slope = 0;
                    }

                    // 새로운 봉우리 모양 시작, 첫번째 봉우리
                    if (previousSlope == 0) {
                        if (slope == 1) {
                            riseSegment.pos1 = y;
                            riseSegment.val1 = currentValue;
                        } else if (slope == -1) {
                            fallSegment.pos1 = y;
                            fallSegment.val1 = currentValue;
                        }
                    } else if (previousSlope == 1) {
                        if (slope == -1) {
                            riseSegment.pos2 = y - 1;
                            riseSegment.val2 = line.At<byte>(y - 1, 0);
                            fallSegment.pos1 = y;
                            fallSegment.val1 = currentValue;
                        }
                    } else if (previousSlope == -1) {
                        if (slope == 1) {
                            fallSegment.pos2 = y - 1;
                            fallSegment.val2 = line.At<byte>(y - 1, 0);
                            riseSegment.pos1 = y;
                            riseSegment.val1 = currentValue;
                        }
                    }

                    if (previousSlope == -1) {
                        if (slope == 1 || slope == 0) {
                            PeakItem risePeak = new PeakItem();
                            risePeak.pos1 = riseSegment.pos2 < fallSegment.pos1 ? fallSegment.pos1 : riseSegment.pos2;
                            risePeak.val1 = riseSegment.pos2 < fallSegment.pos1 ? fallSegment.val1 : riseSegment.val2;
                            risePeak.state = 1;
                            peaks.Add(risePeak);
                        }
                    } else if (previousSlope == 1) {
                        if (slope == -1 || slope == 0) {
                            PeakItem fallPeak = new PeakItem();
                            fallPeak.pos1 = riseSegment.pos1 > fallSegment.pos2 ? fallSegment.pos2 : riseSegment.pos1;
                            fallPeak.val1 = riseSegment.pos1 > fallSegment.pos2 ? fallSegment.val2 : riseSegment.val1;
                            fallPeak.state = -1;
                            peaks.Add(fallPeak);
                        }
                    }

                    previousSlope = slope;
                }

                // The band limits use _temp_height because this probe runs vertically.
                for (int i = peaks.Count - 1; i > -1; i--) {
                    if (peaks[i].pos1 > InspecCommon._temp_height - margin && peaks[i].pos1 < InspecCommon._temp_height * 2d + margin) {
                        peaks.RemoveAt(i);
                    }
                }

                // Only baseline items tagged 2 suppress peaks of this probe.
                if (!collectBaseline) {
                    for (int i = 0; i < _baselinePeaks.Count; i++) {
                        if (_baselinePeaks[i].state == segment) {
                            for (int j = peaks.Count - 1; j > -1; j--) {
                                if (peaks[j].pos1 > _baselinePeaks[i].pos1 - margin && peaks[j].pos1 < _baselinePeaks[i].pos1 + margin) {
                                    peaks.RemoveAt(j);
                                }
                            }
                        }
                    }
                }

                // Same statistics as the horizontal probes but without tick marks, since this
                // probe has no plotted profile.
                for (int i = 0; i < peaks.Count; i++) {
                    if (peaks[i].val1 > 0) {
                        if (peaks[i].pos1 < InspecCommon._temp_height - margin) {
                            if (peaks[i].state == 1) {
                                if (beforeMaxRise[segment] < peaks[i].val1) {
                                    beforeMaxRise[segment] = peaks[i].val1;
                                }

                                if (beforeFirstRise[segment] == 0) {
                                    beforeFirstRise[segment] = peaks[i].val1;
                                }

                                beforeLastRise[segment] = peaks[i].val1;
                            } else if (peaks[i].state == -1) {
                                if (beforeMinFall[segment] > peaks[i].val1) {
                                    beforeMinFall[segment] = peaks[i].val1;
                                }

                                if (beforeFirstFall[segment] == 0) {
                                    beforeFirstFall[segment] = peaks[i].val1;
                                }

                                beforeLastFall[segment] = peaks[i].val1;
                            }
                        } else if (peaks[i].pos1 > InspecCommon._temp_height * 2d + margin) {
                            if (peaks[i].state == 1) {
                                if (afterMaxRise[segment] < peaks[i].val1) {
                                    afterMaxRise[segment] = peaks[i].val1;
                                }
                            } else if (peaks[i].state == -1) {
                                if (afterMinFall[segment] > peaks[i].val1) {
                                    afterMinFall[segment] = peaks[i].val1;
                                }
                            }
                        }
                    }
                }

                // Amplitude for the left probe, chosen and checked as for the top probe.
                if (System.Math.Abs(beforeMaxRise[segment] - beforeMinFall[segment]) > System.Math.Abs(afterMaxRise[segment] - afterMinFall[segment])) {
                    if (beforeMinFall[segment] < 255 && beforeMaxRise[segment] > 0) {
                        leftAmplitude = System.Math.Abs(beforeMaxRise[segment] - beforeMinFall[segment]) < 250 ? System.Math.Abs(beforeMaxRise[segment] - beforeMinFall[segment]) : 0;
                    } else {
                        leftAmplitude = 0;
                    }
                } else {
                    if (afterMinFall[segment] < 255 && afterMaxRise[segment] > 0) {
                        leftAmplitude = System.Math.Abs(afterMaxRise[segment] - afterMinFall[segment]) < 250 ? System.Math.Abs(afterMaxRise[segment] - afterMinFall[segment]) : 0;
                    } else {
                        leftAmplitude = 0;
                    }
                }

                // Trend of the left probe, from the before (upper) side only.
                if (0 < beforeFirstRise[segment] && 0 < beforeLastRise[segment]) {
                    if (beforeFirstRise[segment] < beforeLastRise[segment] || beforeFirstFall[segment] > beforeLastFall[segment]) {
                        if (beforeFirstFall[segment] > beforeLastFall[segment]) {
                            leftState = System.Math.Abs(beforeFirstFall[segment] - beforeLastFall[segment]) > 5 ? 1 : 0;
                        } else if (beforeFirstRise[segment] < beforeLastRise[segment]) {
                            leftState = System.Math.Abs(beforeLastRise[segment] - beforeFirstRise[segment]) > 5 ? 1 : 0;
                        }
                    } else if (beforeFirstRise[segment] > beforeLastRise[segment] || beforeFirstFall[segment] < beforeLastFall[segment]) {
                        if (beforeFirstFall[segment] < beforeLastFall[segment]) {
                            leftState = System.Math.Abs(beforeLastFall[segment] - beforeFirstFall[segment]) > 5 ? 2 : 0;
                        } else if (beforeFirstRise[segment] > beforeLastRise[segment]) {
                            leftState = System.Math.Abs(beforeFirstRise[segment] - beforeLastRise[segment]) > 5 ? 2 : 0;
                        }
                    }
                }

                // Third label line, at row 52.
                OpenCvSharp.Cv2.PutText(_fringeProfileImage, string.Format("LEFT : {0} ({1})", leftAmplitude, leftState == 1 ? "+" : leftState == 0 ? "0" : "-"), new OpenCvSharp.Point(10, 52), OpenCvSharp.HersheyFonts.HersheySimplex, 0.5, OpenCvSharp.Scalar.Blue, 1, OpenCvSharp.LineTypes.Link8);
            }


            // 검사 화면 우측부
            using (OpenCvSharp.Mat line = new OpenCvSharp.Mat(_sourceImage, new OpenCvSharp.Rect((int)System.Math.Round(center.X + InspecCommon._temp_width / 2d), (int)System.Math.Round(center.Y - InspecCommon._temp_height - InspecCommon._temp_height / 2d), 1, (int)System.Math.Round(InspecCommon._temp_height * 3d))).Clone()) {
                // 노이즈를 줄이기 위해 가우시안 블러 처리 (5x5, Sigma=2)
                OpenCvSharp.Cv2.GaussianBlur(line, line, new OpenCvSharp.Size(5, 5), 2);

                // Vertical probe on column center.X + _temp_width/2, the right edge of the box,
                // spanning the same rows as the left probe and using slot 3.
                meanValue = maxClusterAverage(line);

                segment = 3;
                riseSegment = new PeakItem();
                fallSegment = new PeakItem();

                for (int y = 0; y < line.Rows; y++) {
                    int value = line.At<byte>(y, 0);

                    if (collectBaseline) {
                        if (System.Math.Abs(value - meanValue) > 10) {
                            // Positions are row offsets tested against template heights and tagged
                            // with probe 3.
                            if (y < InspecCommon._temp_height - margin || y > InspecCommon._temp_height * 2d + margin) {
                                _baselinePeaks.Add(new PeakItem() {
                                    pos1 = y,
                                    state = segment
                                });
                            }
                        }
                    }
                }

                previousSlope = 0;
                slope = 0;
                peaks.Clear();

                // Same turn detection, walking down the column.
                for (int y = 1; y < line.Rows - 1; y++) {
                    previousValue = line.At<byte>(y - 1, 0);
                    currentValue = line.At<byte>(y, 0);

                    int nextValue = line.At<byte>(y + 1, 0);

                    if (previousValue < nextValue) {
                        slope = 1;
                    } else if (previousValue > nextValue) {
                        slope = -1;
                    } else {
                        slope = 0;
                    }

                    // 새로운 봉우리 모양 시작, 첫번째 봉우리
                    if (previousSlope == 0) {
                        if (slope == 1) {
                            riseSegment.pos1 = y;
                            riseSegment.val1 = currentValue;
                        } else if (slope == -1) {
                            fallSegment.pos1 = y;
                            fallSegment.val1 = currentValue;
                        }
                    } else if (previousSlope == 1) {
                        if (slope == -1) {
                            riseSegment.pos2 = y - 1;
                            riseSegment.val2 = line.At<byte>(y - 1, 0);
                            fallSegment.pos1 = y;
                            fallSegment.val1 = currentValue;
                        }
                    } else if (previousSlope == -1) {
                        if (slope == 1) {
                            fallSegment.pos2 = y - 1;
                            fallSegment.val2 = line.At<byte>(y - 1, 0);
                            riseSegment.pos1 = y;
                            riseSegment.val1 = currentValue;
                        }
                    }

                    if (previousSlope == -1) {
                        if (slope == 1 || slope == 0) {
                            PeakItem risePeak = new PeakItem();
                            risePeak.pos1 = riseSegment.pos2 < fallSegment.pos1 ? fallSegment.pos1 : riseSegment.pos2;
                            risePeak.val1 = riseSegment.pos2 < fallSegment.pos1 ? fallSegment.val1 : riseSegment.val2;
                            risePeak.state = 1;
                            peaks.Add(risePeak);
                        }
                    } else if (previousSlope == 1) {
                        if (slope == -1 || slope == 0) {
                            PeakItem fallPeak = new PeakItem();
                            fallPeak.pos1 = riseSegment.pos1 > fallSegment.pos2 ? fallSegment.pos2 : riseSegment.pos1;
                            fallPeak.val1 = riseSegment.pos1 > fallSegment.pos2 ? fallSegment.val2 : riseSegment.val1;
                            fallPeak.state = -1;
                            peaks.Add(fallPeak);
                        }
                    }

                    previousSlope = slope;
                }

                // Removes peaks inside the vertical box band.
                for (int i = peaks.Count - 1; i > -1; i--) {
                    if (peaks[i].pos1 > InspecCommon._temp_height - margin && peaks[i].pos1 < InspecCommon._temp_height * 2d + margin) {
                        peaks.RemoveAt(i);
                    }
                }

                // Only baseline items tagged 3 suppress peaks of this probe.
                if (!collectBaseline) {
                    for (int i = 0; i < _baselinePeaks.Count; i++) {
                        if (_baselinePeaks[i].state == segment) {
                            for (int j = peaks.Count - 1; j > -1; j--) {
                                if (peaks[j].pos1 > _baselinePeaks[i].pos1 - margin && peaks[j].pos1 < _baselinePeaks[i].pos1 + margin) {
                                    peaks.RemoveAt(j);
                                }
                            }
                        }
                    }
                }

                // Statistics without tick marks, as for the left probe.
                for (int i = 0; i < peaks.Count; i++) {
                    if (peaks[i].val1 > 0) {
                        if (peaks[i].pos1 < InspecCommon._temp_height - margin) {
                            if (peaks[i].state == 1) {
                                if (beforeMaxRise[segment] < peaks[i].val1) {
                                    beforeMaxRise[segment] = peaks[i].val1;
                                }

                                if (beforeFirstRise[segment] == 0) {
                                    beforeFirstRise[segment] = peaks[i].val1;
                                }

                                beforeLastRise[segment] = peaks[i].val1;
                            } else if (peaks[i].state == -1) {
                                if (beforeMinFall[segment] > peaks[i].val1) {
                                    beforeMinFall[segment] = peaks[i].val1;
                                }

                                if (beforeFirstFall[segment] == 0) {
                                    beforeFirstFall[segment] = peaks[i].val1;
                                }

                                beforeLastFall[segment] = peaks[i].val1;
                            }
                        } else if (peaks[i].pos1 > InspecCommon._temp_height * 2d + margin) {
                            if (peaks[i].state == 1) {
                                if (afterMaxRise[segment] < peaks[i].val1) {
                                    afterMaxRise[segment] = peaks[i].val1;
                                }
                            } else if (peaks[i].state == -1) {
                                if (afterMinFall[segment] > peaks[i].val1) {
                                    afterMinFall[segment] = peaks[i].val1;
                                }
                            }
                        }
                    }
                }

                // Amplitude for the right probe, with the same side choice and checks.
                if (System.Math.Abs(beforeMaxRise[segment] - beforeMinFall[segment]) > System.Math.Abs(afterMaxRise[segment] - afterMinFall[segment])) {
                    if (beforeMinFall[segment] < 255 && beforeMaxRise[segment] > 0) {
                        rightAmplitude = System.Math.Abs(beforeMaxRise[segment] - beforeMinFall[segment]) < 250 ? System.Math.Abs(beforeMaxRise[segment] - beforeMinFall[segment]) : 0;
                    } else {
                        rightAmplitude = 0;
                    }
                } else {
                    if (afterMinFall[segment] < 255 && afterMaxRise[segment] > 0) {
                        rightAmplitude = System.Math.Abs(afterMaxRise[segment] - afterMinFall[segment]) < 250 ? System.Math.Abs(afterMaxRise[segment] - afterMinFall[segment]) : 0;
                    } else {
                        rightAmplitude = 0;
                    }
                }

                // Trend of the right probe, from its upper side only.
                if (0 < beforeFirstRise[segment] && 0 < beforeLastRise[segment]) {
                    if (beforeFirstRise[segment] < beforeLastRise[segment] || beforeFirstFall[segment] > beforeLastFall[segment]) {
                        if (beforeFirstFall[segment] > beforeLastFall[segment]) {
                            rightState = System.Math.Abs(beforeFirstFall[segment] - beforeLastFall[segment]) > 5 ? 1 : 0;
                        } else if (beforeFirstRise[segment] < beforeLastRise[segment]) {
                            rightState = System.Math.Abs(beforeLastRise[segment] - beforeFirstRise[segment]) > 5 ? 1 : 0;
                        }
                    } else if (beforeFirstRise[segment] > beforeLastRise[segment] || beforeFirstFall[segment] < beforeLastFall[segment]) {
                        if (beforeFirstFall[segment] < beforeLastFall[segment]) {
                            rightState = System.Math.Abs(beforeLastFall[segment] - beforeFirstFall[segment]) > 5 ? 2 : 0;
                        } else if (beforeFirstRise[segment] > beforeLastRise[segment]) {
                            rightState = System.Math.Abs(beforeFirstRise[segment] - beforeLastRise[segment]) > 5 ? 2 : 0;
                        }
                    }
                }

                // Fourth label line, at row 68.
                OpenCvSharp.Cv2.PutText(_fringeProfileImage, string.Format("RIGHT : {0} ({1})", rightAmplitude, rightState == 1 ? "+" : rightState == 0 ? "0" : "-"), new OpenCvSharp.Point(10, 68), OpenCvSharp.HersheyFonts.HersheySimplex, 0.5, OpenCvSharp.Scalar.Blue, 1, OpenCvSharp.LineTypes.Link8);
            }

            // The probes are combined only on a filtering call. The stronger of top and bottom is
            // taken, then the stronger of left and right, and the overall stronger is published
            // with its state. Ties keep top over bottom, left over right, and the top/bottom
            // result over left/right. Example: top 60, bottom 40, left 30, right 70 leave top at
            // 60, replace left with right's 70 and its state, and publish 70.
            if (!collectBaseline) {
                if (topAmplitude < bottomAmplitude) {
                    topAmplitude = bottomAmplitude;
                    topState = bottomState;
                }

                if (leftAmplitude < rightAmplitude) {
                    leftAmplitude = rightAmplitude;
                    leftState = rightState;
                }

                if (topAmplitude < leftAmplitude) {
                    InspecCommon._interf_fringe_detect = leftAmplitude;
                    InspecCommon._interf_fringe_state = leftState;
                } else {
                    InspecCommon._interf_fringe_detect = topAmplitude;
                    InspecCommon._interf_fringe_state = topState;
                }
            } else {
                // The collecting call publishes 0 whatever the probes measured, although the graph
                // still shows their labels.
                InspecCommon._interf_fringe_detect = 0;
                InspecCommon._interf_fringe_state = 0;
            }
            #endregion
        }
    }
}
