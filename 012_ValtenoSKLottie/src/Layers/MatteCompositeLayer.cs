/*
 * Presents a content layer and the layer that mattes it as one layer. It passes the content
 * layer's Lottie data to the base and reports the content's matte type as its own.
 */
namespace Valteno.SKLottie.Layers
{
	using CommunityToolkit.WinUI.Lottie.LottieData;

	using Layer = CommunityToolkit.WinUI.Lottie.LottieData.Layer;

	internal class MatteCompositeLayer : SklLayer
	{
		public SklLayer SklMatteLayer { get; }

		public SklLayer SklContentLayer { get; }

		public MatteCompositeLayer(SklLayer matteLayer, SklLayer contentLayer) : base(contentLayer.Layer)
		{
			SklMatteLayer = matteLayer;
			SklContentLayer = contentLayer;
		}

		public override double CurrentFrame
		{
			get => base.CurrentFrame;
			// Frames go to both child layers before the composite's own, which keeps all three on
			// the same frame.
			set
			{
				//同步当前帧
				SklMatteLayer.CurrentFrame = value;

				SklContentLayer.CurrentFrame = value;

				base.CurrentFrame = value;
			}
		}

		public override Layer.MatteType LayerMatteType => SklContentLayer.LayerMatteType;

		#region Override

		public override string ToString()
		{
			return
				$"Index:\t{Index}\tName:\t{Name}(复合蒙版层)\tParentIndex:\t{ParentIndex}\tInPoint:\t{InPoint}\tOutPoint:\t{OutPoint}\tTimeStretch:\t{TimeStretch}\tTransform:\t{SklTransform}\r\n-蒙版层:{SklMatteLayer}\r\n-内容层:{SklContentLayer}";
		}

		#endregion Override
	}
}
