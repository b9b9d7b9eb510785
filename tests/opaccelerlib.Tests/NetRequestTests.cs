using ApiServer;
using Microsoft.AspNetCore.Builder;
using opaccelerlib.NetService;

public class NetRequestTests : IAsyncLifetime
{
    private WebApplication _api;

    public async Task InitializeAsync()
    {
        var data = Path.Combine(Directory.CreateTempSubdirectory("api").FullName, "data.json");
        File.WriteAllText(data, """
            {"areas": {"com.a": {"common": {"name": "Common", "s1": [{"server": "s-1", "proxys": {"id": "n1", "ip": "10.0.0.1", "port": 9001}}]},
                                 "vip": {"name": "VIP", "s2": [{"gameNode": "v-1", "proxyList": [{"id": "v1", "port": 9101}]}]}}},
             "games": [{"name": "A", "shortcut": "A.lnk"}, {"name": "B", "shortcut": "B.lnk"}]}
            """);
        _api = ApiStandIn.Create(["--urls", "http://127.0.0.1:0", "--data", data]);
        await _api.StartAsync();
        Environment.SetEnvironmentVariable(OPNetGlobalSetting.ApiUrlVariable, _api.Urls.First());
    }

    public async Task DisposeAsync() => await _api.DisposeAsync();

    [Fact]
    public void NodeListReturnsTheAreasOfThePackage()
    {
        var req = new NetGetOPNodeList("com.a");
        req.Fire();

        Assert.True(req.CurrentRespose.IsSuccessful);
        var common = req.NodesRes.CommonNodes.MajorNodes.Single();
        Assert.Equal(("s-1", "10.0.0.1", 9001), (common.Server, common.GameNode.IP, common.GameNode.Port));
        Assert.Equal(9101, req.NodesRes.VipNodes.MinorNodes.Single().ProxyList.Single().Port);
    }

    [Fact]
    public void NodeListOfAnUnknownPackageKeepsTheServersRefusal()
    {
        var req = new NetGetOPNodeList("com.none");
        req.Fire();

        Assert.Equal(0, req.OPRes.Code);
        Assert.Null(req.NodesRes);
    }

    [Fact]
    public void LocalGameSearchReturnsTheGamesOfTheShortcutsSent()
    {
        var req = new NetLocalGameSearchEx([new { platform = "steam" }, new { platform = "epic" }], ["B.lnk", "C.lnk"]);
        req.Fire();

        Assert.Equal("B", (string)req.GamesRs.GameList.Single()["name"]);
    }

    [Fact]
    public async Task AnUnreachableServerLeavesNoAnswer()
    {
        await _api.StopAsync();
        var req = new NetGetOPNodeList("com.a");
        req.Fire();

        Assert.False(req.CurrentRespose.IsSuccessful);
        Assert.Null(req.OPRes);
        Assert.Null(req.NodesRes);
    }
}
