/*
 * Wraps a Lottie path shape. Its path data is converted once to Skia path geometry, and setting
 * CurrentFrame selects the geometry for that frame.
 */
using CommunityToolkit.WinUI.Lottie.LottieData;
using Valteno.SKLottie.Animatable;

namespace Valteno.SKLottie.Content;

internal class SklPath : SklShape, IFramed
{
    private double _frame;

    public SklPath(CommunityToolkit.WinUI.Lottie.LottieData.Path path)
        : base(path)
    {
        // The conversion goes through the same Factories helpers that mask points use.
        Data = new SklAnimatablePathGeometry(
            Factories.AnimatableConvert(path.Data, Factories.ToSklPathGeometry)
        );
    }

    public override double CurrentFrame
    {
        get => _frame;
        set
        {
            _frame = value;
            Data.CurrentFrame = value;
        }
    }

    public SklAnimatablePathGeometry Data { get; }
}
