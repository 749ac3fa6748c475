// Stand-in for members of the older SkiaSharp that the game was written against and that
// SkiaSharp 2.88.9 no longer has: SKBitmap.LockPixels/UnlockPixels (pixels need no locking
// now) and SKImage.Encode(SKImageEncodeFormat, int) (now SKEncodedImageFormat).
namespace SkiaSharp
{
    public enum SKImageEncodeFormat { Png }

    public static class SKOlderApiExtensions
    {
        public static void LockPixels(this SKBitmap bitmap) { }
        public static void UnlockPixels(this SKBitmap bitmap) { }

        public static SKData Encode(this SKImage image, SKImageEncodeFormat format, int quality) =>
            image.Encode((SKEncodedImageFormat)System.Enum.Parse(typeof(SKEncodedImageFormat), format.ToString()), quality);
    }
}
