// Stand-in for CommunityToolkit.WinUI.Lottie.LottieData (the Lottie data model: composition, layers, assets, masks),
// which no served package provides. Only what 012_ValtenoSKLottie uses, written from its calls; it reads no Lottie
// JSON: a caller builds the composition with these constructors and initializers.
using CommunityToolkit.WinUI.Lottie.Animatables;

namespace CommunityToolkit.WinUI.Lottie.LottieData;

public abstract class LottieObject
{
    public string Name { get; init; } = "";
}

public enum BlendMode
{
    Normal, Multiply, Screen, Overlay, Darken, Lighten, ColorDodge, ColorBurn, HardLight, SoftLight, Difference,
    Exclusion, Hue, Saturation, Color, Luminosity,
}

public sealed class LottieComposition(double width, double height, double inPoint, double outPoint,
    double framesPerSecond, LayerCollection layers, IReadOnlyList<Asset> assets = null)
{
    public double Width { get; } = width;

    public double Height { get; } = height;

    public double InPoint { get; } = inPoint;

    public double OutPoint { get; } = outPoint;

    public double FramesPerSecond { get; } = framesPerSecond;

    public double FrameCount => OutPoint - InPoint;

    public TimeSpan Duration => TimeSpan.FromSeconds(FrameCount / FramesPerSecond);

    public LayerCollection Layers { get; } = layers;

    public IReadOnlyList<Asset> Assets { get; } = assets ?? [];
}

/// <summary>Layers in Lottie's order: the top layer first.</summary>
public sealed class LayerCollection(params IEnumerable<Layer> layers)
{
    private readonly Layer[] _layers = layers.ToArray();

    public IEnumerable<Layer> GetLayersBottomToTop() => _layers.AsEnumerable().Reverse();
}

public abstract class Layer : LottieObject
{
    /// <summary>Track matte: this layer shows through the layer just above it (Add) or where that one is not (Invert).</summary>
    public enum MatteType { None, Add, Invert }

    public int Index { get; init; }

    /// <summary>Index of the parent layer, whose transform applies before this one's.</summary>
    public int? Parent { get; init; }

    public double InPoint { get; init; }

    public double OutPoint { get; init; }

    public double TimeStretch { get; init; } = 1;

    public bool IsHidden { get; init; }

    public BlendMode BlendMode { get; init; }

    public MatteType LayerMatteType { get; init; }

    public Transform Transform { get; init; } = new();

    public IReadOnlyList<Mask> Masks { get; init; } = [];
}

public sealed class ShapeLayer : Layer
{
    /// <summary>In Lottie's order: shapes before the fills and strokes that paint them.</summary>
    public IReadOnlyList<ShapeLayerContent> Contents { get; init; } = [];
}

public sealed class SolidLayer : Layer
{
    public Color Color { get; init; }

    public int Width { get; init; }

    public int Height { get; init; }
}

public sealed class ImageLayer : Layer
{
    public string RefId { get; init; }
}

/// <summary>Draws the layers of a LayerCollectionAsset.</summary>
public sealed class PreCompLayer : Layer
{
    public string RefId { get; init; }
}

public sealed class TextLayer : Layer;

public sealed class NullLayer : Layer;

public sealed class Mask
{
    public enum MaskMode { None, Add, Subtract, Intersect }

    public string Name { get; init; } = "";

    public MaskMode Mode { get; init; } = MaskMode.Add;

    public bool Inverted { get; init; }

    public Animatable<PathGeometry> Points { get; init; }

    public Animatable<Opacity> Opacity { get; init; } = new(new Opacity(1));
}

public abstract class Asset(string id)
{
    public string Id { get; } = id;
}

public abstract class ImageAsset(string id, double width, double height) : Asset(id)
{
    public enum ImageAssetType { Embedded }

    public double Width { get; } = width;

    public double Height { get; } = height;

    public abstract ImageAssetType ImageType { get; }
}

/// <summary>An image held in the file itself: Bytes in Format ("png", "jpg").</summary>
public sealed class EmbeddedImageAsset(string id, double width, double height, byte[] bytes, string format)
    : ImageAsset(id, width, height)
{
    public byte[] Bytes { get; } = bytes;

    public string Format { get; } = format;

    public override ImageAssetType ImageType => ImageAssetType.Embedded;
}

/// <summary>A precomposition: layers that a PreCompLayer draws by this asset's Id.</summary>
public sealed class LayerCollectionAsset(string id, LayerCollection layers) : Asset(id)
{
    public LayerCollection Layers { get; } = layers;
}
