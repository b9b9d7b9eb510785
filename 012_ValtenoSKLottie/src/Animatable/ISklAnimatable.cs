/*
 * Contracts for values that follow a frame number: setting CurrentFrame picks the frame, and
 * CurrentValue reads the result for that frame.
 */
using CommunityToolkit.WinUI.Lottie.Animatables;
using Valteno.SKLottie.Easing;
using Valteno.SKLottie.FastBezier;

namespace Valteno.SKLottie.Animatable;

internal interface IFramed
{
    double CurrentFrame { get; set; }
}

internal interface ISklAnimatable<out T> : ISklAnimatable
{
    T CurrentValue { get; }
    bool IsAnimated { get; }
}

internal interface ISklAnimatable : IFramed
{
    double AnimationStartFrame { get; set; }
}
