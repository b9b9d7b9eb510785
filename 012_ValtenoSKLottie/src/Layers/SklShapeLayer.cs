using CommunityToolkit.WinUI.Lottie.LottieData;
using MoreLinq;
using Valteno.SKLottie.Animatable;
using Valteno.SKLottie.Content;

namespace Valteno.SKLottie.Layers
{
    /// <summary>
    /// Shape layer; it is also the outermost shape group, whose transform is the layer's own.
    /// </summary>
    internal class SklShapeLayer : SklLayer, ISklShapeGroup
    {
        public SklShapeLayer(ShapeLayer shapeLayer) : base(shapeLayer)
        {
            // Reversed like SklShapeGroup, so fills and strokes come before the shapes they paint.
            Factories.SetSklShapeGroupContents(this, shapeLayer.Contents.Reverse());
        }

        public List<SklShapeLayerContent> Contents { get; } = new();

        public SklSolidColorStroke? SklSolidColorStroke { get; set; }

        public SklRoundCorners? SklRoundCorners { get; set; }

        public SklShapeFill? SklShapeFill { get; set; }

        public override double CurrentFrame
        {
            get => base.CurrentFrame;
            set
            {
                base.CurrentFrame = value;
                Contents.OfType<IFramed>().ForEach(v => v.CurrentFrame = value);
            }
        }
    }
}
