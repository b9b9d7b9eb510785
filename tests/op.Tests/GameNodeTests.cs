/*
 * Tests GameNodeViewModel against a local API server that each test seeds from JSON. It covers an
 * Android game's common nodes fetched by package name and a PC game's nodes fetched by area. It
 * also covers the messages for a refused or unreachable request and TCP measurement of node
 * reachability. Finally it checks that a PC game's last node is kept in the settings store and
 * read back by a new view model.
 */
using System.Net;
using System.Net.Sockets;
using Alampy.ManagedMmkv;
using ApiServer;
using Microsoft.AspNetCore.Builder;
using op.Extension;
using op.MVVM;
using opaccelerlib.NetService;
using opaccelerlib.NetService.Model;

// The classes that set OP_API_URL run one after the other.
[Collection("OP_API_URL")]
public class GameNodeTests : IAsyncLifetime
{
    private WebApplication _api;

    public async Task InitializeAsync()
    {
        var data = Path.Combine(Directory.CreateTempSubdirectory("api").FullName, "data.json");
        // Under com.a the s1 list becomes the major nodes and s2 the minor ones. Game 7 has only
        // an Asia area, with a dlNode and one node.
        File.WriteAllText(data, """
            {"areas": {"com.a": {"common": {"name": "Common", "s1": [{"server": "s-1", "gameNode": "g1", "proxys": {"id": "n1", "port": 9001}}],
                                            "s2": [{"gameNode": "g1", "proxys": {"id": "n2", "port": 9002}}]}}},
             "pcnodes": {"7": {"Asia": {"dlNode": {"id": "d1"}, "nodes": [{"id": "p1", "ip": "127.0.0.1", "port": 9302}]}}}}
            """);
        _api = ApiStandIn.Create(["--urls", "http://127.0.0.1:0", "--data", data]);
        await _api.StartAsync();
        Environment.SetEnvironmentVariable(OPNetGlobalSetting.ApiUrlVariable, _api.Urls.First());
    }

    public async Task DisposeAsync() => await _api.DisposeAsync();

    [Fact]
    public async Task TheNodesOfAGameComeFromTheServer()
    {
        var nodes = await new GameNodeViewModel().GetOPGameNodes(new OPGameInfo { PackageName = "com.a" });

        Assert.True(nodes.IsSuccess);
        Assert.Equal(("Common", "s-1", "n1"), (nodes.CommonNodes.Title, nodes.CommonNodes.MajorNodes.Single().Server, nodes.CommonNodes.MajorNodes.Single().GameNode.ID));
        Assert.Equal("n2", nodes.CommonNodes.MinorNodes.Single().GameNode.ID);
        Assert.Null(nodes.VipNodes);
    }

    [Fact]
    public async Task ARefusalOrNoServerGivesAMessageForTheUser()
    {
        var refused = await new GameNodeViewModel().GetOPGameNodes(new OPGameInfo { PackageName = "com.none" });
        // Stopping the server turns the next request into a connection failure rather than a
        // refusal from the server.
        await _api.StopAsync();
        var unreachable = await new GameNodeViewModel().GetOPGameNodes(new OPGameInfo { PackageName = "com.a" });

        Assert.Equal((false, "no nodes for com.none"), (refused.IsSuccess, refused.Msg));
        Assert.False(unreachable.IsSuccess);
        Assert.False(string.IsNullOrEmpty(unreachable.Msg));
    }

    [Fact]
    public async Task APcGameAreaGivesItsNodesAndAnotherAreaAMessage()
    {
        var nodes = await new GameNodeViewModel().GetPcGameNodes(new OPGameInfo { ID = 7 }, "Asia");
        var none = await new GameNodeViewModel().GetPcGameNodes(new OPGameInfo { ID = 7 }, "Europe");

        Assert.True(nodes.IsSuccess);
        Assert.Equal(("d1", "p1"), (nodes.DLNode.ID, nodes.Nodes.Single().ID));
        Assert.Null(nodes.SINode);
        Assert.False(none.IsSuccess);
        Assert.False(string.IsNullOrEmpty(none.Msg));
    }

    [Fact]
    public void MeasuredNodesSortUnreachableOnesLastAndLeaveThemOutWhenAsked()
    {
        using var open = new TcpListener(IPAddress.Loopback, 0);
        open.Start();
        // Starting and at once stopping a listener yields a port number that nothing listens on,
        // so connects to it are refused.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        var closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        var nodes = new List<GameNodeInfo>
        {
            new() { ID = "closed", IP = "127.0.0.1", Port = closedPort, Delay = 1 },
            new() { ID = "open", IP = "127.0.0.1", Port = ((IPEndPoint)open.LocalEndpoint).Port, Delay = 40 },
        };

        // Passing false keeps unreachable nodes in the result; the call further down with true
        // leaves them out.
        var all = new GameNodeViewModel().GetLocalNode(nodes, 0, false);

        Assert.Equal(["closed", "open"], all.Select(x => x.GameNodeInfo.ID));
        Assert.Equal(-1, all[0].Delay);
        Assert.InRange(all[1].TotalDelay, 40, 2040);
        // Sorting by TotalDelay puts the open node first although its stored Delay (40) is larger
        // than the closed one's (1), so an unreachable node ranks last.
        Assert.Equal("open", all.OrderBy(x => x.TotalDelay).First().GameNodeInfo.ID);
        Assert.Equal("open", new GameNodeViewModel().GetLocalNode(nodes, 0, true).Single().GameNodeInfo.ID);
    }

    [Fact]
    public async Task TheShippedStandInsNodesPassTheReachabilityCheckOnAnyPort()
    {
        var data = Path.Combine(Directory.CreateTempSubdirectory("api").FullName, "data.json");
        // Works on a copy of the data.json shipped beside the tests, so the server's writes never
        // touch the shipped file.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "data.json"), data);
        await using var api = ApiStandIn.Create(["--urls", "http://127.0.0.1:0", "--data", data]);
        await api.StartAsync();
        Environment.SetEnvironmentVariable(OPNetGlobalSetting.ApiUrlVariable, api.Urls.First());
        var vm = new GameNodeViewModel();

        var pc = await vm.GetPcGameNodes(new OPGameInfo { ID = 1 }, "Asia");
        var quest = (await vm.GetOPGameNodes(new OPGameInfo { PackageName = "com.example.quest" })).CommonNodes.MajorNodes.Single();

        // What a PC start and an Android start through the node window measure.
        Assert.Equal("p1", vm.GetLocalNode(pc.Nodes, 0, true).Single().GameNodeInfo.ID);
        // Of the quest's proxy list only q2 remains once unreachable nodes are left out.
        Assert.Equal("q2", vm.GetLocalNode(quest.ProxyList, 0, true).Single().GameNodeInfo.ID);
    }

    [Fact]
    public void APcGameKeepsTheNodeItWasLastAcceleratedThrough()
    {
        Mmkv.Init(Directory.CreateTempSubdirectory("mk").FullName);
        OPNetGlobalSetting.SetMmkv(Mmkv.Default(MmkvMode.MultiProcess, "app"));
        var vm = new GameNodeViewModel();
        // Goes into the settings store just set up, which is why a fresh view model below can read
        // it back.
        vm.SetPcGameLastNode(new OPGameInfo { ID = 5 }, "1.2.3.4", "Asia", "p1");

        var last = new GameNodeViewModel().GetPcGameLastNode(new OPGameInfo { ID = 5 });

        Assert.Equal(("1.2.3.4", "Asia", "p1"), (last.IP, last.Area, last.GameNodeID));
        Assert.Null(vm.GetPcGameLastNode(new OPGameInfo { ID = 6 }));
    }
}
