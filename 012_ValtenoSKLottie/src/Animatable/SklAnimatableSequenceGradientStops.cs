/*
 * Blends the gradient stop sequences of two key frames for one progress value, building new stops
 * whose offset and colour or opacity move linearly toward the later frame.
 */
using CommunityToolkit.WinUI.Lottie.Animatables;
using MoreLinq.Extensions;

namespace Valteno.SKLottie.Animatable;

/// <summary>
/// Gradient stops paired by index and blended in offset and colour or opacity; a pair of different kinds keeps the
/// earlier stop.
/// </summary>
internal class SklAnimatableSequenceGradientStop(Animatable<Sequence<GradientStop>> animatable)
    : SklAnimatable<Sequence<GradientStop>>(animatable)
{
    protected override Sequence<GradientStop> GetPercentValue(List<double> percentList,
        SklKeyFrame<Sequence<GradientStop>> sklKeyFrame1, SklKeyFrame<Sequence<GradientStop>> sklKeyFrame2)
    {
        // Only the first progress value is used, for offsets, colours and opacities alike.
        var p = percentList[0];
        // ZipShortest stops at the shorter sequence, so three stops blended with two give two
        // stops. Each colour channel blends on its own; for example, alpha going from 0 to 255 at
        // 0.5 gives 127.5.
        return new Sequence<GradientStop>(sklKeyFrame1.Value.ZipShortest(sklKeyFrame2.Value, (first, second) =>
            (first, second) switch
            {
                (ColorGradientStop c1, ColorGradientStop c2) => new ColorGradientStop(
                    c1.Offset + (c2.Offset - c1.Offset) * p,
                    Color.FromArgb(c1.Color.A + (c2.Color.A - c1.Color.A) * p, c1.Color.R + (c2.Color.R - c1.Color.R) * p,
                        c1.Color.G + (c2.Color.G - c1.Color.G) * p, c1.Color.B + (c2.Color.B - c1.Color.B) * p)),
                (OpacityGradientStop o1, OpacityGradientStop o2) => new OpacityGradientStop(
                    o1.Offset + (o2.Offset - o1.Offset) * p,
                    Opacity.FromFloat(o1.Opacity.Value + (o2.Opacity.Value - o1.Opacity.Value) * p)),
                _ => first
            }));
    }
}
