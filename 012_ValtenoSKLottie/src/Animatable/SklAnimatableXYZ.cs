/*
 * Animates a 3D point through three separate scalar animatables that share one frame. The
 * CurrentFrame setter pushes each frame to X, Y and Z. CurrentValue combines the three channel
 * values, and returns the source's initial value when the source is not animated. IsAnimated is
 * true if any channel moves.
 */
using System;
using CommunityToolkit.WinUI.Lottie.Animatables;

namespace Valteno.SKLottie.Animatable;

internal class SklAnimatableXYZ : ISklAnimatable<Vector3>
{
    private readonly AnimatableXYZ _animatableXyz;
    private double _currentFrame;

    public SklAnimatableXYZ(AnimatableXYZ animatableXYZ)
    {
        _animatableXyz = animatableXYZ;
        X = new SklAnimatableDouble(animatableXYZ.X);
        Y = new SklAnimatableDouble(animatableXYZ.Y);
        Z = new SklAnimatableDouble(animatableXYZ.Z);
        InitialValue = _animatableXyz.InitialValue;
        IsAnimated = X.IsAnimated || Y.IsAnimated || Z.IsAnimated;
        // double.MaxValue acts as an empty minimum when X is static but another channel moves. For
        // example, a static X reporting 0 and an animated Y starting at 12 give a start of 12, not
        // 0. When no channel is animated, X's value is kept.
        AnimationStartFrame = X.IsAnimated || !IsAnimated ? X.AnimationStartFrame : double.MaxValue;
        // Only animated channels can lower the start frame, so Y and Z are checked separately
        // against the X start; a static X seeds it only when no channel is animated.
        if (Y.IsAnimated)
            AnimationStartFrame = Math.Min(AnimationStartFrame, Y.AnimationStartFrame);
        if (Z.IsAnimated)
            AnimationStartFrame = Math.Min(AnimationStartFrame, Z.AnimationStartFrame);
    }

    public SklAnimatableDouble X { get; }

    public SklAnimatableDouble Y { get; }

    public SklAnimatableDouble Z { get; }
    public double AnimationStartFrame { get; set; }

    public Vector3 InitialValue { get; }

    public bool IsAnimated { get; }

    public double CurrentFrame
    {
        get => _currentFrame;
        set
        {
            _currentFrame = value;
            X.CurrentFrame = value;
            Y.CurrentFrame = value;
            Z.CurrentFrame = value;
        }
    }

    public Vector3 CurrentValue
    {
        get
        {
            if (!_animatableXyz.IsAnimated) return _animatableXyz.InitialValue;
            return new Vector3(X.CurrentValue, Y.CurrentValue, Z.CurrentValue);
        }
    }
}
