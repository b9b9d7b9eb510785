/*
 * Interpolates a 3D vector between two key frames. It follows key frame 2's spatial curve when one
 * is set, and otherwise moves in a straight line.
 */
using System.Collections.Generic;
using CommunityToolkit.WinUI.Lottie.Animatables;

namespace Valteno.SKLottie.Animatable;

internal class SklAnimatableVector3(Animatable<Vector3> animatable) : SklAnimatable<Vector3>(animatable)
{
    protected override Vector3 GetPercentValue(List<double> percentList, SklKeyFrame<Vector3> sklKeyFrame1,
        SklKeyFrame<Vector3> sklKeyFrame2)
    {
        if (sklKeyFrame2.SpatialBezier != null)
        {
            var newPoint = sklKeyFrame2.SpatialBezier.GetPointByT(percentList[0]);
            return new Vector3(newPoint.X, newPoint.Y, newPoint.Z);
        }

        // Linear case: going from (0,0,0) to (4,8,12) at 0.5 gives (2,4,6).
        return sklKeyFrame1.Value + (sklKeyFrame2.Value - sklKeyFrame1.Value) * percentList[0];
    }
}
