/*
 * Parses the command-line arguments into AppStartOptions and, when parsing succeeds and the config
 * file exists, starts the crosshair_win window with the config path and pipe name.
 */
using CommandLine;

namespace crosshair
{
    internal static class Program
    {
        static AppStartOptions? AppOptions { get; set; }

        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {            
            ApplicationConfiguration.Initialize();

            // AppOptions is set only in the success callback, so a failed parse leaves it null and
            // Main returns without opening any window.
            Parser.Default.ParseArguments<AppStartOptions>(args)
                .WithParsed(o =>
                {
                    AppOptions = o;
                })
                .WithNotParsed((IEnumerable<Error> err) =>
                {
                });

            if (AppOptions != null)
            {
                if (!String.IsNullOrWhiteSpace(AppOptions.PipeName) || !String.IsNullOrWhiteSpace(AppOptions.Config))
                {
                    // The window opens only when this file exists, even if the pipe name alone was
                    // supplied.
                    if (File.Exists(AppOptions.Config))
                    {
                        Application.Run(new crosshair_win(AppOptions.Config,AppOptions.PipeName));
                    }
                }
            }                       
        }
    }
    public enum PipeStatus { change, exit, keydown };
}
