// Stand-in for the Downloader package (not served here): the progress of one download as the main client's download
// manager reports it (bytes so far, total, speed).
using System;

namespace Downloader
{
    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public DownloadProgressChangedEventArgs(long receivedBytesSize, long totalBytesToReceive, double bytesPerSecondSpeed)
        {
            TotalBytesToReceive = totalBytesToReceive;
            ProgressPercentage = totalBytesToReceive > 0 ? receivedBytesSize * 100.0 / totalBytesToReceive : 0;
            BytesPerSecondSpeed = bytesPerSecondSpeed;
        }

        public long TotalBytesToReceive { get; }

        /// 0-100; 0 while the total is unknown.
        public double ProgressPercentage { get; }

        public double BytesPerSecondSpeed { get; }
    }
}
