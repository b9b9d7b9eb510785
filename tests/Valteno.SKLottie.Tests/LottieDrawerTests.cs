/*
 * Each test builds a LottieData model with the Lottie helpers, draws it at a chosen frame or time,
 * and checks single pixels. A pixel must show an exact color, or zero alpha, which means nothing
 * was painted on the fresh bitmap. Points sit just inside and just outside the expected edges, so
 * a shape drawn a few pixels off fails. A few tests check SklTransform, SklPathGeometry and the
 * SklLottieComposition constructor directly, without drawing.
 */
using CommunityToolkit.WinUI.Lottie.Animatables;
using CommunityToolkit.WinUI.Lottie.LottieData;
using SkiaSharp;
using Valteno.SKLottie.Content;
using static Valteno.SKLottie.Tests.Lottie;

namespace Valteno.SKLottie.Tests;

public class LottieDrawerTests
{
    [Fact]
    public void ShapeLayer_FillsAndStrokesRectangleAndEllipse()
    {
        // The rectangle is centred at (25, 50) and is 30 wide, so it spans x 10 to 40. The 4 px
        // stroke straddles that edge, so x = 10 shows blue over the red fill.
        var bitmap = Draw(Composition(Shapes(
            new Rectangle { Position = Point(25, 50), Size = Point(30, 30) },
            new Ellipse { Position = Point(70, 50), Diameter = Point(40, 20) },
            Fill(Red),
            new SolidColorStroke { Color = new(Blue), StrokeWidth = new(4) })));

        Assert.Equal(SKColors.Red, bitmap.GetPixel(25, 50));
        Assert.Equal(SKColors.Blue, bitmap.GetPixel(10, 50));
        // The ellipse is 40 wide and 20 high.
        Assert.Equal(SKColors.Red, bitmap.GetPixel(86, 50));
        // The ellipse's top edge is at y = 40, which is 10 above its centre. y = 65 is 15 below
        // the centre, past the edge plus half the stroke.
        Assert.Equal(SKColors.Blue, bitmap.GetPixel(70, 40));
        Assert.Equal(0, bitmap.GetPixel(70, 65).Alpha);
        Assert.Equal(0, bitmap.GetPixel(50, 10).Alpha);
    }

    [Fact]
    public void AnimatedPosition_FollowsEasedKeyFrames()
    {
        // Only the arrival key frame carries the easing, so the easing shapes the whole move from
        // frame 0 to frame 10.
        var easeIn = new KeyFrameEasing(In: new CubicBezier(new Vector2(0.9, 0), new Vector2(1, 1)));
        // The rectangle spans x 5 to 15 in layer space, while the layer's x position runs from 0
        // to 50.
        var layer = new ShapeLayer
        {
            OutPoint = 60,
            Contents = [new Rectangle { Position = Point(10, 50), Size = Point(10, 10) }, Fill(Red)],
            Transform = new Transform
            {
                Position = new Animatable<Vector3>(new Vector3(0, 0, 0),
                [
                    new KeyFrame<Vector3>(0, new Vector3(0, 0, 0), null, null),
                    new KeyFrame<Vector3>(10, new Vector3(50, 0, 0), null, easeIn),
                ]),
            },
        };
        var composition = new SklLottieComposition(Composition(layer));

        var start = Draw(composition, c => c.CurrentFrame = 0);
        Assert.Equal(SKColors.Red, start.GetPixel(10, 50));
        Assert.Equal(0, start.GetPixel(60, 50).Alpha);

        // Half way in time the ease-in curve has moved the rectangle about 6.6 px, not the linear 25.
        var middle = Draw(composition, c => c.CurrentFrame = 5);
        // With the layer moved about 6.6 px, the rectangle spans roughly 11.6 to 21.6, so x = 20
        // is covered and 8 and 35 are not. A linear move would cover 30 to 40, and so would cover
        // 35.
        Assert.Equal(SKColors.Red, middle.GetPixel(20, 50));
        Assert.Equal(0, middle.GetPixel(8, 50).Alpha);
        Assert.Equal(0, middle.GetPixel(35, 50).Alpha);

        // 10 frames at 30 frames per second.
        var end = Draw(composition, c => c.Time = TimeSpan.FromSeconds(10 / 30d));
        // At the last key frame the rectangle spans 55 to 65.
        Assert.Equal(SKColors.Red, end.GetPixel(60, 50));
        Assert.Equal(0, end.GetPixel(10, 50).Alpha);
    }

    [Fact]
    public void ParentedLayer_TakesItsParentsTransform()
    {
        // The child is listed before its parent, so the parent must be found by Index, not by
        // order. The 10 px solid lands at (45, 35) to (55, 45) only when both offsets add up.
        // Without a parent it would light (10, 10), and with the parent's offset alone it would
        // light (42, 32).
        var parent = new NullLayer { Index = 1, OutPoint = 60, Transform = At(40, 30) };
        var child = new SolidLayer { Index = 2, Parent = 1, Color = Red, Width = 10, Height = 10, OutPoint = 60, Transform = At(5, 5) };

        var bitmap = Draw(Composition(child, parent));

        Assert.Equal(SKColors.Red, bitmap.GetPixel(50, 40));
        Assert.Equal(0, bitmap.GetPixel(10, 10).Alpha);
        Assert.Equal(0, bitmap.GetPixel(42, 32).Alpha);
    }

    [Fact]
    public void Mask_ClipsTheLayer()
    {
        // The mask is the square from (20, 20) to (60, 60), laid over a solid that covers the
        // whole canvas.
        var mask = new Mask
        {
            Points = new(Polyline(true, new(20, 20), new(60, 20), new(60, 60), new(20, 60))),
        };
        var bitmap = Draw(Composition(new SolidLayer
            { Color = Blue, Width = 100, Height = 100, OutPoint = 60, Masks = [mask] }));

        Assert.Equal(SKColors.Blue, bitmap.GetPixel(40, 40));
        Assert.Equal(0, bitmap.GetPixel(80, 80).Alpha);
        Assert.Equal(0, bitmap.GetPixel(10, 40).Alpha);
    }

    [Theory]
    [InlineData(Layer.MatteType.Add, true)]
    [InlineData(Layer.MatteType.Invert, false)]
    public void TrackMatte_ShowsContentThroughTheLayerAbove(Layer.MatteType matteType, bool insideShown)
    {
        // The first layer is the top one and acts as the matte for the solid below. With Add the
        // red shows inside the 40 px circle, and with Invert only outside it. The blue matte
        // itself shows at neither checked point.
        var matte = Shapes(new Ellipse { Position = Point(50, 50), Diameter = Point(40, 40) }, Fill(Blue));
        var content = new SolidLayer { Color = Red, Width = 100, Height = 100, OutPoint = 60, LayerMatteType = matteType };

        var bitmap = Draw(Composition(matte, content));

        Assert.Equal(insideShown ? SKColors.Red : SKColors.Empty, bitmap.GetPixel(50, 50));
        Assert.Equal(insideShown ? SKColors.Empty : SKColors.Red, bitmap.GetPixel(5, 5));
    }

    [Fact]
    public void PreCompLayer_DrawsItsAssetsLayers()
    {
        var asset = new LayerCollectionAsset("comp", new LayerCollection(Solid(Blue, 20)));
        // The precomp places the asset's 20 px solid at (30, 30), so it covers 30 to 50 on both
        // axes.
        var preComp = new PreCompLayer { RefId = "comp", OutPoint = 60, Transform = At(30, 30) };
        using var composition = new SklLottieComposition(Composition([asset], preComp));

        var bitmap = Draw(composition, c => c.CurrentFrame = 0);

        Assert.Equal(SKColors.Blue, bitmap.GetPixel(40, 40));
        Assert.Equal(0, bitmap.GetPixel(10, 10).Alpha);
        Assert.Equal(0, bitmap.GetPixel(55, 55).Alpha);
        // The debug text lists the built asset by its type and id, separated by a tab.
        Assert.Contains("SklLayerCollectionAsset:\tcomp", composition.GetDebugInfo());
    }

    [Fact]
    public void ImageLayer_DrawsItsEmbeddedImage()
    {
        using var image = new SKBitmap(10, 10);
        image.Erase(SKColors.Yellow);
        // These are real PNG bytes, so decoding succeeds, and the layer at (20, 20) should cover
        // 20 to 30.
        var png = image.Encode(SKEncodedImageFormat.Png, 100).ToArray();
        var asset = new EmbeddedImageAsset("img", 10, 10, png, "png");
        var layer = new ImageLayer { RefId = "img", OutPoint = 60, Transform = At(20, 20) };

        var bitmap = Draw(Composition([asset], layer));

        Assert.Equal(SKColors.Yellow, bitmap.GetPixel(25, 25));
        Assert.Equal(0, bitmap.GetPixel(35, 35).Alpha);
        Assert.Equal(0, bitmap.GetPixel(15, 15).Alpha);
    }

    [Fact]
    public void TrimPath_StrokesOnlyTheTrimmedPart()
    {
        // The open line runs from x 10 to x 90. End = 0.5 keeps the first half, which ends at x
        // 50.
        var bitmap = Draw(Composition(Shapes(
            new CommunityToolkit.WinUI.Lottie.LottieData.Path { Data = new(Polyline(false, new(10, 50), new(90, 50))) },
            new SolidColorStroke { Color = new(Red), StrokeWidth = new(6) },
            new TrimPath { End = new(new Trim(0.5)) })));

        Assert.Equal(SKColors.Red, bitmap.GetPixel(30, 50));
        Assert.Equal(0, bitmap.GetPixel(70, 50).Alpha);
    }

    [Fact]
    public void Opacity_AppliesOnceToFillsStrokesAndSolidsInPreComps()
    {
        // Both the shape layer and the precomp are at half opacity. An alpha near 127 shows it was
        // applied once; applying it twice would give about 64.
        var half = new Animatable<Opacity>(new Opacity(0.5));
        var shapes = new ShapeLayer
        {
            OutPoint = 60,
            Transform = new Transform { Opacity = half },
            Contents =
            [
                new Rectangle { Position = Point(30, 50), Size = Point(30, 30) }, Fill(Red),
                new SolidColorStroke { Color = new(Blue), StrokeWidth = new(4) },
            ],
        };
        var asset = new LayerCollectionAsset("comp", new LayerCollection(Solid(Blue, 20)));
        var preComp = new PreCompLayer { RefId = "comp", OutPoint = 60, Transform = new Transform { Position = Point(60, 40), Opacity = half } };

        var bitmap = Draw(Composition([asset], shapes, preComp));

        Assert.InRange(bitmap.GetPixel(30, 50).Alpha, 126, 128);
        // The rectangle spans x 15 to 45, so x = 14 lies in its stroke. (70, 50) lies inside the
        // precomp's solid, which covers 60 to 80 by 40 to 60.
        Assert.InRange(bitmap.GetPixel(14, 50).Alpha, 126, 128);
        Assert.InRange(bitmap.GetPixel(70, 50).Alpha, 126, 128);
    }

    [Fact]
    public void AnimatedPath_KeepsItsOutlineWhenKeyFramesDifferInSegments()
    {
        // The closed square has three segments and the triangle two, so the two key frames differ
        // in segment count.
        var square = Polyline(true, new(20, 20), new(80, 20), new(80, 80), new(20, 80));
        var triangle = Polyline(true, new(20, 20), new(80, 20), new(80, 80));
        var path = new CommunityToolkit.WinUI.Lottie.LottieData.Path
        {
            Data = new(square, [new KeyFrame<PathGeometry>(0, square, null, null), new(10, triangle, null, null)]),
        };

        // The drawing is made at frame 10, the last key frame, so the triangle is shown as it is.
        var bitmap = Draw(Composition(Shapes(path, new SolidColorStroke { Color = new(Blue), StrokeWidth = new(4) })), 10);

        // The triangle's closing edge runs from (80, 80) back to (20, 20).
        Assert.Equal(SKColors.Blue, bitmap.GetPixel(50, 50));
    }

    [Fact]
    public void Polystar_SpreadsItsPointsRoundTheWholeCircle()
    {
        // A hundred points around a 40 px radius approximate a circle. (31, 19) is about 36 px up
        // and to the left of the centre, so it is filled only if the points reach that quadrant.
        // (5, 5) is about 64 px away and must stay empty.
        var polygon = new Polystar
            { StarType = Polystar.PolyStarType.Polygon, Points = new(100), Position = Point(50, 50), OuterRadius = new(40) };

        var bitmap = Draw(Composition(Shapes(polygon, Fill(Red))));

        Assert.Equal(SKColors.Red, bitmap.GetPixel(31, 19));
        Assert.Equal(0, bitmap.GetPixel(5, 5).Alpha);
    }

    [Fact]
    public void ReversedPath_FillsAsOneOutline()
    {
        var path = new CommunityToolkit.WinUI.Lottie.LottieData.Path
        {
            Data = new(Polyline(true, new(20, 20), new(80, 20), new(80, 80), new(20, 80))),
            DrawingDirection = DrawingDirection.Reverse,
        };

        var bitmap = Draw(Composition(Shapes(path, Fill(Red))));

        Assert.Equal(SKColors.Red, bitmap.GetPixel(50, 50));
        Assert.Equal(0, bitmap.GetPixel(10, 10).Alpha);
    }

    [Fact]
    public void HiddenShape_LeavesTheRestOfItsGroupDrawn()
    {
        using var composition = new SklLottieComposition(Composition(Shapes(
            new Rectangle { Position = Point(25, 50), Size = Point(20, 20) },
            new Rectangle { Name = "hidden", Position = Point(75, 50), Size = Point(20, 20) },
            Fill(Red))));
        var layer = composition.Layers[0];
        // Reads the built layer's Contents list by reflection and turns off the shape named hidden
        // before drawing.
        var contents = (List<SklShapeLayerContent>)layer.GetType().GetProperty("Contents")!.GetValue(layer)!;
        contents.Single(v => v.Name == "hidden").IsVisible = false;

        var bitmap = Draw(composition, c => c.CurrentFrame = 0);

        Assert.Equal(SKColors.Red, bitmap.GetPixel(25, 50));
        Assert.Equal(0, bitmap.GetPixel(75, 50).Alpha);
    }

    [Fact]
    public void ImageLayer_WithUndecodableBytes_DrawsNothingAndTheRestStillDraws()
    {
        // These four bytes do not decode as an image. The blue 10 px solid is drawn in the same
        // pass, at the origin.
        var asset = new EmbeddedImageAsset("img", 10, 10, [1, 2, 3, 4], "png");
        var layer = new ImageLayer { RefId = "img", OutPoint = 60, Transform = At(20, 20) };

        var bitmap = Draw(Composition([asset], layer, Solid(Blue, 10)));

        Assert.Equal(SKColors.Blue, bitmap.GetPixel(5, 5));
        Assert.Equal(0, bitmap.GetPixel(25, 25).Alpha);
    }

    [Fact]
    public void Transform_StartsAnimatingAtItsEarliestAnimatedPart()
    {
        // Both animations start their key frames at frame 10: one animates opacity, the other the
        // separate Y position.
        var fadeIn = new Animatable<Opacity>(new Opacity(0),
            [new KeyFrame<Opacity>(10, new Opacity(0), null, null), new(20, new Opacity(1), null, null)]);
        var y = new Animatable<double>(0, [new KeyFrame<double>(10, 0, null, null), new(20, 50, null, null)]);

        Assert.Equal(10, new SklTransform(new Transform { Opacity = fadeIn }).AnimationStartFrame);
        Assert.Equal(10, new SklTransform(new Transform { Position = new AnimatableXYZ(new(0), y, new(0)) }).AnimationStartFrame);
        // With nothing animated, the start frame is 0.
        Assert.Equal(0, new SklTransform(new Transform()).AnimationStartFrame);
    }

    [Fact]
    public void PathGeometry_EqualsAnotherWithTheSameSegments()
    {
        // Three points give two segments. Equality and hash must depend on the segments and the
        // closed flag, not on which list holds them.
        var segments = Polyline(true, new(20, 20), new(80, 20), new(80, 80)).BezierSegments;

        var geometry = new SklPathGeometry(segments.ToList(), true);

        Assert.Equal(geometry, new SklPathGeometry(segments.ToList(), true));
        Assert.Equal(geometry.GetHashCode(), new SklPathGeometry(segments.ToList(), true).GetHashCode());
        Assert.NotEqual(geometry, new SklPathGeometry(segments.ToList(), false));
    }

    [Fact]
    public void LinearGradient_BlendsAnimatedStops()
    {
        // Each stop set is one flat colour. Half way from frame 0 to frame 10, every pixel should
        // be an even mix of red and blue, about 127 per channel.
        Sequence<GradientStop> Stops(Color color) => new([new ColorGradientStop(0, color), new ColorGradientStop(1, color)]);
        var fill = new LinearGradientFill
        {
            StartPoint = new AnimatableVector2(new Vector2(0, 0)),
            EndPoint = new AnimatableVector2(new Vector2(100, 0)),
            GradientStops = new(Stops(Red),
                [new KeyFrame<Sequence<GradientStop>>(0, Stops(Red), null, null), new(10, Stops(Blue), null, null)]),
        };

        var bitmap = Draw(Composition(Shapes(new Rectangle { Position = Point(50, 50), Size = Point(100, 100) }, fill)), 5);

        var pixel = bitmap.GetPixel(50, 50);
        Assert.InRange(pixel.Red, 120, 135);
        Assert.InRange(pixel.Blue, 120, 135);
    }

    [Fact]
    public void Factories_RefuseMattesTheyCannotDraw()
    {
        var matte = Shapes(new Ellipse { Position = Point(50, 50), Diameter = Point(40, 40) }, Fill(Blue));
        // One layer asks for a matte and a blend mode together; the other asks only for a matte.
        var blended = new SolidLayer { LayerMatteType = Layer.MatteType.Add, BlendMode = BlendMode.Multiply };
        var matted = new SolidLayer { LayerMatteType = Layer.MatteType.Add };

        // Asking for a matte and a blend mode together is refused with NotSupportedException while
        // the composition is built.
        Assert.Throws<NotSupportedException>(() => new SklLottieComposition(Composition(matte, blended)));
        // The bottom layer's matte is the one above; the top layer has none.
        Assert.Throws<NotSupportedException>(() => new SklLottieComposition(Composition(matted)));
        // Two matted layers in a row fail with ApplicationException instead.
        Assert.Throws<ApplicationException>(() => new SklLottieComposition(Composition(matted, matted)));
    }
}
