// Stand-in for the Downloader package (not served here). The main client names the type DownloadPackage
// (the saved state of one download, kept with its MD5 in op.MVVM.Model.DownloadPackageInfo); members are added
// here as their callers come in.
namespace Downloader
{
    public class DownloadPackage
    {
    }
}
