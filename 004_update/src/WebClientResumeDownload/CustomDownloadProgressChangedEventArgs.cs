/*
 * Immutable event data for a download's progress: bytes received so far, the expected total and a
 * percentage the caller computes, all fixed at construction.
 */
using System;

namespace WebClientResumeDownload
{
    public class CustomDownloadProgressChangedEventArgs : EventArgs
    {
        public long BytesReceived { get; }
        public long TotalBytesToReceive { get; }
        public int ProgressPercentage { get; }
        public CustomDownloadProgressChangedEventArgs(long bytesReceived, long totalBytesToReceive, int progressPercentage)
        {
            BytesReceived = bytesReceived;
            TotalBytesToReceive = totalBytesToReceive;
            ProgressPercentage = progressPercentage;
        }
    }
}
