/*
 * Wraps an image layer and exposes its RefId on top of the base layer behaviour.
 */
namespace Valteno.SKLottie.Layers
{
	using CommunityToolkit.WinUI.Lottie.LottieData;

	internal class SklImageLayer : SklLayer
	{
		private readonly ImageLayer _imageLayer;

		public SklImageLayer(ImageLayer imageLayer) : base(imageLayer)
		{
			_imageLayer = imageLayer;
		}

		public string RefId => _imageLayer.RefId;
	}
}
