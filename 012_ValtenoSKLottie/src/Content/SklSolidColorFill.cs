/*
 * Holds a solid fill's animated color and builds a SkiaSharp fill paint for the current frame,
 * combining that color with the fill's opacity.
 */
using CommunityToolkit.WinUI.Lottie.LottieData;
using SkiaSharp;
using Valteno.SKLottie.Animatable;

namespace Valteno.SKLottie.Content
{
    internal class SklSolidColorFill : SklShapeFill
    {
        private readonly SolidColorFill _solidColorFill;

        public SklSolidColorFill(SolidColorFill solidColorFill)
            : base(solidColorFill)
        {
            _solidColorFill = solidColorFill;
            Color = new SklAnimatableColor(solidColorFill.Color);
        }

        public SklAnimatableColor Color { get; set; }

        public SKPaint GetFramePaint()
        {
            var color = Color.CurrentValue;

            // A new antialiased paint is built on each call. Channels are treated as 0 to 1 and
            // scaled to bytes, and alpha is also multiplied by the current opacity: alpha 1 at
            // opacity 0.5 gives 127.5, which the cast truncates to 127.
            return new SKPaint
            {
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                Color = new SKColor((byte)(color.R * 255),
                                             (byte)(color.G * 255),
                                             (byte)(color.B * 255),
                                             (byte)(color.A * Opacity.CurrentValue.Value * 255))
            };
        }

        public override double CurrentFrame
        {
            get => base.CurrentFrame; set
            {
                base.CurrentFrame = value;
                // Color is advanced here in addition to whatever the base setter advances, so
                // GetFramePaint samples it at this frame.
                Color.CurrentFrame = value;
            }
        }
    }
}
