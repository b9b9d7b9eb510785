using SkiaSharp;
using Valteno.SKLottie.Content;

namespace Valteno.SKLottie.Drawer
{
    /// <summary>
    /// Pool of offscreen bitmaps the size of the drawn composition (its size times Scale), used for track mattes
    /// and blended layers.
    /// </summary>
    public class DrawingBuffers
    {
        private readonly Stack<SKBitmap> _bitmaps = new();
        private readonly SklLottieComposition _sklLottieComposition;

        public DrawingBuffers(SklLottieComposition sklLottieComposition)
        {
            _sklLottieComposition = sklLottieComposition;
        }

        public float Scale { get; set; } = 1f;

        private int Width => (int)Math.Ceiling(_sklLottieComposition.Width * Scale);

        private int Height => (int)Math.Ceiling(_sklLottieComposition.Height * Scale);

        public SKBitmap GetOrCreate()
        {
            while (_bitmaps.TryPop(out var bitmap))
            {
                // Bitmaps left from another scale are dropped.
                if (bitmap.Width == Width && bitmap.Height == Height)
                    return bitmap;
                bitmap.Dispose();
            }

            return new SKBitmap(Width, Height);
        }

        public void Recycle(SKBitmap bitmap)
        {
            _bitmaps.Push(bitmap);
        }
    }
}
