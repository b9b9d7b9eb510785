// Stand-in for TraceEvent's kernel trace session (ETW), used off Windows: instead of the kernel's process
// start/stop events it watches the process list and raises ProcessStart/ProcessStop for what came and went.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Diagnostics.Tracing.Parsers;
using Microsoft.Diagnostics.Tracing.Parsers.Kernel;

namespace Microsoft.Diagnostics.Tracing.Session
{
    public enum TraceEventSessionOptions
    {
        Create = 1,
    }

    public class TraceEventSession
    {
        public ETWTraceEventSource Source { get; } = new ETWTraceEventSource();

        public TraceEventSession(string sessionName, TraceEventSessionOptions options)
        {
        }

        public bool EnableKernelProvider(KernelTraceEventParser.Keywords flags)
        {
            Source.Keywords |= flags;
            return true;
        }
    }
}

namespace Microsoft.Diagnostics.Tracing
{
    public class ETWTraceEventSource
    {
        private const int PollMilliseconds = 200;

        internal KernelTraceEventParser.Keywords Keywords;
        public KernelTraceEventParser Kernel { get; } = new KernelTraceEventParser();

        /// <summary>
        /// Never returns. Processes running at the start are the baseline, as a kernel session reports
        /// only what starts or stops after it began. A process that loads a new image (exec) counts as started
        /// anew, since a new process here is first a copy of its parent.
        /// </summary>
        public bool Process()
        {
            var known = Snapshot().ToDictionary(id => id, ImageFileName);
            while (true)
            {
                Thread.Sleep(PollMilliseconds);
                if ((Keywords & KernelTraceEventParser.Keywords.Process) == 0)
                {
                    continue;
                }
                var now = Snapshot().ToDictionary(id => id, ImageFileName);
                foreach (var process in now.Where(p => !known.TryGetValue(p.Key, out var image) || image != p.Value))
                {
                    Kernel.OnProcessStart(new ProcessTraceData(process.Key, process.Value));
                }
                foreach (var process in known.Where(p => !now.ContainsKey(p.Key)))
                {
                    Kernel.OnProcessStop(new ProcessTraceData(process.Key, process.Value));
                }
                known = now;
            }
        }

        private static IEnumerable<int> Snapshot() => System.Diagnostics.Process.GetProcesses().Select(p => p.Id);

        /// <summary>
        /// The file name the process was started from, e.g. "game.exe" for /opt/game/game.exe.
        /// </summary>
        private static string ImageFileName(int id)
        {
            try
            {
                var argv0 = File.ReadAllText($"/proc/{id}/cmdline").Split('\0')[0];
                return Path.GetFileName(argv0);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace Microsoft.Diagnostics.Tracing.Parsers
{
    public class KernelTraceEventParser
    {
        [Flags]
        public enum Keywords : long
        {
            Process = 1,
        }

        public event Action<ProcessTraceData> ProcessStart;
        public event Action<ProcessTraceData> ProcessStop;

        internal void OnProcessStart(ProcessTraceData data) => ProcessStart?.Invoke(data);
        internal void OnProcessStop(ProcessTraceData data) => ProcessStop?.Invoke(data);
    }
}

namespace Microsoft.Diagnostics.Tracing.Parsers.Kernel
{
    public class ProcessTraceData
    {
        public int ProcessID { get; }
        public string ImageFileName { get; }

        public ProcessTraceData(int processID, string imageFileName)
        {
            ProcessID = processID;
            ImageFileName = imageFileName;
        }
    }
}
