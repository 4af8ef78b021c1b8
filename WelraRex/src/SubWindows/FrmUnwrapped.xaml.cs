/*
 * Hosts a 3D chart view and keeps a bitmap taken from it. TestPhaseMap loads
 * Appenv.main.imgproc.MUNWRAP into chart3dView and then stores the chart's bitmap, which callers
 * read or replace through BITMAPIMAGE. CapturePhaseMap renders the chart into an offscreen bitmap.
 */
using WelraRex.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelraRex.SubWindows
{
    /// <summary>
    /// FrmUnwrapped.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FrmUnwrapped : UserControl
    {
        /// <summary>
        /// Null until TestPhaseMap runs or a caller assigns BITMAPIMAGE.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapSource bitmap = null;

        public FrmUnwrapped()
        {
            InitializeComponent();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        public System.Windows.Media.Imaging.BitmapSource BITMAPIMAGE
        {
            get { return bitmap; }
            set { bitmap = value; }
        }

        private void CapturePhaseMap()
        {
            // The orbit button is hidden only for the render so it stays out of the image, then
            // shown again.
            chart3dView.btn_orbit.Visibility = Visibility.Hidden;
            System.Windows.Media.Imaging.RenderTargetBitmap renderTarget = new System.Windows.Media.Imaging.RenderTargetBitmap((int)chart3dView.ActualWidth, (int)chart3dView.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            renderTarget.Render(chart3dView);
            chart3dView.btn_orbit.Visibility = Visibility.Visible;
        }

        public void TestPhaseMap()
        {
            chart3dView.TestPhaseMap(Appenv.main.imgproc.MUNWRAP, true);
            bitmap = chart3dView.GetBitmapSource();
        }
    }
}
