using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Serilog;

namespace opaccelerlib
{
  public static partial class ImageHelper
  {
    /// <summary>
    /// The image of an address (downloaded through the cache), of a local file (localSource) or of the
    /// program's resources (a pack URI or a path inside the program), decoded at the given pixel size (0 keeps
    /// the image's own). When it cannot be had, the default image of the program's resources, or null without one.
    /// </summary>
    public static async Task<BitmapImage> GetImageFromURL(string cacheDir, string url, string defaultImg, bool localSource, bool reload, int decodeWidth = 0, int decodeHeight = 0)
    {
      try
      {
        if (RegexHelper.IsUrl(url))
        {
          var file = await GetCacheFileAsync(cacheDir, url, reload).ConfigureAwait(false);
          if (file != null)
            return Decode(null, file, decodeWidth, decodeHeight);
        }
        else if (!string.IsNullOrWhiteSpace(url))
        {
          return localSource ? Decode(null, url, decodeWidth, decodeHeight) : Decode(ToPackUri(url), null, decodeWidth, decodeHeight);
        }
      }
      catch (Exception ex)
      {
        Log.Warning($"image {url} unusable: {ex.Message}");
      }
      return string.IsNullOrWhiteSpace(defaultImg) ? null : (BitmapImage)GetImageFromResource(defaultImg);
    }

    /// An image of the program's resources, e.g. pack://application:,,,/op;component/Resources/x.png; null when missing.
    public static ImageSource GetImageFromResource(string packUri)
    {
      try
      {
        return Decode(ToPackUri(packUri), null, 0, 0);
      }
      catch (Exception ex)
      {
        Log.Warning($"resource image {packUri} unusable: {ex.Message}");
        return null;
      }
    }

    private static Uri ToPackUri(string path)
    {
      return new Uri(path.StartsWith("pack://", StringComparison.OrdinalIgnoreCase) ? path : "pack://application:,,,/" + path.TrimStart('/'));
    }

    // Loaded whole and frozen, so the file is released at once and the image can be handed between threads.
    private static BitmapImage Decode(Uri uri, string file, int width, int height)
    {
      using var stream = file == null ? null : File.OpenRead(file);
      var img = new BitmapImage();
      img.BeginInit();
      img.CacheOption = BitmapCacheOption.OnLoad;
      img.DecodePixelWidth = width;
      img.DecodePixelHeight = height;
      if (stream != null)
        img.StreamSource = stream;
      else
        img.UriSource = uri;
      img.EndInit();
      img.Freeze();
      return img;
    }
  }
}
