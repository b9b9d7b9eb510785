/*
 * Wraps a Lottie rectangle as animatable roundness, size and position. Setting CurrentFrame moves
 * all three to the given frame.
 */
using CommunityToolkit.WinUI.Lottie.LottieData;
using Valteno.SKLottie.Animatable;

namespace Valteno.SKLottie.Content;

internal class SklRectangle : SklShape, IFramed
{
    private double _frame;
    private readonly Rectangle _rectangle;

    public SklRectangle(Rectangle rectangle)
        : base(rectangle)
    {
        _rectangle = rectangle;
        // This reads _rectangle, so it depends on the field being assigned on the line above.
        // Moving the assignment below would make this line read null.
        Roundness = new SklAnimatableDouble(_rectangle.Roundness);
        Size = new SklAnimatableVector3(rectangle.Size);
        Position = new SklAnimatableVector3(rectangle.Position);
    }

    public override double CurrentFrame
    {
        get => _frame;
        set
        {
            _frame = value;
            Roundness.CurrentFrame = value;
            // Size and position use vector wrappers like the ellipse, so consumers can handle both
            // kinds of shape in the same way.
            Size.CurrentFrame = value;
            Position.CurrentFrame = value;
        }
    }

    public SklAnimatableDouble Roundness { get; }

    public SklAnimatableVector3 Size { get; }

    public SklAnimatableVector3 Position { get; }
}
