/*
 * Holds the command-line options that CommandLineParser fills: a content payload, an event name
 * with its parameters, and a numeric log level, none of them required.
 */
using CommandLine;
namespace bisvr.Model
{
    public class Options
    {
        [Option('c', "content", Required = false, HelpText = "发送内容")]
        public string Content { get; set; }

        [Option('e', "event", Required = false, HelpText = "事件名称")]
        public string Event { get; set; }

        [Option('p', "event_parameters", Required = false, HelpText = "事件参数")]
        public string EventParameters { get; set; }

        /// <summary>
        /// Stays null when -d is absent, which lets the decoded payload set the level instead.
        /// </summary>
        [Option('d', "log_level", Required = false, HelpText = "日志级别",Default =null)]
        public int? LogLevel { get; set; }


    }
}
