/*
 * Base for every shape-layer content wrapper. It keeps the source Lottie object and reads blend
 * mode, names, content type and object type from it. IsVisible is the only state the wrapper holds
 * itself.
 */
using CommunityToolkit.WinUI.Lottie.LottieData;

namespace Valteno.SKLottie.Content;

public abstract class SklShapeLayerContent
{
    protected SklShapeLayerContent(ShapeLayerContent shapeLayerContent)
    {
        ShapeLayerContent = shapeLayerContent;
    }

    protected ShapeLayerContent ShapeLayerContent { get; }

    public BlendMode BlendMode => ShapeLayerContent.BlendMode;

    public string MatchName => ShapeLayerContent.MatchName;

    public ShapeContentType ContentType => ShapeLayerContent.ContentType;

    public string Name => ShapeLayerContent.Name;

    public LottieObjectType ObjectType => ShapeLayerContent.ObjectType;

    /// <summary>
    /// Defaults to true and can be changed at any time; it is kept apart from the source object.
    /// </summary>
    public bool IsVisible { get; set; } = true;
}
