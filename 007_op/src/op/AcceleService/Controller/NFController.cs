/*
 * Starts a filter run in a fixed order: the node proxies first, then the driver's redirect rules,
 * then the speed cap and the once-a-second traffic count. A failure at either of the first two
 * steps stops the proxies that were started and returns a status with IsStart false. Stop undoes
 * the run in reverse order. CountFlow reads the proxies' byte counters and publishes both the
 * totals and the change since the previous count.
 */
using op.AcceleService.Event;
using op.AcceleService.Model;
using Shadowsocks.Model;
using shadowsocks_cssharp;
using System;
using System.Collections.Generic;
using System.Threading;
using TrafficRedirector;

namespace op.AcceleService.Controller
{
    /// <summary>
    /// One run of the traffic filter: the local redirectors of the game and site nodes, the driver's redirect rules
    /// and speed limit (stubs/TrafficRedirector and stubs/Shadowsocks on this build), and the traffic through the
    /// redirectors, counted every second and published through GameFlowEvent.
    /// </summary>
    public class NFController
    {
        public static event EventHandler<GameFlowEventArgs> GameFlowEvent;

        public NetFilterConfig netFilterConfig { get; private set; }
        public GameFlowInfo CurrentGameFlowInfo { get; private set; }

        private LocalProxy gameProxy, siteProxy;
        private Timer flowTimer;

        public AccStartStatus Start(NetFilterConfig config)
        {
            netFilterConfig = config;
            // A missing node config counts as success and leaves its proxy null. The || skips the
            // site proxy when the game proxy fails.
            if (!StartProxy(config.GameNodeConfig, out gameProxy) || !StartProxy(config.SiteNodeConfig, out siteProxy))
            {
                StopProxies();
                // IsStart stays false and Status stays null here, so no reason is given.
                return new AccStartStatus();
            }
            var rules = new List<RedirectRule> { new RedirectRule { Processes = config.ProxyProcess, Redirector = config.LocalRedirectorAddress } };
            // The site rule is added only when a site proxy is running.
            if (siteProxy != null)
                rules.Add(new RedirectRule { Processes = config.ProxySiteProcess, Redirector = config.LocalSiteRedirectorAddress });
            if (!Redirector.Start(rules))
            {
                StopProxies();
                return new AccStartStatus { Status = NetFilterStatus.NetFilterConflict };
            }
            SetLimit(config.LimitProcess, config.LimitSpeed);
            // The first count fires after one second, then every second on a thread-pool thread.
            flowTimer = new Timer(_ => CountFlow(), null, 1000, 1000);
            return new AccStartStatus { IsStart = true };
        }

        /// Caps the processes ("a.exe,b.exe") at rate; "" and 0 lift the cap.
        public void SetLimit(string processes, int rate) => Redirector.SetLimit(processes, rate);

        public void Stop()
        {
            // The timer is disposed first so that no new count starts while the proxies stop.
            flowTimer?.Dispose();
            Redirector.Stop();
            StopProxies();
        }

        private static bool StartProxy(LocalConfig config, out LocalProxy proxy)
        {
            proxy = config == null ? null : new LocalProxy(new Configuration { localPort = config.Local_Port });
            // A null proxy gives null, which is not false, so the result is true.
            return proxy?.Start() != false;
        }

        private void StopProxies()
        {
            gameProxy?.Stop();
            siteProxy?.Stop();
        }

        private void CountFlow()
        {
            // With no earlier count the baseline is all zeros, so the first speeds equal the
            // totals.
            var last = CurrentGameFlowInfo ?? new GameFlowInfo();
            var now = new GameFlowInfo
            {
                ProcessInBytes = gameProxy?.InBytes ?? 0,
                ProcessOutBytes = gameProxy?.OutBytes ?? 0,
                DlProcessInBytes = siteProxy?.InBytes ?? 0,
                DlProcessOutBytes = siteProxy?.OutBytes ?? 0,
            };
            // Each speed is the change over one tick. For example, InBytes of 5000 followed by
            // 8000 gives a speed of 3000.
            now.ProcessInSpeed = now.ProcessInBytes - last.ProcessInBytes;
            now.ProcessOutSpeed = now.ProcessOutBytes - last.ProcessOutBytes;
            now.DlProcessInSpeed = now.DlProcessInBytes - last.DlProcessInBytes;
            now.DlProcessOutSpeed = now.DlProcessOutBytes - last.DlProcessOutBytes;
            CurrentGameFlowInfo = now;
            GameFlowEvent?.Invoke(this, new GameFlowEventArgs { GameFlowInfo = now });
        }
    }
}
