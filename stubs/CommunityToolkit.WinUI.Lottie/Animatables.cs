// Stand-in for CommunityToolkit.WinUI.Lottie.Animatables (the Lottie data model's values and key frames), which no
// served package provides. Only what 012_ValtenoSKLottie uses, written from its calls; it reads no Lottie JSON.
namespace CommunityToolkit.WinUI.Lottie.Animatables;

public readonly record struct Vector2(double X, double Y)
{
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
    public static Vector2 operator *(Vector2 a, double s) => new(a.X * s, a.Y * s);
}

public readonly record struct Vector3(double X, double Y, double Z)
{
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Vector3 operator *(Vector3 a, double s) => new(a.X * s, a.Y * s, a.Z * s);
}

/// <summary>Channels in the 0..1 range.</summary>
public readonly record struct Color(double A, double R, double G, double B)
{
    public static Color FromArgb(double a, double r, double g, double b) => new(a, r, g, b);
}

/// <summary>0..1.</summary>
public readonly record struct Opacity(double Value)
{
    public static Opacity FromFloat(double value) => new(value);
}

/// <summary>Trim start or end as a 0..1 share of the path length.</summary>
public readonly record struct Trim(double Value)
{
    public static Trim FromFloat(double value) => new(value);
}

public readonly record struct Rotation(double Degrees)
{
    public double Radians => Degrees * Math.PI / 180;

    public static Rotation FromDegrees(double degrees) => new(degrees);
}

/// <summary>An animatable enum value.</summary>
public readonly record struct Enum<T>(T Value) where T : struct, IComparable;

/// <summary>An immutable list compared item by item.</summary>
public sealed class Sequence<T>(IEnumerable<T> items) : IEquatable<Sequence<T>>, IEnumerable<T>
{
    private readonly T[] _items = items.ToArray();

    public bool Equals(Sequence<T> other) => other is not null && _items.SequenceEqual(other._items);

    public override bool Equals(object obj) => Equals(obj as Sequence<T>);

    public override int GetHashCode() => _items.Length;

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _items.GetEnumerator();
}

public abstract record GradientStop(double Offset);

public sealed record ColorGradientStop(double Offset, Color Color) : GradientStop(Offset);

public sealed record OpacityGradientStop(double Offset, Opacity Opacity) : GradientStop(Offset);

/// <summary>A cubic from ControlPoint0 to ControlPoint3 with handles ControlPoint1 and ControlPoint2.</summary>
public sealed record BezierSegment(Vector2 ControlPoint0, Vector2 ControlPoint1, Vector2 ControlPoint2, Vector2 ControlPoint3)
{
    /// <summary>Both handles sit on their end points, so the segment is straight.</summary>
    public bool IsALine => ControlPoint1 == ControlPoint0 && ControlPoint2 == ControlPoint3;
}

public sealed record PathGeometry(Sequence<BezierSegment> BezierSegments, bool IsClosed);

/// <summary>
/// Two control points of a unit cubic bezier: an easing curve (CSS cubic-bezier(x1, y1, x2, y2)) or, as a key
/// frame's spatial bezier, the handles of a motion path.
/// </summary>
public sealed record CubicBezier(Vector2 ControlPoint1, Vector2 ControlPoint2);

/// <summary>
/// How a key frame is reached and left: Lottie's "i"/"o" easing curves and the "ti"/"to" spatial tangents. Null
/// members mean linear.
/// </summary>
public sealed record KeyFrameEasing(CubicBezier In = null, CubicBezier Out = null, CubicBezier SpatialIn = null, CubicBezier SpatialOut = null);

public sealed class KeyFrame<T>(double frame, T value, CubicBezier spatialBezier, KeyFrameEasing easing)
{
    public double Frame { get; } = frame;

    public T Value { get; } = value;

    public CubicBezier SpatialBezier { get; } = spatialBezier;

    public KeyFrameEasing Easing { get; } = easing;

    public CubicBezier EasingIn => Easing?.In;

    public CubicBezier EasingOut => Easing?.Out;

    public CubicBezier SpatialInTangent => Easing?.SpatialIn;

    public CubicBezier SpatialOutTangent => Easing?.SpatialOut;
}

/// <summary>A value, or its key frames in frame order.</summary>
public interface IAnimatable<T>
{
    T InitialValue { get; }

    bool IsAnimated { get; }
}

public class Animatable<T>(T initialValue, IReadOnlyList<KeyFrame<T>> keyFrames) : IAnimatable<T>
    where T : IEquatable<T>
{
    public Animatable(T value) : this(value, []) { }

    public T InitialValue { get; } = initialValue;

    public IReadOnlyList<KeyFrame<T>> KeyFrames { get; } = keyFrames;

    public bool IsAnimated => KeyFrames.Count > 1;

    public bool IsAlways(T value) => !IsEverNot(value);

    public bool IsEver(T value) => InitialValue.Equals(value) || KeyFrames.Any(v => v.Value.Equals(value));

    public bool IsEverNot(T value) => !InitialValue.Equals(value) || KeyFrames.Any(v => !v.Value.Equals(value));

    public override string ToString() =>
        IsAnimated ? string.Join(" ", KeyFrames.Select(v => $"{v.Frame}:{v.Value}")) : $"{InitialValue}";
}

public sealed class AnimatableVector2(Vector2 initialValue, IReadOnlyList<KeyFrame<Vector2>> keyFrames)
    : Animatable<Vector2>(initialValue, keyFrames)
{
    public AnimatableVector2(Vector2 value) : this(value, []) { }
}

/// <summary>A point whose X and Y are animated apart.</summary>
public sealed class AnimatableXY(Animatable<double> x, Animatable<double> y) : IAnimatable<Vector2>
{
    public Animatable<double> X { get; } = x;

    public Animatable<double> Y { get; } = y;

    public Vector2 InitialValue => new(X.InitialValue, Y.InitialValue);

    public bool IsAnimated => X.IsAnimated || Y.IsAnimated;
}

/// <summary>A point whose X, Y and Z are animated apart.</summary>
public sealed class AnimatableXYZ(Animatable<double> x, Animatable<double> y, Animatable<double> z) : IAnimatable<Vector3>
{
    public Animatable<double> X { get; } = x;

    public Animatable<double> Y { get; } = y;

    public Animatable<double> Z { get; } = z;

    public Vector3 InitialValue => new(X.InitialValue, Y.InitialValue, Z.InitialValue);

    public bool IsAnimated => X.IsAnimated || Y.IsAnimated || Z.IsAnimated;
}
