using opaccelerlib.NetService.Model;

namespace op.MVVM.Model
{
    /// <summary>
    /// One download of the PC download manager: what is downloaded and where it goes.
    /// </summary>
    public class AppDownloadInfo
    {
        public OPGameInfo GameInfo { get; set; }
        public AivmDownloadViewModel DownloadInfo { get; set; }
    }
}
