/*
 * Wraps a Lottie ellipse as animatable diameter and position vectors. Setting CurrentFrame stores
 * the frame and passes it to both wrappers, so reading either one afterwards gives its value at
 * that frame.
 */
using CommunityToolkit.WinUI.Lottie.LottieData;
using Valteno.SKLottie.Animatable;

namespace Valteno.SKLottie.Content;

internal class SklEllipse : SklShape
{
    private double _frame;

    public SklEllipse(Ellipse ellipse)
        : base(ellipse)
    {
        Diameter = new SklAnimatableVector3(ellipse.Diameter);
        Position = new SklAnimatableVector3(ellipse.Position);
    }

    public override double CurrentFrame
    {
        get => _frame;
        // Both vectors must receive the same frame, or size and placement would come from
        // different moments.
        set
        {
            _frame = value;
            Diameter.CurrentFrame = _frame;
            Position.CurrentFrame = _frame;
        }
    }

    public SklAnimatableVector3 Diameter { get; }
    public SklAnimatableVector3 Position { get; }
}
