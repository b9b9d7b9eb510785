using Downloader;

namespace op.MVVM.Model
{
    /// <summary>
    /// 下载包配置信息到每个加速包
    /// </summary>
    public class DownloadPackageInfo
    {

        /// <summary>
        /// 文件包信息
        /// </summary>
        public DownloadPackage Package { get; set; }

        /// <summary>
        /// 告诉上层文件MD5
        /// </summary>
        public string MD5 { get; set; }
    }
}
