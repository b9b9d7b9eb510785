/*
 * Starts the ApiStandIn web app on a free port with a JSON data file and an images folder, and
 * publishes its address in the API URL variable. The tests then fire request objects for node
 * lists, local game search, game lists and game details, and check the parsed responses. Other
 * tests post BI events and read back the "bilog" entries that the server appends to the same data
 * file. The server and the data file path are the only state the tests share.
 */
using ApiServer;
using Microsoft.AspNetCore.Builder;
using opaccelerlib;
using opaccelerlib.Extension;
using opaccelerlib.Model;
using opaccelerlib.NetService;
using opaccelerlib.NetService.Model;
using opaccelerlib.OpLog;
using opaccelerlib.OpLog.Model;
using System.Text.Json.Nodes;

/// <summary>
/// IAsyncLifetime runs InitializeAsync before each test and DisposeAsync after it, so every test
/// gets its own server, data file and URL.
/// </summary>
public class NetRequestTests : IAsyncLifetime
{
    private WebApplication _api;
    private string _data;

    public async Task InitializeAsync()
    {
        var dir = Directory.CreateTempSubdirectory("api").FullName;
        // The path is kept so that tests can delete the image beside it and re-read the file after
        // the server has written posted logs into it.
        var data = _data = Path.Combine(dir, "data.json");
        // com.a has a common area with one s1 node and a vip area with one s2 node. Game 1 holds
        // its PC default setting as an escaped JSON string and has one web mode. Game 2 has
        // gameDevice 1 and type RPG.
        File.WriteAllText(data, """
            {"areas": {"com.a": {"common": {"name": "Common", "s1": [{"server": "s-1", "proxys": {"id": "n1", "ip": "10.0.0.1", "port": 9001}}]},
                                 "vip": {"name": "VIP", "s2": [{"gameNode": "v-1", "proxyList": [{"id": "v1", "port": 9101}]}]}}},
             "games": [{"name": "A", "shortcut": "A.lnk", "id": 1, "gameDevice": 0, "icon": "a.png", "thumbnails": ["a.png"],
                        "pcSpeedInfo": {"defSetting": "{\"pingType\":1,\"hosts\":[{\"domain\":\"a.com\",\"ip\":\"1.2.3.4\"}]}",
                                        "accModes": [{"type": 1, "modeName": "web", "priorityLevel": 2}]}, "opSpeedInfo": {"accModes": []}},
                       {"name": "B", "shortcut": "B.lnk", "id": 2, "gameDevice": 1, "gameType": "RPG", "icon": "b.png"}]}
            """);
        Directory.CreateDirectory(Path.Combine(dir, "images"));
        File.WriteAllBytes(Path.Combine(dir, "images", "a.png"), [1, 2, 3]);
        // Port 0 lets the OS pick a free port, and the bound address is read back from Urls once
        // the app has started.
        _api = ApiStandIn.Create(["--urls", "http://127.0.0.1:0", "--data", data]);
        await _api.StartAsync();
        // This is set after StartAsync, so the variable holds the real bound address.
        Environment.SetEnvironmentVariable(OPNetGlobalSetting.ApiUrlVariable, _api.Urls.First());
    }

    public async Task DisposeAsync() => await _api.DisposeAsync();

    [Fact]
    public void NodeListReturnsTheAreasOfThePackage()
    {
        var req = new NetGetOPNodeList("com.a");
        req.Fire();

        Assert.True(req.CurrentResponse.IsSuccessful);
        // The s1 array lands in MajorNodes and s2 in MinorNodes, and the single proxys object
        // becomes GameNode.
        var common = req.NodesRes.CommonNodes.MajorNodes.Single();
        Assert.Equal(("s-1", "10.0.0.1", 9001), (common.Server, common.GameNode.IP, common.GameNode.Port));
        Assert.Equal(9101, req.NodesRes.VipNodes.MinorNodes.Single().ProxyList.Single().Port);
    }

    [Fact]
    public void NodeListOfAnUnknownPackageKeepsTheServersRefusal()
    {
        var req = new NetGetOPNodeList("com.none");
        req.Fire();

        // The server answers code 0 for an unknown package. OPRes keeps that answer while NodesRes
        // stays null.
        Assert.Equal(0, req.OPRes.Code);
        Assert.Null(req.NodesRes);
    }

    [Fact]
    public void LocalGameSearchReturnsTheGamesOfTheShortcutsSent()
    {
        // Only B.lnk matches a stored game, so C.lnk adds nothing and exactly one game comes back.
        var req = new NetLocalGameSearchEx([new { platform = "steam" }, new { platform = "epic" }], ["B.lnk", "C.lnk"]);
        req.Fire();

        Assert.Equal("B", (string)req.GamesRs.GameList.Single()["name"]);
    }

    [Fact]
    public void GameListAndDetailComeWithImageAddressesOfTheServer()
    {
        // Device 1 lists only game B and null lists both games. The detail request for unknown id
        // 9 gets code 0 and no GameInfo.
        var list = new NetGameList(1);
        list.Fire();
        var detail = new NetGameDetail(1);
        detail.Fire();
        var none = new NetGameDetail(9);
        none.Fire();
        var all = new NetGameList(null);
        all.Fire();

        var game = list.Games.Single();
        Assert.Equal(("B", "RPG", 1), (game.Name, game.GameType, game.GameDevice));
        // The relative icon name comes back prefixed with the server address and /images/.
        Assert.Equal(_api.Urls.First() + "/images/b.png", game.Icon);
        Assert.Equal(_api.Urls.First() + "/images/a.png", detail.GameInfo.Thumbnails.Single());
        Assert.Equal(2, all.Games.Count);
        Assert.Equal(0, none.OPRes.Code);
        Assert.Null(none.GameInfo);
    }

    [Fact]
    public async Task AnImageIsDownloadedOnceThenServedFromTheCache()
    {
        var cache = Directory.CreateTempSubdirectory("images").FullName;
        var url = _api.Urls.First() + "/images/a.png";

        // The first call downloads into the cache. Deleting the source afterwards proves that the
        // next call is served from the cache, while reload: true goes to the server again and gets
        // null.
        var file = await ImageHelper.GetCacheFileAsync(cache, url);
        File.Delete(Path.Combine(Path.GetDirectoryName(_data), "images", "a.png"));

        Assert.Equal([1, 2, 3], File.ReadAllBytes(file));
        Assert.Equal(file, await ImageHelper.GetCacheFileAsync(cache, url));
        Assert.Null(await ImageHelper.GetCacheFileAsync(cache, url, reload: true));
        Assert.Null(await ImageHelper.GetCacheFileAsync(cache, _api.Urls.First() + "/images/none.png"));
    }

    [Fact]
    public async Task AClickIsPostedWithTheUserAndTheDescriptionsOfItsValues()
    {
        OPLogHelper.PostOpLog(new ClickButtonEvent(
            new BIButtonExposeInfo(BIAppPage.PC游戏库, BIShowWindowType.无, BIControlType.游戏卡片, BIControlFunType.Jump),
            BIAppPageLink.游戏详情页.GetDescription(), BIAreaType.游戏列表.GetDescription(), "RPG", "1-2", "A", "com.a",
            BIGameTerminal.win.GetDescription(), BIArea.Oversea.GetDescription(), "", 1), new UserInfo { Rid = 7 });

        JsonNode posted = null;
        // PostOpLog can return before the post arrives, so the file is polled every 100 ms, up to
        // 50 times (about five seconds).
        for (var i = 0; i < 50 && posted == null; i++, await Task.Delay(100))
            posted = JsonNode.Parse(File.ReadAllText(_data))["bilog"]?[0];

        Assert.Equal(7, (int)posted["rid"]);
        var evt = posted["events"][0];
        // The expected values show that descriptions are posted, not enum names: the win terminal
        // arrives as PC.
        Assert.Equal(("click_button", "PC游戏库", "1-2", "PC", "国外", 1),
            ((string)evt["opevent"], (string)evt["page"], (string)evt["expose_sort"], (string)evt["terminal"], (string)evt["area"], (int)evt["game_id"]));
    }

    [Fact]
    public void AGameDetailOffersTheModesOfADeviceAndTheCustomSetting()
    {
        var req = new NetGameDetail(1);
        req.Fire();
        var game = req.GameInfo;

        // A PC request yields the single web mode, while android yields null rather than an empty
        // list.
        Assert.Equal(AccModeType.WEB, game.GetAccModes(AccDeviceType.PC).Single().Type);
        Assert.Null(game.GetAccModes(AccDeviceType.android));
        // GetDefSetting parses the escaped defSetting string, and an empty PCSpeedInfo gives null.
        var setting = game.PCSpeedInfo.GetDefSetting();
        Assert.Equal((1, "a.com", "1.2.3.4"), (setting.PingType, setting.Hosts.Single().Domain, setting.Hosts.Single().IP));
        Assert.Null(new PCSpeedInfo().GetDefSetting());
    }

    [Fact]
    public void EventsPostedWithWaitAreKeptWhenTheCallReturns()
    {
        // The final true makes the call wait, so the file is read at once without polling.
        OPLogHelper.PostOpLogs([new GameBeat(new BIGameAcc(null, null, "running", "Asia", true, "", 10, 60, 0), 120000),
            new EndGameEvent("5", "1.2.3.4", "A", "com.a", "PC", "国内", "", 1)], new UserInfo { Rid = 3 }, true);

        var posted = JsonNode.Parse(File.ReadAllText(_data))["bilog"][0];
        Assert.Equal(("game_beat", "end_game", 3), ((string)posted["events"][0]["opevent"], (string)posted["events"][1]["opevent"], (int)posted["rid"]));
        Assert.Equal("Asia", (string)posted["events"][0]["acc"]["area"]);
    }

    [Fact]
    public async Task AnUnreachableServerLeavesNoAnswer()
    {
        // With the server stopped the request fails at the transport, leaving no successful
        // response, no OPRes and no NodesRes.
        await _api.StopAsync();
        var req = new NetGetOPNodeList("com.a");
        req.Fire();

        Assert.False(req.CurrentResponse.IsSuccessful);
        Assert.Null(req.OPRes);
        Assert.Null(req.NodesRes);
    }
}
