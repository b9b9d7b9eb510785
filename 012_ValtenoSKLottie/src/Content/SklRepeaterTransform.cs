/*
 * Extends the base transform wrapper with the repeater's animatable start and end opacities. Its
 * CurrentFrame override runs the base transform setter first, then moves both opacities to the
 * same frame.
 */
using CommunityToolkit.WinUI.Lottie.LottieData;
using Valteno.SKLottie.Animatable;

namespace Valteno.SKLottie.Content;

public class SklRepeaterTransform : SklTransform
{
    public SklRepeaterTransform(RepeaterTransform repeaterTransform) : base(repeaterTransform)
    {
        StartOpacity = new SklAnimatableOpacity(repeaterTransform.StartOpacity);
        EndOpacity = new SklAnimatableOpacity(repeaterTransform.EndOpacity);
    }

    public SklAnimatableOpacity StartOpacity { get; }
    
    public SklAnimatableOpacity EndOpacity { get; }

    public override double CurrentFrame
    {
        get => base.CurrentFrame;
        set
        {
            // Calling base first keeps the inherited transform values in step with the two
            // opacities.
            base.CurrentFrame = value;
            StartOpacity.CurrentFrame = value;
            EndOpacity.CurrentFrame = value;
        }
    }
}
