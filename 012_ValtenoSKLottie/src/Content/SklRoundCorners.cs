/*
 * Wraps a Lottie round-corners modifier as one animatable radius. Setting CurrentFrame stores the
 * frame and forwards it to that radius.
 */
using CommunityToolkit.WinUI.Lottie.LottieData;
using Valteno.SKLottie.Animatable;

namespace Valteno.SKLottie.Content;

public class SklRoundCorners : SklShapeLayerContent, IFramed
{
    private readonly RoundCorners _roundCorners;
    private double _currentFrame;

    public SklRoundCorners(RoundCorners roundCorners)
        : base(roundCorners)
    {
        _roundCorners = roundCorners;
        // The radius is wrapped once here; later frame changes only re-evaluate it.
        Radius = new SklAnimatableDouble(_roundCorners.Radius);
    }

    public SklAnimatableDouble Radius { get; }

    public double CurrentFrame
    {
        get => _currentFrame;
        set
        {
            _currentFrame = value;
            Radius.CurrentFrame = _currentFrame;
        }
    }
}
