using System;
using System.Threading;
using System.Threading.Tasks;

namespace op.MVVM
{
    /// <summary>
    /// One running download of PcDownloadManagerViewModel: where the file goes and how much of it is there.
    /// </summary>
    public class AivmDownloadViewModel
    {
        public string SavePath { get; set; }
        public long ReceivedBytesSize { get; set; }

        internal string Url;
        internal Action OnError;
        /// Where the events go: the adding thread's context (the UI's), or none.
        internal SynchronizationContext Context;
        internal CancellationTokenSource Cancel;
        internal Task Running = Task.CompletedTask;
    }
}
