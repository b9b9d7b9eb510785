/*
 * Builds small in-memory Lottie compositions and renders them the way a host would, so tests can
 * check pixels. Colors use channels from 0 to 1, and Sk scales them to the bytes SkiaSharp
 * reports. Draw wraps a composition in SklLottieComposition and lets the caller seek by frame or
 * by time. It then paints with fresh DrawingBuffers onto a new 100 by 100 bitmap, which the caller
 * owns.
 */
using CommunityToolkit.WinUI.Lottie.Animatables;
using CommunityToolkit.WinUI.Lottie.LottieData;
using SkiaSharp;
using Valteno.SKLottie.Content;
using Valteno.SKLottie.Drawer;

namespace Valteno.SKLottie.Tests;

/// <summary>Builds small compositions and draws them the way a host does.</summary>
internal static class Lottie
{
    public static readonly Color Red = Color.FromArgb(1, 1, 0, 0);
    public static readonly Color Blue = Color.FromArgb(1, 0, 0, 1);

    public static LottieComposition Composition(params Layer[] topFirst) =>
        Composition([], topFirst);

    public static LottieComposition Composition(Asset[] assets, params Layer[] topFirst) =>
        new(100, 100, 0, 60, 30, new LayerCollection(topFirst), assets);

    public static Animatable<Vector3> Point(double x, double y) => new(new Vector3(x, y, 0));

    public static Transform At(double x, double y) => new() { Position = Point(x, y) };

    public static SolidLayer Solid(Color color, int size = 100) =>
        new() { Color = color, Width = size, Height = size, OutPoint = 60 };

    public static ShapeLayer Shapes(params ShapeLayerContent[] contents) => new() { OutPoint = 60, Contents = contents };

    public static SolidColorFill Fill(Color color) => new() { Color = new(color) };

    /// <summary>
    /// Each neighbouring pair of points becomes one straight segment whose control points sit on
    /// its ends, so n points give n - 1 segments. Closing the shape is left to the closed flag.
    /// </summary>
    public static PathGeometry Polyline(bool closed, params Vector2[] points) =>
        new(new Sequence<BezierSegment>(points.Zip(points.Skip(1), (a, b) => new BezierSegment(a, a, b, b))), closed);

    public static SKBitmap Draw(LottieComposition lottieComposition, double frame = 0) =>
        Draw(new SklLottieComposition(lottieComposition), c => c.CurrentFrame = frame);

    public static SKBitmap Draw(SklLottieComposition composition, Action<SklLottieComposition> seek)
    {
        seek(composition);
        var bitmap = new SKBitmap(100, 100);
        using var canvas = new SKCanvas(bitmap);
        LottieDrawer.DrawSklLottieComposition(canvas, composition, new DrawingBuffers(composition));
        return bitmap;
    }

    /// <summary>
    /// The three-argument SKColor has full alpha, so this only matches opaque pixels.
    /// </summary>
    public static SKColor Sk(Color color) => new((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255));
}
