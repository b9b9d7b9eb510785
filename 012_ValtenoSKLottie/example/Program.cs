// Short example: builds a small composition in code, draws frames 0 and 30 and writes them as PNG files
// (into the folder given as the first argument, else the current one).
using CommunityToolkit.WinUI.Lottie.Animatables;
using CommunityToolkit.WinUI.Lottie.LottieData;
using SkiaSharp;
using Valteno.SKLottie.Content;
using Valteno.SKLottie.Drawer;

var shapeLayer = new ShapeLayer
{
    Name = "shapes",
    OutPoint = 30,
    // The one animated property: the layer moves 60 px to the right, eased in and out, over frames 0 to 30.
    Transform = new Transform
    {
        Position = new Animatable<Vector3>(new Vector3(0, 0, 0),
        [
            new KeyFrame<Vector3>(0, new Vector3(0, 0, 0), null, null),
            new KeyFrame<Vector3>(30, new Vector3(60, 0, 0), null,
                new KeyFrameEasing(In: new CubicBezier(new Vector2(0.42, 0), new Vector2(0.58, 1)))),
        ]),
    },
    Contents =
    [
        new Rectangle { Position = new(new Vector3(40, 50, 0)), Size = new(new Vector3(40, 40, 0)) },
        new Ellipse { Position = new(new Vector3(100, 50, 0)), Diameter = new(new Vector3(40, 40, 0)) },
        new SolidColorFill { Color = new(Color.FromArgb(1, 0.9, 0.2, 0.1)) },
        new SolidColorStroke { Color = new(Color.FromArgb(1, 0, 0, 0)), StrokeWidth = new(4) },
    ],
};
var lottieComposition = new LottieComposition(200, 100, 0, 30, 30, new LayerCollection(shapeLayer));

var folder = args.Length > 0 ? args[0] : ".";
Directory.CreateDirectory(folder);
using var composition = new SklLottieComposition(lottieComposition);
var drawingBuffers = new DrawingBuffers(composition);
foreach (var frame in new[] { 0, 30 })
{
    composition.CurrentFrame = frame;
    using var bitmap = new SKBitmap(200, 100);
    using (var canvas = new SKCanvas(bitmap))
        LottieDrawer.DrawSklLottieComposition(canvas, composition, drawingBuffers);
    var file = System.IO.Path.Combine(folder, $"frame{frame}.png");
    using (var stream = File.Create(file))
        bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
    Console.WriteLine(file);
}
