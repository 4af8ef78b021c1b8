/*
 * Drives the DVP cameras through the DVPCamera SDK. It opens and closes them by user ID, starts
 * and stops the stream together with an image thread, and pushes settings to the cameras or reads
 * them back. Camera handles live in InspecCommon.cam1 and cam2, while m_handle is the handle used
 * for streaming and triggering; with a single camera, cameraSetting also uses m_handle.
 * cameraSetting maps a mode string and a boxed value onto SDK calls, and SetImageROI and
 * do3CameraSetting build those calls from the shared InspecCommon state. updateDo3Controls works
 * the other way, copying live camera values into InspecCommon and the XML config. The DataList
 * resolution lists are filled from a fixed table or from the camera's quick-ROI selections, and
 * cameraSetting reads them to pick a resolution mode; a handle must come from OpenCamera before
 * StartCamera can use it, although StartCamera retries one open itself.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Diagnostics;
using System.Threading;

using DVPCameraType;
using SolvoDor.Insp;
using OpenCvSharp;

using OpenCvSharp.WpfExtensions;
using SolvoDor.Data;

namespace WelraRex
{
    public partial class MainWindow : System.Windows.Window
    {
        //Function

        public void cameraSetting(int _cam_sel, string _mode, object _value)
        {
            // Applies one setting to one camera. _cam_sel picks cam1 (0) or cam2 (any other value)
            // only when more than one camera is counted; with one camera, m_handle is used
            // whatever _cam_sel says. _value is boxed and each case unboxes it to its own type, so
            // the boxed type must match exactly: a boxed int passed for RESOL throws
            // InvalidCastException. An unknown mode or an invalid handle changes nothing, and only
            // the ROI case stores a status, in m_b_start.
            uint c_handle = 0;
            if (m_CamCount > 1) c_handle = _cam_sel == 0 ? InspecCommon.cam1._handle : InspecCommon.cam2._handle;
            else c_handle = m_handle;

            // Leaves before any SDK call when IsValidHandle reports the handle unusable.
            if (!IsValidHandle(c_handle)) return;

            dvpStatus status;
            int resol_idx = 0;

            switch (_mode)
            {
                case "RESOL":
                    // The value is the index of a quick-ROI selection and also the index into that
                    // camera's DataList resolution list; the list entry is read only when the
                    // index is inside the list.
                    status = DVPCamera.dvpSetQuickRoiSel(c_handle, (uint)_value);
                    if (status == dvpStatus.DVP_STATUS_OK)
                    {
                        // Unboxed as uint first and then converted, since the boxed value is a
                        // uint.
                        resol_idx = (int)(uint)_value;
                        if (_cam_sel == 0)
                        {
                            if (DataList.resolution1List.Count > resol_idx)
                            {
                                // A null or "0" user value 4 on the entry selects resolution mode
                                // 0; any other value selects mode 1.
                                if (DataList.resolution1List[resol_idx].getUserValue4 == null || DataList.resolution1List[resol_idx].getUserValue4.Equals("0"))
                                    status = DVPCamera.dvpSetResolutionModeSel(c_handle, 0);
                                else status = DVPCamera.dvpSetResolutionModeSel(c_handle, 1);
                            }
                        }
                        else
                        {
                            if (DataList.resolution2List.Count > resol_idx)
                            {
                                if (DataList.resolution2List[resol_idx].getUserValue4 == null || DataList.resolution2List[resol_idx].getUserValue4.Equals("0"))
                                    status = DVPCamera.dvpSetResolutionModeSel(c_handle, 0);
                                else status = DVPCamera.dvpSetResolutionModeSel(c_handle, 1);
                            }
                        }
                        // Runs whenever the quick-ROI selection succeeded, even if the
                        // resolution-mode call failed or the index was outside the list.
                        setCameraResolution(_cam_sel, (uint)_value);
                    }
                    break;

                case "AEXP":
                    // 0 turns auto exposure off; 1, 2 and 3 turn it on with centre, normal or
                    // hardware mode. Any other number leaves the camera unchanged.
                    switch((int)_value)
                    {
                        case 0: //off
                            status = DVPCamera.dvpSetAeOperation(c_handle, dvpAeOperation.DVP_AE_OPERATION_OFF);
                            break;
                        case 1: //camera Ex
                            status = DVPCamera.dvpSetAeOperation(c_handle, dvpAeOperation.DVP_AE_OPERATION_AUTO);
                            status = DVPCamera.dvpSetAeMode(c_handle, dvpAeMode.DVP_AE_MODE_CENTER);
                            break;
                        case 2: //camera clone
                            status = DVPCamera.dvpSetAeOperation(c_handle, dvpAeOperation.DVP_AE_OPERATION_AUTO);
                            status = DVPCamera.dvpSetAeMode(c_handle, dvpAeMode.DVP_AE_MODE_NORMAL);
                            break;
                        case 3: // hold hardware exposure
                            status = DVPCamera.dvpSetAeOperation(c_handle, dvpAeOperation.DVP_AE_OPERATION_AUTO);
                            status = DVPCamera.dvpSetAeMode(c_handle, dvpAeMode.DVP_AE_MODE_HARDWARE);
                            break;
                    }
                    break;

                case "MEXP":
                    // Reads the current AE configuration first, so only the maximum exposure
                    // changes when the config is written back.
                    dvpAeConfig ae_conf = new dvpAeConfig();
                    status = DVPCamera.dvpGetAeConfig(c_handle, ref ae_conf);
                    ae_conf.fExposureMax = (int)_value;
                    status = DVPCamera.dvpSetAeConfig(c_handle, ae_conf);
                    break;

                case "ATAR":
                    status = DVPCamera.dvpSetAeTarget(c_handle, (int)_value);
                    break;

                case "EXPO":
                    status = DVPCamera.dvpSetExposure(c_handle, (double)_value);
                    break;

                // GAIN needs a boxed float and EXPO a boxed double; any other boxed numeric type
                // throws on unboxing.
                case "GAIN":
                    status = DVPCamera.dvpSetAnalogGain(c_handle, (float)_value);
                    break;

                case "GAMEN":
                    status = DVPCamera.dvpSetGammaState(c_handle, (bool)_value);
                    break;

                case "GAMM":
                    status = DVPCamera.dvpSetGamma(c_handle, (int)_value);
                    break;

                case "RNEN":
                    status = DVPCamera.dvpSetNoiseReduct2dState(c_handle, (bool)_value);
                    break;

                case "RN2D":
                    status = DVPCamera.dvpSetNoiseReduct2d(c_handle, (int)_value);
                    break;

                case "MIRR":
                    // The value is a bit mask, with 0x01 flipping horizontally and 0x02
                    // vertically. For example, 3 turns both flips on, 2 turns on only the vertical
                    // one, and 0 or a negative value turns both off. The resol_idx local is reused
                    // here to hold the mask.
                    resol_idx = (int)_value;
                    if(resol_idx > 0)
                    {
                        if((resol_idx & 0x01) == 0x01) status = DVPCamera.dvpSetFlipHorizontalState(c_handle, true);
                        else status = DVPCamera.dvpSetFlipHorizontalState(c_handle, false);

                        if ((resol_idx & 0x02) == 0x02) status = DVPCamera.dvpSetFlipVerticalState(c_handle, true);
                        else status = DVPCamera.dvpSetFlipVerticalState(c_handle, false);
                    }
                    else
                    {
                        status = DVPCamera.dvpSetFlipHorizontalState(c_handle, false);
                        status = DVPCamera.dvpSetFlipVerticalState(c_handle, false);
                    }
                    break;

                case "CONEN":
                    status = DVPCamera.dvpSetContrastState(c_handle, (bool)_value);
                    break;

                case "CONT":
                    status = DVPCamera.dvpSetContrast(c_handle, (int)_value);
                    break;

                case "TRIG":
                    // The field is updated before the SDK call, so it holds the requested state
                    // even if the call fails.
                    m_bTriggerMode = (bool)_value;
                    status = DVPCamera.dvpSetTriggerState(c_handle, m_bTriggerMode);
                    break;

                case "ROI":
                    // The value is a "width,height" string. Anything that does not split into
                    // exactly two parts is ignored, and non-numeric parts make int.Parse throw.
                    string[] split = ((string)_value).Split(',');
                    if (split.Length == 2)
                    {
                        dvpRegion stRoi = new dvpRegion();
                        stRoi.W = int.Parse(split[0]);
                        stRoi.H = int.Parse(split[1]);

                        dvpRegion ae_roi = new dvpRegion();
                        // A positive width centres a ROI of that size on the current resolution. A
                        // width of zero or less restores the full frame instead.
                        if (stRoi.W > 0)
                        {
                            int cx = 0, cy = 0, x = 0, y = 0;
                            if (_cam_sel == 0)
                            {
                                // Example: a 2048 x 1536 resolution with a 704 x 704 request gives
                                // a centre of 1024, 768 and an origin of 672, 416. A request
                                // larger than the frame gives a negative origin, which is clamped
                                // to 0 below.
                                cx = InspecCommon._res_width1 / 2;
                                cy = InspecCommon._res_height1 / 2;

                                x = cx - stRoi.W / 2;
                                y = cy - stRoi.H / 2;
                            }
                            else
                            {
                                cx = InspecCommon._res_width2 / 2;
                                cy = InspecCommon._res_height2 / 2;

                                x = cx - stRoi.W / 2;
                                y = cy - stRoi.H / 2;
                            }
                                
                            stRoi.X = (x > 0) ? x : 0;
                            stRoi.Y = (y > 0) ? y : 0;

                            // af_margin keeps the ROI origin in sensor coordinates.
                            af_margin.X = stRoi.X;
                            af_margin.Y = stRoi.Y;

                            // The AE region is 1.3 times the template size, except for coating
                            // type 3, where it is half the size, rounded. A 200 x 150 template
                            // gives 260 x 195, or 100 x 75 for type 3.
                            if(InspecCommon._coating_type != 3)
                            {
                                ae_roi.W = (int)(InspecCommon._temp_width * 1.3);
                                ae_roi.H = (int)(InspecCommon._temp_height * 1.3);
                            }
                            else
                            {
                                ae_roi.W = (int)Math.Round(InspecCommon._temp_width / 2.0);
                                ae_roi.H = (int)Math.Round(InspecCommon._temp_height / 2.0);
                            }
                            

                            // The AE region is centred inside the ROI, so its offsets are relative
                            // to the ROI and not to the sensor. With a 704-wide ROI and a 260-wide
                            // AE region, X is 352 - 130 = 222; an AE region wider than the ROI is
                            // clamped to 0.
                            int ocx = (stRoi.W / 2) - (ae_roi.W / 2);
                            int ocy = (stRoi.H / 2) - (ae_roi.H / 2);
                            ae_roi.X = ocx > 0 ? ocx : 0;
                            ae_roi.Y = ocy > 0 ? ocy : 0;

                            status = DVPCamera.dvpSetRoi(c_handle, stRoi);

                            // The AE region is sent only in jig mode 0; in other jig modes the
                            // camera keeps whatever AE region it had.
                            if(InspecCommon._jig_mode == 0)
                                status = DVPCamera.dvpSetAeRoi(c_handle, ae_roi);

                            // For coating type 2, the AE target is raised 15 above BRIGHTNESS when
                            // the AE region has positive offsets on both axes. It stays at
                            // BRIGHTNESS when either offset is 0.
                            if(InspecCommon._coating_type == 2)
                            {
                                if(ae_roi.X > 0 && ae_roi.Y > 0)
                                    status = DVPCamera.dvpSetAeTarget(c_handle, BRIGHTNESS + 15);
                                else
                                    status = DVPCamera.dvpSetAeTarget(c_handle, BRIGHTNESS);
                            }
                        }
                        else
                        {
                            // Restoring the full frame depends on the connection. Without USB 3.0,
                            // the camera's first user set is loaded. With USB 3.0, the selected
                            // camera's stored resolution index is reapplied, using the same mode
                            // rule as the RESOL case.
                            if (!_usb_3_0)
                            {
                                status = DVPCamera.dvpSetUserSet(c_handle, dvpUserSet.ROI_USER_1);
                            }
                            else
                            {
                                if(_cam_sel == 0)
                                {
                                    status = DVPCamera.dvpSetQuickRoiSel(c_handle, (uint)InspecCommon.cam1._resolution_idx);
                                    if (DataList.resolution1List.Count > InspecCommon.cam1._resolution_idx)
                                    {
                                        if (DataList.resolution1List[InspecCommon.cam1._resolution_idx].getUserValue4 == null || DataList.resolution1List[InspecCommon.cam1._resolution_idx].getUserValue4.Equals("0"))
                                            status = DVPCamera.dvpSetResolutionModeSel(c_handle, 0);
                                        else status = DVPCamera.dvpSetResolutionModeSel(c_handle, 1);
                                    }
                                }  
                                else
                                {
                                    status = DVPCamera.dvpSetQuickRoiSel(c_handle, (uint)InspecCommon.cam2._resolution_idx);
                                    if (DataList.resolution2List.Count > InspecCommon.cam2._resolution_idx)
                                    {
                                        if (DataList.resolution2List[InspecCommon.cam2._resolution_idx].getUserValue4 == null || DataList.resolution2List[InspecCommon.cam2._resolution_idx].getUserValue4.Equals("0"))
                                            status = DVPCamera.dvpSetResolutionModeSel(c_handle, 0);
                                        else status = DVPCamera.dvpSetResolutionModeSel(c_handle, 1);
                                    }
                                }   
                            }

                            // Returns the AE target to BRIGHTNESS, undoing the +15 that a centred
                            // ROI may have set for coating type 2.
                            if(InspecCommon._coating_type == 2) status = DVPCamera.dvpSetAeTarget(c_handle, BRIGHTNESS);
                        }

                        // m_b_start reflects only the status of the last SDK call made in this
                        // branch, not every call.
                        m_b_start = status == dvpStatus.DVP_STATUS_OK ? true : false;
                    }
                    break;
            }
        }
        /// <summary>
        /// Switches the inspection camera between a small centred square ROI (_state true) and the
        /// full frame (_state false), then records _state in InspecCommon._camera_roi. With
        /// _inspection_sm_4k_roi off, _inspection_cam2 chooses the camera. With it on, camera 2 is
        /// always used and jig mode 0 uses fixed sizes.
        /// </summary>
        private void SetImageROI(bool _state)
        {
            if (SolvoDor.Insp.InspecCommon._inspection_sm_4k_roi == false)
            {
                if(_state)
                {
                    int n_width = 0;

                    if (SolvoDor.Insp.InspecCommon._inspection_cam2)
                    {
                        // The square's side is a percentage of the camera width, in integer
                        // arithmetic. Camera 2 uses 15% above 2048 pixels (4096 gives 614) and 20%
                        // otherwise (2048 gives 409); camera 1 uses 55% (2592 gives 1425).
                        if (SolvoDor.Insp.InspecCommon.cam2._width > 2048) n_width = SolvoDor.Insp.InspecCommon.cam2._width * 15 / 100;
                        else n_width = SolvoDor.Insp.InspecCommon.cam2._width * 20 / 100;
                    }

                    else
                    {
                        n_width = SolvoDor.Insp.InspecCommon.cam1._width * 55 / 100;
                    }
                        

                    cameraSetting(SolvoDor.Insp.InspecCommon._inspection_cam2 ? 1 : 0, "ROI" , string.Format("{0},{1}", n_width, n_width));
                }
                else
                {
                    // A restore is sent only when a ROI is recorded as active; otherwise nothing
                    // is sent, but _camera_roi is still set to false below.
                    if (SolvoDor.Insp.InspecCommon._camera_roi)
                    {
                        // Without USB 3.0, the ROI is set to the full stored resolution, which
                        // cameraSetting centres at origin 0, 0. With USB 3.0, a 0,0 size makes
                        // cameraSetting reselect the stored quick-ROI resolution.
                        if (!(_usb_3_0))
                        {
                            if (SolvoDor.Insp.InspecCommon._inspection_cam2)
                                cameraSetting(1, "ROI" , string.Format("{0},{1}", SolvoDor.Insp.InspecCommon._res_width2, SolvoDor.Insp.InspecCommon._res_height2));
                            else
                                cameraSetting(0, "ROI", string.Format("{0},{1}", SolvoDor.Insp.InspecCommon._res_width1, SolvoDor.Insp.InspecCommon._res_height1));
                        }
                        else
                        {
                            cameraSetting(SolvoDor.Insp.InspecCommon._inspection_cam2 ? 1 : 0, "ROI", string.Format("{0},{1}", 0, 0));
                        }                      
                    }
                }
            }
            else
            {
                if (_state)
                {
                    // Jig mode 0 uses a fixed 704 x 704 ROI; other jig modes use 15% of camera 2's
                    // width for the side.
                    if(SolvoDor.Insp.InspecCommon._jig_mode == 0)
                        cameraSetting(1, "ROI", "704,704");
                    else
                    {
                        int n_width = SolvoDor.Insp.InspecCommon.cam2._width * 15 / 100;
                        cameraSetting(1, "ROI", string.Format("{0},{1}", n_width, n_width));
                    }
                }
                    
                else
                {
                    // This restore runs without checking _camera_roi. Jig mode 0 sets a 1280 x
                    // 1024 ROI; other jig modes pass 0,0, so cameraSetting reselects the stored
                    // resolution or user set.
                    if(SolvoDor.Insp.InspecCommon._jig_mode == 0)
                        cameraSetting(1, "ROI", "1280,1024");
                    else
                        cameraSetting(1, "ROI", "0,0");
                }                     
            }

            // Recorded even when no ROI call was sent, so the flag always follows the request.
            SolvoDor.Insp.InspecCommon._camera_roi = _state;
        }

        /// <summary>
        /// Pushes the stored exposure, gamma, contrast and mirror settings to each camera whose
        /// handle is above zero, cam1 first. There is a 50 ms pause after each of the first four
        /// settings calls per camera. Resolution, gain and ROI are not applied here.
        /// </summary>
        public void do3CameraSetting()
        {
            if (SolvoDor.Insp.InspecCommon.cam1._handle > 0)
            {
                // Auto exposure on maps to AEXP mode 1 (auto with centre mode), and off maps to
                // mode 0.
                cameraSetting(0, "AEXP", SolvoDor.Insp.InspecCommon.cam1._auto_exposure ? 1 : 0);
                Thread.Sleep(50);
                // Manual exposure is written only when auto exposure is off.
                if (!SolvoDor.Insp.InspecCommon.cam1._auto_exposure)
                {
                    cameraSetting(0, "EXPO", SolvoDor.Insp.InspecCommon.cam1._exposure);
                    Thread.Sleep(50);
                }
                else
                {
                    // When cam1 is active under auto exposure, a brightness value goes to the
                    // background worker's progress handler. It sends code 64 with _mst_brightness
                    // when the liquid lens type is 0 and the controller version is below 1055, and
                    // otherwise code 65 with cam1's LED brightness.
                    if(SolvoDor.Insp.InspecCommon.cam1._active)
                    {
                        if(SolvoDor.Insp.InspecCommon._liquid_lens_type == 0 && StageCommon._controller_ver < 1055)
                            bgw.ReportProgress(64, SolvoDor.Insp.InspecCommon._mst_brightness);
                        else
                            bgw.ReportProgress(65, SolvoDor.Insp.InspecCommon.cam1._led_brightness);
                    }    
                }

                // Gamma is cast to int because the GAMM case unboxes an int; mirror is cast
                // likewise for MIRR.
                cameraSetting(0, "GAMM", (int)SolvoDor.Insp.InspecCommon.cam1._gamma);
                Thread.Sleep(50);
                cameraSetting(0, "CONT", SolvoDor.Insp.InspecCommon.cam1._contrast);
                Thread.Sleep(50);
                cameraSetting(0, "MIRR", (int)SolvoDor.Insp.InspecCommon.cam1._camera_mirror);
            }

            if (SolvoDor.Insp.InspecCommon.cam2._handle > 0)
            {
                cameraSetting(1, "AEXP", SolvoDor.Insp.InspecCommon.cam2._auto_exposure ? 1 : 0);
                Thread.Sleep(50);
                if (!SolvoDor.Insp.InspecCommon.cam2._auto_exposure)
                {
                    cameraSetting(1, "EXPO", SolvoDor.Insp.InspecCommon.cam2._exposure);
                    Thread.Sleep(50);
                }
                else
                {
                    // Same rule as for cam1, but the per-camera code is 66, with cam2's LED
                    // brightness.
                    if(SolvoDor.Insp.InspecCommon.cam2._active)
                    {
                        if(SolvoDor.Insp.InspecCommon._liquid_lens_type == 0 && StageCommon._controller_ver < 1055)
                            bgw.ReportProgress(64, SolvoDor.Insp.InspecCommon._mst_brightness);
                        else
                            bgw.ReportProgress(66, SolvoDor.Insp.InspecCommon.cam2._led_brightness);
                    }    
                }

                cameraSetting(1, "GAMM", (int)SolvoDor.Insp.InspecCommon.cam2._gamma);
                Thread.Sleep(50);
                cameraSetting(1, "CONT", SolvoDor.Insp.InspecCommon.cam2._contrast);
                Thread.Sleep(50);
                cameraSetting(1, "MIRR", (int)SolvoDor.Insp.InspecCommon.cam2._camera_mirror);
            }
        }

        /// <summary>
        /// Fills resolution1List from a fixed table chosen by cameraMan[0].pid; a pid not in the
        /// table leaves the list empty, and resolution2List is not touched. Each entry carries a
        /// label, the width and height as strings, and its own position in the list as the last
        /// argument.
        /// </summary>
        private void InitResolutionList()
        {
            DataList.resolution1List.Clear();
            switch (cameraMan[0].pid)
            {
                case 53251:
                    DataList.resolution1List.Add(new UserComboObject("4096 x 3072", "0", "4096", "3072", "0"));
                    DataList.resolution1List.Add(new UserComboObject("2048 x 1536", "0", "2048", "1536", "1"));
                    break;
                case 53248:
                    DataList.resolution1List.Add(new UserComboObject("2592 x 1944", "0", "2592", "1944", "0"));
                    DataList.resolution1List.Add(new UserComboObject("1280 x 960", "0", "1280", "960", "1"));
                    break;
                case 57658:
                    DataList.resolution1List.Add(new UserComboObject("1280 x 1024", "0", "1280", "1024", "0"));
                    DataList.resolution1List.Add(new UserComboObject("640 x 512", "0", "640", "512", "1"));
                    DataList.resolution1List.Add(new UserComboObject("640 x 480", "0", "640", "480", "2"));
                    break;
            }
        }

        /// <summary>
        /// Rebuilds both resolution lists from the quick-ROI selections the SDK reports for each
        /// camera. A camera with an invalid handle, or whose selection description cannot be read,
        /// gets an empty list, and a selection whose detail read fails is skipped. A selection
        /// named "user" reporting 2048 x 1536 becomes the label "user 2048 x 1536" with the index
        /// as a string and a last argument of "1"; the last argument is "0" for any other name.
        /// </summary>
        private void InitControlResolution()
        {
            uint uHandle;
            dvpQuickRoi quickroi = new dvpQuickRoi();
            dvpSelectionDescr descr = new dvpSelectionDescr();

            DataList.resolution1List.Clear();
            DataList.resolution2List.Clear();

            uHandle = InspecCommon.cam1._handle;
            if (IsValidHandle(uHandle) && DVPCamera.dvpGetQuickRoiSelDescr(uHandle, ref descr) == dvpStatus.DVP_STATUS_OK)
            {
                for (uint i = 0; i < descr.uCount; i++)
                {
                    if (DVPCamera.dvpGetQuickRoiSelDetail(uHandle, i, ref quickroi) == dvpStatus.DVP_STATUS_OK)
                    {
                        DataList.resolution1List.Add(new UserComboObject(string.Format("{0} {1} x {2}", quickroi.selection._string, quickroi.roi.W, quickroi.roi.H), i.ToString(), quickroi.roi.W.ToString(), quickroi.roi.H.ToString(), quickroi.selection._string.Equals("user") ? "1" : "0"));
                    }
                }
            }

            // Same steps for camera 2, filling resolution2List and reusing the descr and quickroi
            // structures.
            uHandle = InspecCommon.cam2._handle;
            if (IsValidHandle(uHandle) && DVPCamera.dvpGetQuickRoiSelDescr(uHandle, ref descr) == dvpStatus.DVP_STATUS_OK)
            {
                for (uint i = 0; i < descr.uCount; i++)
                {
                    if (DVPCamera.dvpGetQuickRoiSelDetail(uHandle, i, ref quickroi) == dvpStatus.DVP_STATUS_OK)
                    {
                        DataList.resolution2List.Add(new UserComboObject(string.Format("{0} {1} x {2}", quickroi.selection._string, quickroi.roi.W, quickroi.roi.H), i.ToString(), quickroi.roi.W.ToString(), quickroi.roi.H.ToString(), quickroi.selection._string.Equals("user") ? "1" : "0")) ;
                    }
                }
            }
        }

        /// <summary>
        /// True only when the SDK query succeeds and reports the handle valid; a failed query
        /// counts as invalid.
        /// </summary>
        private bool IsValidHandle(uint handle)
        {
            bool bValid = false;
            return (DVPCamera.dvpIsValid(handle, ref bValid) == dvpStatus.DVP_STATUS_OK) ? bValid : false;
        }

        /// <summary>
        /// Reads the selected camera's live settings and checks each one against the InspecCommon
        /// copy. Each one that differs is written to the Scope section of the XML config and then
        /// to the copy. Nothing happens unless the handle is valid and the stream is started.
        /// </summary>
        private void updateDo3Controls(int _cam_sel)
        {
            uint c_handle = _cam_sel == 0 ? SolvoDor.Insp.InspecCommon.cam1._handle : SolvoDor.Insp.InspecCommon.cam2._handle;
            if (IsValidHandle(c_handle))
            {
                dvpStreamState currentState = 0;
                DVPCamera.dvpGetStreamState(c_handle, ref currentState);
                if (currentState == dvpStreamState.STREAM_START)
                {
                    bool bOn = false;
                    dvpAeOperation ctrlOperation = dvpAeOperation.DVP_AE_OPERATION_OFF;
                    // The auto and once operations both count as auto exposure on; off, or any
                    // other operation, counts as off.
                    DVPCamera.dvpGetAeOperation(c_handle, ref ctrlOperation);
                    if (ctrlOperation == dvpAeOperation.DVP_AE_OPERATION_OFF)
                        bOn = false;
                    else if (ctrlOperation == dvpAeOperation.DVP_AE_OPERATION_AUTO || ctrlOperation == dvpAeOperation.DVP_AE_OPERATION_ONCE)
                        bOn = true;

                    // The status of these get calls is not checked; each local starts at 0.
                    double fExposure = 0;
                    DVPCamera.dvpGetExposure(c_handle, ref fExposure);

                    int iGamma = 0;
                    DVPCamera.dvpGetGamma(c_handle, ref iGamma);

                    int iContrast = 0;
                    DVPCamera.dvpGetContrast(c_handle, ref iContrast);

                    int iMirror = 0;
                    bool bOnOff = false;
                    // Only the flip reads are checked, and if either fails the method returns
                    // before any config is written. The two flags build the same mask as the MIRR
                    // case: 0x01 for horizontal, 0x02 for vertical.
                    if (DVPCamera.dvpGetFlipHorizontalState(c_handle, ref bOnOff) != dvpStatus.DVP_STATUS_OK)
                        return;
                    iMirror |= bOnOff ? 0x01 : 0x00;

                    bOnOff = false;
                    if (DVPCamera.dvpGetFlipVerticalState(c_handle, ref bOnOff) != dvpStatus.DVP_STATUS_OK)
                        return;
                    iMirror |= bOnOff ? 0x02 : 0x00;

                    XMLControl xml = new XMLControl();
                    if (_cam_sel == 0)
                    {
                        if (SolvoDor.Insp.InspecCommon.cam1._auto_exposure != bOn)
                        {
                            xml.WriteConfig("Scope", "Aep1", (bOn ? "Y" : "N"));
                            SolvoDor.Insp.InspecCommon.cam1._auto_exposure = bOn;
                        }

                        if (SolvoDor.Insp.InspecCommon.cam1._exposure != fExposure)
                        {
                            // Exposure goes to the config as a truncated integer (12345.7 becomes
                            // 12345), while the in-memory copy keeps the full double, so the next
                            // comparison sees no change.
                            xml.WriteConfig("Scope", "Ep1", string.Format("{0:D}", (int)fExposure));
                            SolvoDor.Insp.InspecCommon.cam1._exposure = fExposure;
                        }

                        if (SolvoDor.Insp.InspecCommon.cam1._gamma != iGamma)
                        {
                            xml.WriteConfig("Scope", "Gm1", string.Format("{0:D}", iGamma));
                            SolvoDor.Insp.InspecCommon.cam1._gamma = iGamma;
                        }

                        if (SolvoDor.Insp.InspecCommon.cam1._contrast != iContrast)
                        {
                            xml.WriteConfig("Scope", "Ct1", string.Format("{0:D}", iContrast));
                            SolvoDor.Insp.InspecCommon.cam1._contrast = iContrast;
                        }

                        // Mirror is compared as the combined mask, so a change in either flip
                        // rewrites Mir1.
                        if (SolvoDor.Insp.InspecCommon.cam1._camera_mirror != iMirror)
                        {
                            xml.WriteConfig("Scope", "Mir1", string.Format("{0}", iMirror));
                            SolvoDor.Insp.InspecCommon.cam1._camera_mirror = iMirror;
                        }
                    }
                    else
                    {
                        // The same comparisons for camera 2, using the keys ending in 2.
                        if (SolvoDor.Insp.InspecCommon.cam2._auto_exposure != bOn)
                        {
                            xml.WriteConfig("Scope", "Aep2", (bOn ? "Y" : "N"));
                            SolvoDor.Insp.InspecCommon.cam2._auto_exposure = bOn;
                        }

                        if (SolvoDor.Insp.InspecCommon.cam2._exposure != fExposure)
                        {
                            xml.WriteConfig("Scope", "Ep2", string.Format("{0:D}", (int)fExposure));
                            SolvoDor.Insp.InspecCommon.cam2._exposure = fExposure;
                        }

                        if (SolvoDor.Insp.InspecCommon.cam2._gamma != iGamma)
                        {
                            xml.WriteConfig("Scope", "Gm2", string.Format("{0:D}", iGamma));
                            SolvoDor.Insp.InspecCommon.cam2._gamma = iGamma;
                        }

                        if (SolvoDor.Insp.InspecCommon.cam2._contrast != iContrast)
                        {
                            xml.WriteConfig("Scope", "Ct2", string.Format("{0:D}", iContrast));
                            SolvoDor.Insp.InspecCommon.cam2._contrast = iContrast;
                        }

                        if (SolvoDor.Insp.InspecCommon.cam2._camera_mirror != iMirror)
                        {
                            xml.WriteConfig("Scope", "Mir2", string.Format("{0}", iMirror));
                            SolvoDor.Insp.InspecCommon.cam2._camera_mirror = iMirror;
                        }
                    }
                    xml = null;
                }
            }
        }

        /// <summary>
        /// Opens cameras by user ID and stores their handles in InspecCommon. With one camera,
        /// m_strUserID decides the slot: "IFAIS02" goes to cam2, any other ID to cam1, and _cmode
        /// is not used. With more cameras, the first two cameraMan entries are checked, and _cmode
        /// 1 or 2 skips the other camera. The result reports only whether any camera was counted;
        /// the handle fields show whether each open succeeded.
        /// </summary>
        private bool OpenCamera(int _cmode) //0: both, 1:IFAIS01, 2:IFAIS02
        {
            if (m_CamCount > 0)
            {
                if (m_CamCount == 1)
                {
                    dvpStatus status = DVPCamera.dvpOpenByUserId(m_strUserID, dvpOpenMode.OPEN_NORMAL, ref m_handle);
                    if (status == dvpStatus.DVP_STATUS_OK)
                    {
                        if (!m_strUserID.Equals("IFAIS02"))
                        {
                            SolvoDor.Insp.InspecCommon.cam1._handle = m_handle;
                            SolvoDor.Insp.InspecCommon.cam2._handle = 0;
                        }
                        else
                        {
                            SolvoDor.Insp.InspecCommon.cam1._handle = 0;
                            SolvoDor.Insp.InspecCommon.cam2._handle = m_handle;
                        }
                    }
                }
                else
                {
                    dvpStatus status;
                    for (int i = 0; i < 2; i++)
                    {
                        if (cameraMan[i].name.Equals("IFAIS01") && _cmode != 2)
                        {
                            // Each opened handle is written to m_handle in turn, so after the loop
                            // it holds the last one opened. A failed open leaves that slot's
                            // earlier handle in place.
                            status = DVPCamera.dvpOpenByUserId(cameraMan[i].name, dvpOpenMode.OPEN_NORMAL, ref m_handle);
                            if (status == dvpStatus.DVP_STATUS_OK)
                            {
                                SolvoDor.Insp.InspecCommon.cam1._handle = m_handle;
                            }
                        }
                        else if (cameraMan[i].name.Equals("IFAIS02") && _cmode != 1)
                        {
                            status = DVPCamera.dvpOpenByUserId(cameraMan[i].name, dvpOpenMode.OPEN_NORMAL, ref m_handle);
                            if (status == dvpStatus.DVP_STATUS_OK)
                            {
                                SolvoDor.Insp.InspecCommon.cam2._handle = m_handle;
                            }
                        }
                    }
                }
            }
            else
            {
                // With no camera counted, every handle and the user ID are cleared and the USB 3.0
                // flag is reset before the error box is shown.
                m_handle = 0;
                m_strUserID = string.Empty;
                _usb_3_0 = false;
                SolvoDor.Insp.InspecCommon.cam1._handle = 0;
                SolvoDor.Insp.InspecCommon.cam2._handle = 0;
                MessageBox.Show("No camera found. Check connection and device manager of windows.", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closes each camera whose handle is still valid, then zeroes all handles and the user ID.
        /// Returns false, changing nothing, when no camera is counted.
        /// </summary>
        private bool CloseCamera()
        {
            if (m_CamCount > 0)
            {
                if (IsValidHandle(SolvoDor.Insp.InspecCommon.cam1._handle))
                   DVPCamera.dvpClose(SolvoDor.Insp.InspecCommon.cam1._handle);

                if (IsValidHandle(SolvoDor.Insp.InspecCommon.cam2._handle))
                    DVPCamera.dvpClose(SolvoDor.Insp.InspecCommon.cam2._handle);

                m_handle = 0;
                m_strUserID = string.Empty;
                SolvoDor.Insp.InspecCommon.cam1._handle = 0;
                SolvoDor.Insp.InspecCommon.cam2._handle = 0;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 카메라 시작
        /// </summary>  
        private bool StartCamera(bool _retry)
        {
            // Starts streaming on the camera chosen for inspection and launches ImageThread. With
            // _inspection_sm_4k_roi set, cam2 is always used; otherwise, with several cameras,
            // _inspection_cam2 picks the slot, and with one camera m_handle stays as opened. An
            // invalid handle leads to one OpenCamera call for the chosen camera and a single
            // recursive retry with _retry true.
            dvpStreamState currentState = 0;
            dvpStatus status = dvpStatus.DVP_STATUS_INVALID_HANDLE;
            m_dfDisplayCount = 0;

            if(!SolvoDor.Insp.InspecCommon._inspection_sm_4k_roi)
            {
                if (m_CamCount > 1) m_handle = (SolvoDor.Insp.InspecCommon._inspection_cam2 == false) ? SolvoDor.Insp.InspecCommon.cam1._handle : SolvoDor.Insp.InspecCommon.cam2._handle;
            }
            else
            {
                m_handle = SolvoDor.Insp.InspecCommon.cam2._handle;
            }   
            if (IsValidHandle(m_handle))
            {
                status = DVPCamera.dvpGetStreamState(m_handle, ref currentState);
                // A stream that is not stopped is left alone; the method then returns true, with
                // CAM_STATE taken from the current m_b_start.
                if (currentState == dvpStreamState.STREAM_STOP)
                {
                    status = DVPCamera.dvpStart(m_handle);
                    // USB_IN_USE is accepted along with OK, so a start that reports the device in
                    // use still launches the image thread.
                    if (status == dvpStatus.DVP_STATUS_OK || status == dvpStatus.DVP_STATUS_USB_IN_USE)
                    {
                        // The event is cleared before the thread starts; StopCamera sets it after
                        // stopping the stream.
                        m_ThreadEvent.Reset();
                        ParameterizedThreadStart threadStart = new ParameterizedThreadStart(ImageThread);
                        m_pThread = new Thread(threadStart);
                        // The thread runs in an STA apartment and as a background thread, so it
                        // does not keep the process alive. The window itself is passed as its
                        // parameter.
                        m_pThread.SetApartmentState(ApartmentState.STA);                        
                        m_pThread.IsBackground = true;
                        m_pThread.Start(this);
                        m_b_start = true;

                        if (!SolvoDor.Insp.InspecCommon._inspection_sm_4k_roi)
                        {
                            // The active flags mark which camera is streaming; do3CameraSetting
                            // reads them to decide which brightness to report.
                            SolvoDor.Insp.InspecCommon.cam1._active = (SolvoDor.Insp.InspecCommon._inspection_cam2 == false) ? true : false;
                            SolvoDor.Insp.InspecCommon.cam2._active = (SolvoDor.Insp.InspecCommon._inspection_cam2 == false) ? false : true;
                        }
                        else
                        {
                            SolvoDor.Insp.InspecCommon.cam1._active = false;
                            SolvoDor.Insp.InspecCommon.cam2._active = true;
                        }
                    }     
                    else m_b_start = false;
                }
                CAM_STATE = m_b_start;
                return true;
            }
            else
            {
                if(!(_retry))
                {
                    if(OpenCamera(SolvoDor.Insp.InspecCommon._inspection_cam2 ? 2 : 1))
                    {
                        return StartCamera(true);
                    }
                }
            }
            CAM_STATE = false;
            return false;
        }

        /// <summary>
        /// 카메라 중지
        /// </summary>
        private bool StopCamera()
        {
            // Stops the stream on m_handle and, if the image thread has not stopped, sets
            // m_ThreadEvent. A failed dvpStop returns false at once, leaving CAM_STATE and the
            // menu unchanged. A stream that was not running still resets CAM_STATE, the menu and
            // MEAS_END, and returns true; only an invalid handle returns false after clearing
            // CAM_STATE.
            dvpStreamState currentState = 0;
            dvpStatus status = dvpStatus.DVP_STATUS_INVALID_HANDLE;
            m_dfDisplayCount = 0;

            if (IsValidHandle(m_handle))
            {
                status = DVPCamera.dvpGetStreamState(m_handle, ref currentState);
                if (currentState == dvpStreamState.STREAM_START)
                {
                    status = DVPCamera.dvpStop(m_handle);
                    if (status == dvpStatus.DVP_STATUS_OK)
                        m_b_start = false;
                    else
                        return false;

                    if (m_b_start == false)
                    {
                        // ThreadState is a flag set, so the Stopped bit is tested with a mask
                        // rather than by equality.
                        if ((m_pThread.ThreadState & System.Threading.ThreadState.Stopped) == 0)
                        {
                            m_ThreadEvent.Set();
                        }
                    }
                }
                CAM_STATE = false;
                setMenuState(0);
                MEAS_END = false;
                return true;
            }
            CAM_STATE = false;
            return false;
        }

        /// <summary>
        /// Fires a software trigger on m_handle. An invalid handle does nothing, and the SDK status
        /// is not checked.
        /// </summary>
        private void SoftTriggerFire()
        {
            if (IsValidHandle(m_handle))
            {
                DVPCamera.dvpTriggerFire(m_handle);
            }
        }

        /// <summary>
        /// Builds a gray palette for 8-bit indexed images. A 1 x 1 indexed bitmap is created only
        /// to obtain a ColorPalette, which has no public constructor. Each entry i becomes opaque
        /// gray with all three channels equal to i, so 0 is black and 255 is white.
        /// </summary>
        private void MakeGrayPalette()
        {
            System.Drawing.Bitmap img = new System.Drawing.Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            m_GrayPal = img.Palette;

            for (int i = 0; i < m_GrayPal.Entries.Length; i++)
            {
                m_GrayPal.Entries[i] = System.Drawing.Color.FromArgb(255, i, i, i);
            }
        }
    }
}
