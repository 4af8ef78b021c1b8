/*
 * Holds process-wide state as static members so every window and dialog shares one copy: the main
 * window reference, camera and measurement settings, the product object, visual channels, and
 * device and user session values. Dialogs take Appenv.main as their owner, so it must be assigned
 * before any of them is constructed. ChangeVideoMode is the only method, and it just forwards a
 * mode number to whatever handlers subscribed to VideoMode.
 */
using Dim;
using SolvoDor;
using System.Collections.ObjectModel;
using Ixvirio.Product;
using Ixvirio.Utils;

namespace WelraRex
{
    public static class Appenv
    {
        //----Property  
        public static MainWindow main { get; set; }
        public static bool useCentralLight { get; set; }
        public static bool onEdge { get; set; } = false;
        public static TolGroup Tol1 { get; set; }
        public static float  iv { get; set; }
        public static int camScaleFactor { get; set; } = 1;
        public static float camPixelPitch { get; set; }
        public static float camPixelRatio { get; set; }
        public static float CalcMag { get; set; }
        public static bool isXCenterMoved { get; set; } = false;
        public static bool isYCenterMoved { get; set; } = false;

        //Event
        public static event VideoModeChangedEventHandler VideoMode;

        public static int IV_COMPLETED { get; set; }
        public static int FLINE_X { get; set; } = 0;
        public static int FLINE_Y { get; set; } = 0;
        public static int GIS2_OPT { get; set; } = 0;

        //Method   
        public static void ChangeVideoMode(int mode)
        {
            // Raises the event only when a handler is attached; with none, the call does nothing.
            if (VideoMode != null) VideoMode(mode);
        }

        /// <summary>
        /// Created at type initialization, so it is non-null unless something replaces it.
        /// </summary>
        public static Casting Product { get; set; } = new Casting();

        /// <summary>
        /// Has no initializer, so it stays null until assigned.
        /// </summary>
        public static ObservableCollection<VisualChanel> VisualChanels { get; set; }

        //----Invalid
        public static VisualLibColorConvert visualLibColorConvert { get; set; }
        public static bool Enabl3D { get; set; }
        public static bool COMM_POSLIGHT { get; set; }

        //----FAIS
        public static string HomeDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        public static string Model = string.Empty;      // controller model: "200", "210", "220", "300", "310"
        public static string SerialNo = string.Empty;   // controller serial number
        /// <summary>
        /// Starts at -1, while the other integer session fields start at the default 0.
        /// </summary>
        public static int _device_id = -1;
        public static string _device_name = string.Empty;
        public static int _user_id;
        public static string _user_name = string.Empty;
        public static int _user_grade;
        public static string _user_permission = string.Empty;  // 8 menu rights, "Y" or "N" each
        public static string _company_name = string.Empty;
        public static int _keep_count;
        public static bool _auto_number;
        public static bool _auto_origin;
        public static bool _auto_inspection;
        public static bool _show_image_results;
        public static bool _piezo_gpdac;
        public static string _architecture = string.Empty;
        public static bool _is64bit;
    }
}
