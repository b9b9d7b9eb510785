/*
 * Decodes an embedded Lottie image's bytes into a Skia bitmap when constructed, and owns that
 * bitmap and an optional texture image until disposal. The constructor picks a codec from the
 * bytes, sizes the bitmap to the decoded dimensions and opacity, then decodes into its pixel
 * memory; Dispose or the finalizer releases both objects.
 */
using CommunityToolkit.WinUI.Lottie.LottieData;
using SkiaSharp;

namespace Valteno.SKLottie.Assets;

class SklEmbeddedImageAsset : SklImageAsset, IDisposable
{
    private readonly EmbeddedImageAsset _embeddedImageAsset;

    public SklEmbeddedImageAsset(EmbeddedImageAsset embeddedImageAsset):base(embeddedImageAsset)
    {
        _embeddedImageAsset = embeddedImageAsset;
        // Bytes reads through the field, so the field must be assigned first.
        using var codec = SKCodec.Create(new SKMemoryStream(Bytes));
        // Bytes that no decoder recognises leave SkBitmap null, as a failed decode does below.
        if (codec == null)
            return;
        var info = codec.Info;
        SkBitmap = new SKBitmap(info.Width, info.Height, info.ColorType,
            info.IsOpaque ? SKAlphaType.Opaque : SKAlphaType.Premul);
        var res = codec.GetPixels(SkBitmap.Info, SkBitmap.GetPixels());

        switch (res)
        {
            case SKCodecResult.Success:
            // A bitmap from truncated data is kept, partly decoded.
            case SKCodecResult.IncompleteInput:
                break;
            default:
                SkBitmap.Dispose();
                SkBitmap = null;
                break;
        }

    }
    public SKImage? TextureImage { get; set; }
    public SKBitmap? SkBitmap { get; }

    public byte[] Bytes=>_embeddedImageAsset.Bytes;
    public string Format=>_embeddedImageAsset.Format;


    private void ReleaseUnmanagedResources()
    {
    }


    /// <summary>
    /// Managed objects are disposed only when disposing is true, so the finalizer's call skips
    /// them.
    /// </summary>
    private void Dispose(bool disposing)
    {
        ReleaseUnmanagedResources();
        if (disposing)
        {
            // 释放你的托管资源
            TextureImage?.Dispose();
            SkBitmap?.Dispose();
        }
    }

    public new void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~SklEmbeddedImageAsset()
    {
        Dispose(false);
    }
}
