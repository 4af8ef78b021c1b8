/*
 * Manages the DVP camera feed for the main window: it picks which of two cameras (user IDs IFAIS01
 * and IFAIS02) is live, opens and configures it, and drives centering and autofocus from incoming
 * frames. ImageThread pulls frames from the driver and passes each one to
 * CommonCameraFrameCallback. That callback updates shared flags such as _start_cc, _start_fc,
 * _lens_phase and af_center, copies the frame into globalData._mMat under _syncLock, and raises
 * _isMainFrameReady. OnRendering consumes that flag and repaints the Image control through
 * UpdateCaptureImage. runAutoFocus2 blocks its caller while it moves the lens and stage, and uses
 * LensWaiting to wait for the frame callback to refresh the blur measures before reading them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Threading;
using BarcodeStandard;
using ClosedXML.Excel;
using DVPCameraType;
using SolvoDor;
using SolvoDor.Insp;
using MaterialDesignThemes.Wpf;
using MySqlConnector;
using Newtonsoft.Json;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using Point = System.Windows.Point;

namespace WelraRex
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : System.Windows.Window, INotifyPropertyChanged
    {
        #region Properties
        #region camara

        /// <summary>
        /// Selects the live camera from the current jig mode, restarting the stream only when the
        /// selection changes and otherwise just reapplying brightness. Jig mode 0 asks for IFAIS01
        /// and jig mode 1 for IFAIS02. With the 4K ROI flag set, it never switches and only
        /// reapplies brightness when IFAIS02 is attached. It reads cameraMan[0] and cameraMan[1],
        /// so both entries must exist.
        /// </summary>
        private void switchCamara()
        {
            // Only acts when InitDo3Camera set _usb_3_0; otherwise the method does nothing.
            if (_usb_3_0)
            {
                // Set only after a camera was stopped and retargeted, so the restart at the end
                // runs once and only after StopCamera.
                bool changed = false;
                if (!SolvoDor.Insp.InspecCommon._inspection_sm_4k_roi)
                {
                    // With jig mode 0 this branch and the next one do the same thing, so the
                    // inspection mode does not change which camera is chosen.
                    if (SolvoDor.Insp.InspecCommon._inspection_mode == 0 && SolvoDor.Insp.InspecCommon._jig_mode == 0)
                    {
                        if ( cameraMan[0].name.Equals("IFAIS01") || cameraMan[1].name.Equals("IFAIS01") )
                        {
                            if (!m_strUserID.Equals("IFAIS01"))
                            {
                                StopCamera();
                                m_strUserID = "IFAIS01";
                                SolvoDor.Insp.InspecCommon._inspection_cam2 = false;
                                changed = true;
                                tbx_sfocus.Text = $"{stageCon.FOCUS}";
                            }
                            else
                            {
                                // Already on IFAIS01: only brightness is reapplied and the stream
                                // is not restarted.
                                setCameraBrightness(false);
                            }
                        }
                    }
                    else if (SolvoDor.Insp.InspecCommon._jig_mode == 0)
                    {
                        if (cameraMan[0].name.Equals("IFAIS01") || cameraMan[1].name.Equals("IFAIS01"))
                        {
                            if (!m_strUserID.Equals("IFAIS01"))
                            {
                                StopCamera();
                                m_strUserID = "IFAIS01";
                                SolvoDor.Insp.InspecCommon._inspection_cam2 = false;
                                changed = true;
                                tbx_sfocus.Text = $"{stageCon.FOCUS}";
                            }
                            else
                            {
                                setCameraBrightness(false);
                            }
                        }
                    }
                    else if (SolvoDor.Insp.InspecCommon._jig_mode == 1)
                    {
                        // Jig mode 1 tests the _inspection_cam2 flag rather than m_strUserID to
                        // decide whether a switch is needed.
                        if ( cameraMan[0].name.Equals("IFAIS02") || cameraMan[1].name.Equals("IFAIS02") )
                        {
                            if (!SolvoDor.Insp.InspecCommon._inspection_cam2)
                            {
                                StopCamera();
                                m_strUserID = "IFAIS02";
                                SolvoDor.Insp.InspecCommon._inspection_cam2 = true;
                                changed = true;
                                tbx_sfocus.Text = $"{stageCon.FOCUS}";
                            }
                            else
                            {
                                setCameraBrightness(false);
                            }
                        }
                    }
                }
                else
                {
                    // In 4K ROI mode the open camera is kept as it is; only brightness is
                    // refreshed when IFAIS02 is present.
                    if (cameraMan[0].name.Equals("IFAIS02") || cameraMan[1].name.Equals("IFAIS02"))
                    {
                        setCameraBrightness(false);
                    }
                }

                // StartCamera follows StopCamera within the same call, so stop and start always
                // come as a pair.
                if (changed)
                {
                    // application 너무 오래 안써서 hang되는 문제
                    StartCamera(false);
                    setCameraBrightness(false);
                }
            }
        }

        /// <summary>
        /// Explicit variant: _mode 0 requests IFAIS01 and any other value requests IFAIS02. A
        /// switch happens only when the other camera's _active flag is set and the target ID is
        /// attached. For example, _mode 0 with cam2._active true and m_strUserID "IFAIS02" stops
        /// the stream, retargets and restarts. Brightness is applied afterwards whether or not a
        /// switch happened.
        /// </summary>
        private void switchCamara(int _mode, int _led)
        {
            if (_usb_3_0)
            {
                bool changed = false;
                if (_mode == 0) //cam1
                {
                    // Switches to IFAIS01 only while cam2 is marked active.
                    if (SolvoDor.Insp.InspecCommon.cam2._active)
                    {
                        if ( cameraMan[0].name.Equals("IFAIS01") || cameraMan[1].name.Equals("IFAIS01") )
                        {
                            if (!m_strUserID.Equals("IFAIS01"))
                            {
                                StopCamera();
                                m_strUserID = "IFAIS01";
                                SolvoDor.Insp.InspecCommon._inspection_cam2 = false;
                                changed = true;
                            }
                        }
                    }
                }
                else //cam2
                {
                    // Switches to IFAIS02 only while cam1 is marked active, and only if
                    // _inspection_cam2 is not already set.
                    if (SolvoDor.Insp.InspecCommon.cam1._active)
                    {
                        if ( cameraMan[0].name.Equals("IFAIS02") || cameraMan[1].name.Equals("IFAIS02") )
                        {
                            if (!SolvoDor.Insp.InspecCommon._inspection_cam2)
                            {
                                StopCamera();
                                m_strUserID = "IFAIS02";
                                SolvoDor.Insp.InspecCommon._inspection_cam2 = true;
                                changed = true;
                            }
                        }
                    }
                }

                if (changed)
                {
                    // application 너무 오래 안써서 hang되는 문제
                    StartCamera(false);
                }

                // _led == -1 means the default setCameraBrightness(false); any other value is
                // passed on as the brightness argument.
                if (_led == -1)
                {
                    setCameraBrightness(false);
                }
                else 
                { 
                    setCameraBrightness(_led); 
                }
            }
        }

        private int af_use1 = 0; //alignment
        private int af_use2 = 0; //autofocus
        private int af_use3 = 0; //centering

        /// <summary>
        /// Enumerates the attached DVP cameras, records their user IDs, decides the active camera
        /// and the _usb_3_0 flag, then opens device 0, configures it and starts streaming. It
        /// returns early with nothing opened when the driver refresh fails or no device enumerates.
        /// </summary>
        private void InitDo3Camera()
        {
            uint i, cnt = 0;
            DVPCameraType.dvpCameraInfo info = new DVPCameraType.dvpCameraInfo();
            // cnt receives the number of devices the driver reports; a failed refresh leaves all
            // state unchanged.
            if (DVPCameraType.DVPCamera.dvpRefresh(ref cnt) != DVPCameraType.dvpStatus.DVP_STATUS_OK)
                return;

            // m_CamCount is rebuilt from zero on each call.
            m_CamCount = 0;
            for (i = 0; i < cnt; i++)
            {
                // Devices that fail to enumerate are skipped. m_info is therefore packed by
                // m_CamCount, while cameraMan is indexed by the raw device index i.
                if (DVPCameraType.DVPCamera.dvpEnum(i, ref info) == DVPCameraType.dvpStatus.DVP_STATUS_OK)
                {
                    m_info[m_CamCount] = info;
                    if (i == 0)
                    {
                        // The default selection is the first device's user ID; the checks below
                        // may override it.
                        m_strUserID = info.UserID;
                    }
                    // Only the first two devices get a cameraMan entry, which is why every later
                    // check looks only at indexes 0 and 1.
                    if (i < 2)
                    {
                        cameraMan[(int)i].name = info.UserID;
                    }
                    m_CamCount++;
                }
            }

            if (m_CamCount > 0)
            {
                // With one camera, USB3 mode is on only if its ID is IFAIS01 or IFAIS02, and that
                // camera becomes the selection.
                if (m_CamCount == 1) //detached monitor
                {
                    if (cameraMan[0].name.Equals("IFAIS01") || cameraMan[0].name.Equals("IFAIS02"))
                    {
                        m_strUserID = cameraMan[0].name;
                        _usb_3_0 = true;
                    }
                    else
                    {
                        _usb_3_0 = false;
                    }
                }
                else // some wierd case
                {
                    // With two or more cameras, jig mode 0 prefers IFAIS01 and falls back to
                    // IFAIS02, while jig mode 1 accepts only IFAIS02. Any other jig mode value
                    // leaves _usb_3_0 as it was.
                    if (SolvoDor.Insp.InspecCommon._jig_mode == 0)
                    {
                        if ( cameraMan[0].name.Equals("IFAIS01") || cameraMan[1].name.Equals("IFAIS01") )
                        {
                            m_strUserID = "IFAIS01";
                            _usb_3_0 = true;
                        }
                        else if ( cameraMan[0].name.Equals("IFAIS02") || cameraMan[1].name.Equals("IFAIS02") )
                        {
                            m_strUserID = "IFAIS02";
                            _usb_3_0 = true;
                        }
                        else
                        {
                            _usb_3_0 = false;
                        }
                    }
                    else if (SolvoDor.Insp.InspecCommon._jig_mode == 1)
                    {
                        if ( cameraMan[0].name.Equals("IFAIS02") || cameraMan[1].name.Equals("IFAIS02") )
                        {
                            m_strUserID = "IFAIS02";
                            _usb_3_0 = true;
                        }
                        else
                        {
                            _usb_3_0 = false;
                        }
                    }
                }

                // Keeps _inspection_cam2 in step with the chosen ID; switchCamara relies on this
                // flag in jig mode 1.
                SolvoDor.Insp.InspecCommon._inspection_cam2 = m_strUserID.Equals("IFAIS02") ? true : false;
            }
            else
            {
                return;
            }

            // OpenCamera(0) is called whichever ID was chosen; the resolution list, basic settings
            // and stream start follow only if it succeeds.
            if (OpenCamera(0))
            {
                if (_usb_3_0)
                {
                    InitControlResolution();
                }
                else
                {
                    InitResolutionList();
                }

                // A single camera always gets the cam1 settings slot (index 0), even when its ID
                // is IFAIS02.
                if (m_CamCount == 1) //detached monitor
                {
                    cameraBasicSetting(0);
                }
                else // some wierd case
                {
                    // Each of the two named cameras gets the settings slot matching its ID; a name
                    // matching neither ID is skipped.
                    for(int ch = 0; ch < 2; ch++)
                    {
                        if (cameraMan[ch].name.Equals("IFAIS01"))
                        {
                            cameraBasicSetting(0);
                        }
                        else if (cameraMan[ch].name.Equals("IFAIS02"))
                        {
                            cameraBasicSetting(1);
                        }
                    }
                }

                // Streaming starts only after the camera is open and configured.
                StartCamera(false);
            }

        }

        /// <summary>
        /// Applies a fixed capture setup to cam1 (_cam_sel 0) or cam2 (any other value) through its
        /// stored handle: anti-flicker off, gamma and contrast on, 8-bit mono output, then the
        /// stored resolution index via cameraSetting("RESOL"). Driver return codes are not checked,
        /// so a failing setter does not stop the later ones.
        /// </summary>
        private void cameraBasicSetting(int _cam_sel)
        {
            uint cam_hd;
            if (_cam_sel == 0) cam_hd = SolvoDor.Insp.InspecCommon.cam1._handle;
            else cam_hd = SolvoDor.Insp.InspecCommon.cam2._handle;

            DVPCameraType.DVPCamera.dvpSetAntiFlick(cam_hd, DVPCameraType.dvpAntiFlick.ANTIFLICK_DISABLE);
            DVPCameraType.DVPCamera.dvpSetGammaState(cam_hd, true);
            DVPCameraType.DVPCamera.dvpSetContrastState(cam_hd, true);
            // Requests 8-bit mono output; ImageThread still checks frame.format per frame and also
            // handles a BGR frame.
            DVPCameraType.DVPCamera.dvpSetTargetFormat(cam_hd, DVPCameraType.dvpStreamFormat.S_MONO8);
            uint cam_choice;
            if (_cam_sel == 0) cam_choice = (uint)SolvoDor.Insp.InspecCommon.cam1._resolution_idx;
            else cam_choice = (uint)SolvoDor.Insp.InspecCommon.cam2._resolution_idx;

            cameraSetting(_cam_sel, "RESOL", cam_choice);

        }

        /// <summary>
        /// Worker loop that fetches frames until m_ThreadEvent is signalled, wraps each frame in a
        /// Bitmap, feeds it to imgproc and runs CommonCameraFrameCallback. The callback runs on
        /// this thread, so anything it waits on delays the next frame. m_b_start is cleared on
        /// exit, so rendering and the display copy stop using the stream.
        /// </summary>
        private void ImageThread(object obj)
        {
            nint pBuffer = 0;
            DVPCameraType.dvpFrame frame = new DVPCameraType.dvpFrame();
            // WaitOne(0) only polls the stop event, so frames are requested back to back and
            // pacing comes from dvpGetFrame blocking.
            int interval = 0; // change if needded about 16
            // dvpGetFrame waits up to 4000 ms; a timeout just loops back to check the stop event
            // again.
            int timeout = 4000; // change if needed about 1000

            while (!m_ThreadEvent.WaitOne(interval))
            {
                // In trigger mode, a trigger is fired each iteration unless the camera's soft
                // trigger loop is running. If firing fails, the frame fetch is skipped for this
                // round.
                if (this.m_bTriggerMode)
                {
                    bool bTriggerFire = false;
                    DVPCameraType.DVPCamera.dvpGetTriggerState(this.m_handle, ref bTriggerFire);
                    if (bTriggerFire)
                    {
                        bool bSoftTriggerLoop = false;
                        DVPCameraType.DVPCamera.dvpGetSoftTriggerLoopState(this.m_handle, ref bSoftTriggerLoop);
                        if (!bSoftTriggerLoop && DVPCameraType.DVPCamera.dvpTriggerFire(this.m_handle) != DVPCameraType.dvpStatus.DVP_STATUS_OK) // ignore trigger fire while executing LoopStop
                            continue;
                    }
                }

                if (DVPCameraType.DVPCamera.dvpGetFrame(this.m_handle, ref frame, ref pBuffer, (uint)timeout) == DVPCameraType.dvpStatus.DVP_STATUS_OK)
                {
                    // Counts every successfully fetched frame, even if the processing below
                    // throws.
                    this.m_dfDisplayCount++;

                    // An exception while handling one frame is caught and ignored, so the loop
                    // keeps fetching.
                    try
                    {
                        int nWidth = frame.iWidth;
                        int nHeight = frame.iHeight;

                        // The actual frame size is passed on for every frame, so a resolution
                        // change is picked up without a restart.
                        setCameraResolution(nWidth, nHeight);

                        System.Drawing.Bitmap bmp;
                        if (frame.format == DVPCameraType.dvpImageFormat.FORMAT_MONO)
                        {
                            // Stride is the width for mono and width × 3 for BGR, which assumes no
                            // row padding: a 1920-wide frame gives 1920 and 5760 bytes. The Bitmap
                            // is built on pBuffer, so it must not outlive this iteration.
                            bmp = new System.Drawing.Bitmap(nWidth, nHeight, nWidth, System.Drawing.Imaging.PixelFormat.Format8bppIndexed, pBuffer);
                            // An 8bpp indexed bitmap needs the gray palette for its byte values to
                            // display as gray levels.
                            bmp.Palette = m_GrayPal;
                        }
                        else //assume BGR
                        {
                            bmp = new System.Drawing.Bitmap(nWidth, nHeight, nWidth * 3, System.Drawing.Imaging.PixelFormat.Format24bppRgb, pBuffer);
                        }

                        // While an inspection runs, the imgproc gray image is not refreshed from
                        // the camera, so it keeps the last frame.
                        if (!INSPECTION_RUNNING)
                        {
                            imgproc.CopyImageGray(bmp);
                        }

                        CommonCameraFrameCallback();
                        // Disposed only after the callback has finished with the frame.
                        bmp.Dispose();
                    }
                    catch
                    {

                    }
                }
            }
            // Reached only after the stop event has been set.
            m_b_start = false;
        }

        /// <summary>
        /// Paints the latest frame only while streaming and a new frame is flagged. It then clears
        /// the flag so the same frame is not copied twice; CommonCameraFrameCallback sets it again
        /// on the next frame.
        /// </summary>
        void OnRendering(object sender, EventArgs e)
        {
            if (m_b_start && globalData._isMainFrameReady)
            {
                UpdateCaptureImage();
                globalData._isMainFrameReady = false;
            }
        }

        /// <summary>
        /// Copies globalData._mMat into the WriteableBitmap shown by mCaptureImage1. It holds
        /// _syncLock, the same lock the frame callback takes while writing _mMat, so a half-written
        /// frame is not copied. The bitmap is rebuilt only when the size or pixel format changes;
        /// otherwise its back buffer is reused.
        /// </summary>
        private void UpdateCaptureImage()
        {
            lock (_syncLock)
            {
                // Nothing is drawn before the first frame arrives or when the Mat is empty.
                if (globalData._mMat == null || globalData._mMat.Empty())
                {
                    return;
                }

                // Any channel count other than 1 is treated as 3-channel BGR.
                Mat currentMat = globalData._mMat;
                // 입력 Mat의 채널 확인해서 PixelFormat 결정 (1채널: Gray, 3채널: BGR 등)
                System.Windows.Media.PixelFormat format = (currentMat.Channels() == 1)
                    ? PixelFormats.Gray8
                    : PixelFormats.Bgr24;

                // 크기(PixelWidth, PixelHeight) 또는 포맷(_mCurrentFormat)이 변경되었다면 새로 생성
                if (_wBitmap == null || _wBitmap.PixelWidth != currentMat.Width || _wBitmap.PixelHeight != currentMat.Height ||
                    globalData._mCurrentFormat != format)
                {
                    // 새로 WriteableBitmap을 생성
                    _wBitmap = WriteableBitmapConverter.ToWriteableBitmap(currentMat);
                    // Stored so the next call can detect a format change; for example, a switch
                    // from a gray frame to a colour overlay forces a new bitmap.
                    globalData._mCurrentFormat = format; // 포맷 갱신

                    // Image 컨트롤에 Source 재설정 (UI에 반영)
                    mCaptureImage1.Source = _wBitmap;
                }
                else
                {
                    // 기존 백버퍼를 재사용하여 픽셀 데이터만 덮어쓰기
                    // (OpenCvSharp의 확장 메서드: WriteableBitmapConverter.ToWriteableBitmap(mat, targetBitmap))
                    WriteableBitmapConverter.ToWriteableBitmap(currentMat, _wBitmap);
                }
            }
        }

        private int af_hold = 0;

        /// <summary>
        /// Per-frame state machine run from ImageThread. In order, it handles the centering request
        /// (_start_cc), the one-shot circle search (_start_fc) and the autofocus blur measurement
        /// that LensWaiting waits on. Then, unless an inspection runs, it publishes the display
        /// frame, passes the displayed size to InspecCommon, and serves the interferometer capture,
        /// fringe check and inspection-frame requests. Most requests are flags set by other code
        /// and cleared here after one frame.
        /// </summary>
        private void CommonCameraFrameCallback()
        {
            ///////////////////////////////////////////
            /// centering & AF mode
            ///////////////////////////////////////////
            if (_start_cc)
            {
                // Jig mode 0 acts only on even _phase_cc values; an odd value makes frames skip
                // centering while _start_cc stays set.
                if (SolvoDor.Insp.InspecCommon._jig_mode == 0)
                {
                    if (_phase_cc % 2 == 0)
                    {
                        if (!SolvoDor.Insp.InspecCommon._inspection_bss)
                        {
                            af_center = imgproc.findAfCircle(1); // find af circle
                        }
                        else
                        {
                            af_center = imgproc.findAfCircle3d(_ac_mode);
                        }

                        // Blur and product calibration are recorded on every centering attempt,
                        // before the intensity check.
                        imgproc.calcBlurriness();
                        InsertProductCal();

                        // TT_INTENSITY.Val0 must exceed 50 for a found circle to count.
                        if (imgproc.TT_INTENSITY.Val0 > 50)
                        {
                            // A circle is taken as found only when both coordinates are positive.
                            if (af_center.X > 0 && af_center.Y > 0)
                            {
                                // Centered means within ±_start_cc_out pixels of the image centre
                                // on both axes. With _img_width1_div2 960 and _start_cc_out 50, X
                                // from 910 to 1010 passes; X 1020 sets _start_ac to request a
                                // centering move. Either way, centering ends.
                                if (af_center.X < _img_width1_div2 - _start_cc_out ||
                                    af_center.X > _img_width1_div2 + _start_cc_out ||
                                    af_center.Y < _img_height1_div2 - _start_cc_out ||
                                    af_center.Y > _img_height1_div2 + _start_cc_out)
                                {
                                    _start_ac = true;
                                }
                                _start_cc = false;
                            }
                            else
                            {
                                // With no circle on phase 0, _af_high_offset moves _phase_cc to 1,
                                // so later frames skip this block; without the flag, centering
                                // stops.
                                if (_phase_cc == 0)
                                {
                                    if (SolvoDor.Insp.InspecCommon._af_high_offset)
                                    {
                                        _phase_cc++;
                                    }
                                    else
                                    {
                                        _start_cc = false;

                                    }
                                }
                                else
                                {
                                    if (_phase_cc % 2 == 0) //0, 2
                                    {
                                        // Stops when the accumulated stage travel _phase_mv
                                        // exceeds 0.89 (except in ACENTER and PORTMOVE) or is
                                        // exactly 0. In every case _phase_cc moves on to an odd
                                        // value, so later frames wait until it becomes even again.
                                        if (_phase_mv > 0.89)
                                        {
                                            if (!SMODE.Equals("ACENTER") && !SMODE.Equals("PORTMOVE"))
                                            {
                                                _start_cc = false;
                                            }
                                        }
                                        else if (_phase_mv == 0)
                                        {
                                            _start_cc = false;
                                        }

                                        _phase_cc++;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Too dark: outside ACENTER and PORTMOVE, centering stops. In those
                            // modes a later phase jumps to 19, an odd value that makes later
                            // frames skip this block, while phase 0 stops centering.
                            if (!SMODE.Equals("ACENTER") && !SMODE.Equals("PORTMOVE"))
                            {
                                _start_cc = false;
                            }
                            else if (_phase_cc > 0 )
                            {
                                _phase_cc = 9 * 2 + 1;
                            }
                            else
                            {
                                _start_cc = false;
                            }
                        }
                    }
                }
                else // jig_mode == 1
                {
                    // Jig mode 1 uses _phase_rc to pick the circle search; a value with no case
                    // keeps the previous af_center.
                    switch (_phase_rc)
                    {
                        case 0:
                            if (!SolvoDor.Insp.InspecCommon._inspection_bss)
                            {
                                af_center = imgproc.findAfCircle(1); // find af circle
                            }
                            else
                            {
                                // With _inspection_bss set, forcedCenter replaces the circle
                                // search.
                                af_center = imgproc.forcedCenter();
                            }
                            break;
                        case 1:
                            af_center = imgproc.findAfCircle(1, 1); // find af circle - micro lens mode
                            break;
                        case 2:
                            af_center = imgproc.findAfCircle(1, 99); // find af circle - centralize mode
                            break;
                        case 7:
                            if (SolvoDor.Insp.InspecCommon._jig_mode == 1)
                            {
                                // Port lookup: calc_port_order = PORT_ORDER × (int)dbl_spc +
                                // MPO_INDEX, and that entry's port number minus one indexes the
                                // reference entry. With dbl_spc 2, PORT_ORDER 3 and MPO_INDEX 1
                                // the result is 7; if portList[7].port is 5, portList[4].ref_val
                                // is parsed. A non-numeric ref_val leaves af_center unchanged.
                                int idx = (int)SELJIG.dbl_spc;
                                int calc_port_order = (stageCon.PORT_ORDER * idx) + stageCon.MPO_INDEX;
                                if (calc_port_order > -1)
                                {
                                    int port = SELJIG.portList[calc_port_order].port;

                                    int p = port - 1;
                                    double v;
                                    if (p > -1 && double.TryParse(SELJIG.portList[p].ref_val, out v))
                                        af_center = imgproc.findGuideHoleCircle(v);
                                }
                            }
                            break;
                    }

                    // Phase 7 skips the intensity requirement; other phases need TT_INTENSITY.Val0
                    // above 50.
                    if (imgproc.TT_INTENSITY.Val0 > 50 || _phase_rc == 7)
                    {
                        if (af_center.X > 0 && af_center.Y > 0)
                        {
                            // Same ±_start_cc_out window as in jig mode 0, but around the cam2
                            // image centre.
                            if (af_center.X < _img_width2_div2 - _start_cc_out ||
                                af_center.X > _img_width2_div2 + _start_cc_out ||
                                af_center.Y < _img_height2_div2 - _start_cc_out ||
                                af_center.Y > _img_height2_div2 + _start_cc_out)
                            {
                                _start_ac = true;
                            }
                        }
                    }

                    // OnRender에서 체크하도록 변경
                    _start_cc = false;
                }
            }

            ///////////////////////////////////////////
            /// AF fixing mode
            ///////////////////////////////////////////
            if (_start_fc)
            {
                // Runs once per _start_fc request. START_AF is set here and keeps the autofocus
                // block below active on this and later frames until runAutoFocus2 clears it.
                af_center = imgproc.findAfCircle(0); // find af circle LVL1
                _start_fc = false;
                START_AF = true;
            }

            ///////////////////////////////////////////
            /// auto focus mode
            ///////////////////////////////////////////
            if ((START_AF == true) || _sfocus_run)
            {
                //find af proper circle
                if (af_center.X == 0 || af_center.Y == 0)
                {
                    // Retries the search on each frame while no circle is known (either coordinate
                    // 0).
                    af_center = imgproc.findAfCircle(0); // find af circle LVL2
                }

                //get variance
                if ((_lens_phase == 0) || (_lens_phase == 3) || (_lens_phase == 9))
                {
                    // Blur is measured only in phases 0, 3 and 9. Phase 3 is the value LensWaiting
                    // sets while it waits, and switching it to 4 here signals that a fresh
                    // measurement exists, which ends that wait.
                    imgproc.calcBlurriness();

                    if (_lens_phase == 3)
                    {
                        _lens_phase = 4;
                    }
                }
                // A _sfocus_run request is served for one frame only.
                _sfocus_run = false; //whether that is needed or not
            }

            // During an inspection, the display copy, size update and capture requests below are
            // all skipped for this frame.
            if (INSPECTION_RUNNING)
            {
                return;
            }

            ///////////////////////////////////////////
            /// merge image // Deadlock
            ///////////////////////////////////////////
            if (!imgproc.SHOW_HIST)
            {
                // The plain display copy requires m_b_start; _mMat is allocated once and then
                // reused.
                if (m_b_start)
                {
                    if (globalData._mMat == null)
                    {
                        globalData._mMat = new Mat();
                    }

                    // The copy and optional inversion run under _syncLock, so UpdateCaptureImage
                    // never reads a half-written Mat.
                    lock (_syncLock)
                    {
                         imgproc.MGRAY.CopyTo(globalData._mMat);
                         if (_invert) { Cv2.BitwiseNot(globalData._mMat, globalData._mMat); }
                    }
                    
                }
            }
            else
            {
                // Histogram view: the found centre is drawn on the frame, shifted by af_margin
                // unless camera ROI is on; without a centre, a plain copy of the gray image is
                // shown.
                if (af_center.X > 0 || af_center.Y > 0)
                {
                    if(!InspecCommon._camera_roi)
                    {
                        globalData._mMat = imgproc.drawFindCenter(new OpenCvSharp.Point(af_center.X + af_margin.X, af_center.Y + af_margin.Y));
                    }
                    else
                    {
                        globalData._mMat = imgproc.drawFindCenter(af_center);
                    }
                }
                else
                {
                    globalData._mMat = imgproc.MGRAY.Clone();
                }

                // Any nonzero _lens_phase also refreshes the histogram window; phase 9 is a
                // one-shot request that is reset to 0 after drawing.
                if (_lens_phase > 0)
                {
                    globalData._hMat = imgproc.GetHistogramWindowImage();
                    globalData._isHistogramFrameReady = true;

                    if (_lens_phase == 9) _lens_phase = 0;
                }
            }

            // Raised for every frame that reaches this point, telling OnRendering that a new image
            // is ready.
            globalData._isMainFrameReady = true;

            // 확대 Overlay용 카메라 실제 크기 전달
            SolvoDor.Insp.InspecCommon._img_actual_width = this.Dispatcher.Invoke(() => mCaptureImage1.ActualWidth);
            // Dispatcher.Invoke runs synchronously on the UI thread, so this camera thread waits
            // for the UI on both size reads every frame.
            SolvoDor.Insp.InspecCommon._img_actual_height = this.Dispatcher.Invoke(() => mCaptureImage1.ActualHeight);
            // Scales the corrected cladding diameter from camera pixels to displayed pixels:
            // diameter × (displayed width / sensor width of the active camera) ×
            // _test_cladding_scale. For example, 125 × (960 / 1920) × 1 = 62.5.
            TEST_CLADDING = SolvoDor.Insp.InspecCommon._corr_cladding_diameter * (SolvoDor.Insp.InspecCommon._img_actual_width / (SolvoDor.Insp.InspecCommon._inspection_cam2 == false ? SolvoDor.Insp.InspecCommon.cam1._width : SolvoDor.Insp.InspecCommon.cam2._width)) * _test_cladding_scale;

            // _capture_frame is a one-frame request, cleared at the end of this block whatever
            // happens inside.
            if (_capture_frame)
            {
                if (INTERFEROMETER)
                {
                    if(_fringe_check)
                    {
                        imgproc.checkFindFringe();
                    }

                    // In jig mode 1 the frame is rotated by the same port reference value that the
                    // guide-hole search uses.
                    if (SolvoDor.Insp.InspecCommon._jig_mode == 1) //rotate
                    {
                        int idx = (int)SELJIG.dbl_spc;
                        int calc_port_order = (stageCon.PORT_ORDER * idx) + stageCon.MPO_INDEX;
                        if (calc_port_order > -1)
                        {
                            int port = SELJIG.portList[calc_port_order].port;

                            int p = port - 1;
                            double v;
                            if (p > -1 && double.TryParse(SELJIG.portList[p].ref_val, out v))
                                imgproc.rotateMatrix(v);
                        }
                    }

                    // Stores the frame as fringe image _fringe_image when the index is in range.
                    // With _interf_image_count 5, indexes 0 to 4 are accepted; index 4 sets
                    // _fringe_done, and the index is then reset to -1, which stops further fringe
                    // storing.
                    if (_fringe_image > -1 && _fringe_image < SolvoDor.Insp.InspecCommon._interf_image_count)
                    {
                        
                        imgproc.setFringeImage(_fringe_image);
                        
                        if(_fringe_image == (SolvoDor.Insp.InspecCommon._interf_image_count - 1))
                        {
                            _fringe_done = true;
                        }

                        // Open windows are updated synchronously on the UI thread; a null window
                        // is skipped.
                        if(frmInterferometer != null)
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                frmInterferometer.SetImage(_fringe_image);
                            });
                        }

                        if (frmIntfCalibration != null)
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                frmIntfCalibration.SetImage(_fringe_image, _fringe_done);
                            });
                        }
                        
                        if (_fringe_done)
                        {
                            _fringe_image = -1;
                        }
                    }
                    
                    // Same scheme for the Z image series, bounded by _interf_bimage_count and
                    // ending with _zimage_done.
                    if (_zimage_frame > -1 && _zimage_frame < SolvoDor.Insp.InspecCommon._interf_bimage_count)
                    {
                        imgproc.SetZImage(_zimage_frame);

                        if (_zimage_frame == (SolvoDor.Insp.InspecCommon._interf_bimage_count - 1))
                        {
                            _zimage_done = true;
                        }

                        if(frmInterferometer != null)
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                frmInterferometer.SetZImage(_zimage_frame);
                            });
                        }
                        
                        if (_zimage_done)
                        {
                            _zimage_frame = -1;
                        }
                    }
                }

                _capture_frame = false; // workaround for sequencial capture
            }

            // Unlike _capture_frame, _fringe_frame is not cleared here, so the fringe check
            // repeats on every frame while it stays set.
            if (_fringe_frame)
            {
                if(INTERFEROMETER)
                {
                    if (_fringe_check)
                    {
                        // Jig mode 0 uses checkFindFringe; any other jig mode uses
                        // checkBestFringe.
                        if(SolvoDor.Insp.InspecCommon._jig_mode == 0)
                        {
                            imgproc.checkFindFringe();
                        }
                        else
                        {
                            imgproc.checkBestFringe();
                        }

                        if (_fringe_cfp)
                        {
                            if(frmInterferometer != null)
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    frmInterferometer.SetCFP();
                                });
                            }
                        }
                    }
                }
            }

            // One-shot: the flag is cleared and _inspection_running is set before progress 102 is
            // reported to bgw, so each request is reported once.
            if (_inspection_frame)
            {
                _inspection_frame = false;
                _inspection_running = true;

                bgw.ReportProgress(102);
            }

            // Same one-shot pattern, reported as progress code 103.
            if (_inspection_frame_ns)
            {
                _inspection_frame_ns = false;

                bgw.ReportProgress(103);
            }
        }
        #endregion

        #region autofocus
        /// <summary>
        ///  wait delay for lens, duration depends on udp protocol
        /// </summary>
        /// <param name=" _delay"></param>
        /// <returns></returns>
        private bool LensWaiting(int _delay)
        {
            // Always sleeps _delay first. If the caller set _lens_phase to 2, it then sets 3 and
            // polls every 5 ms, up to 200 times (about 1 s), for the frame callback to measure
            // blur and move the phase to 4. With any other phase it only sleeps and returns true.
            Thread.Sleep(_delay);

            int waiting_cnt = 0;
            if (_lens_phase == 2)
            {
                _lens_phase = 3;
                while (_lens_phase == 3 && waiting_cnt++ < 200)
                {
                    Thread.Sleep(5);
                }
            }
            // The phase is reset to 0 on every exit, and 0 is one of the phases in which the
            // callback measures blur.
            _lens_phase = 0;

            // waiting_cnt reaches 201 only on timeout, because the post-increment still runs on
            // the last failed check; a wait that ends early leaves it below 200.
            if (waiting_cnt < 200)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Blocking autofocus search. It returns 1 on success (also when the one-shot check
        /// finishes), 0 on a lens wait timeout or focus failure, -1 on an intensity error or a
        /// cancel between passes, and 9 on a cancel inside a step. It walks the lens focus in steps
        /// sized from edge widths, records every measured point in focusList, and finally sets the
        /// focus with the largest edgemx. START_AF is cleared on every return path.
        /// </summary>
        private int runAutoFocus2()
        {
            fbar_focus.INDICATE = 100;
            if (imgproc.SHOW_HIST || TEST_MODE > 1)
            {
                FOCUS_DIGIT = string.Empty;
            }

            // The next frame runs findAfCircle(0) and sets START_AF, which enables blur
            // measurement in the frame callback.
            _start_fc = true;

            bool reversed = false;

            //wait specified ms, on false
            int focus_delay;
            if (SolvoDor.Insp.InspecCommon._jig_mode == 1)
            {
                focus_delay = SolvoDor.Insp.InspecCommon._delay_focus2;
            }
            else
            {
                focus_delay = SolvoDor.Insp.InspecCommon._delay_focus1;
            }

            // In trigger mode the first wait requests a fresh blur measurement (phase 2), and a
            // timeout aborts with 0; otherwise this is a plain sleep.
            if (m_bTriggerMode)
            {
                _lens_phase = 2;
                if (!LensWaiting(focus_delay))
                {
                    START_AF = false;
                    return 0;
                }
            }
            else
            {
                Thread.Sleep(focus_delay);
            }

            focusList.Clear();

            int intensity_high = 0;
            int intensity_low = 0;
            int edge_boundry = 0;

            // initial focus step
            int step1, step2, step3, step4;
            int hstep1, hstep2, hstep3, hstep4, hstep5, hstep6, hstep7;

            // Lens type 0 uses large focus steps (20 to 720) and other lens types small ones (1 to
            // 16). hstep5 to hstep7 are the steps used for sharp edges on round 0, round 1, and
            // round 2 or later.
            if (SolvoDor.Insp.InspecCommon._liquid_lens_type == 0)
            {
                step1 = 20;
                step2 = 60;
                step3 = 180;
                step4 = 360;

                hstep1 = 45;
                hstep2 = 90;
                hstep3 = 180;
                hstep4 = 360;

                hstep5 = 360;
                hstep6 = 540;
                hstep7 = 720;

            }
            else
            {
                step1 = 1;
                step2 = 2;
                step3 = 4;
                step4 = 8;

                hstep1 = 1;
                hstep2 = 2;
                hstep3 = 4;
                hstep4 = 8;

                hstep5 = 8;
                hstep6 = 12;
                hstep7 = 16;
            }

            // Jig mode 1 takes the second set of thresholds and skips the pre-adjustment below.
            if (SolvoDor.Insp.InspecCommon._jig_mode == 1)
            {
                intensity_high = SolvoDor.Insp.InspecCommon._af_intensity_thre_h2; //AF-xxx 201031
                intensity_low = SolvoDor.Insp.InspecCommon._af_intensity_thre_l2; //AF-xxx 201031
                edge_boundry = SolvoDor.Insp.InspecCommon._af_boundry_thre2; //AF-xxx 201031
            }
            else
            {
                intensity_high = SolvoDor.Insp.InspecCommon._af_intensity_thre_h1; //AF-xxx 201031
                intensity_low = SolvoDor.Insp.InspecCommon._af_intensity_thre_l1; //AF-xxx 201031
                edge_boundry = SolvoDor.Insp.InspecCommon._af_boundry_thre1; //AF-xxx 201031

                // focus setting - speed up
                if (imgproc.HIS_EDGEL > 40 || imgproc.HIS_EDGER > 40) //blurred
                {
                    _lens_phase = 1;
                    stageCon.FOCUS = (ushort)(stageCon.FOCUS - hstep2);

                }
                else if (imgproc.HIS_EDGEL > 30 || imgproc.HIS_EDGER > 30)
                {
                    _lens_phase = 1;
                    stageCon.FOCUS = (ushort)(stageCon.FOCUS - hstep3);

                }
                else if (imgproc.HIS_EDGEL > 20 || imgproc.HIS_EDGER > 20)
                {
                    _lens_phase = 1;
                    stageCon.FOCUS = (ushort)(stageCon.FOCUS - hstep4);

                }
                else if (imgproc.HIS_EDGEL > 15 || imgproc.HIS_EDGER > 15)
                {
                    stageCon.SendMoveCommand_LR(2, -0.05, false);
                    _phase_mv += 0.05;

                }
                else if (imgproc.HIS_EDGEL > 10 || imgproc.HIS_EDGER > 10)
                {
                    stageCon.SendMoveCommand_LR(2, -0.07, false);
                    _phase_mv += 0.07;
                }
                else
                {
                    stageCon.SendMoveCommand_LR(2, -0.1, false);
                    _phase_mv += 0.1;
                }
            }

            if (!LensWaiting(focus_delay))
            {
                START_AF = false;
                return 0;
            }

            InsertProductCal();
            // Sets the step direction from the last two product calibration entries. If the newest
            // sd is larger, steps go negative (reversed false); otherwise they go positive. With
            // fewer than two entries, reversed stays false.
            if (pcalRoot.list.Count > 1)
            {
                int end_idx = pcalRoot.list.Count - 1;
                int def_idx = pcalRoot.list.Count - 2;
                if (pcalRoot.list[end_idx].sd > pcalRoot.list[def_idx].sd) // reversing
                {
                    reversed = false;
                }
                else // keep same direction
                {
                    reversed = true;
                }
            }

            // The lens-centre intensity must lie within intensity_low to intensity_high; outside
            // that range the template is reset and -1 is returned before any focus step.
            bool _lc_intensity_check = true;
            if (_lc_intensity_check && imgproc.LC_INTENSITY.Val0 > intensity_high)
            {
                _lc_intensity_check = false;
            }

            if (_lc_intensity_check && imgproc.LC_INTENSITY.Val0 < intensity_low)
            {
                _lc_intensity_check = false;
            }

            if (!_lc_intensity_check)
            {
                InitTemplate(); //wafer mode
                START_AF = false;
                return -1; //intensity error
            }
            // Requests a fresh circle before the search starts.
            _start_fc = true;

            // find best edge
            double cur_edge = 0.0;
            double last_edge = 1.0;
            bool roofDetected = false;
            // phase is 4 in either jig mode, so each round makes four passes in alternating
            // directions.
            int phase = (SolvoDor.Insp.InspecCommon._jig_mode == 0) ? 4 : 4;

            int move_step = 0;
            int phase_again = 0;



            // phase_again counts failed rounds; 999 marks success and ends the loop.
            while (phase_again <= 3)
            {
                // On a retry round, the stage moves 0.2 in the negative direction, the lens
                // returns to the default focus, and earlier points are dropped.
                if (phase_again > 0)
                {
                    stageCon.SendMoveCommand_LR(2, -0.2, false);
                    _phase_mv += 0.2;
                    _lens_phase = 1;
                    stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                    last_edge = 0.0;
                    cur_edge = 1.0;
                    focusList.Clear(); // 190으로 빼지 않으니 짝수회 반복되는 경우 발생해서 삭제
                }

                if (!LensWaiting(focus_delay))
                {
                    START_AF = false;
                    return 0;
                }

                // Each pass picks its step size from the current edge widths, with wider edges
                // giving smaller steps. With lens type 0 in jig mode 0, HIS_EDGEL 45 gives 20, 25
                // gives 180, and 8 on the first round gives 360.
                for (int i = 0; i < phase; i++)
                {
                    if (SolvoDor.Insp.InspecCommon._jig_mode == 0) //normal mode
                    {
                        if (imgproc.HIS_EDGEL > 40 || imgproc.HIS_EDGER > 40) //blurred
                        {
                            move_step = step1;
                        }
                        else if (imgproc.HIS_EDGEL > 30 || imgproc.HIS_EDGER > 30)
                        {
                            move_step = step2;
                        }
                        else if (imgproc.HIS_EDGEL > 20 || imgproc.HIS_EDGER > 20)
                        {
                            move_step = step3;
                        }
                        else if (imgproc.HIS_EDGEL > 10 || imgproc.HIS_EDGER > 10)
                        {
                            move_step = step4;
                        }
                        else
                        {
                            switch (phase_again)
                            {
                                case 0: move_step = hstep5; break;
                                case 1: move_step = hstep6; break;
                                default: move_step = hstep7; break;
                            }
                        }
                    }
                    else //micro lens mode
                    {
                        // Jig mode 1 uses different edge limits (30, 25, 15, 10) and the hstep
                        // table.
                        if (imgproc.HIS_EDGEL > 30 || imgproc.HIS_EDGER > 30) //blurred
                        {
                            move_step = hstep1;
                        }
                        else if (imgproc.HIS_EDGEL > 25 || imgproc.HIS_EDGER > 25)
                        {
                            move_step = hstep2;
                        }
                        else if (imgproc.HIS_EDGEL > 15 || imgproc.HIS_EDGER > 15)
                        {
                            move_step = hstep3;
                        }
                        else if (imgproc.HIS_EDGEL > 10 || imgproc.HIS_EDGER > 10)
                        {
                            move_step = hstep4;
                        }
                        else
                        {
                            switch (phase_again)
                            {
                                case 0: move_step = hstep5; break;
                                case 1: move_step = hstep6; break;
                                default: move_step = hstep7; break;
                            }
                        }
                    }



                    if (_isCancel)
                    {
                        break;
                    }

                    int accum_mv = 0;

                    // Steps in the current direction while each step lowers VARIANCE. The first
                    // step that does not lower it ends the pass, and the direction flips for the
                    // next pass.
                    do
                    {
                        last_edge = imgproc.VARIANCE;
                        _lens_phase = 1;

                        if (reversed) // reversed direction
                        {
                            stageCon.SendLensFocus(move_step);
                            accum_mv += move_step;
                        }
                        else // normal direction
                        {
                            stageCon.SendLensFocus(-move_step);
                            accum_mv += -move_step;
                        }

                        if (!LensWaiting(focus_delay))
                        {
                            START_AF = false;
                            return 0;
                        }

                        cur_edge = imgproc.VARIANCE;
                        // Every measured step is recorded through InsertFocusData; focusList is
                        // sorted by edgemx after the passes.
                        InsertFocusData(cur_edge, new int[] { imgproc.HIS_EDGEL, imgproc.HIS_EDGER, imgproc.HIS_EDGET, imgproc.HIS_EDGEB });
                        if (_isCancel)
                        {
                            InitTemplate(); // wafer mode
                            START_AF = false;
                            return 9;
                        }

                        // The step size is recomputed from the new edge widths before the next
                        // step.
                        if (SolvoDor.Insp.InspecCommon._jig_mode == 0) //normal mode
                        {
                            if (imgproc.HIS_EDGEL > 40 || imgproc.HIS_EDGER > 40) //blurred
                            {
                                move_step = step1;
                            }
                            else if (imgproc.HIS_EDGEL > 30 || imgproc.HIS_EDGER > 30)
                            {
                                move_step = step2;
                            }
                            else if (imgproc.HIS_EDGEL > 20 || imgproc.HIS_EDGER > 20)
                            {
                                move_step = step3;
                            }
                            else if (imgproc.HIS_EDGEL > 10 || imgproc.HIS_EDGER > 10)
                            {
                                move_step = step4;
                            }
                            else
                            {
                                switch (phase_again)
                                {
                                    case 0: move_step = hstep5; break;
                                    case 1: move_step = hstep6; break;
                                    default: move_step = hstep7; break;
                                }
                            }
                        }
                        else //micro lens mode
                        {
                            if (imgproc.HIS_EDGEL > 30 || imgproc.HIS_EDGER > 30) //blurred
                            {
                                move_step = hstep1;
                            }
                            else if (imgproc.HIS_EDGEL > 25 || imgproc.HIS_EDGER > 25)
                            {
                                move_step = hstep2;
                            }
                            else if (imgproc.HIS_EDGEL > 15 || imgproc.HIS_EDGER > 15)
                            {
                                move_step = hstep3;
                            }
                            else if (imgproc.HIS_EDGEL > 10 || imgproc.HIS_EDGER > 10)
                            {
                                move_step = hstep4;
                            }
                            else
                            {
                                switch (phase_again)
                                {
                                    case 0: move_step = hstep5; break;
                                    case 1: move_step = hstep6; break;
                                    default: move_step = hstep7; break;
                                }
                            }
                        }

                        if (_isCancel)
                        {
                            break;
                        }

                        // If the lens has moved more than 5000 focus units in one pass, the stage
                        // moves 0.25 with the sign of that travel, the lens returns to the default
                        // focus, and the direction flips. For example, accum_mv -5040 moves the
                        // stage -0.25 and adds 0.25 to _phase_mv.
                        if (accum_mv > 5000 || accum_mv < -5000)
                        {
                            if (accum_mv < 0)
                            {
                                stageCon.SendMoveCommand_LR(2, -0.25, false);
                                _phase_mv += 0.25;
                            }
                            else
                            {
                                stageCon.SendMoveCommand_LR(2, 0.25, false);
                                _phase_mv += -0.25;
                            }
                            _lens_phase = 1;
                            stageCon.FOCUS = SolvoDor.Insp.InspecCommon._default_focus;
                            if (!LensWaiting(focus_delay))
                            {
                                START_AF = false;
                                return 0;
                            }
                            accum_mv = 0;
                            reversed = !reversed;
                        }

                        // LVL1에서 AF + 센터링 체크
                        if (SolvoDor.Insp.InspecCommon._inspection_sw_one_shot_check)
                        {
                            if (_one_shot_check_mode == 2)
                            {
                                _one_shot_check_mode = 0;
                                START_AF = false; // stop auto focusing
                                return 1;
                            }
                        }

                    } while (cur_edge < last_edge);
                    reversed = !reversed;
                    _start_fc = true;

                    if (_isCancel)
                    {
                        break;
                    }
                }

                // A cancel between passes clears _isCancel, resets the template and returns -1.
                if (_isCancel)
                {
                    InitTemplate();
                    _isCancel = false;
                    START_AF = false;
                    return -1;
                }

                if (focusList.Count > 0)
                {
                    // Fewer than 4 recorded points counts as a failed round.
                    if (focusList.Count < 4) // abnormal
                    {
                        _lc_intensity_check = false;
                        phase_again++;
                    }
                    else
                    {
                        // The best point is the one with the largest edgemx. The lens is moved
                        // there, and its size is kept as AF_SIZE in jig mode 0 (0 in jig mode 1).
                        focusList = focusList.OrderByDescending(item => item.edgemx).ToList();
                        _lens_phase = 1;
                        stageCon.FOCUS = focusList[0].focus;
                        imgproc.AF_SIZE = (SolvoDor.Insp.InspecCommon._jig_mode == 0) ? focusList[0].size : 0;
                        
                        if (TEST_MODE > 1)
                        {
                            // Test mode scales AF_SIZE to displayed pixels the same way the frame
                            // callback scales TEST_CLADDING, but without _test_cladding_scale.
                            TEST_CLADDING = (double)imgproc.AF_SIZE * (SolvoDor.Insp.InspecCommon._img_actual_width / (SolvoDor.Insp.InspecCommon._inspection_cam2 == false ? SolvoDor.Insp.InspecCommon.cam1._width : SolvoDor.Insp.InspecCommon.cam2._width));
                        }
                        
                        if (!LensWaiting(focus_delay))
                        {
                            START_AF = false;
                            return 0;
                        }

                        // After the lens moves to the best focus, the round passes only if
                        // intensity is in range, in jig mode 0 at least one of the left and right
                        // slopes is 10 or more, and edgemx reaches edge_boundry (jig mode 0) or 25
                        // (jig mode 1). The first failed check adds one to phase_again.
                        _lc_intensity_check = true;
                        if (_lc_intensity_check && imgproc.LC_INTENSITY.Val0 > intensity_high)
                        {
                            _lc_intensity_check = false;
                            phase_again++;
                        }
                        if (_lc_intensity_check && imgproc.LC_INTENSITY.Val0 < intensity_low)
                        {
                            _lc_intensity_check = false;
                            phase_again++;
                        }
                        if (SolvoDor.Insp.InspecCommon._jig_mode == 0) // not applicable on horizontal mode, and caused problem
                        {
                            if (_lc_intensity_check && imgproc.HIS_SLOPEL < 10 && imgproc.HIS_SLOPER < 10)
                            {
                                _lc_intensity_check = false; // diffuser slope is too less cause by low intensity or if edges out of screen
                                phase_again++;
                            }
                        }

                        if (_lc_intensity_check)
                        {
                            if (SolvoDor.Insp.InspecCommon._jig_mode == 0)
                            {
                                if (focusList[0].edgemx < edge_boundry)
                                {
                                    _lc_intensity_check = false;
                                    phase_again++;
                                }
                            }
                            else
                            {
                                if (focusList[0].edgemx < 25) // normal : 25, blur : 15 : I can't define exactly the value of edgemx because the circle is a dot, not a circle.
                                {
                                    _lc_intensity_check = false;
                                    phase_again++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    _lc_intensity_check = false;
                    phase_again++;
                }

                // A first failed round (phase_again 1) retries. roofDetected stays false in this
                // method, so a second failed round returns 0 with the template reset.
                if (_lc_intensity_check == false)
                {
                    if (phase_again == 1 || roofDetected == true)
                    {
                        //continue when if roofDetected is true
                    }
                    else
                    {
                        InitTemplate(); // wafer mode
                        START_AF = false;
                        return 0; // focus error
                    }
                }
                else
                {
                    phase_again = 999;
                }

                if (phase_again == 999)
                {
                    break;
                }
                else if (phase_again <= 3) // 0, 1, 2, 3
                {
                    continue;
                }
                else
                {
                    InitTemplate(); // wafer mode
                    START_AF = false;
                    return 0; // focus error
                }
            }

            if (imgproc.SHOW_HIST || TEST_MODE > 1)
            {
                if (imgproc.SHOW_HIST)
                {
                    FOCUS_DIGIT = $"FOCUS: {stageCon.FOCUS}";
                }
                else
                {
                    // Test mode also shows a micrometre value: (FOCUS - 20000) / 19.5 -
                    // _focus_move × 1000. For example, FOCUS 20390 with _focus_move 0 shows 20.0
                    // um.
                    FOCUS_DIGIT = $"FOCUS: { stageCon.FOCUS } [{((double)stageCon.FOCUS - 20000) / 19.5 - _focus_move * 1000:F1} um]";
                }
            }

            START_AF = false;

            return 1;
        }

        #endregion
        #endregion
    }
}
