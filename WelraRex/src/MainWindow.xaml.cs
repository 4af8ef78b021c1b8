/*
 * Adds a static thread-signalling event and nested plain data classes to MainWindow. These classes
 * cover camera entries, focus measurements, repeated measurement results, values read from XML,
 * and the shared image frames with their ready flags.
 */
using OpenCvSharp;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace WelraRex
{
    public partial class MainWindow : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so all MainWindow instances share one event. It starts unsignaled, so the first
        /// WaitOne blocks until Set, and each Set releases one waiting thread and then resets.
        /// </summary>
        private static AutoResetEvent m_ThreadEvent = new AutoResetEvent(false);

        public class CAMERA_MAN
        {
            public int state;
            public int pid;
            public string path = string.Empty;
            public string type = string.Empty;
            public string name = string.Empty;
        }

        public class FOCUS_VAL
        {
            public ushort focus { get; set; }
            public double variance { get; set; }
            public int edgel { get; set; }
            public int edger { get; set; }
            public int edget { get; set; }
            public int edgeb { get; set; }
            public double edgemx { get; set; }
            public int size { get; set; }
        }

        public class REPEAT_DATA
        {
            public string _msr_time { get; set; }
            public int[] _result { get; set; }
        }

        public class XML_VALUE
        {
            public int _source1;
            public string _number = string.Empty;
        }

        /// <summary>
        /// Pairs each OpenCV Mat with a ready flag: one pair for the main frame, which also carries
        /// its pixel format, and one for the histogram frame.
        /// </summary>
        public class GlobalData
        {
            public Mat _mMat;
            public System.Windows.Media.PixelFormat _mCurrentFormat;
            public bool _isMainFrameReady;
            public Mat _hMat;
            public bool _isHistogramFrameReady;
        }
    }
}
