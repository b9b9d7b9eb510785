/*
 * Wraps a Lottie radial gradient fill. It adds animatable start and end points, gradient stops,
 * highlight length and highlight degrees to the opacity and fill type handled by SklShapeFill. The
 * construction rules for the points match the linear gradient. Setting CurrentFrame runs the base
 * setter first, then moves every gradient part to the same frame.
 */
using CommunityToolkit.WinUI.Lottie.LottieData;
using Valteno.SKLottie.Animatable;

namespace Valteno.SKLottie.Content;

internal class SklRadialGradientFill : SklShapeFill
{
    public SklRadialGradientFill(RadialGradientFill radialGradientFill)
        : base(radialGradientFill)
    {
        // The generic Animatable<Vector2> pattern is tested before AnimatableXY, so any value
        // matching the generic type takes the single-vector wrapper.
        switch (radialGradientFill.StartPoint)
        {
            case CommunityToolkit.WinUI.Lottie.Animatables.Animatable<CommunityToolkit.WinUI.Lottie.Animatables.Vector2>
                startPointV2:
                StartPoint = new SklAnimatableVector2(startPointV2);
                break;
            case CommunityToolkit.WinUI.Lottie.Animatables.AnimatableXY startPointVxy:
                StartPoint = new SklAnimatableXY(startPointVxy);
                break;
        }

        switch (radialGradientFill.EndPoint)
        {
            case CommunityToolkit.WinUI.Lottie.Animatables.Animatable<CommunityToolkit.WinUI.Lottie.Animatables.Vector2>
                endPointV2:
                EndPoint = new SklAnimatableVector2(endPointV2);
                break;
            case CommunityToolkit.WinUI.Lottie.Animatables.AnimatableXY endPointVxy:
                EndPoint = new SklAnimatableXY(endPointVxy);
                break;
        }

        GradientStops = new SklAnimatableSequenceGradientStop(radialGradientFill.GradientStops);
        // Highlight length and highlight degrees are plain animated numbers, so they use the
        // double wrapper.
        HighlightLength = new SklAnimatableDouble(radialGradientFill.HighlightLength);
        HighlightDegrees = new SklAnimatableDouble(radialGradientFill.HighlightDegrees);
    }

    public ISklAnimatable<CommunityToolkit.WinUI.Lottie.Animatables.Vector2> StartPoint { get; }

    public ISklAnimatable<CommunityToolkit.WinUI.Lottie.Animatables.Vector2> EndPoint { get; }

    public SklAnimatableSequenceGradientStop GradientStops { get; }

    public SklAnimatableDouble HighlightLength { get; }

    public SklAnimatableDouble HighlightDegrees { get; }

    public override double CurrentFrame
    {
        get => base.CurrentFrame;
        // The base setter runs first so the inherited opacity stays on the same frame as the
        // gradient geometry.
        set
        {
            base.CurrentFrame = value;
            StartPoint.CurrentFrame = value;
            EndPoint.CurrentFrame = value;
            GradientStops.CurrentFrame = value;
            HighlightLength.CurrentFrame = value;
            HighlightDegrees.CurrentFrame = value;
        }
    }
}
