/*
 * Shows a histogram image in a window owned by the main window. Each render frame checks a ready
 * flag in the main window's shared global data. When it is set, the shared Mat is converted to a
 * bitmap and shown, and the flag is cleared. Closing unhooks the frame handler, turns histogram
 * display off on the main window and clears its reference to this window.
 */
using OpenCvSharp.WpfExtensions;
using System;
using System.Windows;
using System.Windows.Media;

namespace WelraRex
{
    /// <summary>
    /// ViewHistogram.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ViewHistogram : Window
    {
        private System.Windows.Media.Imaging.WriteableBitmap? _wBitmap;

        public ViewHistogram()
        {
            InitializeComponent();
            this.Owner = Appenv.main;
            CompositionTarget.Rendering += OnRendering;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) { }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Must match the subscription in the constructor, or the handler keeps running after
            // the window closes.
            CompositionTarget.Rendering -= OnRendering;
            // 이미지 소스 해제
            img_merge.Source = null;
            _wBitmap = null;

            Appenv.main.imgproc.SHOW_HIST = false;
            Appenv.main.SetShowHistogram();
            if (Appenv.main.SMODE.Length == 0) Appenv.main.lbl_focus.Visibility = System.Windows.Visibility.Hidden;

            Appenv.main.vhisto = null;
        }

        private void OnRendering(object? sender, EventArgs e)
        {
            if (Appenv.main.globalData._isHistogramFrameReady)
            {
                UpdateHistogramImage();
                // Cleared after drawing, so the next redraw waits until the producer sets the flag
                // again.
                Appenv.main.globalData._isHistogramFrameReady = false;
            }
        }

        private void UpdateHistogramImage()
        {
            // Returns when the Mat is missing, disposed or empty, and the last image stays on
            // screen.
            if (Appenv.main.globalData._hMat is null || Appenv.main.globalData._hMat.IsDisposed || Appenv.main.globalData._hMat.Empty())
                return;

            if (_wBitmap == null || _wBitmap.PixelWidth != Appenv.main.globalData._hMat.Width || _wBitmap.PixelHeight != Appenv.main.globalData._hMat.Height)
            {
                _wBitmap = Appenv.main.globalData._hMat.ToWriteableBitmap();
                img_merge.Source = _wBitmap;
            }
            else
            {
                _wBitmap = Appenv.main.globalData._hMat.ToWriteableBitmap();
                img_merge.Source = _wBitmap;
            }
        }
    }
}
