/*
 * Turns a Lottie animatable into a value that can be sampled at any frame. The constructor pairs
 * each key frame with the one before it. Setting CurrentFrame and then reading CurrentValue finds
 * the pair around that frame, turns the position between them into eased percentages and hands
 * these to a subclass, which blends the two key values. The subclasses differ only in that blend:
 * bool and enum values hold the earlier key, while colors, doubles and opacities are interpolated
 * linearly using the first eased percentage.
 */
using CommunityToolkit.WinUI.Lottie.Animatables;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Linq;
using Valteno.SKLottie.Easing;

namespace Valteno.SKLottie.Animatable
{
    public abstract class SklAnimatable<T> : ISklAnimatable<T> where T : IEquatable<T>
    {
        /// <summary>
        /// Key frame 1 is the earlier key and key frame 2 the later one; the overrides shown read
        /// either the first fraction or none at all.
        /// </summary>
        protected abstract T GetPercentValue(List<double> percentList,
            SklKeyFrame<T> sklKeyFrame1, SklKeyFrame<T> sklKeyFrame2);

        /// <summary>
        /// Stays empty when the source has no key frames.
        /// </summary>
        public List<SklKeyFrame<T>> SklKeyFramesList { get; private set; } = new List<SklKeyFrame<T>>();

        public SklAnimatable(Animatable<T> animatable)
        {
            Animatable = animatable;
            if (animatable.KeyFrames.Any())
            {
                // WindowRight(2) yields a one-element window for the first key frame and then
                // [previous, current] for each later one. Every entry after the first is therefore
                // built from its own key frame plus the one before it.
                SklKeyFramesList = animatable.KeyFrames.WindowRight(2).Select(v => v.Count != 1 ? new SklKeyFrame<T>(v[1], v[0]) : new SklKeyFrame<T>(v[0])).ToList();
                // When there are no key frames this keeps its default of 0.
                AnimationStartFrame = SklKeyFramesList.First().Frame;
            }
        }

        public Animatable<T> Animatable { get; }

        public double CurrentFrame { get; set; }
        public double AnimationStartFrame { get; set; }
        public T InitialValue => Animatable.InitialValue;

        public bool IsAnimated => Animatable.IsAnimated;

        public bool IsAlways(T value) => Animatable.IsAlways(value);

        public bool IsEver(T value) => Animatable.IsEver(value);

        public bool IsEverNot(T value) => Animatable.IsEverNot(value);

        public T CurrentValue => FrameValue(CurrentFrame);

        protected T FrameValue(double frame)
        {
            if (!IsAnimated)
            {
                return InitialValue;
            }

            // At or past the last key, the last value is held.
            if (frame >= SklKeyFramesList.Last().Frame)
            {
                return SklKeyFramesList.Last().Value;
            }
            // Gets the first key at or after the frame; because the frame is below the last key's
            // frame, a match always exists. Index 0 means the frame is at or before the first key,
            // and that case returns the initial value.
            var startKeyFrameIndex = SklKeyFramesList.FindIndex(v => v.Frame >= frame);
            if (startKeyFrameIndex <= 0)
            {
                return InitialValue;
            }

            var sklKeyFrame1 = SklKeyFramesList[startKeyFrameIndex - 1];
            var sklKeyFrame2 = SklKeyFramesList[startKeyFrameIndex];
            // A frame within 0.0001 of either neighbouring key snaps to that key's value without
            // interpolating.
            if (Math.Abs(frame - sklKeyFrame1.Frame) < .0001)
            {
                return sklKeyFrame1.KeyFrame.Value;
            }
            if (Math.Abs(frame - sklKeyFrame2.Frame) < .0001)
            {
                return sklKeyFrame2.KeyFrame.Value;
            }

            return GetFrameValue(frame, sklKeyFrame1, sklKeyFrame2);
        }

        private T GetFrameValue(double frame, SklKeyFrame<T> sklKeyFrame1, SklKeyFrame<T> sklKeyFrame2)
        {
            // With keys in frame order, key 1 lies strictly before the frame and key 2 strictly
            // after it, so the divisor is positive and percent falls between 0 and 1. For example,
            // keys at 10 and 20 sampled at 15 give 0.5.
            var percent = (frame - sklKeyFrame1.Frame) / (sklKeyFrame2.Frame - sklKeyFrame1.Frame);
            var percentList = new List<double>();
            // Easings come from the later key, which governs the segment leading into it. Each
            // easing maps the same linear percent, giving one entry per easing; without easings
            // the list holds only the raw percent.
            if (sklKeyFrame2.Easings.Any())
            {
                percentList = sklKeyFrame2.Easings.Select(v => v.Easing(percent)).ToList();
            }
            else
            {
                percentList.Add(percent);
            }
            return GetPercentValue(percentList, sklKeyFrame1, sklKeyFrame2);
        }

        public override string ToString()
        {
            return Animatable.ToString();
        }
    }

    public class SklAnimatableBool : SklAnimatable<bool>
    {
        public SklAnimatableBool(Animatable<bool> animatable) : base(animatable)
        {
        }

        protected override bool GetPercentValue(List<double> percentList, SklKeyFrame<bool> sklKeyFrame1, SklKeyFrame<bool> sklKeyFrame2)
        {
            // Steps rather than blends: the earlier key's value holds until the next key is
            // reached.
            return sklKeyFrame1.Value;
        }
    }
    public class SklAnimatableColor : SklAnimatable<Color>
    {
        public SklAnimatableColor(Animatable<Color> animatable) : base(animatable)
        {
        }

        protected override Color GetPercentValue(List<double> percentList,
            SklKeyFrame<Color> sklKeyFrame1, SklKeyFrame<Color> sklKeyFrame2)
        {
            // Each channel blends separately with the first fraction; for example, R going from
            // 0.2 to 0.6 at 0.5 gives 0.4.
            var a = sklKeyFrame1.Value.A + (sklKeyFrame2.Value.A - sklKeyFrame1.Value.A) * percentList[0];
            var r = sklKeyFrame1.Value.R + (sklKeyFrame2.Value.R - sklKeyFrame1.Value.R) * percentList[0];
            var g = sklKeyFrame1.Value.G + (sklKeyFrame2.Value.G - sklKeyFrame1.Value.G) * percentList[0];
            var b = sklKeyFrame1.Value.B + (sklKeyFrame2.Value.B - sklKeyFrame1.Value.B) * percentList[0];
            return Color.FromArgb(a, r, g, b);
        }
    }

    public class SklAnimatableDouble : SklAnimatable<double>
    {
        public SklAnimatableDouble(Animatable<double> animatable) : base(animatable)
        {
        }

        protected override double GetPercentValue(List<double> percentList, SklKeyFrame<double> sklKeyFrame1, SklKeyFrame<double> sklKeyFrame2)
        {
            // For example, 2 to 6 at 0.5 gives 4.
            return sklKeyFrame1.Value + (sklKeyFrame2.Value - sklKeyFrame1.Value) * percentList[0];
        }
    }
    public class SklAnimatableEnum<T> : SklAnimatable<Enum<T>>
        where T : struct, IComparable
    {
        public SklAnimatableEnum(Animatable<Enum<T>> animatable) : base(animatable)
        {
        }

        protected override Enum<T> GetPercentValue(List<double> percentList, SklKeyFrame<Enum<T>> sklKeyFrame1, SklKeyFrame<Enum<T>> sklKeyFrame2)
        {
            // Like the bool case, this holds the earlier key's value with no blending.
            return sklKeyFrame1.Value;
        }
    }
    public class SklAnimatableOpacity : SklAnimatable<Opacity>
    {
        public SklAnimatableOpacity(Animatable<Opacity> animatable) : base(animatable)
        {
        }

        protected override Opacity GetPercentValue(List<double> percentList, SklKeyFrame<Opacity> sklKeyFrame1, SklKeyFrame<Opacity> sklKeyFrame2)
        {
            // Blends the underlying opacity numbers and wraps the result back into an Opacity.
            return Opacity.FromFloat(sklKeyFrame1.Value.Value + (sklKeyFrame2.Value.Value - sklKeyFrame1.Value.Value) * percentList[0]);
        }
    }
}
