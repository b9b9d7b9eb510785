/*
 * Tests network helpers against a local API server seeded with one package, com.a. It covers
 * editing a hosts file and timing a fetch through a local SOCKS5 proxy. It also covers posting an
 * allocation delay that the server stores in its data file, TCP ping, free-port search and the
 * gateway lookup.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using ApiServer;
using Microsoft.AspNetCore.Builder;
using opaccelerlib;
using opaccelerlib.HostFileEditor;
using opaccelerlib.NetService;
using opaccelerlib.Utils;
using Shadowsocks.Model;
using shadowsocks_cssharp;

public class AccHelpersTests : IAsyncLifetime
{
    private WebApplication _api;
    private string _data;

    public async Task InitializeAsync()
    {
        _data = Path.Combine(Directory.CreateTempSubdirectory("api").FullName, "data.json");
        // Only com.a is known, so an allocation delay posted for another package is refused.
        File.WriteAllText(_data, """{"areas": {"com.a": {"common": {"name": "Common"}}}}""");
        _api = ApiStandIn.Create(["--urls", "http://127.0.0.1:0", "--data", _data]);
        await _api.StartAsync();
        Environment.SetEnvironmentVariable(OPNetGlobalSetting.ApiUrlVariable, _api.Urls.First());
    }

    public async Task DisposeAsync() => await _api.DisposeAsync();

    [Fact]
    public void HostsEditReplacesTheOpGameEntriesAndKeepsEveryOtherLine()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("hosts").FullName, "hosts");
        File.WriteAllLines(path, ["# the system's own", "#  10.0.0.9   off.example", "", "127.0.0.1 localhost",
            "10.0.0.1 old.example # op_game", "10.0.0.2 a.example b.example # other"]);
        var hosts = new HostsFile(path);

        // What the acceleration start does, then what its stop does.
        hosts.Entries.Remove(hosts.Entries.Where(x => x.Comment == "op_game").ToList());
        // An entry carries its line's trailing comment as Comment, which is how the removal just
        // above picks out the op_game lines. The new entry is tagged the same way so that the stop
        // can find it.
        hosts.Entries.Add(new HostsEntry { Enabled = true, HostNames = "new.example", IpAddress = "10.0.0.3", Comment = "op_game" });
        hosts.Save();
        var started = File.ReadAllLines(path);
        // Refresh rereads the file, so the stop works from what the start saved.
        hosts.Refresh();
        hosts.Entries.Remove(hosts.Entries.Where(x => x.Comment == "op_game").ToList());
        hosts.Save();

        // Comments, blank lines and other entries keep their text and place. The new entry goes at
        // the end, written with single spaces and its comment after #.
        Assert.Equal(["# the system's own", "#  10.0.0.9   off.example", "", "127.0.0.1 localhost",
            "10.0.0.2 a.example b.example # other", "10.0.0.3 new.example # op_game"], started);
        // The stop leaves exactly the first five lines the start wrote, which is everything except
        // the op_game entry.
        Assert.Equal(started[..5], File.ReadAllLines(path));
    }

    [Fact]
    public void Socks5ProbeTimesTheFetchThroughTheLocalProxyAndFailsWithoutIt()
    {
        // 20000 is only where the port search starts, not a fixed port.
        var port = NetworkHelper.GetAvailablePort(20000);
        var proxy = new LocalProxy(new Configuration { localPort = port });
        Assert.True(proxy.Start());
        try
        {
            var delay = new Socks5DetectionHelper("127.0.0.1", port).Probe(_api.Urls.First() + "/detect", 2);

            Assert.InRange(delay, 0, 5000);
            // A nonzero TotalBytes shows that the probe went through this proxy rather than
            // straight to the server.
            Assert.True(proxy.TotalBytes > 0);
        }
        finally
        {
            proxy.Stop();
        }
        // With the proxy stopped, the probe fails and reports -1 instead of throwing.
        Assert.Equal(-1, new Socks5DetectionHelper("127.0.0.1", port).Probe(_api.Urls.First() + "/detect", 1));
    }

    [Fact]
    public void AllocationDelayIsKeptForAKnownPackageAndRefusedForAnother()
    {
        // The server is expected to store the node id, the node address, delay 12, center delay 30
        // and the alternatives "[]" exactly as passed.
        var req = new NetAllocationDelay("com.a", "n1", "10.0.0.1:9001", "10.0.0.1", 12, 30, "[]");
        req.Fire();
        var refused = new NetAllocationDelay("com.none", "n1", "10.0.0.1:9001", "10.0.0.1", 12, 30);
        refused.Fire();

        // Code 1 marks acceptance, and 0 the refusal for the unknown package.
        Assert.Equal(1, req.OPRes.Code);
        Assert.Equal(0, refused.OPRes.Code);
        var kept = JsonNode.Parse(File.ReadAllText(_data))["delays"].AsArray().Single();
        Assert.Equal(("n1", "10.0.0.1:9001", 12, 30, "[]"), ((string)kept["node_id"], (string)kept["node"],
            (int)kept["delay"], (int)kept["center_delay"], (string)kept["alternatives"]));
    }

    [Fact]
    public void TcpPingAveragesTheAnsweredConnectsAndGivesMinusOneWhenNoneAnswer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var ping = new PingHelper();

        // The same call runs before and after the listener stops. Answered connects average within
        // the 1000 limit, and when none answer the result is -1.
        var open = ping.GetPing("127.0.0.1", "9100", port.ToString(), 2, 1000, PingProtocol.Tcp);
        listener.Stop();
        var closed = ping.GetPing("127.0.0.1", "9100", port.ToString(), 2, 1000, PingProtocol.Tcp);

        Assert.InRange(open.Average, 0, 1000);
        Assert.Equal(-1, closed.Average);
    }

    [Fact]
    public void AvailablePortSkipsAPortInUseAndTheRouteToANodeHasAGateway()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var taken = ((IPEndPoint)listener.LocalEndpoint).Port;
        try
        {
            // Starting from a taken port, the search moves upward to a free one.
            Assert.True(NetworkHelper.GetAvailablePort(taken) > taken);
        }
        finally
        {
            listener.Stop();
        }
        Assert.NotNull(NetworkHelper.GetGatewayForDestination(IPAddress.Loopback));
    }
}
