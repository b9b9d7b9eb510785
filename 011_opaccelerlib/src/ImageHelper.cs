using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Serilog;

namespace opaccelerlib
{
  /// <summary>
  /// Images from the product's image server, cached as files: one file per address, named by its MD5, in a
  /// folder under the config folder (an absolute folder is used as it is).
  /// </summary>
  public static partial class ImageHelper
  {
    private static readonly HttpClient Http = new HttpClient();

    /// The cached file of an image address, downloaded first when it is missing or when reload is set;
    /// null when the download fails.
    public static async Task<string> GetCacheFileAsync(string cacheDir, string url, bool reload = false)
    {
      var dir = Path.Combine(AppHelper.GetConfigPath(), cacheDir);
      var name = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(url))).ToLowerInvariant();
      var file = Path.Combine(dir, name + Path.GetExtension(new Uri(url).AbsolutePath));
      if (!reload && File.Exists(file))
        return file;
      try
      {
        var bytes = await Http.GetByteArrayAsync(url).ConfigureAwait(false);
        Directory.CreateDirectory(dir);
        // Written beside the target first, so that a card loading the same address never reads half a file.
        var temp = file + "." + Guid.NewGuid().ToString("N");
        await File.WriteAllBytesAsync(temp, bytes).ConfigureAwait(false);
        File.Move(temp, file, true);
        return file;
      }
      catch (Exception ex)
      {
        Log.Warning($"image download {url} failed: {ex.Message}");
        return null;
      }
    }
  }
}
