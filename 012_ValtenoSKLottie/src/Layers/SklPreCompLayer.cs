using CommunityToolkit.WinUI.Lottie.LottieData;

namespace Valteno.SKLottie.Layers
{
    /// <summary>
    /// Precomp layer that exposes the id of the layer collection asset it draws.
    /// </summary>
    internal class SklPreCompLayer : SklLayer
    {
        private readonly PreCompLayer _preCompLayer;

        public SklPreCompLayer(PreCompLayer preCompLayer) : base(preCompLayer)
        {
            _preCompLayer = preCompLayer;
        }

        public string RefId => _preCompLayer.RefId;
    }
}
