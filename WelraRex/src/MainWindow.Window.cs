/*
 * Runs the main window's startup and keyboard handling. Window_Loaded fills the USB filter, starts
 * the background worker and hooks this window's messages. It then refreshes the data tables and
 * builds the stage control from the stored home position. Next it copies settings from the XML
 * config file into the static InspecCommon, StageCommon and Appenv fields, writing defaults back
 * for many missing keys. It creates the timers and the automation connection, then applies menu
 * permissions. Later, shortcut chords held with Left Ctrl toggle modes or set SMODE to start
 * correction sequences, and they reuse the same guards as RunReferencePosition.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using WelraRex.Controls;
using SolvoDor.Collections;
using SolvoDor.Comm;
using SolvoDor.Data;
using SolvoDor.Insp;
using OpenCvSharp;
using static System.Collections.Specialized.BitVector32;
using static System.Net.Mime.MediaTypeNames;
using static System.Runtime.CompilerServices.RuntimeHelpers;

namespace WelraRex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window, INotifyPropertyChanged
    {
        #region [Window Control]

        /// <summary>
        /// Order matters here: the filter is filled before the worker starts and before
        /// CheckUsbDevice runs at the end. The tables are refreshed before the combo boxes are
        /// filled from them. stageCon exists before home values are written into it and before
        /// InitControl. Both combo boxes are filled before their saved selections are applied.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //initial usbfilter
            usbFilter.Clear();
            // Each entry pairs a WinUSB device type with a vendor/product ID pair. Clear runs
            // first, so the list holds exactly these three entries however many times this runs.
            usbFilter.Add(new UsbDeviceItem(Senum.DNAME.EMPTY, Senum.DTYPE.WINUSB, 0x04B4, 0xD003));
            usbFilter.Add(new UsbDeviceItem(Senum.DNAME.EMPTY, Senum.DTYPE.WINUSB, 0x04B4, 0xD000));
            usbFilter.Add(new UsbDeviceItem(Senum.DNAME.EMPTY, Senum.DTYPE.WINUSB, 0x04B4, 0xE13A));

            // RunWorkerAsync returns at once, so loading continues while the worker runs.
            bgw.RunWorkerAsync();
            // UsbDeviceChanged sees every Win32 message sent to this window's handle. The handle
            // is taken through WindowInteropHelper, which needs the window to exist, as it does
            // once Loaded fires.
            System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle).AddHook(UsbDeviceChanged);

            // All twelve keys share one try block. An exception from one call ends the block, so
            // the keys after it are not refreshed and loading still continues.
            try
            {
                DATA.refreshData("USR");
                DATA.refreshData("VEN");
                DATA.refreshData("DEV");
                DATA.refreshData("JTY");
                DATA.refreshData("CON");
                DATA.refreshData("FER");
                DATA.refreshData("LTY");
                DATA.refreshData("FTY");
                DATA.refreshData("PRD");
                DATA.refreshData("PRC");
                DATA.refreshData("JIG");
                DATA.refreshData("PRF");
            }
            catch { }

            stageCon = new StageControl();

            // These combo boxes are filled from the data just refreshed; their saved selections
            // are applied near the end of this method.
            DATA.FillComboBox_FiberType(cbx_fibertype);
            DATA.FillComboBox_Jig(cbx_jig, true);

            XMLControl xml = new XMLControl();

            StageCommon._port = xml.ReadConfig("AutoStage", "Port");

            string s;
            string[] xyz;

            // The device's home position is one comma-separated "x,y,z" string stored with CODE 1.
            // For example, "10.5,20,3" sets _home_x=10.5, _home_y=20 and _home_z=3, and those also
            // become the stage's current position. With no row, or any other part count, the
            // current position becomes zero and the _home_ fields keep their earlier values.
            s = DBConnection.ExecuteQueryR1($"SELECT POS_VAL AS RVAL1 FROM TB_POSITION WHERE DEVICE_ID = {Appenv._device_id} AND CODE = 1;");
            if (s != null)
            {
                xyz = s.Split(',');
                if (xyz.Length == 3)
                {
                    // TryParse writes 0 to its out field when a part is not a number, so "a,2,3"
                    // gives a home x of 0.
                    double.TryParse(xyz[0], out StageCommon._home_x);
                    double.TryParse(xyz[1], out StageCommon._home_y);
                    double.TryParse(xyz[2], out StageCommon._home_z);
                    stageCon.NOW_POSITION_X = StageCommon._home_x;
                    stageCon.NOW_POSITION_Y = StageCommon._home_y;
                    stageCon.NOW_POSITION_Z = StageCommon._home_z;

                }
                else
                {
                    stageCon.NOW_POSITION_X = 0.0;
                    stageCon.NOW_POSITION_Y = 0.0;
                    stageCon.NOW_POSITION_Z = 0.0;
                }
            }
            else
            {
                stageCon.NOW_POSITION_X = 0.0;
                stageCon.NOW_POSITION_Y = 0.0;
                stageCon.NOW_POSITION_Z = 0.0;
            }

            // The reference home comes only from the config file, apart from the per-device home
            // above. It falls back to all zeros unless the value splits into exactly three parts.
            s = xml.ReadConfig("AutoStage", "Home");
            xyz = s.Split(',');
            if (xyz.Length == 3)
            {
                double.TryParse(xyz[0], out StageCommon._reference_home_x);
                double.TryParse(xyz[1], out StageCommon._reference_home_y);
                double.TryParse(xyz[2], out StageCommon._reference_home_z);
            }
            else
            {
                StageCommon._reference_home_x = 0.0;
                StageCommon._reference_home_y = 0.0;
                StageCommon._reference_home_z = 0.0;
            }
            // StartHeight must hold a number, because double.Parse throws on an empty or
            // non-numeric value instead of defaulting.
            StageCommon._start_height = double.Parse(xml.ReadConfig("AutoStage", "StartHeight"));

            // InitControl runs only after the port, the current position and the reference home
            // above are set.
            stageCon.InitControl(false);

            // Flags are stored as text; only an exact "Y" counts as true, so "y", "N" or an empty
            // value all give false.
            InspecCommon._clahe = xml.ReadConfig("Inspection", "CLAHE").Equals("Y") ? true : false;
            InspecCommon._hm_code = 18509;
            InspecCommon._auto_save = xml.ReadConfig("Inspection", "AutoSave").Equals("Y") ? true : false;
            InspecCommon._fail_save = xml.ReadConfig("Inspection", "FailSave").Equals("Y") ? true : false;

            // DetailControl receives the two save flags as 1 or 0 rather than as bools.
            DetailControl("ASAVE", (InspecCommon._auto_save ? 1 : 0), (InspecCommon._fail_save ? 1 : 0));

            InspecCommon._raw_save = xml.ReadConfig("Inspection", "RawSave").Equals("Y") ? true : false;

            // This pattern covers most keys below: a non-empty value is parsed into the static
            // field. An empty value appends a default to the file but leaves the field's current
            // value for this run. For example, a missing DelayPort1 writes "300" while
            // _delay_port1 keeps whatever it held. A non-empty, non-numeric value makes int.Parse
            // throw.
            s = xml.ReadConfig("Inspection", "DelayPort1");
            if (s.Length > 0)
                InspecCommon._delay_port1 = int.Parse(s);
            else
                xml.AppendConfig("Inspection", "DelayPort1", "300");

            s = xml.ReadConfig("Inspection", "DelayFocus1");
            if (s.Length > 0)
                InspecCommon._delay_focus1 = int.Parse(s);
            else
                xml.AppendConfig("Inspection", "DelayFocus1", "200");

            s = xml.ReadConfig("Inspection", "DelayPort2");
            if (s.Length > 0)
                InspecCommon._delay_port2 = int.Parse(s);
            else
                xml.AppendConfig("Inspection", "DelayPort2", "300");

            s = xml.ReadConfig("Inspection", "DelayFocus2");
            if (s.Length > 0)
                InspecCommon._delay_focus2 = int.Parse(s);
            else
                xml.AppendConfig("Inspection", "DelayFocus2", "200");

            s = xml.ReadConfig("Inspection", "StepFringe");
            if (s.Length > 0)
                InspecCommon._interf_step_per_fringe = int.Parse(s);
            else
                xml.AppendConfig("Inspection", "StepFringe", "100");

            InspecCommon._auto_center = xml.ReadConfig("Inspection", "AutoCenter").Equals("Y") ? true : false;
            // Auto brightness is forced off at each load; no config key is read for it.
            InspecCommon._auto_brightness = false;

            s = xml.ReadConfig("Inspection", "MicroDetection");
            if (s.Length > 0)
                InspecCommon._micro_detection = s.Equals("Y") ? true : false;
            else
                xml.AppendConfig("Inspection", "MicroDetection", "N");

            s = xml.ReadConfig("Inspection", "SkipAtFail");
            if (s.Length > 0)
                InspecCommon._skip_at_fail = s.Equals("Y") ? true : false;
            else
                xml.AppendConfig("Inspection", "SkipAtFail", "N");

            // Only timer_time starts here, ticking each second. timer_test (300 ms) and timer_wait
            // (10 s) are created stopped with their handlers attached, and tbx_sfocus_KeyDown is
            // one place that starts timer_test.
            timer_time = new DispatcherTimer();
            timer_time.Interval = TimeSpan.FromMilliseconds(1000);
            timer_time.Tick += Timer_time_Tick;
            timer_time.Start();

            timer_test = new DispatcherTimer();
            timer_test.Interval = TimeSpan.FromMilliseconds(300);
            timer_test.Tick += Timer_test_Tick;

            timer_wait = new DispatcherTimer();
            timer_wait.Interval = TimeSpan.FromSeconds(10);
            timer_wait.Tick += Timer_wait_Tick;

            // Gb and At each hold two comma-separated integers, so "5,3" gives 5 and 3. xyz[1] is
            // read without a length check, so the value must contain a comma.
            s = xml.ReadConfig("Scope", "Gb");
            xyz = s.Split(',');
            int.TryParse(xyz[0], out InspecCommon._gaus_val1);
            int.TryParse(xyz[1], out InspecCommon._gaus_val2);

            s = xml.ReadConfig("Scope", "At");
            xyz = s.Split(',');
            int.TryParse(xyz[0], out InspecCommon._athre_val1);
            int.TryParse(xyz[1], out InspecCommon._athre_val2);

            int.TryParse(xml.ReadConfig("Scope", "Mp"), out InspecCommon._morph);

            // When Cr1 or Cr2 is empty, the field's current value is written back with one decimal
            // place, e.g. 123.46 becomes "123.5".
            s = xml.ReadConfig("Scope", "Cr1");
            if (s.Length > 0)
                double.TryParse(s, out InspecCommon._ref_cladding_pixel1);
            else
                xml.AppendConfig("Scope", "Cr1", string.Format("{0:F1}", InspecCommon._ref_cladding_pixel1));

            s = xml.ReadConfig("Scope", "Cr2");
            if (s.Length > 0)
                double.TryParse(s, out InspecCommon._ref_cladding_pixel2);
            else
                xml.AppendConfig("Scope", "Cr2", string.Format("{0:F1}", InspecCommon._ref_cladding_pixel2));

            int.TryParse(xml.ReadConfig("Scope", "Ci"), out InspecCommon._corr_inner);

            s = xml.ReadConfig("Scope", "Cb");
            if (s.Length > 0)
                int.TryParse(s, out InspecCommon._corr_bright_area);
            else
                xml.AppendConfig("Scope", "Cb", "10");


            // Camera 1 and camera 2 read the same keys with suffix 1 or 2. A failed TryParse
            // leaves 0 in that camera field.
            int.TryParse(xml.ReadConfig("Scope", "Res1"), out InspecCommon.cam1._resolution_idx);
            InspecCommon.cam1._auto_exposure = xml.ReadConfig("Scope", "Aep1").Equals("Y") ? true : false;
            double.TryParse(xml.ReadConfig("Scope", "Ep1"), out InspecCommon.cam1._exposure);
            double.TryParse(xml.ReadConfig("Scope", "Gm1"), out InspecCommon.cam1._gamma);
            int.TryParse(xml.ReadConfig("Scope", "Ct1"), out InspecCommon.cam1._contrast);
            int.TryParse(xml.ReadConfig("Scope", "Mir1"), out InspecCommon.cam1._camera_mirror);
            int.TryParse(xml.ReadConfig("Scope", "Led1"), out InspecCommon.cam1._led_brightness);

            int.TryParse(xml.ReadConfig("Scope", "Res2"), out InspecCommon.cam2._resolution_idx);
            InspecCommon.cam2._auto_exposure = xml.ReadConfig("Scope", "Aep2").Equals("Y") ? true : false;
            double.TryParse(xml.ReadConfig("Scope", "Ep2"), out InspecCommon.cam2._exposure);
            double.TryParse(xml.ReadConfig("Scope", "Gm2"), out InspecCommon.cam2._gamma);
            int.TryParse(xml.ReadConfig("Scope", "Ct2"), out InspecCommon.cam2._contrast);
            int.TryParse(xml.ReadConfig("Scope", "Mir2"), out InspecCommon.cam2._camera_mirror);
            int.TryParse(xml.ReadConfig("Scope", "Led2"), out InspecCommon.cam2._led_brightness);

            int.TryParse(xml.ReadConfig("Scope", "Led"), out InspecCommon._mst_brightness);

            // Rsv1 equal to "N" selects lens type 0; any other value, empty included, selects 1.
            // InitLiquidParameter(false) then applies the focus values for that type without
            // writing the file.
            InspecCommon._liquid_lens_type = xml.ReadConfig("System", "Rsv1").Equals("N") ? 0 : 1;
            InitLiquidParameter(false);

            InspecCommon._inspection_mt_2d_info = xml.ReadConfig("System", "Rsv2").Equals("Y") ? true : false;
            Appenv._auto_number = xml.ReadConfig("System", "Rsv3").Equals("Y") ? true : false;

            s = xml.ReadConfig("System", "Rsv4");
            if (s.Length > 0)
                Appenv._show_image_results = s.Equals("Y") ? true : false;
            else
                xml.AppendConfig("System", "Rsv4", "N");

            // An empty ReportFolder falls back to a "report" folder under Appenv.HomeDir; a
            // non-empty value is used as written.
            InspecCommon._report_folder = xml.ReadConfig("System", "ReportFolder");
            if (InspecCommon._report_folder.Length == 0)
                InspecCommon._report_folder = $"{Appenv.HomeDir}\\report";

            s = xml.ReadConfig("System", "Rsv5");
            if (s.Length > 0)
            {
                INTERFEROMETER = s.Equals("Y") ? true : false;
            }
            else
                xml.AppendConfig("System", "Rsv5", "N");

            s = xml.ReadConfig("System", "Rsv6");
            if (s.Length > 0)
                InspecCommon._inspection_sm_4k_roi = s.Equals("Y") ? true : false;
            else
                xml.AppendConfig("System", "Rsv6", "N");

            s = xml.ReadConfig("System", "Rsv7");
            if (s.Length > 0)
                int.TryParse(s, out InspecCommon._max_exposure);
            else
                xml.AppendConfig("System", "Rsv7", "3000");

            s = xml.ReadConfig("System", "Rsv8");
            if (s.Length > 0)
                int.TryParse(s, out InspecCommon._max_exposure_def);
            else
                xml.AppendConfig("System", "Rsv8", "50000");


            s = xml.ReadConfig("System", "Rsv9");
            if (s.Length > 0)
                Appenv._piezo_gpdac = s.Equals("Y") ? true : false;
            else
                xml.AppendConfig("System", "Rsv9", "N");

            s = xml.ReadConfig("System", "Rsv10");
            if (s.Length > 0)
                int.TryParse(s, out InspecCommon._interf_sample_ratio);
            else
                xml.AppendConfig("System", "Rsv10", "100");

            s = xml.ReadConfig("System", "Rsv11");
            if (s.Length > 0)
                InspecCommon._ref_mirror_transparent = s.Equals("Y") ? true : false;
            else
                xml.AppendConfig("System", "Rsv11", "Y");

            s = xml.ReadConfig("System", "Rsv12");
            if (s.Length > 0)
                InspecCommon._inspection_super_wide = s.Equals("Y") ? true : false;
            else
                xml.AppendConfig("System", "Rsv12", "N");

            // Rsv13 holds a mode letter. "Y" turns one-shot on; "C" also sets the check flag that
            // enables the Ctrl+O chords in Window_KeyDown; "H" also sets height correction. Any
            // other non-empty value turns one-shot off. The check and height flags are only ever
            // set here, never cleared.
            s = xml.ReadConfig("System", "Rsv13");
            if (s.Length > 0)
            {
                switch (s)
                {
                    case "Y":
                        InspecCommon._inspection_sw_one_shot = true;
                        break;
                    case "C":
                        InspecCommon._inspection_sw_one_shot = true;
                        InspecCommon._inspection_sw_one_shot_check = true;
                        break;
                    case "H":
                        InspecCommon._inspection_sw_one_shot = true;
                        InspecCommon._interf_height_correction = true;
                        break;
                    default:
                        InspecCommon._inspection_sw_one_shot = false;
                        break;
                }
            }
            else
                xml.AppendConfig("System", "Rsv13", "N");


            // From here the pattern changes: a value that fails to parse, including an empty one,
            // sets the field to the default given in code and also appends it to the file. Field
            // and file therefore agree in this run; for example, a missing Ld gives _line_detector
            // = 10.
            if (!int.TryParse(xml.ReadConfig("Scope", "Ld"), out InspecCommon._line_detector))
            {
                InspecCommon._line_detector = 10;
                xml.AppendConfig("Scope", "Ld", "10");
            }

            if (!int.TryParse(xml.ReadConfig("Scope", "Ldn"), out InspecCommon._line_detector_per))
            {
                InspecCommon._line_detector_per = 30;
                xml.AppendConfig("Scope", "Ldn", "30");
            }

            if (!float.TryParse(xml.ReadConfig("Scope", "Ldm"), out InspecCommon._line_detector_merge))
            {
                InspecCommon._line_detector_merge = 3.0f;
                xml.AppendConfig("Scope", "Ldm", "3.0");
            }


            if (!int.TryParse(xml.ReadConfig("Scope", "Pits"), out InspecCommon._pits_val))
            {
                InspecCommon._pits_val = 5;
                xml.AppendConfig("Scope", "Pits", "5");
            }

            if (!int.TryParse(xml.ReadConfig("Scope", "Afb"), out InspecCommon._af_brightness_base))
            {
                InspecCommon._af_brightness_base = 201;
                xml.AppendConfig("Scope", "Afb", "201");
            }

            if (!int.TryParse(xml.ReadConfig("Scope", "IntH1"), out InspecCommon._af_intensity_thre_h1))
            {
                InspecCommon._af_intensity_thre_h1 = 255;
                xml.AppendConfig("Scope", "IntH1", "255");
            }

            if (!int.TryParse(xml.ReadConfig("Scope", "IntL1"), out InspecCommon._af_intensity_thre_l1))
            {
                InspecCommon._af_intensity_thre_l1 = 130;
                xml.AppendConfig("Scope", "IntL1", "130");
            }

            if (!int.TryParse(xml.ReadConfig("Scope", "BorDt1"), out InspecCommon._af_boundry_detect1))
            {
                InspecCommon._af_boundry_detect1 = 40;
                xml.AppendConfig("Scope", "BorDt1", "40");
            }

            if (!int.TryParse(xml.ReadConfig("Scope", "BorTh1"), out InspecCommon._af_boundry_thre1))
            {
                InspecCommon._af_boundry_thre1 = 45;
                xml.AppendConfig("Scope", "BorTh1", "45");
            }

            if (!int.TryParse(xml.ReadConfig("Scope", "IntH2"), out InspecCommon._af_intensity_thre_h2))
            {
                InspecCommon._af_intensity_thre_h2 = 255;
                xml.AppendConfig("Scope", "IntH2", "255");
            }

            if (!int.TryParse(xml.ReadConfig("Scope", "IntL2"), out InspecCommon._af_intensity_thre_l2))
            {
                InspecCommon._af_intensity_thre_l2 = 70;
                xml.AppendConfig("Scope", "IntL2", "70");
            }

            if (!int.TryParse(xml.ReadConfig("Scope", "BorDt2"), out InspecCommon._af_boundry_detect2))
            {
                InspecCommon._af_boundry_detect2 = 10;
                xml.AppendConfig("Scope", "BorDt2", "10");
            }

            if (!int.TryParse(xml.ReadConfig("Scope", "BorTh2"), out InspecCommon._af_boundry_thre2))
            {
                InspecCommon._af_boundry_thre2 = 15;
                xml.AppendConfig("Scope", "BorTh2", "15");
            }

            if (!int.TryParse(xml.ReadConfig("Scope", "Pdiff"), out InspecCommon._pits_difference))
            {
                InspecCommon._pits_difference = 10;
                xml.AppendConfig("Scope", "Pdiff", "10");
            }

            // Wavelength defaults are written in exponent form; double.TryParse reads "447e-3"
            // back as 0.447.
            if (!double.TryParse(xml.ReadConfig("Scope", "WLb"), out InspecCommon._ref_wavelength_blue))
            {
                InspecCommon._ref_wavelength_blue = 447e-3;
                xml.AppendConfig("Scope", "WLb", "447e-3");
            }

            if (!double.TryParse(xml.ReadConfig("Scope", "WLr"), out InspecCommon._ref_wavelength_red))
            {
                InspecCommon._ref_wavelength_red = 660e-3;
                xml.AppendConfig("Scope", "WLr", "660e-3");
            }

            s = xml.ReadConfig("AutoStage", "Hoff");
            if (s.Length > 0)
                InspecCommon._af_high_offset = s.Equals("Y") ? true : false;
            else
                xml.AppendConfig("AutoStage", "Hoff", "N");


            s = xml.ReadConfig("AutoStage", "Moff");
            if (s.Length > 0)
                InspecCommon._af_holder_mount_offset = s.Equals("Y") ? true : false;
            else
                xml.AppendConfig("AutoStage", "Moff", "N");


            s = xml.ReadConfig("AutoStage", "Whp");
            if (s.Length > 0)
                InspecCommon._with_holder_protection = s.Equals("Y") ? true : false;
            else
                xml.AppendConfig("AutoStage", "Whp", "N");

            int.TryParse(xml.ReadConfig("Scope", "Source1"), out xmlValue._source1);

            // JigType is an index into DataList.jigList. An in-range index selects the jig by its
            // name text; anything else selects the first item, so with 3 jigs a JigType of 5
            // selects index 0. int.Parse throws if the key is not a number.
            int temp = int.Parse(xml.ReadConfig("Scope", "JigType"));
            if (DataList.jigList.Count > 0 && temp > -1 && temp < DataList.jigList.Count)
                cbx_jig.Text = DataList.jigList[temp].name;
            else
                cbx_jig.SelectedIndex = 0;

            // The saved index is kept only when the combo has more items than it, so with 4 items
            // a value of 4 falls back to 0. A negative value passes the check and is assigned as
            // it stands.
            int target = int.Parse(xml.ReadConfig("Scope", "FiberType"));
            cbx_fibertype.SelectedIndex = cbx_fibertype.Items.Count > target ? target : 0;


            seCon = new SeControl();

            // An empty AutoIp keeps seCon's own address and writes a default to the file; AutoPort
            // below is handled the same way.
            string addr = xml.ReadConfig("Automation", "AutoIp");
            if (addr.Length > 0)
                seCon.IP_ADDRESS = addr;
            else
                xml.AppendConfig("Automation", "AutoIp", "192.168.1.1");

            if (int.TryParse(xml.ReadConfig("Automation", "AutoPort"), out int auto))
                seCon.PORT_NO = auto;
            else
                xml.AppendConfig("Automation", "AutoPort", "50000");

            xml = null;

            // The inspection list view binds directly to imgproc.rviewList, so later changes to
            // that list's items can reach the view.
            lv_inspect.ItemsSource = imgproc.rviewList;

            LOGIN_MSG = $"Welcome {Appenv._user_name}.";

            // Permissions are applied after the login message is set. CheckUsbDevice runs last,
            // once the filter and the message hook are in place.
            CheckMenuEnable();
            CheckUsbDevice();
        }

        /// <summary>
        /// Only a non-zero lens type changes focus settings: default and current focus become 500,
        /// the correction divisor 5, and the slider spans 0 to 1023 starting at 500. Type 0 leaves
        /// them untouched. With _update true, the type is saved as "N" for 0 and "E" for anything
        /// else, and Window_Loaded reads "E" back as type 1.
        /// </summary>
        public void InitLiquidParameter(bool _update)
        {
            if (InspecCommon._liquid_lens_type != 0)
            {
                InspecCommon._default_focus = 500;
                InspecCommon._current_focus = InspecCommon._default_focus;
                InspecCommon._corr_focus_div = 5;
                tbx_sfocus.Text = $"{InspecCommon._default_focus}";
                sli_sfocus.Minimum = 0;
                sli_sfocus.Maximum = 1023;
                sli_sfocus.Value = 500;
            }

            if (_update)
            {
                XMLControl xml = new XMLControl();
                xml.WriteConfig("System", "Rsv1", InspecCommon._liquid_lens_type == 0 ? "N" : "E");
            }
        }

        /// <summary>
        /// User ids of 2 or less get all eight menus enabled. Higher ids get their permission
        /// string only when their grade is above 0; a grade of 0 leaves the menus as they were.
        /// </summary>
        private void CheckMenuEnable()
        {
            if (Appenv._user_id > 2)
            {
                if (Appenv._user_grade > 0)
                    SetMenuEnable(Appenv._user_permission);
            }
            else
                SetMenuEnable("YYYYYYYY");
        }

        /// <summary>
        /// The string holds one character per menu item, in order, so "YNYYNNNN" enables items 0, 2
        /// and 3. Any length other than 8 disables all eight. menuItems must hold at least eight
        /// entries.
        /// </summary>
        private void SetMenuEnable(string menu)
        {
            if (menu.Length == 8)
            {
                for (int i = 0; i < 8; i++)
                    menuItems[i].IsEnabled = menu.Substring(i, 1).Equals("Y") ? true : false;
            }
            else
            {
                for (int i = 0; i < 8; i++)
                    menuItems[i].IsEnabled = false;
            }
        }

        /// <summary>
        /// Enter sends the focus value only while the stage is connected and the text parses as a
        /// ushort (0 to 65535), so "70000" or "-1" is ignored. When the histogram is shown,
        /// timer_test is stopped and started again so its 300 ms interval counts from this key
        /// press.
        /// </summary>
        private void tbx_sfocus_KeyDown(object sender, KeyEventArgs e)
        {
            ushort val = 0;
            if (e.Key == Key.Enter && stageCon.CON_STATE && ushort.TryParse(tbx_sfocus.Text.Trim(), out val))
            {
                stageCon.FOCUS = val;
                if (imgproc.SHOW_HIST)
                {
                    if (timer_test.IsEnabled)
                        timer_test.Stop();

                    timer_test.Start();
                }
            }
        }


        /// <summary>
        /// Keys are read through Keyboard.GetKeyStates, not the event's own key, so shortcuts are
        /// chords held together with Left Ctrl; Right Ctrl is not checked. Under Ctrl+H the letters
        /// are tested in the order M, R, C, P, V, Z, and the first one held wins.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) > 0)
            {
                if ((Keyboard.GetKeyStates(Key.H) & KeyStates.Down) > 0)
                {
                    if ((Keyboard.GetKeyStates(Key.M) & KeyStates.Down) > 0)
                    {
                        // Ctrl+H+M toggles stage edit mode and moves focus to the port box only
                        // when turning it on.
                        stageCon.EDIT_MODE = !stageCon.EDIT_MODE;
                        if (stageCon.EDIT_MODE)
                            stageCon.bge_port.Focus();
                    }
                    else if ((Keyboard.GetKeyStates(Key.R) & KeyStates.Down) > 0)
                    {
                        REPEAT_MODE = !REPEAT_MODE;
                    }
                    else if ((Keyboard.GetKeyStates(Key.C) & KeyStates.Down) > 0) // calibrtation stage offset
                    {
                        // An open home-correction dialog blocks a second correction from starting.
                        if (frmCorrectionHomeDlg != null)
                            return;

                        if (Appenv._device_id > 0)
                        {
                            if (MessageBox.Show($"Set reference position. Would you like to continue?", "[HOLDER] REFERENCE POSITION", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                // This holder-only correction refuses to run while a product is
                                // selected, index 0 being the "none" entry. RunReferencePosition
                                // resets the selection instead.
                                if (cbx_product.SelectedIndex > 0)
                                {
                                    MessageBox.Show($"No product should be selected.", "HOLDER TYPE ONLY", MessageBoxButton.OK, MessageBoxImage.Warning);
                                    return;
                                }
                                else
                                {

                                    // Edit mode, the port-state reset, the inspection flag and the
                                    // cleared pre-focus are all set before SMODE is assigned. The
                                    // mode string names the sequence: "HPCORR" here, "HTCORR" for
                                    // Ctrl+H+Z and "HPCORRN" from RunReferencePosition.
                                    stageCon.EDIT_MODE = true;
                                    jigView.ResetPortState();
                                    jigView.INSPECTION = true;
                                    _pre_focus = false;
                                    SMODE = "HPCORR";
                                }
                            }
                        }
                        else
                            MessageBox.Show($"There is no selected device.", "NO DEVICE SELECTED", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else if ((Keyboard.GetKeyStates(Key.P) & KeyStates.Down) > 0)
                        RunReferencePosition();
                    else if ((Keyboard.GetKeyStates(Key.L) & KeyStates.Down) == 0 && (Keyboard.GetKeyStates(Key.V) & KeyStates.Down) > 0) //hide fringe circle option
                    {
                        // Ctrl+H+V toggles the fringe distance display only while L is not held as
                        // well.
                        _fringe_show_dist = !_fringe_show_dist;
                    }
                    else if ((Keyboard.GetKeyStates(Key.Z) & KeyStates.Down) > 0) // calibration stage height
                    {
                        // An open height-correction dialog blocks a second one; unlike Ctrl+H+C,
                        // this chord asks no confirmation and ignores the product selection.
                        if (frmCorrectionHeightDlg != null)
                            return;

                        if (Appenv._device_id > 0)
                        {
                            stageCon.EDIT_MODE = true;
                            jigView.ResetPortState();
                            jigView.INSPECTION = true;
                            _pre_focus = false;
                            SMODE = "HTCORR";
                        }
                        else
                            MessageBox.Show($"There is no selected device.", "NO DEVICE SELECTED", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else if ((Keyboard.GetKeyStates(Key.T) & KeyStates.Down) > 0)
                {
                    // Each Ctrl+T steps TEST_MODE 0→2→3→4→5→0; this chord never produces 1. A
                    // value of 1 set elsewhere steps to 2.
                    if (TEST_MODE == 0)
                        TEST_MODE = 2;
                    else if (TEST_MODE < 5)
                        TEST_MODE++;
                    else
                        TEST_MODE = 0;

                    if (TEST_MODE > 1)
                    {
                        // TEST_CLADDING scales a size by actual image width over the active
                        // camera's width, cam2 when _inspection_cam2 is set. For example, with
                        // that ratio at 2, an AF_SIZE of 100 gives 200. When AF_SIZE is 0 or less,
                        // the corrected cladding diameter is scaled instead.
                        int camwidth = InspecCommon._inspection_cam2 ? InspecCommon.cam2._width : InspecCommon.cam1._width;

                        if (imgproc.AF_SIZE > 0)
                            TEST_CLADDING = imgproc.AF_SIZE * (InspecCommon._img_actual_width / camwidth);
                        else
                            TEST_CLADDING = InspecCommon._corr_cladding_diameter * (InspecCommon._img_actual_width / camwidth);
                    }
                }
            }

            // The Ctrl+O chords work only when Rsv13 was "C", and they are checked apart from the
            // Ctrl+H and Ctrl+T chords above. Ctrl+O+F toggles mode 1 and reports it in a message
            // box. Ctrl+O+C toggles mode 2 silently; pressing F while in mode 2 gives 1, not 0.
            if (InspecCommon._inspection_sw_one_shot_check)
            {
                if ((Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) > 0)
                {
                    if ((Keyboard.GetKeyStates(Key.O) & KeyStates.Down) > 0)
                    {
                        if ((Keyboard.GetKeyStates(Key.F) & KeyStates.Down) > 0)
                        {
                            if (_one_shot_check_mode != 1)
                            {
                                _one_shot_check_mode = 1;
                                MessageBox.Show($"ONE_SHOT_IGNORE_FOCUS ON");
                            }
                            else
                            {
                                _one_shot_check_mode = 0;
                                MessageBox.Show($"ONE_SHOT_IGNORE_FOCUS OFF");
                            }
                        }
                        else if ((Keyboard.GetKeyStates(Key.C) & KeyStates.Down) > 0)
                        {
                            if (_one_shot_check_mode != 2)
                                _one_shot_check_mode = 2;
                            else
                                _one_shot_check_mode = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// "jig" refreshes the holder window's jig list and "jigclose" closes that window. Both do
        /// nothing when no holder window is open, and any other string is ignored.
        /// </summary>
        public void SubWindowsSupport(string _sub)
        {
            if (_sub == $"jig")
            {
                if (frmHolderMain != null)
                    frmHolderMain.RefreshJigList();
            }
            else if (_sub == $"jigclose")
            {
                if (frmHolderMain != null)
                    frmHolderMain.Close();
            }
        }

        /// <summary>
        /// Shares the dialog and device guards of Ctrl+H+C. It resets a selected product to index 0
        /// instead of refusing, then sets SMODE to "HPCORRN".
        /// </summary>
        public void RunReferencePosition()
        {
            if (frmCorrectionHomeDlg != null)
                return;

            if (Appenv._device_id > 0)
            {
                if (MessageBox.Show($"Set reference position(+ height). Would you like to continue?", "[IXBENIX] REFERENCE POSITION", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (cbx_product.SelectedIndex > 0)
                        cbx_product.SelectedIndex = 0;

                    stageCon.EDIT_MODE = true;
                    jigView.ResetPortState();
                    jigView.INSPECTION = true;
                    _pre_focus = false;
                    SMODE = "HPCORRN";
                }
            }
            else
                MessageBox.Show($"There is no selected device.", "NO DEVICE SELECTED", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Ends every running process with the given name, passed without an extension. When none
        /// match, nothing happens; exceptions from Kill are not caught here.
        /// </summary>
        private void KillProcess(string _processName)
        {
            Process[] pots = Process.GetProcessesByName(_processName);
            if (pots.Length > 0)
            {
                for (int i = 0; i < pots.Length; i++)
                    pots[i].Kill();
            }
        }

        #endregion
    }
}
