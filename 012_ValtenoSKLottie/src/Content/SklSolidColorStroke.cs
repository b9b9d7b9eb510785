/*
 * Turns a solid stroke into a SkiaSharp stroke paint. Color, opacity, dash offset and width are
 * animatables that follow CurrentFrame. Miter limit, dash pattern, cap, join and kind are fixed
 * when the object is built. GetFramePaint samples the animated values at the current frame and
 * returns a new paint whose dash effect uses the prepared pattern.
 */
using CommunityToolkit.WinUI.Lottie.LottieData;
using MoreLinq;
using SkiaSharp;
using System.Linq;
using Valteno.SKLottie.Animatable;

namespace Valteno.SKLottie.Content
{
    public class SklSolidColorStroke : SklShapeLayerContent, IFramed
    {
        private readonly SolidColorStroke _solidColorStroke;
        private double _frame;

        public SklSolidColorStroke(SolidColorStroke solidColorStroke) : base(solidColorStroke)
        {
            _solidColorStroke = solidColorStroke;
            Color = new SklAnimatableColor(solidColorStroke.Color);
            Opacity = new SklAnimatableOpacity(solidColorStroke.Opacity);
            DashOffset = new SklAnimatableDouble(_solidColorStroke.DashOffset);
            StrokeWidth = new SklAnimatableDouble(_solidColorStroke.StrokeWidth);
            MiterLimit = _solidColorStroke.MiterLimit;
            // SkiaSharp dash intervals come as on/off pairs, so the pattern is made even here. A
            // single length is used for both dash and gap, so [4] becomes [4, 4].
            if (_solidColorStroke.DashPattern.Count == 1)
            {
                var dashLength = (float)_solidColorStroke.DashPattern[0];
                DashPattern = new[] { dashLength, dashLength };
            }
            else if (_solidColorStroke.DashPattern.Count > 0 && (_solidColorStroke.DashPattern.Count % 2) != 0)
            {
                // Any other odd count gets a float.MaxValue gap appended, so [4, 2, 1] becomes [4,
                // 2, 1, MaxValue] and the final dash is followed by a gap longer than any path.
                DashPattern = _solidColorStroke.DashPattern.Select(v => (float)v).Concat(new[] { float.MaxValue }).ToArray();
            }
            else
            {
                // Even counts, including an empty pattern, pass through unchanged apart from
                // conversion to float.
                DashPattern = _solidColorStroke.DashPattern.Select(v => (float)v).ToArray();
            }
        }

        public SklAnimatableColor Color { get; set; }
        public SklAnimatableOpacity Opacity { get; set; }
        public double MiterLimit { get; }
        public float[] DashPattern { get; }
        public SklAnimatableDouble DashOffset { get; }
        public SklAnimatableDouble StrokeWidth { get; }

        public ShapeStroke.ShapeStrokeKind StrokeKind => _solidColorStroke.StrokeKind;

        public ShapeStroke.LineCapType CapType => _solidColorStroke.CapType;

        public ShapeStroke.LineJoinType JoinType => _solidColorStroke.JoinType;

        public SKPaint GetFramePaint()
        {
            SKPaint sKPaint = new SKPaint();
            var color = Color.CurrentValue;
            sKPaint.Style = SKPaintStyle.Stroke;
            sKPaint.IsAntialias = true;
            // Width is read at the current frame, so it changes as the animation advances.
            sKPaint.StrokeWidth = (float)StrokeWidth.CurrentValue;
            sKPaint.StrokeCap = CapType.ToSKStrokeCap();
            // Channels in the range 0 to 1 are scaled to bytes. Alpha is further multiplied by the
            // current opacity, so color alpha 1 at opacity 0.25 gives 63.
            sKPaint.Color = new SKColor((byte)(color.R * 255),
                                             (byte)(color.G * 255),
                                             (byte)(color.B * 255),
                                             (byte)(color.A * Opacity.CurrentValue.Value * 255));
            sKPaint.StrokeCap = CapType.ToSKStrokeCap();
            sKPaint.StrokeJoin = JoinType.ToSKStrokeJoin();
            // The offset is sampled at the current frame, so animating it slides the dashes along
            // the path.
            sKPaint.PathEffect = SKPathEffect.CreateDash(DashPattern, (float)DashOffset.CurrentValue);
            return sKPaint;
        }

        public double CurrentFrame
        {
            get => _frame;
            set
            {
                // Only the four animated members take the frame; the fixed members do not depend
                // on time.
                _frame = value;
                Color.CurrentFrame = value;
                DashOffset.CurrentFrame = value;
                StrokeWidth.CurrentFrame = value;
                Opacity.CurrentFrame = value;
            }
        }
    }
}
