using CommunityToolkit.WinUI.Lottie.LottieData;
using SkiaSharp;

namespace Valteno.SKLottie.Layers
{
    /// <summary>
    /// Solid layer: a Width by Height rectangle filled with the layer's colour.
    /// </summary>
    internal class SklSolidLayer : SklLayer
    {
        public SklSolidLayer(SolidLayer solidLayer) : base(solidLayer)
        {
            Width = solidLayer.Width;
            Height = solidLayer.Height;
            SKPaint = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true, Color = solidLayer.Color.ToSKColor(1) };
        }

        public SKPaint SKPaint { get; }

        public float Width { get; }

        public float Height { get; }
    }
}
