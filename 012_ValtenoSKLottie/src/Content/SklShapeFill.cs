/*
 * Base wrapper for Lottie fills. It turns the source fill rule into a SkiaSharp SKPathFillType
 * once, at construction, and keeps opacity animatable. The virtual CurrentFrame lets gradient
 * subclasses add their own members to a frame change.
 */
using System;
using CommunityToolkit.WinUI.Lottie.LottieData;
using SkiaSharp;
using Valteno.SKLottie.Animatable;

namespace Valteno.SKLottie.Content;

public abstract class SklShapeFill : SklShapeLayerContent, IFramed
{
    private readonly ShapeFill _shapeFill;
    private double _currentFrame;

    public SklShapeFill(ShapeFill shapeFill)
        : base(shapeFill)
    {
        _shapeFill = shapeFill;
        Opacity = new SklAnimatableOpacity(_shapeFill.Opacity);
        // EvenOdd, Winding and InverseWinding map one-to-one. Any other value throws
        // ArgumentOutOfRangeException, so the fill is never constructed.
        FillType = _shapeFill.FillType switch
        {
            ShapeFill.PathFillType.EvenOdd => SKPathFillType.EvenOdd,
            ShapeFill.PathFillType.Winding => SKPathFillType.Winding,
            ShapeFill.PathFillType.InverseWinding => SKPathFillType.InverseWinding,
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    public SklAnimatableOpacity Opacity { get; }

    public SKPathFillType FillType { get; }
    
    public ShapeFill.ShapeFillKind FillKind => _shapeFill.FillKind;

    /// <summary>
    /// Virtual so subclasses can call this setter and then forward the frame to their own members.
    /// </summary>
    public virtual double CurrentFrame
    {
        get => _currentFrame;
        set
        {
            _currentFrame = value;
            Opacity.CurrentFrame = value;
        }
    }
}
