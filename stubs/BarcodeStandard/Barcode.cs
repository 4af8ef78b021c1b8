// Stand-in for BarcodeLib 3 (namespace BarcodeStandard; not served by the package registry): Code128 images as
// FrmBarcode draws them, encoded by ZXing.Net and drawn with SkiaSharp.
using SkiaSharp;
using ZXing;
using ZXing.Common;
using ZXing.OneD;

namespace BarcodeStandard
{
    public enum Type
    {
        Code128,
    }

    public class Barcode
    {
        // Whether to draw the text under the bars: the program sets it false, and this stand-in draws bars only.
        public bool IncludeLabel { get; set; } = true;

        // Bars in foreColor on backColor, stretched to width x height (wider when the code needs more modules).
        public SKImage Encode(Type type, string data, SKColor foreColor, SKColor backColor, int width, int height)
        {
            BitMatrix bars = new Code128Writer().encode(data, BarcodeFormat.CODE_128, width, height);

            using (SKBitmap bitmap = new SKBitmap(bars.Width, bars.Height, SKColorType.Bgra8888, SKAlphaType.Premul))
            {
                for (int y = 0; y < bars.Height; y++)
                    for (int x = 0; x < bars.Width; x++)
                        bitmap.SetPixel(x, y, bars[x, y] ? foreColor : backColor);
                return SKImage.FromBitmap(bitmap);
            }
        }
    }
}
