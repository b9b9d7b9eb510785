/*
 * Parses command-line options and, in one run, posts a Base64-encoded JSON log payload and/or a
 * named event through the opaccelerlib helpers, turning the outcome into a process exit code. Main
 * parses the arguments, runs the async work synchronously, prints the exit code and flushes the
 * logger. The log level comes from -d when given, otherwise from the decoded payload. Mmkv storage
 * is initialised and registered with the network settings before anything is posted.
 */
using bisvr.Model;
using CommandLine;
using opaccelerlib;
using opaccelerlib.Extension;
using opaccelerlib.NetService;
using opaccelerlib.OpLog.Model;
using Serilog;
using System;
using System.Text;
using System.Threading.Tasks;
using opaccelerlib.OpLog;
using Alampy.ManagedMmkv;
using Newtonsoft.Json.Linq;
using Serilog.Events;

namespace bisvr
{


    class Program
    {        
        /// <summary>
        /// Handles the content payload first and the named event second, so one call can do both;
        /// returns -1 when every post attempt fails or app_update comes without its parameters, otherwise 0.
        /// </summary>
        private static async Task<int> RunAndReturnExitCode(Options o)
        {          
            if (o.LogLevel != null)
            {                
                // The integer is cast straight to Serilog's LogEventLevel, so 1 gives Debug and 2
                // gives Information.
                SetLog((LogEventLevel)o.LogLevel.Value);
            }
            
            // Mmkv has to be initialised at the config path before Mmkv.Default can open the
            // multi-process "app" instance.
            Mmkv.Init(AppHelper.GetConfigPath());            
            OPNetGlobalSetting.SetMmkv(  Mmkv.Default(MmkvMode.MultiProcess, "app")  );
            
            if (!o.Content.IsNullOrWhiteSpace())
            {
                var str = o.Content;
                Console.WriteLine($"str ->" + str);
                // Content must be Base64 of UTF-8 JSON; malformed Base64 throws FormatException,
                // which nothing in this method catches.
                var bytes = Convert.FromBase64String(str);                
                var json = Encoding.UTF8.GetString(bytes);                
                Console.WriteLine(json);
                // fusecount caps the attempts: the first failure drops it to 1, waits one second
                // and retries; a second failure reaches 0 and returns -1, so at most two posts are
                // made.
                var fusecount =2;
               
                var entity = SerializationHelper.ScriptDeserialize<ContentEntity>(json);
               
                if (o.LogLevel == null)
                {
                    SetLog(entity.LogEvent);
                }
                Console.WriteLine($"send json->"+entity.JsonConetnt);
                // This parse only feeds the Debug line below; the raw JsonConetnt string is what
                // gets posted.
                var e = SerializationHelper.ScriptDeserialize<VoRequestBody>(entity.JsonConetnt);
                e.events.ForEach( e => Log.Debug($"bisvr bi event->"+e.opevent));                

                while (!(await OPLogHelper.PostJsonLogAsync(entity.JsonConetnt)).IsSuccessful)
                {
                    fusecount--;
                    if(fusecount == 0)
                    {
                        Log.Debug($"bisvr  send failed");
                        return -1;
                    }
                    System.Threading.Thread.Sleep(1000);
                    Log.Debug($"bisvr send failed {fusecount}");                
                }
                
                
            }
            if (!o.Event.IsNullOrWhiteSpace())
            {
                Console.WriteLine("bisvr event->"+o.Event);
                Log.Information("bisvr event->" + o.Event);
                // Only app_update posts anything; any other event name is printed and logged, then
                // reported as ok.
                if(o.Event == "app_update")
                {
                    if (o.EventParameters.IsNullOrWhiteSpace())
                    {
                        Console.WriteLine("bisvr event_parameters missing");
                        return -1;
                    }
                    var json = Encoding.UTF8.GetString(Convert.FromBase64String(o.EventParameters));
                    var obj = JToken.Parse(json);
                    // update_type and update_status must be present, since a missing key yields
                    // null and ToString then throws; failed_reason may be missing and becomes
                    // empty.
                    var update_type = obj["update_type"].ToString();
                    var failed_reason = obj["failed_reason"]?.ToString() ?? string.Empty;
                    await OPLogHelper.PostOpLogWaitAsync(new AppUpdateEvent(obj["update_status"].ToString(), TimeHelper.GetLocalTimestamp(),
                        update_type, false, failed_reason));
                }
                Console.WriteLine("bisvr event send ok");
            }
            
            Log.Debug($"bisvr send ok");
            return 0;
        }

        /// <summary>
        /// Replaces the global logger with one that writes through a 500-entry async buffer, which
        /// drops events when full, to a shared UTF-8 file under logs; the file rolls daily and at
        /// 10 MB, and the newest 31 files are kept, while the level switch drops anything below the
        /// given level.
        /// </summary>
        public static void SetLog(LogEventLevel logEventLevel)
        {
            Console.WriteLine($"set log level->{logEventLevel}");
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.Async(config => config.File(System.IO.Path.Combine("logs", "log-.log"), LogEventLevel.Verbose, "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", null, 10485760L, null, false, true, null, Serilog.RollingInterval.Day, true, 31, Encoding.UTF8, null), 500, false, null)
                                .MinimumLevel.ControlledBy(new Serilog.Core.LoggingLevelSwitch(logEventLevel))
                                .CreateLogger();
        }
        static int Main(string[] args)
        {
            // A parse failure prints each error tag and maps to -1; on success
            // GetAwaiter().GetResult() blocks on the async work and rethrows its exceptions
            // unwrapped.
            int ret = Parser.Default.ParseArguments<Options>(args)
               .WithNotParsed(errlist => 
               {
                   foreach (var err in errlist)
                   {
                       Console.WriteLine(err.Tag);
                   }
               })
               .MapResult(
                 (Options options) => RunAndReturnExitCode(options).GetAwaiter().GetResult(),
                 errs => -1);
            Console.WriteLine($"exit code->{ret}");
            // The async file sink writes on a background thread: flush it before the process ends.
            Log.CloseAndFlush();

            return ret;
        }
    }


}
