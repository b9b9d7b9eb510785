/*
 * Wraps a Lottie mask for per-frame use. Its path keyframes are converted to Skia path geometry,
 * and its opacity is kept animatable. Inverted, Name and Mode are read straight from the source
 * mask. Setting CurrentFrame moves the path and the opacity together.
 */
using CommunityToolkit.WinUI.Lottie.LottieData;
using Valteno.SKLottie.Animatable;

namespace Valteno.SKLottie.Content;

internal class SklMask : IFramed
{
    private readonly Mask _mask;
    private double _currentFrame;

    public SklMask(Mask mask)
    {
        _mask = mask;
        // The conversion runs once, here, so frame changes later only select among geometry that
        // is already converted.
        Points = new SklAnimatablePathGeometry(
            Factories.AnimatableConvert(mask.Points, Factories.ToSklPathGeometry)
        );
        Opacity = new SklAnimatableOpacity(mask.Opacity);
    }

    public bool Inverted => _mask.Inverted;

    public SklAnimatablePathGeometry Points { get; }

    public SklAnimatableOpacity Opacity { get; }

    public string Name => _mask.Name;
    public Mask.MaskMode Mode => _mask.Mode;

    public double CurrentFrame
    {
        get => _currentFrame;
        set
        {
            _currentFrame = value;
            Points.CurrentFrame = value;
            Opacity.CurrentFrame = value;
        }
    }
}
