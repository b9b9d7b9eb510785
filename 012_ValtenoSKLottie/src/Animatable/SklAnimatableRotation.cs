/*
 * Interpolates a rotation between two key frames linearly in degrees, using only the first
 * progress value.
 */
using System.Collections.Generic;
using CommunityToolkit.WinUI.Lottie.Animatables;

namespace Valteno.SKLottie.Animatable;

public class SklAnimatableRotation(Animatable<Rotation> rotation) : SklAnimatable<Rotation>(rotation)
{
    /// <summary>
    /// Degrees are not wrapped, so going from 350 to 10 at 0.5 gives 180.
    /// </summary>
    protected override Rotation GetPercentValue(List<double> percentList, SklKeyFrame<Rotation> sklKeyFrame1,
        SklKeyFrame<Rotation> sklKeyFrame2) =>
        Rotation.FromDegrees(sklKeyFrame1.Value.Degrees +
                             (sklKeyFrame2.Value.Degrees - sklKeyFrame1.Value.Degrees) * percentList[0]);
}
