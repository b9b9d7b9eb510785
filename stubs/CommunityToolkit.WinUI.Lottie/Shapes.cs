// Stand-in for the shape contents of CommunityToolkit.WinUI.Lottie.LottieData, which no served package provides.
// Only what 012_ValtenoSKLottie uses, written from its calls; unset values take Lottie's defaults.
using CommunityToolkit.WinUI.Lottie.Animatables;

namespace CommunityToolkit.WinUI.Lottie.LottieData;

public enum ShapeContentType
{
    Ellipse, LinearGradientFill, MergePaths, Path, Polystar, RadialGradientFill, Rectangle, Repeater, RepeaterTransform,
    RoundCorners, ShapeGroup, SolidColorFill, SolidColorStroke, Transform, TrimPath,
}

public enum LottieObjectType
{
    Ellipse, LinearGradientFill, MergePaths, Path, Polystar, RadialGradientFill, Rectangle, Repeater, RepeaterTransform,
    RoundCorners, ShapeGroup, SolidColorFill, SolidColorStroke, Transform, TrimPath,
}

public enum DrawingDirection { None, Forward, Reverse }

public abstract class ShapeLayerContent : LottieObject
{
    public string MatchName { get; init; } = "";

    public BlendMode BlendMode { get; init; }

    public ShapeContentType ContentType => Enum.Parse<ShapeContentType>(GetType().Name);

    public LottieObjectType ObjectType => Enum.Parse<LottieObjectType>(GetType().Name);
}

public abstract class Shape : ShapeLayerContent
{
    public DrawingDirection DrawingDirection { get; init; }
}

/// <summary>A group: its contents in Lottie's order, shapes before the fills and strokes that paint them.</summary>
public sealed class ShapeGroup : ShapeLayerContent
{
    public IReadOnlyList<ShapeLayerContent> Contents { get; init; } = [];
}

public sealed class Path : Shape
{
    public Animatable<PathGeometry> Data { get; init; }
}

/// <summary>Position is the centre.</summary>
public sealed class Rectangle : Shape
{
    public Animatable<Vector3> Position { get; init; } = new(default(Vector3));

    public Animatable<Vector3> Size { get; init; }

    public Animatable<double> Roundness { get; init; } = new(0);
}

/// <summary>Position is the centre.</summary>
public sealed class Ellipse : Shape
{
    public Animatable<Vector3> Position { get; init; } = new(default(Vector3));

    public Animatable<Vector3> Diameter { get; init; }
}

public sealed class Polystar : Shape
{
    public enum PolyStarType { Star, Polygon }

    public PolyStarType StarType { get; init; }

    public Animatable<double> Points { get; init; }

    public Animatable<Vector3> Position { get; init; } = new(default(Vector3));

    public Animatable<double> Rotation { get; init; } = new(0);

    /// <summary>Null for a polygon.</summary>
    public Animatable<double> InnerRadius { get; init; }

    public Animatable<double> OuterRadius { get; init; }

    public Animatable<double> InnerRoundness { get; init; }

    public Animatable<double> OuterRoundness { get; init; } = new(0);
}

public sealed class MergePaths : ShapeLayerContent
{
    public enum MergeMode { Merge, Add }

    public MergeMode Mode { get; init; }
}

public sealed class RoundCorners : ShapeLayerContent
{
    public Animatable<double> Radius { get; init; }
}

public sealed class TrimPath : ShapeLayerContent
{
    public enum TrimType { Simultaneously, Individually }

    public Animatable<Trim> Start { get; init; } = new(new Trim(0));

    public Animatable<Trim> End { get; init; } = new(new Trim(1));

    public Animatable<Rotation> Offset { get; init; } = new(new Rotation(0));

    public TrimType TrimPathType { get; init; }
}

public sealed class Repeater : ShapeLayerContent
{
    public Animatable<double> Count { get; init; }

    public Animatable<double> Offset { get; init; } = new(0);

    public RepeaterTransform Transform { get; init; } = new();
}

/// <summary>A layer's or group's transform. Anchor, Position and ScalePercent (100 = unscaled) are an
/// Animatable&lt;Vector3&gt; or an AnimatableXYZ.</summary>
public class Transform : ShapeLayerContent
{
    public IAnimatable<Vector3> Anchor { get; init; } = new Animatable<Vector3>(default(Vector3));

    public IAnimatable<Vector3> Position { get; init; } = new Animatable<Vector3>(default(Vector3));

    public IAnimatable<Vector3> ScalePercent { get; init; } = new Animatable<Vector3>(new Vector3(100, 100, 100));

    public Animatable<Rotation> Rotation { get; init; } = new(new Rotation(0));

    public Animatable<Opacity> Opacity { get; init; } = new(new Opacity(1));
}

public sealed class RepeaterTransform : Transform
{
    public Animatable<Opacity> StartOpacity { get; init; } = new(new Opacity(1));

    public Animatable<Opacity> EndOpacity { get; init; } = new(new Opacity(1));
}

public abstract class ShapeFill : ShapeLayerContent
{
    public enum PathFillType { Winding, EvenOdd, InverseWinding }

    public enum ShapeFillKind { SolidColor, LinearGradient, RadialGradient }

    public Animatable<Opacity> Opacity { get; init; } = new(new Opacity(1));

    public PathFillType FillType { get; init; }

    public abstract ShapeFillKind FillKind { get; }
}

public sealed class SolidColorFill : ShapeFill
{
    public Animatable<Color> Color { get; init; }

    public override ShapeFillKind FillKind => ShapeFillKind.SolidColor;
}

/// <summary>StartPoint and EndPoint are an AnimatableVector2 or an AnimatableXY.</summary>
public abstract class GradientFill : ShapeFill
{
    public IAnimatable<Vector2> StartPoint { get; init; }

    public IAnimatable<Vector2> EndPoint { get; init; }

    public Animatable<Sequence<GradientStop>> GradientStops { get; init; }
}

public sealed class LinearGradientFill : GradientFill
{
    public override ShapeFillKind FillKind => ShapeFillKind.LinearGradient;
}

public sealed class RadialGradientFill : GradientFill
{
    public Animatable<double> HighlightLength { get; init; } = new(0);

    public Animatable<double> HighlightDegrees { get; init; } = new(0);

    public override ShapeFillKind FillKind => ShapeFillKind.RadialGradient;
}

public abstract class ShapeStroke : ShapeLayerContent
{
    public enum LineCapType { Butt, Round, Projected }

    public enum LineJoinType { Miter, Round, Bevel }

    public enum ShapeStrokeKind { SolidColor }

    public Animatable<double> StrokeWidth { get; init; }

    public Animatable<Opacity> Opacity { get; init; } = new(new Opacity(1));

    public double MiterLimit { get; init; } = 4;

    public LineCapType CapType { get; init; }

    public LineJoinType JoinType { get; init; }
}

public sealed class SolidColorStroke : ShapeStroke
{
    public Animatable<Color> Color { get; init; }

    public Animatable<double> DashOffset { get; init; } = new(0);

    /// <summary>Dash and gap lengths; empty for a solid line.</summary>
    public IReadOnlyList<double> DashPattern { get; init; } = [];

    public ShapeStrokeKind StrokeKind => ShapeStrokeKind.SolidColor;
}
