namespace op.MVVM
{
    /// <summary>
    /// The install queue: where its packages come from. DownloadImp marks one that came from a download.
    /// </summary>
    public class InstallQueueViewModel
    {
        public string DownloadImp { get; } = "download";
    }
}
