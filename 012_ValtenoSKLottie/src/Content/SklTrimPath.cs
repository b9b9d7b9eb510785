/*
 * Holds a trim path's animated start, end and offset, and advances all three together when
 * CurrentFrame is set. The trim type is passed through from the source unchanged.
 * SklAnimatableTrim interpolates trim values linearly between key frames.
 */
using CommunityToolkit.WinUI.Lottie.Animatables;
using CommunityToolkit.WinUI.Lottie.LottieData;
using System.Collections.Generic;
using Valteno.SKLottie.Animatable;

namespace Valteno.SKLottie.Content
{
    internal class SklTrimPath : SklShapeLayerContent, IFramed
    {
        private double _frame;
        private readonly TrimPath _trimPath;

        public SklTrimPath(TrimPath trimPath) : base(trimPath)
        {
            _trimPath = trimPath;
            Start = new SklAnimatableTrim(trimPath.Start);
            End = new SklAnimatableTrim(trimPath.End);
            // The offset is wrapped as a rotation animatable rather than as a trim.
            Offset = new SklAnimatableRotation(trimPath.Offset);
        }

        public double CurrentFrame
        {
            get => _frame;
            set
            {
                _frame = value;
                Start.CurrentFrame = value;
                End.CurrentFrame = value;
                Offset.CurrentFrame = value;
            }
        }

        public SklAnimatableTrim Start { get; }

        public SklAnimatableTrim End { get; }

        public SklAnimatableRotation Offset { get; }

        public TrimPath.TrimType TrimPathType => _trimPath.TrimPathType;
    }

    internal class SklAnimatableTrim : SklAnimatable<Trim>
    {
        public SklAnimatableTrim(Animatable<Trim> animatable) : base(animatable)
        {
        }

        public double Percent { get; set; }
        public double Value { get; set; }

        protected override Trim GetPercentValue(List<double> percentList, SklKeyFrame<Trim> sklKeyFrame1, SklKeyFrame<Trim> sklKeyFrame2)
        {
            // Blends the underlying trim numbers with the first eased fraction and wraps the
            // result back into a Trim; for example, 0 to 0.8 at 0.25 gives 0.2.
            return Trim.FromFloat(sklKeyFrame1.Value.Value + (sklKeyFrame2.Value.Value - sklKeyFrame1.Value.Value) * percentList[0]);
        }

    }
}
