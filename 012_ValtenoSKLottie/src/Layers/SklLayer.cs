/*
 * Wraps one Lottie layer for drawing. Most properties read straight through to the wrapped Layer,
 * while the transform and one SklMask per mask are built once in the constructor. Setting
 * CurrentFrame passes the frame to the transform and every mask, and subclasses that override it
 * also pass it to their own contents. Parent starts null and can be set from outside.
 */
using CommunityToolkit.WinUI.Lottie.LottieData;
using SkiaSharp;
using Valteno.SKLottie.Content;

namespace Valteno.SKLottie.Layers
{
    /// <summary>
    /// Drawable wrapper of one Lottie layer: its transform, masks, timing and links to its parent.
    /// </summary>
    public abstract class SklLayer
    {
        private double _currentFrame;

        protected SklLayer(Layer layer)
        {
            Layer = layer;
            SklTransform = new SklTransform(layer.Transform);
            // ToList makes the masks once, so the setter below updates the same SklMask objects on
            // every frame; a lazy Select would build new masks on each enumeration, and the frames
            // set on them would be lost.
            SklMasks = layer.Masks.Select(v => new SklMask(v)).ToList();
        }

        public Layer Layer { get; }

        public int Index => Layer.Index;

        public int? ParentIndex => Layer.Parent;

        public SklLayer? Parent { get; set; }

        public string Name => Layer.Name;

        public double InPoint => Layer.InPoint;

        public double OutPoint => Layer.OutPoint;

        public double TimeStretch => Layer.TimeStretch;

        public bool IsHidden => Layer.IsHidden;

        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Converted on each read, so a change in the wrapped layer shows at once.
        /// </summary>
        public SKBlendMode BlendMode => Layer.BlendMode.ToSkBlendMode();

        public virtual Layer.MatteType LayerMatteType => Layer.LayerMatteType;

        public SklTransform SklTransform { get; set; }

        internal IEnumerable<SklMask> SklMasks { get; }

        /// <summary>
        /// Composition frame of this layer; pushed to the transform and masks, and by subclasses to their contents.
        /// </summary>
        public virtual double CurrentFrame
        {
            get => _currentFrame;
            set
            {
                _currentFrame = value;
                // Only the transform and masks are updated here; text, null and unknown layers
                // have nothing else to animate.
                SklTransform.CurrentFrame = value;
                foreach (var sklMask in SklMasks)
                    sklMask.CurrentFrame = value;
            }
        }

        public override string ToString()
        {
            return
                $"Index:\t{Index}\tName:\t{Name}\tParentIndex:\t{ParentIndex}\tInPoint:\t{InPoint}\tOutPoint:\t{OutPoint}\tTimeStretch:\t{TimeStretch}\tTransform:\t{SklTransform}";
        }
    }

    internal class SklTextLayer(TextLayer textLayer) : SklLayer(textLayer);

    internal class SklNullLayer(NullLayer nullLayer) : SklLayer(nullLayer);

    internal class SklUnknownLayer(Layer layer) : SklLayer(layer);
}
