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
        File.WriteAllText(data, """
            {"areas": {"com.a": {"common": {"name": "Common", "s1": [{"server": "s-1", "gameNode": "g1", "proxys": {"id": "n1", "port": 9001}}],
                                            "s2": [{"gameNode": "g1", "proxys": {"id": "n2", "port": 9002}}]}}}}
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
        await _api.StopAsync();
        var unreachable = await new GameNodeViewModel().GetOPGameNodes(new OPGameInfo { PackageName = "com.a" });

        Assert.Equal((false, "no nodes for com.none"), (refused.IsSuccess, refused.Msg));
        Assert.False(unreachable.IsSuccess);
        Assert.False(string.IsNullOrEmpty(unreachable.Msg));
    }

    [Fact]
    public void ContainsExIgnoresCaseAndNulls()
    {
        Assert.True("Sky Racer".ContainsEx("racer"));
        Assert.False("Sky Racer".ContainsEx("boat"));
        Assert.False(((string)null).ContainsEx("a"));
        Assert.False("a".ContainsEx(null));
    }
}
