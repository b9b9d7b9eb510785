namespace update.Tools
{
    /// <summary>
    /// Ascending: LogHelper drops entries whose level compares below OutLogLevel.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error
    }

    /// <summary>
    /// One queued log entry, written later by LogHelper's timer.
    /// </summary>
    public class LogStatus
    {
        public string meg { get; set; }
        public string path { get; set; }
        public string extension { get; set; }
        public LogLevel level { get; set; }
        public long maxLength { get; set; }
        public bool isExtension { get; set; }
        public bool istimestamp { get; set; }
    }
}
