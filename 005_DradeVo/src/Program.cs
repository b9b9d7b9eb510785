/*
 * Starts the upload web server and a watchdog timer. It first makes sure the log folder exists and
 * logs whether the process runs as a Windows administrator. The arguments pick the port (10001 by
 * default) and the upload directory; when no directory is given, CommonHelper.GetValidDrive
 * chooses one. The timer and FileStreamingHelper share ChangeBytes, and the timer uses it to
 * detect a stalled transfer.
 */
using System.Security.Principal;
using System.Timers;

namespace DradeVo
{
	public class Program
	{
		public static void Main(string[] args)
		{
			try
			{
				//设置定时器:超过5秒，定义为对方中断
				System.Timers.Timer ChangeBytesTimer = new System.Timers.Timer();
				// Enabling the timer starts it at once; the first tick comes 5 seconds later,
				// after the handler below is attached, and it repeats every 5 seconds.
				ChangeBytesTimer.Enabled = true;
				ChangeBytesTimer.Interval = 5000;
				ChangeBytesTimer.AutoReset = true;
				ChangeBytesTimer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);


				// This must run before any log write, because AppendAllText does not create
				// missing folders.
				if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "log"))
				{
					Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "log");
				}
				// 获取当前用户权限
				if (OperatingSystem.IsWindows() && new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
				{
					File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-log.txt", "当前用户是管理员\n");
				}
				else
				{
					File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-log.txt", "当前用户不是管理员\n");
				}

				var builder = WebApplication.CreateBuilder(args);

				// Add services to the container.

				builder.Services.AddControllers();
				// Learn more about configuring Swagger/OpenAPI at https://aka.ms/aspnetcore/swashbuckle
				builder.Services.AddEndpointsApiExplorer();
				builder.Services.AddSwaggerGen();

				// The limits are raised to their maximums so that Kestrel does not reject large
				// upload bodies or long request lines.
				builder.WebHost.UseKestrel(options =>
				{
					options.Limits.MaxRequestLineSize = int.MaxValue;
					options.Limits.MaxRequestBufferSize = int.MaxValue;
					options.Limits.MaxRequestBodySize = long.MaxValue;
				});
				var app = builder.Build();

				// Configure the HTTP request pipeline.
				if (app.Environment.IsDevelopment())
				{
					app.UseSwagger();
					app.UseSwaggerUI();
				}

				app.UseAuthorization();

				app.MapControllers();

				// args[0] overrides the port and args[1] sets the upload directory; a directory is
				// never taken without a port.
				string Port = "10001";
				if (args.Length > 0)
				{
					Port = args[0];
					if (args.Length > 1)
					{
						CommonHelper.uploadDir = args[1];
					}
					else
					{
						CommonHelper.GetValidDrive();
						File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-log.txt", "重新获取文件上传目录:" + CommonHelper.uploadDir + "\n");
					}
				}
				else
				{
					CommonHelper.GetValidDrive();
					File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-log.txt", "重新获取文件上传目录1:" + CommonHelper.uploadDir + "\n");
				}

				File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-log.txt", "文件上传目录:" + CommonHelper.uploadDir + "\n");

				// "*" binds every interface, and the Contains check stops the same URL from being
				// added twice.
				var url = "http://*:" + Port;
				if (!app.Urls.Contains(url))
				{
					app.Urls.Add(url);
				}

				// Run blocks until the host shuts down; startup failures fall into the catch and
				// are only logged.
				app.Run();
			}
			catch (Exception ex)
			{
				File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-log.txt", "Main异常：" + ex?.ToString() + "\n");
			}
		}



		private static void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				// A value of 0 means idle. A value above 1 is reset to 1, and if it is still 1 on
				// the next tick (5 to 10 seconds later, with nothing changing it in between), the
				// transfer is treated as interrupted.
				if (FileStreamingHelper.ChangeBytes > 0)
				{
					if (1 == FileStreamingHelper.ChangeBytes)
					{
						// It is reset to 0 first, so the interruption is handled only once per
						// stall.
						FileStreamingHelper.ChangeBytes = 0;
						File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-log.txt", "[" + FileStreamingHelper.pi.GameName + "]传输中断\n");
						if (FileStreamingHelper.fs != null)
						{
							FileStreamingHelper.fs.Close();
						}
						// The current transfer record gets ExpStatus 2 after its stream has been
						// closed, and the client is told only when notification is enabled.
						FileStreamingHelper.pi.ExpStatus = 2;
						if (CommonHelper.isNotifyClient == "1")
						{
							FileStreamingHelper.NotifyClient(false);
						}

					}
					else
					{
						FileStreamingHelper.ChangeBytes = 1;
					}
				}

			}
			catch (Exception ex)
			{
				File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-log.txt", "Timer_Elapsed异常：" + ex?.ToString() + "\n");
			}
		}
	}
}
