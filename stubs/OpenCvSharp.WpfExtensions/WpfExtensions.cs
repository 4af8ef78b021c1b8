// Stand-in for OpenCvSharp4.WpfExtensions (namespace OpenCvSharp.WpfExtensions; not served by the package registry):
// pixel copies between Mat and WPF bitmaps for 8-bit gray, BGR and BGRA (and 16-bit gray; Mat to bitmap also 32-bit float
// gray, the unwrapped phase map and the height map the program shows, as Gray32Float).
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OpenCvSharp.WpfExtensions
{
    public static class BitmapSourceConverter
    {
        // A frozen copy of the Mat's pixels.
        public static BitmapSource ToBitmapSource(this Mat src)
        {
            PixelFormat format = WriteableBitmapConverter.FormatOf(src);
            long stride = src.Step();
            int size = (int)(stride * (src.Rows - 1) + src.Cols * src.ElemSize());
            BitmapSource dst = BitmapSource.Create(src.Cols, src.Rows, 96, 96, format, null, src.Data, size, (int)stride);
            dst.Freeze();
            return dst;
        }

        public static BitmapSource ToBitmapSource(System.Drawing.Bitmap src)
        {
            using (Mat mat = OpenCvSharp.GdipExtensions.BitmapConverter.ToMat(src))
                return ToBitmapSource(mat);
        }

        // Gray formats (and gray palettes) come as CV_8UC1 (Gray16 as CV_16UC1), BGR as CV_8UC3, everything else as CV_8UC4.
        public static Mat ToMat(this BitmapSource src)
        {
            if (src == null) throw new ArgumentNullException(nameof(src));

            PixelFormat format = src.Format;
            MatType type;
            if (format == PixelFormats.Gray8) type = MatType.CV_8UC1;
            else if (format == PixelFormats.Gray16) type = MatType.CV_16UC1;
            else if (format == PixelFormats.Bgr24) type = MatType.CV_8UC3;
            else if (format == PixelFormats.Bgra32 || format == PixelFormats.Pbgra32 || format == PixelFormats.Bgr32) type = MatType.CV_8UC4;
            else if (format == PixelFormats.Gray2 || format == PixelFormats.Gray4 || format == PixelFormats.Gray32Float || format == PixelFormats.BlackWhite
                || (src.Palette != null && src.Palette.Colors.All(c => c.R == c.G && c.G == c.B)))
                return ToMat(new FormatConvertedBitmap(src, PixelFormats.Gray8, null, 0));
            else if (format == PixelFormats.Rgb24)
                return ToMat(new FormatConvertedBitmap(src, PixelFormats.Bgr24, null, 0));
            else
                return ToMat(new FormatConvertedBitmap(src, PixelFormats.Bgra32, null, 0));

            Mat dst = new Mat(src.PixelHeight, src.PixelWidth, type);
            long stride = dst.Step();
            src.CopyPixels(Int32Rect.Empty, dst.Data, (int)(stride * dst.Rows), (int)stride);
            return dst;
        }
    }

    public static class WriteableBitmapConverter
    {
        internal static PixelFormat FormatOf(Mat src)
        {
            if (src == null) throw new ArgumentNullException(nameof(src));
            MatType type = src.Type();
            if (type == MatType.CV_8UC1) return PixelFormats.Gray8;
            if (type == MatType.CV_16UC1) return PixelFormats.Gray16;
            if (type == MatType.CV_8UC3) return PixelFormats.Bgr24;
            if (type == MatType.CV_8UC4) return PixelFormats.Bgra32;
            if (type == MatType.CV_32FC1) return PixelFormats.Gray32Float;
            throw new ArgumentException($"Mat type {type} has no WPF pixel format.", nameof(src));
        }

        public static WriteableBitmap ToWriteableBitmap(this Mat src)
        {
            WriteableBitmap dst = new WriteableBitmap(src.Cols, src.Rows, 96, 96, FormatOf(src), null);
            ToWriteableBitmap(src, dst);
            return dst;
        }

        // Copies the Mat's pixels into a bitmap of the same size and format.
        public static void ToWriteableBitmap(Mat src, WriteableBitmap dst)
        {
            if (dst == null) throw new ArgumentNullException(nameof(dst));
            PixelFormat format = FormatOf(src);
            if (dst.PixelWidth != src.Cols || dst.PixelHeight != src.Rows || dst.Format != format)
                throw new ArgumentException("The bitmap's size or format differs from the Mat's.", nameof(dst));

            long stride = src.Step();
            int size = (int)(stride * (src.Rows - 1) + src.Cols * src.ElemSize());
            dst.WritePixels(new Int32Rect(0, 0, src.Cols, src.Rows), src.Data, size, (int)stride);
        }
    }
}
