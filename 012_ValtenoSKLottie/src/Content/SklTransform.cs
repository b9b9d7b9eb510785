/*
 * Gathers a layer transform's animated anchor, position, scale, rotation and opacity, and exposes
 * the earliest frame at which any of them starts animating. Position and scale can arrive either
 * as a single vector animatable or as separate X/Y/Z animatables, so the wrapper is chosen by
 * runtime type. Setting CurrentFrame forwards the frame to all five parts so their current values
 * can be read together.
 */
using CommunityToolkit.WinUI.Lottie.Animatables;
using CommunityToolkit.WinUI.Lottie.LottieData;
using System;
using Valteno.SKLottie.Animatable;

namespace Valteno.SKLottie.Content
{
    public class SklTransform : ISklAnimatable, IFramed
    {
        private readonly Transform _transform;
        private double _currentFrame;

        public SklTransform(Transform transform)
        {
            _transform = transform;
            // The whole-vector form is tried first, then the split X/Y/Z form; scale is handled
            // the same way below.
            if (transform.Position is Animatable<Vector3> vector3)
            {
                Position = new SklAnimatableVector3(vector3);
            }
            else if (transform.Position is AnimatableXYZ vector3XYZ)
            {
                Position = new SklAnimatableXYZ(vector3XYZ);
            }

            if (transform.ScalePercent is Animatable<Vector3> scalePercentVector3)
            {
                ScalePercent = new SklAnimatableVector3(scalePercentVector3);
            }
            else if (transform.ScalePercent is AnimatableXYZ scalePercentVector3XYZ)
            {
                ScalePercent = new SklAnimatableXYZ(scalePercentVector3XYZ);
            }


            Opacity = new SklAnimatableOpacity(transform.Opacity);
            Rotation = new SklAnimatableRotation(transform.Rotation);
            // Anchor is cast directly, so only the whole-vector form is accepted here.
            Anchor = new SklAnimatableVector3((Animatable<Vector3>)transform.Anchor);
            // A static position seeds the minimum only when no other part is animated, so its
            // default start of 0 does not hide a later start of an animated part.
            AnimationStartFrame = Position.IsAnimated || !(ScalePercent.IsAnimated || Opacity.IsAnimated || Rotation.IsAnimated || Anchor.IsAnimated)
                ? Position.AnimationStartFrame : double.MaxValue;
            // Each animated part lowers the start to its own first key frame, and static parts are
            // skipped. For example, a static position with opacity starting at 12 and rotation at
            // 20 begins at double.MaxValue and ends at 12. If nothing is animated, none of these
            // checks runs and the position's start stands.
            if (ScalePercent.IsAnimated)
            {
                AnimationStartFrame = Math.Min(AnimationStartFrame, ScalePercent.AnimationStartFrame);
            }

            if (Opacity.IsAnimated)
            {
                AnimationStartFrame = Math.Min(AnimationStartFrame, Opacity.AnimationStartFrame);
            }

            if (Rotation.IsAnimated)
            {
                AnimationStartFrame = Math.Min(AnimationStartFrame, Rotation.AnimationStartFrame);
            }

            if (Anchor.IsAnimated)
            {
                AnimationStartFrame = Math.Min(AnimationStartFrame, Anchor.AnimationStartFrame);
            }
        }

        internal ISklAnimatable<Vector3> Anchor { get; set; }

        /// <summary>
        /// Typed as the interface because it may hold either the whole-vector wrapper or the split
        /// X/Y/Z wrapper.
        /// </summary>
        internal ISklAnimatable<Vector3> Position { get; set; }

        internal ISklAnimatable<Vector3> ScalePercent { get; set; }

        internal SklAnimatableOpacity Opacity { get; set; }

        internal SklAnimatableRotation Rotation { get; set; }

        /// <summary>
        /// Read by layer collection assets to decide whether a layer's frame is offset by its
        /// in-point.
        /// </summary>
        public double AnimationStartFrame { get; set; }

        /// <summary>
        /// Virtual so a subtype can extend what a frame change updates.
        /// </summary>
        public virtual double CurrentFrame
        {
            get => _currentFrame;
            set
            {
                _currentFrame = value;
                Position.CurrentFrame = _currentFrame;
                ScalePercent.CurrentFrame = _currentFrame;
                Rotation.CurrentFrame = _currentFrame;
                Anchor.CurrentFrame = _currentFrame;
                Opacity.CurrentFrame = _currentFrame;
            }
        }
        public override string ToString()
        {
            return $"Anchor:{Anchor}   Position:{Position}   ScalePercent:{ScalePercent}   Rotation:{Rotation}   Opacity:{Opacity}";
        }
    }
}
