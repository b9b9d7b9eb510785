/*
 * Base for geometric shapes. It exposes the drawing direction from the source shape and makes each
 * subclass supply its own CurrentFrame handling.
 */
using CommunityToolkit.WinUI.Lottie.LottieData;
using Valteno.SKLottie.Animatable;

namespace Valteno.SKLottie.Content;

internal abstract class SklShape : SklShapeLayerContent, IFramed
{
    private readonly Shape _shape;
    /// <summary>
    /// Abstract so that each shape forwards the frame to its own animatable members.
    /// </summary>
    public abstract double CurrentFrame { get; set; }

    public SklShape(Shape shape)
        : base(shape)
    {
        _shape = shape;
    }

    public DrawingDirection DrawingDirection => _shape.DrawingDirection;
}
