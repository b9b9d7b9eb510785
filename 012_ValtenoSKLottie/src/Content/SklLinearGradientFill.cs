/*
 * Wraps a Lottie linear gradient fill so it can be evaluated frame by frame. It adds animatable
 * start and end points and gradient stops to the opacity and fill type handled by SklShapeFill.
 * One CurrentFrame assignment moves every part of the gradient to the same frame.
 */
using CommunityToolkit.WinUI.Lottie.LottieData;
using Valteno.SKLottie.Animatable;

namespace Valteno.SKLottie.Content;

internal class SklLinearGradientFill : SklShapeFill
{
    public SklLinearGradientFill(LinearGradientFill linearGradientFill)
        : base(linearGradientFill)
    {
        // The source point can be a single animated 2D vector or separate animated X and Y values.
        // Each form gets its own wrapper, and both are exposed through the same
        // ISklAnimatable<Vector2> interface.
        switch (linearGradientFill.StartPoint)
        {
            case CommunityToolkit.WinUI.Lottie.Animatables.AnimatableVector2 startPointV2:
                StartPoint = new SklAnimatableVector2(startPointV2);
                break;
            case CommunityToolkit.WinUI.Lottie.Animatables.AnimatableXY startPointVxy:
                StartPoint = new SklAnimatableXY(startPointVxy);
                break;
        }

        switch (linearGradientFill.EndPoint)
        {
            case CommunityToolkit.WinUI.Lottie.Animatables.AnimatableVector2 endPointV2:
                EndPoint = new SklAnimatableVector2(endPointV2);
                break;
            case CommunityToolkit.WinUI.Lottie.Animatables.AnimatableXY endPointVxy:
                EndPoint = new SklAnimatableXY(endPointVxy);
                break;
        }

        GradientStops = new SklAnimatableSequenceGradientStop(linearGradientFill.GradientStops);
    }

    public ISklAnimatable<CommunityToolkit.WinUI.Lottie.Animatables.Vector2> StartPoint { get; }

    public ISklAnimatable<CommunityToolkit.WinUI.Lottie.Animatables.Vector2> EndPoint { get; }

    public SklAnimatableSequenceGradientStop GradientStops { get; }

    public override double CurrentFrame
    {
        get => base.CurrentFrame;
        // The base setter is called first so the inherited opacity uses the same frame as the
        // points and stops.
        set
        {
            base.CurrentFrame = value;
            StartPoint.CurrentFrame = value;
            EndPoint.CurrentFrame = value;
            GradientStops.CurrentFrame = value;
        }
    }
}
