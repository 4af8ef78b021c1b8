// Stand-in for OpenCvSharp.Extensions' BitmapConverter (OpenCvSharp4.Extensions, namespace OpenCvSharp.GdipExtensions as the
// library imports it; not served by the package registry): a System.Drawing.Bitmap to Mat pixel copy.
using System.Drawing;
using System.Drawing.Imaging;

namespace OpenCvSharp.GdipExtensions
{
    public static class BitmapConverter
    {
        // 8-bit indexed (the camera's gray frames) -> CV_8UC1, 24-bit -> CV_8UC3 (BGR), 32-bit -> CV_8UC4 (BGRA);
        // any other format is first drawn into a 32-bit copy.
        public static Mat ToMat(this Bitmap src)
        {
            if (src == null) throw new ArgumentNullException(nameof(src));

            MatType type;
            switch (src.PixelFormat)
            {
                case PixelFormat.Format8bppIndexed: type = MatType.CV_8UC1; break;
                case PixelFormat.Format24bppRgb: type = MatType.CV_8UC3; break;
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppRgb: type = MatType.CV_8UC4; break;
                default:
                    using (Bitmap argb = src.Clone(new Rectangle(0, 0, src.Width, src.Height), PixelFormat.Format32bppArgb))
                        return ToMat(argb);
            }

            Mat dst = new Mat(src.Height, src.Width, type);
            BitmapData data = src.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.ReadOnly, src.PixelFormat);
            try
            {
                int rowBytes = src.Width * type.Channels;
                for (int y = 0; y < src.Height; y++)
                {
                    unsafe
                    {
                        Buffer.MemoryCopy((byte*)data.Scan0 + (long)y * data.Stride, (byte*)dst.Ptr(y), rowBytes, rowBytes);
                    }
                }
            }
            finally
            {
                src.UnlockBits(data);
            }
            return dst;
        }
    }
}
