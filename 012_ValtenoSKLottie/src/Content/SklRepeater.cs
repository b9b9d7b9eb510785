/*
 * Wraps a Lottie repeater as an animatable copy count, an animatable offset and a repeater
 * transform. Setting CurrentFrame stores the frame and forwards it to all three, so every value is
 * read at the same moment.
 */
using CommunityToolkit.WinUI.Lottie.LottieData;
using Valteno.SKLottie.Animatable;

namespace Valteno.SKLottie.Content;

public class SklRepeater : SklShapeLayerContent, IFramed
{
    private readonly Repeater _repeater;
    private double _currentFrame;

    public SklRepeater(Repeater repeater)
        : base(repeater)
    {
        _repeater = repeater;
        Count = new SklAnimatableDouble(_repeater.Count);
        Offset = new SklAnimatableDouble(_repeater.Offset);
        // The transform gets its own wrapper, which adds start and end opacity on top of the base
        // transform.
        RepeaterTransform = new SklRepeaterTransform(_repeater.Transform);
    }

    public SklAnimatableDouble Count { get; }

    public SklAnimatableDouble Offset { get; }

    public SklRepeaterTransform RepeaterTransform { get; }

    public double CurrentFrame
    {
        get => _currentFrame;
        set
        {
            // The stored field is forwarded rather than value; both hold the same number at this
            // point.
            _currentFrame = value;
            Count.CurrentFrame = _currentFrame;
            Offset.CurrentFrame = _currentFrame;
            RepeaterTransform.CurrentFrame = _currentFrame;
        }
    }
}
