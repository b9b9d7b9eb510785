/*
 * Wraps a layer collection asset as a list of renderable layers that advance together. The
 * constructor converts the source layers in bottom-to-top order, then sets parents and mattes on
 * the finished list. Setting CurrentFrame pushes a frame to every layer.
 */
using CommunityToolkit.WinUI.Lottie.LottieData;
using System;
using System.Collections.Generic;
using System.Linq;
using Valteno.SKLottie.Animatable;
using Valteno.SKLottie.Layers;

namespace Valteno.SKLottie.Assets
{
    internal sealed class SklLayerCollectionAsset : SklAsset, IFramed
    {
        private readonly LayerCollectionAsset _layerCollectionAsset;
        private double _currentFrame;

        public SklLayerCollectionAsset(LayerCollectionAsset layerCollectionAsset) : base(layerCollectionAsset)
        {
            _layerCollectionAsset = layerCollectionAsset;
            Layers = layerCollectionAsset.Layers.GetLayersBottomToTop().Select(v => Factories.CreateSklLayer(v)).ToList();
            Factories.SetLayersParent(Layers);
            Factories.SetLayersMatte(Layers);
        }

        public List<SklLayer> Layers { get; }

        public double CurrentFrame
        {
            get => _currentFrame;
            set
            {
                _currentFrame = value;
                Layers.ForEach(v =>
                {
                    // A layer with a nonzero in-point, whose transform starts animating at that
                    // same point, gets the frame shifted by that start. For example, in-point 30,
                    // start 30 and frame 5 give a layer frame of 35. Every other layer gets the
                    // frame unchanged.
                    if (v.InPoint != 0 && Math.Abs(v.SklTransform.AnimationStartFrame - v.InPoint) < .0001)
                    {
                        v.CurrentFrame = value + v.SklTransform.AnimationStartFrame;
                    }
                    else
                    {
                        v.CurrentFrame = value;
                    }
                });
            }
        }
    }
}
