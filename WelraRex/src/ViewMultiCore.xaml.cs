/*
 * Shows a Mat passed to SetImage in a window owned by the main window. Closing clears the main
 * window's vmc reference.
 */
using OpenCvSharp;
using System;
using System.Windows;
using OpenCvSharp.WpfExtensions;

namespace WelraRex
{
    /// <summary>
    /// ViewMultiCore.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ViewMultiCore : System.Windows.Window
    {
        public ViewMultiCore()
        {
            InitializeComponent();
            this.Owner = Appenv.main;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) { }

        private void Window_Closed(object sender, EventArgs e)
        {
            Appenv.main.vmc = null;
        }

        public void SetImage(Mat src)
        {
            // Makes a new bitmap from the Mat on every call.
            mMultiCoreImage.Source = src.ToWriteableBitmap();
        }
    }
}
