/*
 * Interpolates a 2D vector between two key frames. It follows key frame 2's spatial curve when one
 * is set, and otherwise moves in a straight line.
 */
using System.Collections.Generic;
using CommunityToolkit.WinUI.Lottie.Animatables;

namespace Valteno.SKLottie.Animatable;

internal class SklAnimatableVector2(Animatable<Vector2> animatable) : SklAnimatable<Vector2>(animatable)
{
    protected override Vector2 GetPercentValue(List<double> percentList, SklKeyFrame<Vector2> sklKeyFrame1,
        SklKeyFrame<Vector2> sklKeyFrame2)
    {
        if (sklKeyFrame2.SpatialBezier != null)
        {
            var newPoint = sklKeyFrame2.SpatialBezier.GetPointByT(percentList[0]);
            return new Vector2(newPoint.X, newPoint.Y);
        }

        // Linear case: going from (0,0) to (10,20) at 0.25 gives (2.5,5).
        return sklKeyFrame1.Value + (sklKeyFrame2.Value - sklKeyFrame1.Value) * percentList[0];
    }
}
