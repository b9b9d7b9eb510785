/*
 * Animates a 2D point through two separate scalar animatables that share one frame. The
 * CurrentFrame setter forwards each frame to both X and Y. CurrentValue combines their current
 * values, and returns the source's stored initial value when the source reports no animation.
 * IsAnimated is true if either channel moves.
 */
using System;
using System.Linq;
using CommunityToolkit.WinUI.Lottie.Animatables;

namespace Valteno.SKLottie.Animatable;

internal class SklAnimatableXY : ISklAnimatable<Vector2>
{
    private readonly AnimatableXY _animatableXy;
    private double _currentFrame;

    public SklAnimatableXY(AnimatableXY animatableXY)
    {
        _animatableXy = animatableXY;
        X = new SklAnimatableDouble(animatableXY.X);
        Y = new SklAnimatableDouble(animatableXY.Y);
        InitialValue = _animatableXy.InitialValue;
        IsAnimated = X.IsAnimated || Y.IsAnimated;
        // The start frame is seeded from X and lowered to Y's start only when Y is animated, so an
        // X start of 10 and an animated Y starting at 4 give 4.
        AnimationStartFrame = X.AnimationStartFrame;
        if (Y.IsAnimated)
            AnimationStartFrame = Math.Min(AnimationStartFrame, Y.AnimationStartFrame);
    }

    public SklAnimatableDouble X { get; }

    public SklAnimatableDouble Y { get; }


    public bool IsAnimated { get; }
    public double AnimationStartFrame { get; set; }
    public Vector2 InitialValue { get; }

    public double CurrentFrame
    {
        get => _currentFrame;
        set
        {
            _currentFrame = value;
            X.CurrentFrame = value;
            Y.CurrentFrame = value;
        }
    }

    public Vector2 CurrentValue
    {
        get
        {
            if (!_animatableXy.IsAnimated) return _animatableXy.InitialValue;
            return new Vector2(X.CurrentValue, Y.CurrentValue);
        }
    }
}
