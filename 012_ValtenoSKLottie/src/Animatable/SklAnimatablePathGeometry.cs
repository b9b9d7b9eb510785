using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.WinUI.Lottie.Animatables;
using MoreLinq.Extensions;
using Valteno.SKLottie.Content;

namespace Valteno.SKLottie.Animatable;

public class SklAnimatablePathGeometry : SklAnimatable<SklPathGeometry>
{
    public SklAnimatablePathGeometry(
        CommunityToolkit.WinUI.Lottie.Animatables.Animatable<SklPathGeometry> animatable) : base(animatable)
    {
        // Every key frame gets the same number of bezier segments, otherwise the path won't close properly
        // and some intermediary frames would be distorted.
        if (animatable.KeyFrames.Any())
        {
            // Padding target is the largest segment count across all key frames, so after this
            // loop every frame has exactly that many segments.
            var maxCountOfSegments = animatable.KeyFrames.Max(v => v.Value.BezierSegments.Count);
            // Key frames are mutated in place, so the wrapped animatable sees the padded geometry
            // too.
            animatable.KeyFrames.Where(v => v.Value.BezierSegments.Count < maxCountOfSegments).ForEach(
                v =>
                {
                    // Padding repeats the last segment's end point (ControlPoint3) as a zero-length
                    // segment, so the visible outline is unchanged. Last() throws on a frame with no
                    // segments.
                    var lastSegment = v.Value.BezierSegments.Last();
                    while (v.Value.BezierSegments.Count < maxCountOfSegments)
                        v.Value.BezierSegments.Add(new BezierSegment(lastSegment.ControlPoint3,
                            lastSegment.ControlPoint3, lastSegment.ControlPoint3, lastSegment.ControlPoint3));
                });
        }
    }

    protected override SklPathGeometry GetPercentValue(List<double> percentList,
        SklKeyFrame<SklPathGeometry> sklKeyFrame1, SklKeyFrame<SklPathGeometry> sklKeyFrame2)
    {
        // Segments are paired by index and lerped with the eased fraction; e.g. 0 to 10 at 0.25
        // gives 2.5. ZipShortest drops extras if counts still differ. Closedness comes from the
        // first frame.
        return
            new SklPathGeometry(sklKeyFrame1.Value.BezierSegments.ZipShortest(sklKeyFrame2.Value.BezierSegments,
                    (first, second) => (first, second)).Select(
                    v => new BezierSegment(
                        v.Item1.ControlPoint0 + (v.Item2.ControlPoint0 - v.Item1.ControlPoint0) * percentList[0],
                        v.Item1.ControlPoint1 + (v.Item2.ControlPoint1 - v.Item1.ControlPoint1) * percentList[0],
                        v.Item1.ControlPoint2 + (v.Item2.ControlPoint2 - v.Item1.ControlPoint2) * percentList[0],
                        v.Item1.ControlPoint3 + (v.Item2.ControlPoint3 - v.Item1.ControlPoint3) * percentList[0]))
                .ToList(), sklKeyFrame1.Value.IsClosed);
    }
}
