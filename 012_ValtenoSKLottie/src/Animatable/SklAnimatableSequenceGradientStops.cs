using CommunityToolkit.WinUI.Lottie.Animatables;

namespace Valteno.SKLottie.Animatable;

/// <summary>
/// Relies entirely on base-class behaviour; no interpolation override is defined here.
/// </summary>
internal class SklAnimatableSequenceGradientStop(Animatable<Sequence<GradientStop>> animatable)
    : SklAnimatable<Sequence<GradientStop>>(animatable)
{
}
