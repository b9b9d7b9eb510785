/*
 * Wraps a Lottie shape group. Factories fills its contents from the source items, taken in reverse
 * order. It also holds optional fill, solid stroke and round-corner wrappers and a required
 * transform. Setting CurrentFrame forwards the frame to each framed content item, then to
 * whichever of those extras are present, then to the transform.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.WinUI.Lottie.LottieData;
using MoreLinq;
using Valteno.SKLottie.Animatable;

namespace Valteno.SKLottie.Content;

public class SklShapeGroup : SklShapeLayerContent, IFramed, ISklShapeGroup
{
    private readonly ShapeGroup _shapeGroup;
    private double _frame;

    public List<SklShapeLayerContent> Contents { get; } = new();

    public SklShapeGroup(ShapeGroup shapeGroup)
        : base(shapeGroup)
    {
        _shapeGroup = shapeGroup;
        // The items are handed over in reverse of their source order, so Contents ends up in that
        // reversed order.
        var contents = _shapeGroup.Contents.Reverse();
        Factories.SetSklShapeGroupContents(this, contents);
    }

    public SklSolidColorStroke? SklSolidColorStroke { get; set; }

    public SklRoundCorners? SklRoundCorners { get; set; }

    public SklShapeFill? SklShapeFill { get; set; }

    /// <summary>
    /// It starts as null, despite the non-nullable type. It must be assigned before CurrentFrame is
    /// set, or the transform line in the setter throws.
    /// </summary>
    public SklTransform SklTransform { get; set; } = null!;

    public double CurrentFrame
    {
        get => _frame;
        set
        {
            _frame = value;
            // Only contents that implement IFramed receive the frame; other content types are
            // skipped.
            Contents
                .OfType<IFramed>()
                .ForEach(v => v.CurrentFrame = _frame);
            if (SklShapeFill != null) SklShapeFill.CurrentFrame = _frame;
            if (SklSolidColorStroke != null) SklSolidColorStroke.CurrentFrame = _frame;
            if (SklRoundCorners != null) SklRoundCorners.CurrentFrame = _frame;
            SklTransform.CurrentFrame = _frame;
        }
    }
}
