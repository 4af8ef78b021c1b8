/*
 * A small owned window that shows a cropped template image. It sizes itself to the image with at
 * least 200 units per side, and on close it clears its owner's preview reference so the editor
 * creates a new one next time.
 */
using OpenCvSharp.WpfExtensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WelraRex
{
    /// <summary>
    /// PreviewTemplate.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PreviewTemplate : Window
    {
        public PreviewTemplate(MakeTemplate main)
        {
            InitializeComponent();
            this.Owner = main;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            (this.Owner as MakeTemplate).preview = null;
        }

        public void SetPreview(CroppedBitmap cb)
        {
            // Adds 4 to the width and 36 to the height, e.g. a 300 × 100 crop gives 304 × 200
            // because 136 is raised to 200.
            this.Width = (cb.PixelWidth + 4) > 200 ? (cb.PixelWidth + 4) : 200;
            this.Height = (cb.PixelHeight + 36) > 200 ? (cb.PixelHeight + 36) : 200;

            img_preview.Source = cb;
        }

        public void SetPreview(System.Drawing.Bitmap bit)
        {
            this.Width = (bit.Width + 4) > 200 ? (bit.Width + 4) : 200;
            this.Height = (bit.Height + 36) > 200 ? (bit.Height + 36) : 200;

            img_preview.Source = BitmapSourceConverter.ToBitmapSource(bit);
        }
    }
}
