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
            if (VideoMode != null) VideoMode(mode);
        }

        public static Casting Product { get; set; } = new Casting();

        public static ObservableCollection<VisualChanel> VisualChanels { get; set; }

        //----Invalid
        public static VisualLibColorConvert visualLibColorConvert { get; set; }
        public static bool Enabl3D { get; set; }
        public static bool COMM_POSLIGHT { get; set; }
    }
}
