/*
 * Exercises three acceleration service pieces. WebHookConfig turns its rule text and optional
 * arguments into rules and defaults. NetFilter allows only one filter at a time and counts a
 * redirected process's traffic. WebHook takes over the system proxy and gives it back. The filter
 * test starts a local API server and sends a SOCKS5 probe through the redirector's port so that
 * traffic flows. It then reads the filter's flow counters and what GameFlowEvent subscribers
 * received.
 */
using ApiServer;
using op.AcceleService;
using op.AcceleService.Controller;
using op.AcceleService.Event;
using op.AcceleService.Model;
using opaccelerlib;
using opaccelerlib.Utils;
using shadowsocks_cssharp;

public class AccServiceTests
{
    [Fact]
    public void WebHookRulesAreTheLinesLessEveryOneNamedByAnExclusion()
    {
        // The rule text mixes \r\n and \n line ends. The "@@@ads" line is an exclusion that drops
        // ADS.example.com despite the capitals, and the exclusion line itself does not become a
        // rule.
        var cfg = new WebHookConfig("10.0.0.1", 8388, "aes-256-gcm", "pw", "a.example.com\r\nADS.example.com\nb.example.com\n@@@ads", "", "p", "o");

        Assert.Equal(new[] { "a.example.com", "b.example.com" }, cfg.Ruler.Rules);
        Assert.Equal(("10.0.0.1", 8388, "aes-256-gcm", "pw", "p", "o"), (cfg.server, cfg.server_port, cfg.method, cfg.password, cfg.plugin, cfg.plugin_opts));
        // With no fifth argument ZmHead falls back to a fixed default; a non-empty one is used as
        // given.
        Assert.Equal("dradevo.pc.site", cfg.ZmHead);
        Assert.Equal("pkg:1,dev", new WebHookConfig("h", 1, "m", "p", "", "pkg:1,dev").ZmHead);
        Assert.Empty(new WebHookConfig("h", 1, "m", "p").Ruler.Rules);
    }

    [Fact]
    public async Task TheFilterCountsItsRedirectorsTrafficAndASecondFilterIsRefusedUntilItStops()
    {
        var data = Path.Combine(Directory.CreateTempSubdirectory("api").FullName, "data.json");
        File.WriteAllText(data, "{}");
        await using var api = ApiStandIn.Create(["--urls", "http://127.0.0.1:0", "--data", data]);
        await api.StartAsync();
        var port = NetworkHelper.GetAvailablePort(21000);
        var published = new List<GameFlowInfo>();
        EventHandler<GameFlowEventArgs> seen = (s, e) => { lock (published) published.Add(e.GameFlowInfo); };
        NFController.GameFlowEvent += seen;
        var filter = new NetFilter();
        try
        {
            var game = new LocalConfig { Local = "127.0.0.1", Local_Port = port };
            Assert.True(filter.Start(new NetFilterConfig(game, null, "") { ProxyProcess = "game.exe", LocalRedirectorAddress = $"127.0.0.1:{port}" }).IsStart);
            // Started while the first filter is running, so it must come back not started, with
            // NetFilterConflict.
            var second = new NetFilter().Start(new NetFilterConfig(null, null, ""));
            Assert.InRange(new Socks5DetectionHelper("127.0.0.1", port).Probe(api.Urls.First() + "/detect", 1), 0, 5000);
            // Gives the counters and the flow event time to catch up with the probe's traffic.
            await Task.Delay(1500);

            Assert.Equal((false, (object)NetFilterStatus.NetFilterConflict), (second.IsStart, second.Status));
            var flow = filter.NF.CurrentGameFlowInfo;
            Assert.True(flow.ProcessInBytes > 0 && flow.ProcessOutBytes > 0);
            // All traffic here belongs to the one proxied process, so its process flow equals the
            // total.
            Assert.Equal(flow.GetProcessFlow(), flow.GetTotalFlow());
            lock (published) Assert.Contains(flow, published);
        }
        finally
        {
            filter.Stop();
            NFController.GameFlowEvent -= seen;
        }
        // Once the first filter has stopped, the conflict is gone and a new filter starts.
        var again = new NetFilter();
        Assert.True(again.Start(new NetFilterConfig(null, null, "")).IsStart);
        again.Stop();
    }

    [Fact]
    public void TheWebProxyIsTheSystemProxyWhileItRunsAndLeavesAnotherOneAlone()
    {
        var hook = new WebHook();
        Assert.True(hook.Start(new WebHookConfig("h", 1, "m", "p")).IsStart);
        var address = $"127.0.0.1:{hook.CurrentConfig.localPort}";
        Assert.True(WebHook.IsCurrentAccProxySetting(address));
        hook.Stop();
        Assert.False(hook.IsRun || WebHook.GetSystemProxyStatus());

        hook.Start();
        Assert.True(hook.IsRun && WebHook.IsCurrentAccProxySetting(address));
        // A proxy set by someone else while the hook runs must survive the hook's Stop.
        SystemProxy.Set("10.0.0.9:8080");
        hook.Stop();
        Assert.True(WebHook.IsCurrentAccProxySetting("10.0.0.9:8080"));
        WebHook.ClosedProxy();
    }
}
