/*
 * Holds the merge mode of a Lottie merge-paths item together with a list of shapes. Setting
 * CurrentFrame passes the frame on to each shape in that list.
 */
using System.Collections.Generic;
using CommunityToolkit.WinUI.Lottie.LottieData;
using Valteno.SKLottie.Animatable;

namespace Valteno.SKLottie.Content;

internal class SklMergePaths : SklShapeLayerContent, IFramed
{
    private readonly MergePaths _mergePaths;
    private double _currentFrame;

    /// <summary>
    /// Starts empty, and the constructor adds nothing; entries come from code that holds this
    /// instance.
    /// </summary>
    public List<SklShape> Shapes { get; } = new();

    public SklMergePaths(MergePaths mergePaths)
        : base(mergePaths)
    {
        _mergePaths = mergePaths;
    }

    public MergePaths.MergeMode Mode => _mergePaths.Mode;

    public double CurrentFrame
    {
        get => _currentFrame;
        set
        {
            _currentFrame = value;
            // Shapes added after this setter runs get no frame until CurrentFrame is set again.
            Shapes.ForEach(v => v.CurrentFrame = value);
        }
    }
}
