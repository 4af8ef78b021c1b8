/*
 * Handles the main window's shared UI events and the jig, product and camera state they drive.
 * Combo boxes, radio buttons, icons and labels are each sent to one handler, which picks its case
 * from the control's name after a fixed-length prefix. Selections are written into the static
 * InspecCommon, StageCommon, Appenv and DataList fields, which the other handlers and methods read
 * back. Choosing a jig sets _jig_mode first. productSelected later reads that mode to decide which
 * camera gets the product's LED target, and then calls setCameraBrightness. That method sends the
 * brightness settings as numbered bgw.ReportProgress calls. TryChangeUser looks a user up in the
 * database and fills Appenv with the user's grade and permissions.
 */
using SolvoDor;
using SolvoDor.Data;
using SolvoDor.Insp;
using WelraRex.Controls;
using WelraRex.SubWindows;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using Color = System.Windows.Media.Color;
using Rect = System.Windows.Rect;
using TextBox = System.Windows.Controls.TextBox;
using MessageBox = System.Windows.MessageBox;
using Brushes = System.Windows.Media.Brushes;
using Point = System.Windows.Point;
using Font = System.Drawing.Font;
using System.Drawing;
using System.Windows.Media.Media3D;

namespace WelraRex
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {        
        #region - 이벤트 : 1 ~ 5 -
        //공통
        private void cbx_common_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Substring(4) strips the four-character "cbx_" prefix, so each combo wired here is
            // routed by the rest of its name. A name that matches no case does nothing.
            switch ((sender as ComboBox).Name.Substring(4))
            {
                case "jig":
                    // Index 0 is the placeholder entry, so only a real jig (index 1 and up) takes
                    // this branch.
                    if ((sender as ComboBox).SelectedIndex > 0)
                    {
                        // The item's first user value is used directly as a position in
                        // DataList.jigList, not as a database id. It is range-checked on the next
                        // line before any list access.
                        InspecCommon._jig_idx = ((sender as ComboBox).SelectedItem as UserComboObject).getUserValue1ByInt;
                        InspecCommon._jig_name = ((sender as ComboBox).SelectedItem as UserComboObject).getUserDisplayName;
                        // If the index is out of range, only _jig_idx and _jig_name change. The
                        // mode, _sel_jig and all the refresh steps below keep their previous
                        // state.
                        if (InspecCommon._jig_idx > -1 && InspecCommon._jig_idx < DataList.jigList.Count)
                        {
                            // Only FA_8 and SM_8 jig types give mode 1; every other type gives 0.
                            // productSelected and setCameraBrightness later use this mode to
                            // choose between cam2 and cam1.
                            InspecCommon._jig_mode = (DataList.jigList[InspecCommon._jig_idx].jigtype_id == JigItem.JigTypeID.FA_8 ||
                                                      DataList.jigList[InspecCommon._jig_idx].jigtype_id == JigItem.JigTypeID.SM_8)
                                ? 1
                                : 0;
                            // The JigItem itself is kept so later code can read its type and port
                            // count without indexing the list again.
                            InspecCommon._sel_jig = DataList.jigList[InspecCommon._jig_idx];

                            // These steps run only after the shared jig fields above have been
                            // written.
                            switchCamara();
                            // RIBBON_MODE is simply mode 1 expressed as a bool.
                            RIBBON_MODE = InspecCommon._jig_mode != 0;
                            XMLControl xml = new();
                            // The jig index is saved under Scope/JigType in the XML configuration.
                            xml.WriteConfig("Scope", "JigType", InspecCommon._jig_idx.ToString());
                            SetJigInformation();
                            this.stageCon.refreshMoveDist();
                            InitTemplate();
                            SetFocusRange();
                            SetMeasureMode();
                        }
                    }
                    else
                    {
                        (sender as ComboBox).SelectedIndex = 0;
                        // -1 is the "no jig" sentinel, and the range check above treats it as
                        // invalid.
                        InspecCommon._jig_idx = -1;
                        InspecCommon._jig_name = string.Empty;
                        InspecCommon._jig_mode = 0;
                        InspecCommon._sel_jig = null;

                        // SetJigInformation is still called so the display reflects the cleared
                        // jig.
                        SetJigInformation();
                    }
                    break;
                case "product":
                    // productSelected resolves _product_idx from cbx_product. The calibration
                    // check below depends on that value being current.
                    productSelected();

                    // The interferometer calibration is loaded only outside pure 2D mode, and only
                    // when a product was found in DataList.productList.
                    if (InspecCommon._inspection_mode != InspecCommon.INS2D)
                    if (InspecCommon._product_idx > -1)
                    {
                        DATA.LoadInterCalibration();
                    }
                    break;
                case "fibertype":
                    // Stores the raw combo position rather than an id. That position is also what
                    // gets saved as FiberType in the XML configuration.
                    InspecCommon._fiber_type_idx = (sender as ComboBox).SelectedIndex;
                    InspecCommon._fiber_type = ((sender as ComboBox).SelectedItem as UserComboObject).getUserValue1.ToString();
                    InspecCommon._fiber_type_name = ((sender as ComboBox).SelectedItem as UserComboObject).getUserDisplayName;
                    XMLControl xmlft = new();
                    xmlft.WriteConfig("Scope", "FiberType", InspecCommon._fiber_type_idx.ToString());
                    // The profile list is refilled after the fiber type changes.
                    RefreshProfileCombo();
                    break;
                case "profile":
                    // -1 means the combo has no selection, for example while its items are being
                    // refilled.
                    if ((sender as ComboBox).SelectedIndex > -1)
                    {
                        // findListIndex("PRF", id) turns the profile id into its position in
                        // DataList.profileList. A result of -1 skips the reference diameters and
                        // exposure setting.
                        InspecCommon._profile_idx = DataList.findListIndex("PRF", ((sender as ComboBox).SelectedItem as UserComboObject).getUserValue1ByInt);
                        if (InspecCommon._profile_idx > -1)
                        {
                            InspecCommon._ref_cladding_diameter = DataList.profileList[InspecCommon._profile_idx].claddingDiameter;
                            InspecCommon._ref_core_diameter = DataList.profileList[InspecCommon._profile_idx].coreDiameter;

                            InspecCommon._coating_type = DataList.profileList[InspecCommon._profile_idx].coating_type;
                            // The camera index is 1 when _inspection_cam2 is set and 0 otherwise.
                            // Coating type 3 uses _max_exposure, and every other coating type uses
                            // _max_exposure_def.
                            cameraSetting(InspecCommon._inspection_cam2 ? 1 : 0, "MEXP", InspecCommon._coating_type != 3
                                ? InspecCommon._max_exposure_def
                                : InspecCommon._max_exposure);
                            InitTemplate();
                        }

                        // This block also runs when the profile was not found, so refreshProfile
                        // is still called in that case.
                        if (INTERFEROMETER)
                        {
                            if (frmInterferometer != null)
                            {
                                frmInterferometer.refreshProfile(false);
                            }

                            if (InspecCommon._profile_idx > -1)
                            {
                                // _apc_type is true when the list position is 1 or the profile's
                                // apcType is 1. Note that the first test uses the list index, not
                                // a profile id.
                                _apc_type = InspecCommon._profile_idx == 1 || DataList.profileList[InspecCommon._profile_idx].apcType == 1;
                                // Result views are reset only for a real product (combo index
                                // above 0) and only outside 2D mode.
                                if ((cbx_product.SelectedIndex > 0) && (InspecCommon._inspection_mode != InspecCommon.INS2D))
                                {
                                    rviewListReset();
                                }
                                SetMeasureMode();
                            }
                        }
                    }
                    break;
            }
        }
        //공통:이벤트시점 1
        private void rbtn_common_Click(object sender, RoutedEventArgs e)
        {
            // Substring(5) strips the five-character "rbtn_" prefix, leaving "2d", "3d" or "2d3d".
            switch ((sender as RadioButton).Name.Substring(5))
            {
                case "2d":
                    {
                        // 2D passes false to SetBeamShutter unconditionally. 3D and 2D3D touch the
                        // shutter only when an interferometer is present.
                        stageCon.SetBeamShutter(false);
                        InspecCommon._inspection_mode = InspecCommon.INS2D;
                        CHART3D_VIEW = false;
                        switchCamara();
                        SetImageROI(false);
                        // 2D is the only mode that sets _start_cc_out to 20; the other two modes
                        // set it to 0.
                        _start_cc_out = 20;
                        // 2D and 2D3D both keep _inspection_2d3d at 0 and pass false to
                        // SwitchingResultState. Only 3D uses 1 and true.
                        InspecCommon._inspection_2d3d = 0;
                        jigView.ResetPortState();
                        jigView.SwitchingResultState(false);
                        // Port results are rebuilt only when a real product is selected (combo
                        // index above 0).
                        if (this.cbx_product.SelectedIndex > 0)
                            rviewListReset();
                    }
                    break;
                case "3d":
                    {
                        if (INTERFEROMETER)
                        {
                            stageCon.SetBeamShutter(true);
                        }
                        InspecCommon._inspection_mode = InspecCommon.INS3D;
                        CHART3D_VIEW = true;
                        switchCamara();
                        SetImageROI(false);
                        _start_cc_out = 0;
                        InspecCommon._inspection_2d3d = 1;
                        jigView.ResetPortState();
                        jigView.SwitchingResultState(true);
                        if (this.cbx_product.SelectedIndex > 0)
                            rviewListReset();
                        if (INTERFEROMETER && InspecCommon._product_idx > -1)
                        {
                            // The calibration is reloaded only with an interferometer and a
                            // product found in the list, matching the product-selection path.
                            DATA.LoadInterCalibration();
                        }
                    }
                    break;
                case "2d3d":
                    {
                        if (INTERFEROMETER)
                        {
                            // In 2D3D the shutter argument follows the jig: it is true only for
                            // mode 1 jigs (FA_8, SM_8).
                            stageCon.SetBeamShutter(InspecCommon._jig_mode == 1);
                        }
                        InspecCommon._inspection_mode = InspecCommon.INS23D;
                        CHART3D_VIEW = true;
                        switchCamara();
                        SetImageROI(false);
                        _start_cc_out = 0;
                        InspecCommon._inspection_2d3d = 0;
                        jigView.ResetPortState();
                        jigView.SwitchingResultState(false);
                        if (this.cbx_product.SelectedIndex > 0)
                            rviewListReset();
                        if (INTERFEROMETER && InspecCommon._product_idx > -1)
                        {
                            DATA.LoadInterCalibration();
                        }
                    }
                    break;
            }
        }

        //관리자화면 이벤트
        private void tbx_login_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The dialog is created on the first click and the same instance is reused on later
            // clicks.
            if (frmSwitchUserDlg == null)
            {
                frmSwitchUserDlg = new SwitchUserDialogBox();
            }
            // ShowDialog blocks until the dialog closes.
            frmSwitchUserDlg.ShowDialog();
        }

        /// <summary>
        /// Looks up an active user (USE_YN 'Y') by UID and checks the password against the stored
        /// PW. On success it fills Appenv and updates the menus, then returns true. It returns
        /// false when there is no row or the password does not verify.
        /// </summary>
        public bool TryChangeUser(string _id, string _pw)
        {

            if (_id.Length < 0)
            {
                return false;
            }
            MySqlCommand cmd = new();
            cmd.Parameters.Clear();
            // Seven columns come back in a fixed order that matches rval[0] to rval[6]. RVAL5 is
            // the device name, found through TB_DEVICE. PW comes last and is only used for the
            // password check.
            cmd.CommandText = $"SELECT ID AS RVAL1, NAME AS RVAL2, COMPANY AS RVAL3, DEVICE_ID AS RVAL4, (SELECT NAME FROM TB_DEVICE WHERE ID = A.DEVICE_ID) AS RVAL5, DESCRIPTION AS RVAL6, PW AS RVAL7 FROM TB_USER A WHERE UID = @UID AND USE_YN = 'Y';";
            cmd.Parameters.AddWithValue("UID", _id);
            string[] rval = DBConnection.ExecuteQueryRN(cmd, 7);
            // The database tests show VerifyPassword accepts both hashed PW values and older
            // plain-text ones.
            if (rval != null && Common.VerifyPassword(_pw, rval[6]))
            {
                Appenv._user_id = int.Parse(rval[0]);
                Appenv._user_name = rval[1];
                Appenv._company_name = rval[2];
                // An empty DEVICE_ID string means no device. The id is then set to -1, and
                // productSelected refuses to work unless the device id is above 0.
                if (rval[3].Length > 0)
                {
                    Appenv._device_id = int.Parse(rval[3]);
                    Appenv._device_name = rval[4];
                }
                else
                {
                    Appenv._device_id = -1;
                    Appenv._device_name = string.Empty;
                }
                if (rval[5].Length > 0)
                {
                    // DESCRIPTION holds "grade:permissions". For example, "2:YNYNYNYN" gives grade
                    // 2 and the permission string "YNYNYNYN". A value without exactly one colon
                    // falls back to grade 3 with all N.
                    string[] ud = rval[5].Split(':');
                    if (ud.Length == 2)
                    {
                        Appenv._user_grade = int.Parse(ud[0].Trim());
                        Appenv._user_permission = ud[1].Trim();
                    }
                    else
                    {
                        Appenv._user_grade = 3;
                        Appenv._user_permission = "NNNNNNNN";
                    }
                }
                else
                {
                    // With an empty DESCRIPTION, user ids below 3 get grade 1 with all Y, and any
                    // other id gets grade 3 with all N.
                    if (Appenv._user_id < 3)
                    {
                        Appenv._user_grade = 1;
                        Appenv._user_permission = "YYYYYYYY";
                    }
                    else
                    {
                        Appenv._user_grade = 3;
                        Appenv._user_permission = "NNNNNNNN";
                    }
                }
                LOGIN_MSG = $"Welcome {Appenv._user_name}.";
                // CheckMenuEnable runs after the new grade and permissions are stored.
                CheckMenuEnable();
                return true;
            }
            return false;
        }

        private void Picn_clear_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Substring(5) strips the five-character prefix. "c1" clears the serial box and "c2"
            // clears the lot-number box.
            switch ((sender as PackIcon).Name.Substring(5))
            {
                case "c1":
                    tbx_serial.Text = string.Empty;
                    break;
                case "c2":
                    tbx_lotno.Text = string.Empty;
                    break;
            }
        }
        #endregion

        #region - 이벤트 : 7 ~ 11 -
        //teaching axis edit button
        private void sta_common_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Substring(4) strips the "sta_" prefix. a1, a2 and a3 drive the X, Y and Z axes,
            // using limit numbers 1, 2 and 3. Each case acts only when its slot's STATE is DONE.
            switch ((sender as TestSlot).Name.Substring(4))
            {
                case "a1":
                    if (sta_a1.STATE == TestSlot.TestSlotStatus.DONE)
                    {
                        // The six commands are sent in a fixed order: enable the drive, send the
                        // limit command with 0, clear, set the position to 0, move, then send the
                        // limit command with 1. The move is the only command sent with the last
                        // argument true.
                        this.stageCon.SendCommand("mot:dri:enab X,1\n", string.Empty, string.Empty, false);
                        this.stageCon.SendCommand("syst:lim:enab 1,0\n", string.Empty, string.Empty, false);
                        this.stageCon.SendCommand("*CLR\n", string.Empty, string.Empty, false);
                        this.stageCon.SendCommand("mot:dri:pos X,0\n", string.Empty, string.Empty, false);
                        this.stageCon.SendCommand("X5 A1 Q1\n", string.Empty, string.Empty, true);
                        this.stageCon.SendCommand("syst:lim:enab 1,1\n", string.Empty, string.Empty, false);
                    }
                    break;
                case "a2":
                    if (sta_a2.STATE == TestSlot.TestSlotStatus.DONE)
                    {
                        this.stageCon.SendCommand("mot:dri:enab Y,1\n", string.Empty, string.Empty, false);
                        this.stageCon.SendCommand("syst:lim:enab 2,0\n", string.Empty, string.Empty, false);
                        this.stageCon.SendCommand("*CLR\n", string.Empty, string.Empty, false);
                        this.stageCon.SendCommand("mot:dri:pos Y,0\n", string.Empty, string.Empty, false);
                        this.stageCon.SendCommand("Y5 A1 Q1\n", string.Empty, string.Empty, true);
                        this.stageCon.SendCommand("syst:lim:enab 2,1\n", string.Empty, string.Empty, false);
                    }
                    break;
                case "a3":
                    if (sta_a3.STATE == TestSlot.TestSlotStatus.DONE)
                    {
                        this.stageCon.SendCommand("mot:dri:enab Z,1\n", string.Empty, string.Empty, false);
                        this.stageCon.SendCommand("syst:lim:enab 3,0\n", string.Empty, string.Empty, false);
                        this.stageCon.SendCommand("*CLR\n", string.Empty, string.Empty, false);
                        this.stageCon.SendCommand("mot:dri:pos Z,0\n", string.Empty, string.Empty, false);
                        // The Z axis uses -5 here, where X and Y use 5.
                        this.stageCon.SendCommand("Z-5 A1 Q1\n", string.Empty, string.Empty, true);
                        this.stageCon.SendCommand("syst:lim:enab 3,1\n", string.Empty, string.Empty, false);
                    }
                    break;
            }
        }

        #endregion

        public void setHolderInformation(string pn, string sn)
        {
            // Dispatcher.Invoke runs the assignment on the UI thread, so this method can be called
            // from another thread. The call blocks until the UI thread has run it. pn goes to the
            // jig combo and sn to the product combo.
            this.Dispatcher.Invoke(() =>
            {
                cbx_jig.Text = pn;
                cbx_product.Text = sn;
            });
        }
        private void TaskTest()
        {
            ThreadPool.GetMinThreads(out int w1, out int w2);
            ThreadPool.GetMaxThreads(out int wx, out int wy);
        }

        #region - 이벤트 : 12 ~ 16 -
        //Label Click
        private void lbl_common_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Substring(4) strips the "lbl_" prefix. Only "template" is handled, and its work is
            // requested through bgw rather than done here.
            switch ((sender as Label).Name.Substring(4))
            {
                case "template":
                    bgw.ReportProgress(99);     // template maker on the current image
                    break;
            }
        }
        #endregion

        #region - Method : 1 ~ 20 -
        //interferometer Setting
        private void InterferometerSetting()
        {
            // Runs once: _interferometer_set is set only after a connected stage has taken the
            // piezo setting and fringe voltages. If the stage is not connected, the flag stays
            // false and a later call retries.
            if (INTERFEROMETER && !_interferometer_set)
            {
                if (stageCon.CON_STATE)
                {
                    stageCon.SetPiezo(0, -1);

                    DATA.LoadFringeVoltage();
                    _interferometer_set = true;
                }
            }
        }

        /// <summary>
        /// RIBBON_RESUME is true only when _smode is empty, the selected MPO port is within the
        /// jig's port count, and that port has a non-zero stored rapos.X. productSelected zeroes
        /// every rapos, so this gives false right after a product is chosen.
        /// </summary>
        private void CheckRibbonResume()
        {
            try
            {
                if (_smode.Length == 0)
                {
                    if (stageCon.SEL_MPO < SELJIG.port_cnt)
                    {
                        if (DataList.productList[InspecCommon._product_idx].portList[stageCon.SEL_MPO].rapos.X != 0.0)
                        {
                            RIBBON_RESUME = true;
                        }
                        else
                        {
                            RIBBON_RESUME = false;
                        }
                    }
                    else
                    {
                        RIBBON_RESUME = false;
                    }
                }
                else
                {
                    RIBBON_RESUME = false;
                }
            }
            catch
            {
                RIBBON_RESUME = false;
            }
        }
        
        /// <summary>
        /// Requires Appenv._device_id above 0. Without a device it only warns and clears
        /// MOVE_READY.
        /// </summary>
        public void productSelected()
        {
            if (Appenv._device_id > 0)
            {
                // The view lists and port corrections are cleared on every selection, including
                // the placeholder.
                imgproc.rviewList.Clear();
                imgproc.mviewList.Clear();
                DataList.portcorrList.Clear();
                if (cbx_product.SelectedIndex > 0)
                {
                    // The product id is parsed from the item's first user value.
                    // findListIndex("PRD", id) then maps it to its position in
                    // DataList.productList.
                    InspecCommon._product_id = int.Parse(((cbx_product.SelectedItem as UserComboObject).getUserValue1).ToString());
                    InspecCommon._product_idx = DataList.findListIndex("PRD", InspecCommon._product_id);

                    if (InspecCommon._product_idx > -1)
                    {
                        StageCommon._interval_x = DataList.productList[InspecCommon._product_idx].interval_x;
                        StageCommon._interval_y = DataList.productList[InspecCommon._product_idx].interval_y;

                        // The correction row is looked up by both product and device. If there is
                        // none, the stage corrections and camera targets keep whatever values they
                        // already had.
                        int proc_corr_idx = DataList.findProductCorrList(InspecCommon._product_id, Appenv._device_id);
                        if (proc_corr_idx > -1)
                        {
                            int led = DataList.procorrList[proc_corr_idx].led;
                            // Jig mode 0 sets cam1's targets and mode 1 sets cam2's, matching the
                            // camera choice made at jig selection.
                            if (InspecCommon._jig_mode == 0)
                            {
                                if (!InspecCommon.cam1._auto_exposure)
                                {
                                    // An LED of 0 means unset. Manual exposure then defaults to
                                    // 100 and also sets BRIGHTNESS, while auto exposure defaults
                                    // to 200 and leaves BRIGHTNESS alone.
                                    if (led == 0)
                                    {
                                        led = 100;
                                    }
                                    BRIGHTNESS = led;
                                }
                                else
                                {
                                    if (led == 0)
                                    {
                                        led = 200;
                                    }
                                }

                                // Targets are written only when the camera has a handle above 0.
                                if (InspecCommon.cam1._handle > 0)
                                {
                                    InspecCommon.cam1._2d_target = led;
                                    InspecCommon.cam1._3d_target = led;
                                }
                            }
                            else
                            {
                                if (!InspecCommon.cam2._auto_exposure)
                                {
                                    if (led == 0)
                                    {
                                        led = 100;
                                    }
                                    BRIGHTNESS = led;
                                }
                                else
                                {
                                    if (led == 0)
                                    {
                                        led = 200;
                                    }
                                }

                                if (InspecCommon.cam2._handle > 0)
                                {
                                    InspecCommon.cam2._2d_target = led;
                                    // The cam2 3D target is led minus 50, or 30 if that would not
                                    // be positive. For example, led 200 gives 150, while led 40 or
                                    // 50 gives 30.
                                    InspecCommon.cam2._3d_target = led - 50 > 0 ? led - 50 : 30;
                                }
                            }

                            // The brightness list is loaded first, then setCameraBrightness
                            // applies it together with the targets set above.
                            DATA.getBrightnessList(InspecCommon._product_id);
                            setCameraBrightness();
                            StageCommon._correction_x = DataList.procorrList[proc_corr_idx].correction_x;
                            StageCommon._correction_y = DataList.procorrList[proc_corr_idx].correction_y;
                            StageCommon._correction_z = DataList.procorrList[proc_corr_idx].correction_z;
                        }

                        // Per-port correction is built only for FA_4 and SM_4 jigs, and only when
                        // at least one of the product's intervals is non-zero.
                        if (SELJIG.jigtype_id == JigItem.JigTypeID.FA_4 || SELJIG.jigtype_id == JigItem.JigTypeID.SM_4)
                        {
                            if (StageCommon._interval_x != 0 || StageCommon._interval_y != 0)
                            {
                                jigView.MakePortCorrection(SELJIG);
                            }
                        }
                        // IS_MPO is true only for mode 1 jigs.
                        stageCon.IS_MPO = InspecCommon._jig_mode == 1;

                    }
                    else
                    {
                        StageCommon._interval_x = 0.0;
                        StageCommon._interval_y = 0.0;
                        StageCommon._correction_x = 0.0;
                        StageCommon._correction_y = 0.0;
                        StageCommon._correction_z = 0.0;

                        stageCon.IS_MPO = false;
                    }
                    // The jig is shown for any non-placeholder product, even one not found in
                    // DataList.productList.
                    jigView.DisplayJig(SELJIG);
                    jigView.PRODUCT = (cbx_product.SelectedItem as UserComboObject).getUserDisplayName;
                    MOVE_READY = true;
                    if (InspecCommon._product_idx > -1)
                    {
                        // Every port's stored ribbon position and height go back to zero. Used
                        // ports get state 2 and unused ports get -1, both using the current 2D/3D
                        // flag.
                        for (int i = 0; i < DataList.productList[InspecCommon._product_idx].portList.Count; i++)
                        {
                            DataList.productList[InspecCommon._product_idx].portList[i].rapos = new System.Windows.Point(0.0, 0.0);
                            DataList.productList[InspecCommon._product_idx].portList[i].raheight = 0.0;
                            if (DataList.productList[InspecCommon._product_idx].portList[i].use_yn)
                            {
                                jigView.SetPortState(i, 2, InspecCommon._inspection_2d3d);
                            }
                            else
                            {
                                jigView.SetPortState(i, -1, InspecCommon._inspection_2d3d);
                            }
                        }
                        rviewListReset();
                    }
                }
                else
                {
                    // The placeholder clears the product ids and all stage intervals and
                    // corrections, and disables movement.
                    InspecCommon._product_id = -1;
                    InspecCommon._product_idx = -1;
                    StageCommon._interval_x = 0.0;
                    StageCommon._interval_y = 0.0;
                    StageCommon._correction_x = 0.0;
                    StageCommon._correction_y = 0.0;
                    StageCommon._correction_z = 0.0;

                    jigView.PRODUCT = "NOT SELECTED";
                    stageCon.IS_MPO = false;
                    MOVE_READY = false;
                    lv_inspect.ItemsSource = null;
                }
                // The serial number is cleared on every selection made while a device is set.
                tbx_serial.Text = string.Empty;

                this.stageCon.refreshMoveDist();
            }
            else
            {
                System.Windows.MessageBox.Show("There is no selected device.", "NO DEVICE SELECTED", MessageBoxButton.OK, MessageBoxImage.Warning);
                MOVE_READY = false;
            }
        }

        /// <summary>
        /// Fills any zero camera targets from _brightness, which defaults to 100 when it is 0. It
        /// then posts numbered bgw progress reports for the active camera. cam1 is used when
        /// active; otherwise cam2 is used if active, and with neither active nothing is sent.
        /// </summary>
        private void setCameraBrightness(bool _force = false)
        {
            if (_brightness == 0)
            {
                _brightness = 100;
            }

            if (InspecCommon.cam1._active)
            {
                if (InspecCommon.cam1._2d_target == 0)
                {
                    InspecCommon.cam1._2d_target = _brightness;
                }
                if (InspecCommon.cam1._3d_target == 0)
                {
                    InspecCommon.cam1._3d_target = _brightness;
                }
                // ti is the 2D target unless _inspection_bss is set, in which case it is the 3D
                // target.
                int ti = !InspecCommon._inspection_bss ? InspecCommon.cam1._2d_target : InspecCommon.cam1._3d_target; ;

                if (!InspecCommon.cam1._auto_exposure)
                {
                    // Liquid-lens type 0 on a controller version below 1055 sends only code 64
                    // with _mst_brightness. Every other setup sends the pair of codes 65 and 66.
                    if (InspecCommon._liquid_lens_type == 0 && StageCommon._controller_ver < 1055)
                    {                        
                        bgw.ReportProgress(64, InspecCommon._mst_brightness);
                    }
                    else
                    {                        
                        // On the cam1 path, code 66 gets 0 and code 65 gets cam1's LED brightness.
                        bgw.ReportProgress(66, 0);
                        bgw.ReportProgress(65, InspecCommon.cam1._led_brightness);
                    }
                }
                else
                {
                    if (InspecCommon._liquid_lens_type == 0 && StageCommon._controller_ver < 1055)
                    {                        
                        bgw.ReportProgress(64, InspecCommon._mst_brightness);
                    }
                    else
                    {
                        // _force matters only under auto exposure: it sends the LED brightness
                        // instead of 0. For example, with _force false on lens type 1, the calls
                        // are 66 with 0, 65 with the LED brightness, then 62 with ti.
                        bgw.ReportProgress(66, _force ? InspecCommon.cam1._led_brightness : 0);
                        bgw.ReportProgress(65, InspecCommon.cam1._led_brightness);
                    }
                }
                // Code 62 with the chosen target is always the last report for the camera.
                bgw.ReportProgress(62, ti);
            }
            else if (InspecCommon.cam2._active)
            {
                // When the 4k ROI flag is off, cam2 uses its own targets. When it is on, the jig
                // mode decides which camera's targets and codes are used.
                if (!InspecCommon._inspection_sm_4k_roi)
                {
                    if (InspecCommon.cam2._2d_target == 0)
                    {
                        InspecCommon.cam2._2d_target = _brightness;
                    }
                    if (InspecCommon.cam2._3d_target == 0)
                    {
                        InspecCommon.cam2._3d_target = _brightness;
                    }
                    int ti = !InspecCommon._inspection_bss ? InspecCommon.cam2._2d_target : InspecCommon.cam2._3d_target;

                    if (!InspecCommon.cam2._auto_exposure)
                    {
                        if (InspecCommon._liquid_lens_type == 0 && StageCommon._controller_ver < 1055)
                        {                            
                            bgw.ReportProgress(64, InspecCommon._mst_brightness);
                        }
                        else
                        {                            
                            // The cam2 path swaps the codes used on the cam1 path: 65 gets 0 and
                            // 66 gets cam2's LED brightness.
                            bgw.ReportProgress(65, 0);
                            bgw.ReportProgress(66, InspecCommon.cam2._led_brightness);
                        }
                    }
                    else
                    {
                        if (InspecCommon._liquid_lens_type == 0 && StageCommon._controller_ver < 1055)
                        {                            
                            bgw.ReportProgress(64, InspecCommon._mst_brightness);
                        }
                        else
                        {
                            bgw.ReportProgress(65, _force ? InspecCommon.cam2._led_brightness : 0);
                            bgw.ReportProgress(66, InspecCommon.cam2._led_brightness);
                        }
                    }
                    bgw.ReportProgress(62, ti);
                }
                else
                {
                    // With the ROI flag set and jig mode 0, cam1's targets and cam1's code order
                    // are used. The branch is still chosen by cam2's auto-exposure flag.
                    if (InspecCommon._jig_mode == 0)
                    {
                        if (InspecCommon.cam1._2d_target == 0)
                        {
                            InspecCommon.cam1._2d_target = _brightness;
                        }
                        if (InspecCommon.cam1._3d_target == 0)
                        {
                            InspecCommon.cam1._3d_target = _brightness;
                        }
                        int ti = !InspecCommon._inspection_bss ? InspecCommon.cam1._2d_target : InspecCommon.cam1._3d_target;

                        if (!InspecCommon.cam2._auto_exposure)
                        {
                            if (InspecCommon._liquid_lens_type == 0 && StageCommon._controller_ver < 1055)
                            {                                
                                bgw.ReportProgress(64, InspecCommon._mst_brightness);
                            }
                            else
                            {                                
                                bgw.ReportProgress(66, 0);
                                bgw.ReportProgress(65, InspecCommon.cam1._led_brightness);
                            }
                        }
                        else
                        {
                            if (InspecCommon._liquid_lens_type == 0 && StageCommon._controller_ver < 1055)
                            {                                
                                bgw.ReportProgress(64, InspecCommon._mst_brightness);
                            }
                            else
                            {
                                bgw.ReportProgress(66, _force ? InspecCommon.cam1._led_brightness : 0);
                                bgw.ReportProgress(65, InspecCommon.cam1._led_brightness);
                            }
                        }
                        bgw.ReportProgress(62, ti);
                    }
                    else
                    {
                        // With the ROI flag set and jig mode 1, this path behaves the same as the
                        // ordinary cam2 path above.
                        if (InspecCommon.cam2._2d_target == 0)
                        {
                            InspecCommon.cam2._2d_target = _brightness;
                        }
                        if (InspecCommon.cam2._3d_target == 0)
                        {
                            InspecCommon.cam2._3d_target = _brightness;
                        }
                        int ti = !InspecCommon._inspection_bss ? InspecCommon.cam2._2d_target : InspecCommon.cam2._3d_target;

                        if (!InspecCommon.cam2._auto_exposure)
                        {
                            if (InspecCommon._liquid_lens_type == 0 && StageCommon._controller_ver < 1055)
                            {                                
                                bgw.ReportProgress(64, InspecCommon._mst_brightness);
                            }
                            else
                            {                                
                                bgw.ReportProgress(65, 0);
                                bgw.ReportProgress(66, InspecCommon.cam2._led_brightness);
                            }
                        }
                        else
                        {
                            if (InspecCommon._liquid_lens_type == 0 && StageCommon._controller_ver < 1055)
                            {                                
                                bgw.ReportProgress(64, InspecCommon._mst_brightness);
                            }
                            else
                            {
                                bgw.ReportProgress(65, _force ? InspecCommon.cam2._led_brightness : 0);
                                bgw.ReportProgress(66, InspecCommon.cam2._led_brightness);
                            }
                        }
                        bgw.ReportProgress(62, ti);
                    }
                }
            }
        }
        #endregion
    }
}
