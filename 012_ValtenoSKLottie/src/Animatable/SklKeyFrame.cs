/*
 * Wraps a library key frame and exposes its frame and value, a settable spatial curve that the
 * vector interpolators follow, and a list of cubic-bezier easings built once at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.WinUI.Lottie.Animatables;
using Valteno.SKLottie.Easing;
using Valteno.SKLottie.FastBezier;

namespace Valteno.SKLottie.Animatable;

/// <summary>
/// The previous frame is optional. When it is given, its out-easing goes last in Easings, after
/// this frame's in, out and two spatial tangent entries. Null entries are dropped, so a frame with
/// only in and out easings and no previous frame yields two easings.
/// </summary>
public class SklKeyFrame<T>(KeyFrame<T> keyFrame, KeyFrame<T>? previous = null) where T : IEquatable<T>
{
    private readonly KeyFrame<T>? _previous = previous;

    /// <summary>
    /// Correctly generates the easings as they are stored on the object in lottie files.
    /// Based on https://github.com/lottie-animation-community/lottie-spec/issues/163
    /// </summary>
    public IReadOnlyCollection<IEasing> Easings { get; set; } = new[]
        {
            keyFrame.EasingIn, keyFrame.EasingOut, keyFrame.SpatialInTangent, keyFrame.SpatialOutTangent,
            previous?.EasingOut
        }.Where(v => v != null)
        .Select(v => new SklCubicBezierEasing(v!.ControlPoint1.X, v.ControlPoint1.Y, v.ControlPoint2.X,
            v.ControlPoint2.Y))
        .ToList();

    public double Frame => KeyFrame.Frame;
    public T Value => KeyFrame.Value;

    public CommunityToolkit.WinUI.Lottie.Animatables.KeyFrame<T> KeyFrame { get; } = keyFrame;

    /// <summary>
    /// When this is set, SklAnimatableVector2 and SklAnimatableVector3 take their point from this
    /// curve instead of blending the two values in a straight line.
    /// </summary>
    public Bezier3? SpatialBezier { get; set; }
}
