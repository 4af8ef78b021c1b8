/*
 * Routes operator input in the main inspection window into the shared InspecCommon settings and
 * into the stage, cameras and background worker. Barcode fields given to barCodeSelector fill the
 * jig, product, fiber-type and profile combo boxes, and can start or abort an inspection. The LED
 * slider and setCameraBrightness keep the per-camera 2D and 3D brightness targets in
 * InspecCommon.cam1 and cam2 in step with the selected camera. The measure-mode methods enable the
 * 2D, 3D and 2D/3D buttons by Appenv.Model and jig mode, then apply the chosen mode to the beam
 * shutter and inspection flags. Mouse handlers zoom and pan the captured image through the
 * ScaleTransform and TranslateTransform in its RenderTransform group, and several steps reach
 * hardware through bgw.ReportProgress codes.
 */
using SolvoDor.Data;
using SolvoDor.Insp;
using WelraRex.Controls;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WelraRex
{
    public partial class MainWindow
    {

        #region CAMERA BRIGHTNESS FOCUS

        /// <summary>
        /// Picks the camera whose targets apply and sends its LED level and target brightness as
        /// bgw progress reports. It uses cam1 when cam1 is active, otherwise cam2, except that with
        /// _inspection_sm_4k_roi set the jig mode picks cam1 (mode 0) or cam2. When neither camera
        /// is active, nothing is reported. _led_type 0 and any other value differ only in which of
        /// codes 65 and 66 carries the LED brightness.
        /// </summary>
        private void setCameraBrightness(int _led_type)
        {
            // A zero _brightness falls back to 100, so the targets seeded below never start at
            // zero.
            if (_brightness == 0)
            {
                _brightness = 100;
            }

            if (InspecCommon.cam1._active)  // 정면
            {
                // Targets still at 0 are seeded from _brightness. A target that is already set,
                // for example by the LED slider, is kept.
                if (InspecCommon.cam1._2d_target == 0)
                {
                    InspecCommon.cam1._2d_target = this._brightness;
                }
                if (InspecCommon.cam1._3d_target == 0)
                {
                    InspecCommon.cam1._3d_target = this._brightness;
                }
                // With _inspection_bss false the 2D target is sent, otherwise the 3D target: a 2D
                // target of 80 and a 3D target of 120 send 80 when the flag is false.
                int brightness = InspecCommon._inspection_bss == false ? InspecCommon.cam1._2d_target : InspecCommon.cam1._3d_target;

                // The code that is not chosen is sent 0 before the chosen one gets the LED level,
                // and the else branch does the reverse.
                if (_led_type == 0)
                {
                    bgw.ReportProgress(66, 0);
                    bgw.ReportProgress(65, InspecCommon.cam1._led_brightness);
                }
                else
                {
                    bgw.ReportProgress(65, 0);
                    bgw.ReportProgress(66, InspecCommon.cam1._led_brightness);
                }
                bgw.ReportProgress(62, brightness);
            }
            else if (InspecCommon.cam2._active) // 측면
            {
                // cam2 is the active camera here, and the 4k ROI flag decides whether cam2's own
                // targets are used.
                if (InspecCommon._inspection_sm_4k_roi == false)  // 카메라2
                {
                    if (InspecCommon.cam2._2d_target == 0)
                    {
                        InspecCommon.cam2._2d_target = this._brightness;
                    }
                    if (InspecCommon.cam2._3d_target == 0)
                    {
                        InspecCommon.cam2._3d_target = this._brightness;
                    }
                    int brightness = InspecCommon._inspection_bss == false ? InspecCommon.cam2._2d_target : InspecCommon.cam2._3d_target;

                    if (_led_type == 0)
                    {
                        bgw.ReportProgress(66, 0);
                        bgw.ReportProgress(65, InspecCommon.cam2._led_brightness);
                    }
                    else
                    {
                        bgw.ReportProgress(65, 0);
                        bgw.ReportProgress(66, InspecCommon.cam2._led_brightness);
                    }
                    bgw.ReportProgress(62, brightness);
                }
                else   // 카메라1 4k roi 
                {
                    // In 4k ROI mode, jig mode 0 uses cam1's targets and LED brightness even
                    // though cam2 is the active camera.
                    if (InspecCommon._jig_mode == 0)  // 카메라1
                    {
                        if (InspecCommon.cam1._2d_target == 0)
                        {
                            InspecCommon.cam1._2d_target = this._brightness;
                        }
                        if (InspecCommon.cam1._3d_target == 0)
                        {
                            InspecCommon.cam1._3d_target = this._brightness;
                        }
                        int brightness = InspecCommon._inspection_bss == false ? InspecCommon.cam1._2d_target : InspecCommon.cam1._3d_target;

                        if (_led_type == 0)
                        {
                            bgw.ReportProgress(66, 0);
                            bgw.ReportProgress(65, InspecCommon.cam1._led_brightness);
                        }
                        else
                        {
                            bgw.ReportProgress(65, 0);
                            bgw.ReportProgress(66, InspecCommon.cam1._led_brightness);
                        }
                        bgw.ReportProgress(62, brightness);
                    }
                    else     // 카메라2
                    {
                        if (InspecCommon.cam2._2d_target == 0)
                        {
                            InspecCommon.cam2._2d_target = this._brightness;
                        }
                        if (InspecCommon.cam2._3d_target == 0)
                        {
                            InspecCommon.cam2._3d_target = this._brightness;
                        }
                        int brightness = InspecCommon._inspection_bss == false ? InspecCommon.cam2._2d_target : InspecCommon.cam2._3d_target;

                        if (_led_type == 0)
                        {
                            bgw.ReportProgress(66, 0);
                            bgw.ReportProgress(65, InspecCommon.cam2._led_brightness);
                        }
                        else
                        {
                            bgw.ReportProgress(65, 0);
                            bgw.ReportProgress(66, InspecCommon.cam2._led_brightness);
                        }
                        bgw.ReportProgress(62, brightness);
                    }
                }
            }
        }

        #endregion

        #region JIG & PRODUCT SETTING FUNCTION
        /// <summary>
        /// Applies one barcode field, named by a two-letter code, to the window, and returns false
        /// when the value cannot be applied. Codes the switch does not list fall through and return
        /// true. Values are written to combo box Text, and a SelectedIndex below 1 afterwards (no
        /// match, or the index-0 placeholder) counts as failure.
        /// </summary>
        public bool barCodeSelector(String code, String val)
        {
            switch (code)
            {
                case "HD":
                    // HD carries the jig and the product as "jig|product". A value with no '|'
                    // fails.
                    int limiter = val.IndexOf('|');

                    if (limiter > -1)
                    {
                        cbx_jig.Text = val.Substring(0, limiter);

                        if (cbx_jig.SelectedIndex < 1)
                        {
                            return false;
                        }
                        else
                        {
                            // The product text is the matched jig's id padded to three digits plus
                            // the part after '|': for "J1|ABC" with jig id 7, this writes "007
                            // ABC".
                            cbx_product.Text = string.Format("{0:D3} {1}", DataList.jigList[((UserComboObject)cbx_jig.SelectedItem).getUserValue1ByInt].id, val.Substring(limiter + 1));

                            if (cbx_product.SelectedIndex < 1)
                            {
                                return false;
                            }
                        }
                    }
                    else
                    { return false; }
                    break;
                case "PR":
                    cbx_product.Text = val;
                    if (cbx_product.SelectedIndex < 1)
                    {
                        return false;
                    }
                    break;
                case "FT":
                    // Only the exact strings "SG" and "MT" are accepted. Equals is case-sensitive,
                    // so "sg" fails.
                    if (val.Equals("SG"))
                    {
                        cbx_fibertype.SelectedIndex = 0;
                    }
                    else if (val.Equals("MT"))
                    {
                        cbx_fibertype.SelectedIndex = 1;
                    }
                    else
                    {
                        return false;
                    }
                    break;
                case "PF":
                    int param4 = 0;

                    // A value that does not parse skips the block, so the case still returns true
                    // and the profile is left unchanged. A parsed index below 1, such as 0 for the
                    // SELECT entry added by RefreshProfileCombo, fails.
                    if (Int32.TryParse(val, out param4))
                    {
                        cbx_profile.SelectedIndex = param4;
                        if (cbx_profile.SelectedIndex < 1)
                        {
                            return false;
                        }
                    }
                    break;
                case "IP":
                    // Once MEAS_END is set, IP is ignored and reported as success.
                    if (MEAS_END)
                    {
                        break;
                    }
                    // With no inspection running, IP starts one. While one is running, IP aborts
                    // it and returns false.
                    if (jigView.INSPECTION == false)
                    {
                        // HAS_TEMP, a chosen profile (_profile_idx not -1) and a chosen product
                        // (index not 0) must all hold, otherwise the call returns false.
                        if (HAS_TEMP == false)
                        {
                            return false;
                        }
                        else
                        {
                            if (InspecCommon._profile_idx == -1)
                            {
                                return false;
                            }
                            else
                            {
                                if (cbx_product.SelectedIndex == 0)
                                {
                                    return false;
                                }
                                else
                                {
                                    InspecCommon._lot_no = tbx_lotno.Text.Trim();
                                    // If the stage is not connected or _smode is not empty, the
                                    // lot number is still stored but nothing starts, and the call
                                    // returns true.
                                    if (stageCon.CON_STATE && _smode.Length == 0)
                                    {
                                        // With auto-save on, SetAutoNumber fills the serial when
                                        // auto-numbering is enabled, and the measure time is
                                        // stamped before the run begins.
                                        if (InspecCommon._auto_save)
                                        {
                                            if (Appenv._auto_number)
                                            {
                                                this.tbx_serial.Text = SetAutoNumber();
                                            }

                                            SetMeasureDatetime();
                                        }

                                        // Calibration values and frame count are reset and the
                                        // port state is cleared before INSPECTION is set, so the
                                        // new run starts from zeroed values.
                                        imgproc.CAL_BACKGROUND = 0;
                                        imgproc.CAL_CLADDING = 0;
                                        InspecCommon._frameCount = 2;
                                        jigView.ResetPortState();
                                        jigView.INSPECTION = true;
                                        rviewListReset();
                                        _pre_focus = true;
                                        // SMODE is set last: "ALL23" in jig mode 0, otherwise
                                        // "ALLM", or "ALLM2" when _inspection_cam2 is set.
                                        SMODE = InspecCommon._jig_mode == 0 ? "ALL23" : (InspecCommon._inspection_cam2 == false ? "ALLM" : "ALLM2");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // An IP field that arrives during a run sends ABORT through DetailControl.
                        DetailControl("ABORT", 0, 0);
                        return false;
                    }
                    break;
            }

            return true;
        }

        #endregion

        #region UI_COMMOM_CLICK USER INTERACTION
        /// <summary>
        /// Name.Substring(4) drops a four-character prefix such as "img_", so "img_logo" gives
        /// "logo". Clicking the logo toggles CONT_FOCUS only when _liquid_lens_use is 1, and all
        /// input is ignored after MEAS_END.
        /// </summary>
        private void img_common_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (MEAS_END)
            {
                return;
            }
            string nam = (sender as System.Windows.Controls.Image).Name.Substring(4);
            if (nam == "logo")
            {
                if (InspecCommon._liquid_lens_use == 1)
                {
                    CONT_FOCUS = !CONT_FOCUS;
                }
            }
        }

        /// <summary>
        /// Shared ValueChanged handler for the sliders, which are told apart by their name after
        /// the four-character prefix ("sli_led" gives "led"). It returns at once while stageCon is
        /// null, and changes take effect only while the stage is connected.
        /// </summary>
        private void sli_common_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (stageCon ==null)
            {
                return;
            }
            string nam = (sender as Slider).Name.Substring(4);
            if (nam == "led")
            {
                if (stageCon.CON_STATE)
                {
                    // Negative slider values clamp to 0.
                    BRIGHTNESS = this.sli_led.Value > 0 ? (int)this.sli_led.Value : 0;
                    if (InspecCommon.cam1._active)
                    {
                        // Cameras with auto-exposure get the brightness as an "ATAR" value.
                        // Otherwise the stored exposure is scaled by BRIGHTNESS/255: exposure 200
                        // at brightness 51 sends 200 / 255 * 51 = 40.
                        if (InspecCommon.cam1._auto_exposure == true)
                        {
                            cameraSetting(0, "ATAR", BRIGHTNESS);
                        }
                        else
                        {
                            cameraSetting(0, "EXPO", (InspecCommon.cam1._exposure / 255d) * BRIGHTNESS);
                        }
                        // The new value is saved as the 2D or 3D target according to
                        // _inspection_bss, so setCameraBrightness later resends it instead of the
                        // default.
                        if (InspecCommon._inspection_bss == false)
                        {
                            InspecCommon.cam1._2d_target = this.BRIGHTNESS;
                        }
                        else
                        {
                            InspecCommon.cam1._3d_target = this.BRIGHTNESS;
                        }
                    }
                    else if (InspecCommon.cam2._active)
                    {
                        if (InspecCommon.cam2._auto_exposure == true)
                        {
                            cameraSetting(1, "ATAR", BRIGHTNESS);
                        }
                        else
                        {
                            cameraSetting(1, "EXPO", (InspecCommon.cam2._exposure / 255d) * BRIGHTNESS);
                        }
                        // The target owner follows the same 4k ROI and jig-mode rule as
                        // setCameraBrightness. With the ROI on and jig mode 0, cam1's target is
                        // updated even though cam2 received the setting.
                        if (InspecCommon._inspection_sm_4k_roi == false)
                        {
                            if (InspecCommon._inspection_bss == false)
                            {
                                InspecCommon.cam2._2d_target = this.BRIGHTNESS;
                            }
                            else
                            {
                                InspecCommon.cam2._3d_target = this.BRIGHTNESS;
                            }
                        }
                        else
                        {
                            if (InspecCommon._jig_mode == 0) // 카메라1
                            {
                                if (InspecCommon._inspection_bss == false)
                                {
                                    InspecCommon.cam1._2d_target = this.BRIGHTNESS;
                                }
                                else
                                {
                                    InspecCommon.cam1._3d_target = this.BRIGHTNESS;
                                }
                            }
                            else // 카메라2
                            {
                                if (InspecCommon._inspection_bss == false)
                                {
                                    InspecCommon.cam2._2d_target = this.BRIGHTNESS;
                                }
                                else
                                {
                                    InspecCommon.cam2._3d_target = this.BRIGHTNESS;
                                }
                            }
                        }
                    }

                    // The updated targets are passed to DATA.setBrightnessList with the current
                    // product id.
                    DATA.setBrightnessList(InspecCommon._product_id);
                }
            }
            else if (nam == "sfocus")
            {
                if (stageCon.CON_STATE)
                {
                    // The cast to ushort drops the fraction of the slider value before it becomes
                    // stageCon.FOCUS.
                    ushort value = (ushort)this.sli_sfocus.Value;
                    stageCon.FOCUS = value;

                    // While the histogram is shown, timer_test is stopped and started again, so
                    // each focus change restarts it.
                    if (imgproc.SHOW_HIST)
                    {
                        if (timer_test.IsEnabled)
                        {
                            timer_test.Stop();
                        }
                        timer_test.Start();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Sets every result view's normal flag to the opposite of (_inspection_view == 1): view 1
        /// clears it and any other value sets it. With an empty rviewList nothing changes and
        /// mviewListReset is not called. In jig mode 1, the mview list is also reset for the given
        /// view.
        /// </summary>
        public void SwitchingResultState(int _inspection_view)
        {
            if (imgproc.rviewList.Count > 0)
            {
                bool normal = _inspection_view == 1;
                for (int i = 0; i < imgproc.rviewList.Count; i++)
                {
                    imgproc.rviewList[i].normal = !normal;
                }

                if (InspecCommon._jig_mode == 1)
                {
                    mviewListReset(_inspection_view);
                }
            }
        }

        #region main item mouse event

        /// <summary>
        /// Each wheel notch changes the scale by 0.2 on both axes. The scale grows only while
        /// ScaleX is below 6 and shrinks only while it is above 1, and the new scale is copied to
        /// _test_cladding_scale.
        /// </summary>
        private void mCaptureImage1_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var st = (ScaleTransform)((TransformGroup)mCaptureImage1.RenderTransform).Children.First(c => c is ScaleTransform);
            double zoom = e.Delta > 0 ? .2 : -.2;
            if ((st.ScaleX > 1 && zoom < 0) || (st.ScaleX < 6 && zoom > 0))
            {
                st.ScaleX += zoom;
                st.ScaleY += zoom;

                _test_cladding_scale = st.ScaleX;

                var tt = (TranslateTransform)((TransformGroup)mCaptureImage1.RenderTransform).Children.First(c => c is TranslateTransform);

                // Back at scale 1 the pan is cleared, because no offset is valid when the image
                // fills its area exactly.
                if (st.ScaleX == 1)
                {
                    tt.X = 0;
                    tt.Y = 0;

                    return;
                }

                double x = tt.X;
                double y = tt.Y; 
                
                // The pan is clamped to the range from width - width*scale up to 0, so the scaled
                // image keeps covering its area. A 500-pixel-wide image at scale 1.2 allows X from
                // -100 to 0, and zooming out to that scale pulls an offset of -150 back to -100.
                double minx = mCaptureImage1.ActualWidth - mCaptureImage1.ActualWidth * st.ScaleX;
                double miny = mCaptureImage1.ActualHeight - mCaptureImage1.ActualHeight * st.ScaleY;

                x = x < minx ? minx : x;
                y = y < miny ? miny : y;

                if (x > 0)
                {
                    x = 0;
                }
                if (y > 0)
                {
                    y = 0;
                }

                tt.X = x;
                tt.Y = y;
            }
        }

        /// <summary>
        /// Capturing the mouse keeps move and up events coming to the image while the pointer is
        /// outside it. The start point is taken relative to iGrid rather than the image, whose own
        /// coordinates shift with its translation. The current offset is saved as the base for the
        /// drag.
        /// </summary>
        private void mCaptureImage1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mCaptureImage1.CaptureMouse();
            var tt = (TranslateTransform)((TransformGroup)mCaptureImage1.RenderTransform).Children.First(c => c is TranslateTransform);
            start_point = e.GetPosition(iGrid);
            origin_point = new Point(tt.X, tt.Y);
        }

        private void mCaptureImage1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            mCaptureImage1.ReleaseMouseCapture();
        }

        /// <summary>
        /// Dragging sets the offset to the saved origin plus the pointer's movement since the
        /// press: origin (-40, 0) moved by (+15, -10) gives (-25, -10). The result is then clamped
        /// as in the wheel handler, and no pan happens at scale 1.
        /// </summary>
        private void mCaptureImage1_MouseMove(object sender, MouseEventArgs e)
        {
            if (mCaptureImage1.IsMouseCaptured)
            {
                var st = (ScaleTransform)((TransformGroup)mCaptureImage1.RenderTransform).Children.First(c => c is ScaleTransform);

                if (st.ScaleX == 1)
                {
                    return;
                }

                var tt = (TranslateTransform)((TransformGroup)mCaptureImage1.RenderTransform).Children.First(c => c is TranslateTransform);
                Vector v = start_point - e.GetPosition(iGrid);

                double x = origin_point.X - v.X;
                double y = origin_point.Y - v.Y;

                double minx = mCaptureImage1.ActualWidth - mCaptureImage1.ActualWidth * st.ScaleX;
                double miny = mCaptureImage1.ActualHeight - mCaptureImage1.ActualHeight * st.ScaleY;

                x = x < minx ? minx : x;
                y = y < miny ? miny : y;

                if (x > 0)
                {
                    x = 0;
                }
                if (y > 0)
                {
                    y = 0;
                }

                tt.X = x;
                tt.Y = y;
            }
        }

        #endregion



        #region MEASURE MODE
        /// <summary>
        /// Sets _af_calc_idx to the last index of pcalRoot.list, because the loop exits on its
        /// first pass: a list of 3 gives index 2. An empty list leaves the index unchanged.
        /// </summary>
        private void findOptimalBrightness()
        {
            if (pcalRoot.list.Count > 0)
            {
                int i = pcalRoot.list.Count - 1;

                while (i > -1)
                {
                    InspecCommon._af_calc_idx = i;
                    break;
                }
            }
        }
        #endregion

        #region UI ETC

        /// <summary>
        /// Rebuilds the profile combo with a "SELECT" placeholder (value -1) at index 0. It then
        /// adds the profiles whose fibertype is "SINGLE" when _fiber_type is "SM", or "MULTI" for
        /// any other fiber type. Selection resets to the placeholder, which barCodeSelector's PF
        /// check treats as not chosen.
        /// </summary>
        public void RefreshProfileCombo()
        {
            cbx_profile.Items.Clear();
            cbx_profile.Items.Add(new UserComboObject("SELECT", -1));
            for (int i = 0; i < DataList.profileList.Count; i++)
            {
                if (InspecCommon._fiber_type.Equals("SM"))  //SINGLE
                {
                    if (DataList.profileList[i].fibertype.Equals("SINGLE"))
                    {
                        cbx_profile.Items.Add(new UserComboObject(DataList.profileList[i].name, DataList.profileList[i].id));
                    }
                }
                else  //MULTI
                {
                    if (DataList.profileList[i].fibertype.Equals("MULTI"))
                    {
                        cbx_profile.Items.Add(new UserComboObject(DataList.profileList[i].name, DataList.profileList[i].id));
                    }
                }
            }
            cbx_profile.SelectedIndex = 0;
        }
        #endregion



        #region JIG PRODUCT ETC
        /// <summary>
        /// Refreshes the product list, redraws the selected jig, and resets the stage's port order,
        /// MPO index and last port to -1.
        /// </summary>
        private void SetJigInformation()
        {
            refreshProduct();

            jigView.DisplayJig(SELJIG, false, true);
            stageCon.PORT_ORDER = -1;
            stageCon.MPO_INDEX = -1;
            stageCon.PORT_LAST = -1;
        }


        #endregion



        #region measure mode etc func

        /// <summary>
        /// Enables the 2D, 3D and 2D/3D buttons by Appenv.Model and jig mode, then applies a mode.
        /// Model 200 allows all three only in jig mode 0, and model 210 only in jig mode 1. Model
        /// 220 and unlisted models allow all three. Model 300 always allows 2D and allows the other
        /// two only in jig mode 0. Model 310 never allows 2D or 2D/3D, and allows 3D only in jig
        /// mode 1. Each button that is disabled is also unchecked.
        /// </summary>
        private void SetMeasureMode(bool _bs_only = true)
        {
            bool enableItem = false;

            switch (Appenv.Model)
            {
                case "200":
                    enableItem = InspecCommon._jig_mode == 0;
                    this.rbtn_2d.IsEnabled = enableItem ? true : false;
                    this.rbtn_3d.IsEnabled = enableItem ? true : false;
                    this.rbtn_2d3d.IsEnabled = enableItem ? true : false;

                    if (!enableItem)
                    {
                        this.rbtn_2d.IsChecked = false;
                        this.rbtn_3d.IsChecked = false;
                        this.rbtn_2d3d.IsChecked = false;
                    }
                    break;
                case "210":
                    enableItem = InspecCommon._jig_mode == 1;
                    this.rbtn_2d.IsEnabled = enableItem ? true : false;
                    this.rbtn_3d.IsEnabled = enableItem ? true : false;
                    this.rbtn_2d3d.IsEnabled = enableItem ? true : false;

                    if (!enableItem)
                    {
                        this.rbtn_2d.IsChecked = false;
                        this.rbtn_3d.IsChecked = false;
                        this.rbtn_2d3d.IsChecked = false;
                    }
                    break;
                case "220":
                    this.rbtn_2d.IsEnabled = true;
                    this.rbtn_3d.IsEnabled = true;
                    this.rbtn_2d3d.IsEnabled = true;
                    break;
                case "300":
                    enableItem = InspecCommon._jig_mode == 0;
                    this.rbtn_2d.IsEnabled = true;
                    this.rbtn_3d.IsEnabled = enableItem ? true : false;
                    this.rbtn_2d3d.IsEnabled = enableItem ? true : false;
                    if (!enableItem)
                    {
                        this.rbtn_3d.IsChecked = false;
                        this.rbtn_2d3d.IsChecked = false;
                    }
                    break;
                case "310":
                    enableItem = InspecCommon._jig_mode == 1;
                    this.rbtn_2d.IsEnabled = false;
                    this.rbtn_3d.IsEnabled = enableItem ? true : false;
                    this.rbtn_2d3d.IsEnabled = false;
                    this.rbtn_2d.IsChecked = false;
                    this.rbtn_2d3d.IsChecked = false;

                    if (!enableItem)
                    {
                        this.rbtn_3d.IsChecked = false;
                    }
                    break;
                default:
                    this.rbtn_2d.IsEnabled = true;
                    this.rbtn_3d.IsEnabled = true;
                    this.rbtn_2d3d.IsEnabled = true;
                    break;
            }

            // The first button that is both enabled and checked wins, in the order 2D, 3D, 2D/3D.
            // With _bs_only true the int overload is called directly; otherwise the button's click
            // handler is invoked.
            if (this.rbtn_2d.IsEnabled == true && this.rbtn_2d.IsChecked == true)
            {
                if (_bs_only == true)
                {
                    SetMeasureMode(0);
                }
                else
                {
                    this.rbtn_common_Click(this.rbtn_2d, null);
                }
            }
            else if (this.rbtn_3d.IsEnabled == true && this.rbtn_3d.IsChecked == true)
            {
                if (_bs_only == true)
                {
                    SetMeasureMode(1);
                }
                else
                {
                    this.rbtn_common_Click(this.rbtn_3d, null);
                }
            }
            else if (this.rbtn_2d3d.IsEnabled == true && this.rbtn_2d3d.IsChecked == true)
            {
                if (_bs_only == true)
                {
                    SetMeasureMode(2);
                }
                else
                {
                    this.rbtn_common_Click(this.rbtn_2d3d, null);
                }
            }

            // When no button is checked, the first enabled one is checked and applied. If all
            // three are disabled, as for model 310 in jig mode 0, no mode is applied and
            // CheckMeasureMode returns false.
            if (this.rbtn_2d.IsChecked == false && this.rbtn_3d.IsChecked == false && this.rbtn_2d3d.IsChecked == false)
            {
                if (this.rbtn_2d.IsEnabled == true)
                {
                    this.rbtn_2d.IsChecked = true;

                    if (_bs_only == true)
                    {
                        SetMeasureMode(0);
                    }
                    else
                    {
                        this.rbtn_common_Click(this.rbtn_2d, null);
                    }
                }
                else if (this.rbtn_3d.IsEnabled == true)
                {
                    this.rbtn_3d.IsChecked = true;

                    if (_bs_only == true)
                    {
                        SetMeasureMode(1);
                    }
                    else
                    {
                        this.rbtn_common_Click(this.rbtn_3d, null);
                    }
                }
                else if (this.rbtn_2d3d.IsEnabled == true)
                {
                    this.rbtn_2d3d.IsChecked = true;

                    if (_bs_only == true)
                    {
                        SetMeasureMode(2);
                    }
                    else
                    {
                        this.rbtn_common_Click(this.rbtn_2d3d, null);
                    }
                }
            }
        }

        /// <summary>
        /// Applies a mode to the beam shutter, the inspection flags and the 3D chart view, and
        /// values other than 0, 1 and 2 change nothing. switchCamara runs after _inspection_mode
        /// and CHART3D_VIEW are set but before _start_cc_out and _inspection_2d3d change, so it
        /// sees the old values of those two.
        /// </summary>
        private void SetMeasureMode(int mode)
        {
            switch (mode)
            {
                case 0: //2D
                    stageCon.SetBeamShutter(false);
                    InspecCommon._inspection_mode = 0;
                    CHART3D_VIEW = false;
                    switchCamara();
                    // 2D sets _start_cc_out to 20, while 3D and 2D/3D set it to 0.
                    _start_cc_out = 20;
                    InspecCommon._inspection_2d3d = 0;
                    break;
                case 1: //3D
                    stageCon.SetBeamShutter(true);
                    InspecCommon._inspection_mode = 1;
                    CHART3D_VIEW = true;
                    switchCamara();
                    _start_cc_out = 0;
                    InspecCommon._inspection_2d3d = 1;
                    break;
                case 2: //2D/3D
                    // 2D/3D passes true to SetBeamShutter only in jig mode 1, and leaves
                    // _inspection_2d3d at 0 as 2D does.
                    stageCon.SetBeamShutter(InspecCommon._jig_mode == 1 ? true : false);
                    InspecCommon._inspection_mode = 2;
                    CHART3D_VIEW = true;
                    switchCamara();
                    _start_cc_out = 0;
                    InspecCommon._inspection_2d3d = 0;
                    break;
            }
        }

        /// <summary>
        /// IsChecked is a nullable bool, so comparing it with true counts an indeterminate (null)
        /// button as unchecked.
        /// </summary>
        private bool CheckMeasureMode()
        {
            return this.rbtn_2d.IsChecked == true || this.rbtn_3d.IsChecked == true || this.rbtn_2d3d.IsChecked == true;
        }

        #endregion

        #region CAMERA CONTROL

        /// <summary>
        /// _capture_frame is set before progress code 101 is reported, so the flag is already true
        /// when the report is handled.
        /// </summary>
        public void OpenControlBase()
        {
            _capture_frame = true;
            bgw.ReportProgress(101);
        }

        #endregion
    }
}
