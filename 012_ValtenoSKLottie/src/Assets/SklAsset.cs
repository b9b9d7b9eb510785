/*
 * Thin read-only wrappers over Lottie assets. The base exposes the asset's Id, and the image
 * subtype also keeps the image asset so it can expose its width, height and image type.
 */
using CommunityToolkit.WinUI.Lottie.LottieData;

namespace Valteno.SKLottie.Assets
{
    public abstract class SklAsset
    {
        private readonly Asset _asset;

        public SklAsset(Asset asset)
        {
            _asset = asset;
        }

        public string Id => _asset.Id;
    }

    public abstract class SklImageAsset : SklAsset
    {
        private readonly ImageAsset _imageAsset;

        public SklImageAsset(ImageAsset imageAsset) : base(imageAsset)
        {
            _imageAsset = imageAsset;
        }

        public double Width => _imageAsset.Width;

        public double Height => _imageAsset.Height;

        public ImageAsset.ImageAssetType ImageType => _imageAsset.ImageType;
    }
}
