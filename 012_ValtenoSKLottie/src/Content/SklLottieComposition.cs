/*
 * Wraps a parsed Lottie composition for SkiaSharp rendering by turning its layers and assets into
 * Skl counterparts and driving them all from one playhead. The constructor builds the layer list,
 * links parents and mattes, fills the asset dictionary by Id, then sets the frame to zero. Setting
 * Time converts to a frame, and setting CurrentFrame pushes that frame to every layer. Disposing
 * releases any assets that are disposable. SklPathGeometry is a value-compared list of Bezier
 * segments with a closed flag.
 */
using CommunityToolkit.WinUI.Lottie.Animatables;
using CommunityToolkit.WinUI.Lottie.LottieData;
using MoreLinq;
using SkiaSharp;
using System.Text;
using Valteno.SKLottie.Assets;
using Valteno.SKLottie.Layers;

namespace Valteno.SKLottie.Content
{
    public class SklLottieComposition : IDisposable
    {
        private readonly LottieComposition _lottieComposition;
        private double _currentFrame;
        public Dictionary<string, SklAsset> AssetDictionary { get; } = new Dictionary<string, SklAsset>();

        private TimeSpan _time = TimeSpan.Zero;
        public SklLottieComposition(LottieComposition lottieComposition)
        {
            _lottieComposition = lottieComposition;
            // Layers are created bottom to top. Parent and matte links are resolved only after the
            // whole list exists, since both helpers are given the complete list.
            Layers = lottieComposition.Layers.GetLayersBottomToTop().Select(v => Factories.CreateSklLayer(v)).ToList();
            Factories.SetLayersParent(Layers);
            Factories.SetLayersMatte(Layers);

            // Only embedded image and layer collection assets are kept; any other asset kind maps
            // to null and is filtered out. Dictionary.Add throws if two kept assets share an Id.
            lottieComposition.Assets.Select(CreateSklAsset)
                .Where(v => v != null)
                .ForEach(v => { AssetDictionary.Add(v!.Id, v); });
            
            // Sets up the layers' initial frames, so every layer starts at InPoint rather than at
            // an unset frame.
            CurrentFrame = 0;
        }

        private static SklAsset? CreateSklAsset(Asset asset)
        {
            if (asset is EmbeddedImageAsset embeddedImageAsset)
            {
                return new SklEmbeddedImageAsset(embeddedImageAsset);
            }
            if (asset is LayerCollectionAsset layerCollectionAsset)
            {
                return new SklLayerCollectionAsset(layerCollectionAsset);
            }
            return null;
        }
        public TimeSpan Duration => _lottieComposition.Duration;
        public double Height => _lottieComposition.Height;
        public double Width => _lottieComposition.Width;

        public double InPoint => _lottieComposition.InPoint;
        public double OutPoint => _lottieComposition.OutPoint;

        public double FrameCount => _lottieComposition.FrameCount;

        public double FramesPerSecond => _lottieComposition.FramesPerSecond;
        public List<SklLayer> Layers { get; }
        public TimeSpan Time
        {
            get => _time;
            set
            {
                _time = value;
                // Converts wall time to a frame number that may be fractional. For example, 2
                // seconds at 30 fps gives frame 60.
                CurrentFrame = FramesPerSecond * _time.TotalSeconds;
            }
        }

        public double CurrentFrame
        {
            get => _currentFrame;
            set
            {
                _currentFrame = value;
                // The stored frame is relative to the start of playback, but layers receive
                // absolute frames. With InPoint 10, frame 60 reaches each layer as 70.
                Layers.ForEach(v => { v.CurrentFrame = value + InPoint; });
            }
        }

        public string GetDebugInfo()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"FPS:\t{FramesPerSecond}\tInPoint:\t{InPoint}\tOutPoint:\t{OutPoint}\t");
            
            sb.AppendLine($"Layers:");
            foreach (var layer in Layers)
            {
                sb.AppendLine(layer.ToString());
            }
            sb.AppendLine($"Asset:");

            // Only layer collection assets are listed with their layers. Image assets are skipped.
            foreach (var asset in AssetDictionary.Values)
            {
                if (asset is SklLayerCollectionAsset layerCollectionAsset)
                {
                    sb.AppendLine($"SklLayerCollectionAsset:\t{layerCollectionAsset.Id}");
                    foreach (var layer in layerCollectionAsset.Layers)
                    {
                        sb.AppendLine(layer.ToString());
                    }
                }
            }
            return sb.ToString();
        }

        #region IDisposable

        private void ReleaseUnmanagedResources()
        {
        }

        private void Dispose(bool disposing)
        {
            ReleaseUnmanagedResources();
            if (disposing)
            {
                // Assets are disposed only on an explicit Dispose call. The finalizer path passes
                // false, so it does not touch these other managed objects.
                AssetDictionary.Values.OfType<IDisposable>().ForEach(v => { v.Dispose(); });
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SklLottieComposition()
        {
            Dispose(false);
        }

        #endregion
    }

    public class SklPathGeometry : IEquatable<SklPathGeometry>
    {
        public List<BezierSegment> BezierSegments { get; } = new List<BezierSegment>();

        public SklPathGeometry(List<BezierSegment> bezierSegments, bool isClosed)
        {
            if (bezierSegments.Any())
            {
                BezierSegments.AddRange(bezierSegments);
            }
            IsClosed = isClosed;
        }

        public bool IsClosed { get; }

        public bool Equals(SklPathGeometry? other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Compares the segments in order using each segment's own equality, so the same
            // segments in a different order are not equal.
            return IsClosed == other.IsClosed && BezierSegments.SequenceEqual(other.BezierSegments);
        }

        public override bool Equals(object? obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((SklPathGeometry)obj);
        }

        public override int GetHashCode()
        {
            // Uses only the flag and the segment count, which stays consistent with Equals because
            // equal geometries share both. Geometries with the same count and flag share a hash.
            return HashCode.Combine(IsClosed, BezierSegments.Count);
        }
    }
}
