/*
 * Holds process-wide inspection settings and measurement state as public static fields, so every
 * caller reads and writes one shared copy with no locking. It also defines a small per-camera
 * settings class, with two shared instances, cam1 and cam2. The helper methods derive values only
 * from their argument or from these fields. Brightness mapping uses a fixed linear formula. The
 * pixel/micrometre conversions depend on _img_ratio, which SaveRatio and RestoreRatio back up and
 * restore through the single slot _bak_ratio.
 */
using System;
using OpenCvSharp;
using SolvoDor.Data;

namespace SolvoDor.Insp
{
    /// <summary>
    /// Per-camera settings and state; all fields are public and mutable, and the defaults below
    /// hold until a caller overwrites them.
    /// </summary>
    public class CameraItem
    {
        public uint _handle = 0;
        public double _exposure = -6.0;
        public int _camera_mirror = 0;
        public bool _auto_exposure = false;
        public double _gamma = 1.0;
        public int _contrast = 100;
        public int _resolution_idx = 0;
        public int _led_brightness = 0;
        public bool _active = false;

        public int _2d_target = 0;
        public int _3d_target = 1;
        public int _width = 0;
        public int _height = 0;
    }

    /// <summary>
    /// Every member is static, so a value set by one caller is seen by all others for the life of
    /// the process.
    /// </summary>
    public class InspecCommon
    {
        public static int _msr_number = 0;

        public static int _product_id = 0;
        public static string _product_name = string.Empty;
        public static string _serial_no = string.Empty;
        public static string _lot_no = string.Empty;
        public static bool _success = false;

        public static int _lens_type_idx = 0;
        public static int _jig_idx = 1;
        public static int _fiber_type_idx = 0;
        public static int _profile_idx = 0;
        public static int _product_idx = -1;

        public static double _img_actual_width = 0.0;
        public static double _img_actual_height = 0.0;
        public static int _res_width1 = 0, _res_height1 = 0, _res_width2 = 0, _res_height2 = 0;
        public static double _temp_width = 0.0;
        public static double _temp_height = 0.0;
        public static double _ref_cladding_pixel1 = 230.0;
        public static double _ref_cladding_pixel2 = 120.0;
        public static double _ref_cladding_diameter = 125.0;
        public static double _corr_cladding_diameter = 125.0;
        public static double _ref_core_diameter = 9.0;
        public static double _corr_core_diameter = 9.0;

        public static string _lens_type = string.Empty;
        public static int _lens_magnification = 10;
        public static string _jig_type = string.Empty;
        public static string _fiber_type = string.Empty;
        public static string _lens_type_name = string.Empty;
        public static string _jig_name = string.Empty;
        public static string _fiber_type_name = string.Empty;
        public static double _micronsPerArea = 2.2;
        public static double _micronsPerPixel = 2.2;

        /// <summary>
        /// Scale factor behind px2um and um2px: micrometres equal pixels divided by this value, so
        /// it must be nonzero before px2um gives a finite number.
        /// </summary>
        public static double _img_ratio = 0.0;
        /// <summary>
        /// Single backup slot for _img_ratio, written only by SaveRatio and read only by
        /// RestoreRatio.
        /// </summary>
        public static double _bak_ratio = 0.0;

        public static int _mst_brightness = 0;
        public static int _frameCount = 0;

        public static bool _detect_outside = false;
        public static int _outside_diam = 500;

        public static bool _clahe = false;
        public static bool _auto_save = false;
        public static bool _fail_save = false;
        public static bool _raw_save = false;
        public static int _core = 0;

        public static bool _auto_center = false;
        public static bool _auto_brightness = false;
        public static bool _micro_detection = false;

        public static int _gaus_val1 = 7, _gaus_val2 = 5;
        public static int _athre_val1 = 11, _athre_val2 = 4;
        public static int _line_detector = 29;
        public static int _line_detector_per = 30;
        public static float _line_detector_merge = 3;
        public static int _pits_val = 5;
        public static int _pits_difference = 10;
        public static int _morph = 2;

        /// <summary>
        /// Shared camera instances, created once when the class is first used; they change only if
        /// a caller assigns new objects.
        /// </summary>
        public static CameraItem cam1 = new();
        public static CameraItem cam2 = new();
        public static bool _camera_roi = false;

        public static int _corr_inner = -3;     // Paper 상에서 inner로 분류할 px 수
        public static int _corr_bright_area = 10;  // 밝기 검사를 위해 anomaly cluster 에서 확장할 pixel 수

        public static int _liquid_lens_use = 0;
        public static int _liquid_lens_type = 0;
        public static int _corr_focus_div = 500;
        public static int _af_brightness_base = 201;
        public static int _af_calc_idx = -1;
        public static int _af_intensity_thre_h1 = 255;
        public static int _af_intensity_thre_l1 = 130;
        public static int _af_boundry_detect1 = 40;
        public static int _af_boundry_thre1 = 45;
        public static int _delay_port1 = 300;
        public static int _delay_focus1 = 200;
        public static int _af_intensity_thre_h2 = 255;
        public static int _af_intensity_thre_l2 = 70;
        public static int _af_boundry_detect2 = 10;
        public static int _af_boundry_thre2 = 15;
        public static int _delay_port2 = 300;
        public static int _delay_focus2 = 200;
        public static bool _af_high_offset = false;
        public static bool _af_holder_mount_offset = false;
        public static bool _with_holder_protection = false;
        public static bool _skip_at_fail = false;

        public static int _max_exposure = 3000;
        public static int _max_exposure_def = 50000;

        public static int _jig_mode = 0;
        public static int _support_mode = 0;
        public static int _support_type = 0;
        public static int _support_index = -1;

        public static int _hm_code = 0;

        public static string _report_folder = string.Empty;

        // ZrOxi
        public static int _coating_type = 0;
        /// <summary>
        /// These are plain int constants, so nothing here restricts _inspection_mode to 0, 1 or 2.
        /// </summary>
        public const int INS2D = 0, INS3D = 1, INS23D = 2;    // _inspection_mode
        public static int _inspection_mode = 0;
        public static int _inspection_2d3d = 0;             // MT만..
        public static bool _inspection_bss = false;
        public static bool _inspection_cam2 = false;
        public static bool _inspection_super_wide = false;
        public static bool _inspection_sw_one_shot = false;
        public static bool _inspection_sw_one_shot_check = false;
        public static bool _inspection_mt_2d_info = false;
        public static bool _inspection_sm_4k_roi = false;
        public static int _scratches_origin = 0;

        // Interferometer
        public static double _interf_fringe_detect = 0.0;
        public static int _interf_step_per_fringe = 100;
        public static double _interf_fringe_move = -0.00318;
        public static int _interf_fringe_state = 0;
        public static Size _interf_fringe_nm_size = new Size(400, 400);
        public static Size _interf_fringe_mt_size = new Size(2800, 500);
        public static Size _interf_fringe_mt_super_size = new Size(2840, 500);
        public static Size _interf_unwrap_size = new Size(400, 400);
        public static int _interf_image_count = 4;
        public static bool _interf_fringe_oversize = false;

        public static bool _interf_fringe_blur = true;
        public static int _interf_fringe_blur_p1 = 3;       // resolution ratio at far-field range
        public static int _interf_fringe_blur_p2 = 1;       // distance offset at far-field range(ratio = raRatio * Pow(distance / p2, 2))
        public static int _interf_sample_ratio = 100;
        public static bool _interf_fringe_clip = false;
        public static bool _interf_background_blur = false;
        public static bool _interf_outside_correction = false;
        public static bool _interf_height_correction = false;
        public static int _interf_bimage_count = 14;

        // Interf Reference Points (2025-09-03)
        public static bool _ref_mirror_transparent = true;
        public static double _ref_wavelength_blue = 0.447;
        public static double _ref_wavelength_red = 0.66;

        public static int _mpo_index = -1;

        /// <summary>
        /// Copies the current ratio into the one backup slot; a second call before RestoreRatio
        /// overwrites the first backup, so save and restore do not nest.
        /// </summary>
        public static void SaveRatio()
        {
            _bak_ratio = _img_ratio;
        }

        public static void RestoreRatio()
        {
            // Restores whatever SaveRatio stored last; if SaveRatio was never called, this sets
            // _img_ratio to 0.0, the initial backup value.
            _img_ratio = _bak_ratio;
        }

        /// <summary>
        /// Focus values are ushort, so they can only range from 0 to 65535.
        /// </summary>
        public static ushort _default_focus = 20000;
        public static ushort _current_focus = 20000;
        public static ushort _previous_focus = 0;

        public static int _port_order = -1;

        /// <summary>
        /// Holds the default DateTime, DateTime.MinValue, until assigned.
        /// </summary>
        public static DateTime _msr_datetime;
        public static DateTime _msr_datetime_2nd;

        /// <summary>
        /// A static reference field, so it is null until some caller assigns a jig.
        /// </summary>
        public static JigItem _sel_jig;

        /// <summary>
        /// Maps the value linearly to 2480 + _val × 6.27451 and truncates toward zero; for example,
        /// _val 100 gives 3107.451, returned as 3107.
        /// </summary>
        public static int calcBrightness(int _val)
        {
            double val = 0;
            // Zero or negative input skips the formula and returns 0, not 2480, so the result
            // jumps from 0 straight to 2486 at _val 1.
            if (_val > 0)
            {
                val = 2480.0 + ((double)_val * 6.27451);
            }
            return (int)val;
        }

        /// <summary>
        /// Same shape as calcBrightness with slope 16: _val 10 gives 2480 + 160 = 2640, and zero or
        /// negative input gives 0.
        /// </summary>
        public static int calcBrightnessPer(int _val)
        {
            double val = 0;
            if (_val > 0)
            {
                val = 2480.0 + ((double)_val * 16.0);
            }
            return (int)val;
        }

        // 마이크로미터 값 환산
        public static double px2um(int pxValue)
        {
            // The int pixel count is promoted to double before dividing; with _img_ratio 2.0, 10
            // px gives 5.0 µm.
            return pxValue / _img_ratio;
        }
        // 마이크로미터 픽셀 환산
        public static int um2px(double umValue)
        {
            // Inverse of px2um with rounding: Math.Round rounds half to even by default, so with
            // _img_ratio 1.0 an input of 2.5 µm gives 2 px and 3.5 gives 4.
            return (int)Math.Round(umValue * _img_ratio);
        }
    }
}
