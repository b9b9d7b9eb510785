using CommandLine;

namespace crosshair
{


    /// <summary>
    /// Both options may be omitted, which leaves the property null.
    /// </summary>
    public class AppStartOptions
    {
        [Option('p', "pipe", Required = false, HelpText = "管道")]
        public string PipeName { get; set; }

        [Option('c', "config", Required = false, HelpText = "配置")]
        public string Config { get; set; }
    }
}
