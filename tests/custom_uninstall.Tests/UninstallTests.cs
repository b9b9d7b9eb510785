using System.Text.Json.Nodes;
using ApiServer;
using custom_uninstall.MVVM;
using Microsoft.AspNetCore.Builder;
using opaccelerlib;
using opaccelerlib.NetService;
using Qiniu.Storage;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The uninstaller's jobs through its view model, with the settings store in a temporary config folder and the
/// API server and file store on the API stand-in.
/// </summary>
public class UninstallTests : IAsyncLifetime
{
    private readonly string dir = Directory.CreateTempSubdirectory("uninstall").FullName;
    private string data;
    private WebApplication api;

    public async Task InitializeAsync()
    {
        data = Path.Combine(dir, "data.json");
        File.WriteAllText(data, "{}");
        api = ApiStandIn.Create(["--urls", "http://127.0.0.1:0", "--data", data]);
        await api.StartAsync();
        var url = api.Urls.First();
        Environment.SetEnvironmentVariable(OPNetGlobalSetting.ApiUrlVariable, url);
        Environment.SetEnvironmentVariable(Zone.UploadUrlVariable, url + "/qiniu/upload");
        // AppHelper.GetConfigPath() lies under the local application-data folder, here inside dir.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "appdata"));
        // The program's folder: the cleanup leaves alone whatever nests with it.
        Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(dir, "app")).FullName);
        WindowManagementHelper.Closed = new();
        WindowManagementHelper.Closes = 0;
    }

    public async Task DisposeAsync()
    {
        await api.DisposeAsync();
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(dir, true);
    }

    private JsonObject Server() => JsonNode.Parse(File.ReadAllText(data)).AsObject();

    /// The window's Loaded, as the window hands it to the view model.
    private static MainViewModel Loaded(MainViewModel vm)
    {
        vm.MainWinLoadedCommand.Execute(new System.Windows.RoutedEventArgs { Source = new custom_uninstall.MainWindow() });
        return vm;
    }

    /// Runs Confirm as the window's button does and waits until the view model closes the window.
    private static async Task Confirm(MainViewModel vm)
    {
        vm.ConfirmUnInstallCommand.Execute(null);
        Assert.Equal("main_win", await WindowManagementHelper.Closed.Task.WaitAsync(TimeSpan.FromSeconds(60)));
    }

    /// A VM home with its ROM and APK folders (named as the code builds them), a download folder and an image cache.
    private (string vms, string apks, string download, string images) Folders()
    {
        var home = Path.Combine(dir, "vmhome");
        var paths = (home + @"\vms", home + @"\apks", Path.Combine(dir, "downloads"), AppHelper.GetConfigPath() + "\\images\\");
        foreach (var p in new[] { paths.Item1, paths.Item2, paths.Item3, paths.Item4 })
        {
            Directory.CreateDirectory(p);
            File.WriteAllText(Path.Combine(p, "f.bin"), "x");
        }
        var mk = OPNetGlobalSetting.MK;
        mk.Set("vm_home_path", home);
        mk.Set("download_save_path", paths.Item3);
        return paths;
    }

    [Fact]
    public async Task ConfirmWithTheVmOptionDeletesTheVmAndDownloadFoldersThenEmptiesTheStore()
    {
        var vm = Loaded(new MainViewModel { ClearUserConfig = false });
        var (vms, apks, download, images) = Folders();
        OPNetGlobalSetting.MK.Set("last_run_game", "{\"name\":\"G\",\"packagename\":\"com.g\"}");
        OPNetGlobalSetting.MK.Set("op_user_user_id", "42");

        await Confirm(vm);

        Assert.True(vm.UnInstall);
        Assert.False(vm.UnInstalling);
        Assert.All(new[] { vms, apks, download, images }, p => Assert.False(Directory.Exists(p), p));
        Assert.False(OPNetGlobalSetting.MK.TryGetString("vm_home_path", out _));
        var lastAcc = Server()["bilog"].AsArray().Select(b => b["events"][0]).Single(e => (string)e["opevent"] == "last_acc_game");
        Assert.Contains("com.g", (string)lastAcc["last_acc_info"]);
        // The log archive is named after the user, whose id the feedback read before the store was wiped.
        Assert.Single(Directory.GetFiles(Directory.GetCurrentDirectory(), "42-*.zip"));
    }

    [Fact]
    public async Task ConfirmWithoutTheVmOptionRemovesAllButTheExcludedKeysAndLeavesTheVmFolders()
    {
        var vm = Loaded(new MainViewModel { UnInstallAivm = false, ClearUserConfig = false });
        var (vms, _, download, images) = Folders();
        var mk = OPNetGlobalSetting.MK;
        foreach (var key in new[] { "auto_login", "agency_state", "android_auto_close_runtime_ex", "vm_boot_log_last_path", "upload_rt", "op_user_user_id" })
            mk.Set(key, "1");

        await Confirm(vm);

        Assert.True(vm.UnInstall);
        Assert.False(Directory.Exists(images));
        Assert.True(Directory.Exists(vms) && Directory.Exists(download));
        // Every settings key goes (under its stored name), except the exclude list's; keys of no setting stay.
        Assert.False(mk.TryGetString("auto_login", out _));
        Assert.False(mk.TryGetString("android_auto_close_runtime_ex", out _));
        foreach (var kept in new[] { "agency_state", "vm_boot_log_last_path", "upload_rt", "vm_home_path", "download_save_path", "op_user_user_id" })
            Assert.True(mk.TryGetString(kept, out _), kept);
    }

    [Fact]
    public async Task ConfirmSendsTheFeedbackWithTheReasonsAndContactThenClearsTheLocalConfig()
    {
        var vm = Loaded(new MainViewModel { UnInstallAivm = false, ContactWay = "qq 123", IsHopeUsContact = true });
        vm.CheckUninstallTypeCommand.Execute("运行卡顿");
        vm.CheckUninstallTypeCommand.Execute("其他问题");

        await Confirm(vm);

        var feedback = Server()["feedback"].AsArray().Single();
        Assert.Equal(5, (int)feedback["type"]);
        Assert.Equal("-", (string)feedback["content"]);
        Assert.Equal("运行卡顿_其他问题", (string)feedback["tags"]);
        Assert.Equal("qq 123", (string)feedback["contact"]);
        Assert.Equal(1, (int)feedback["hope_contact"]);
        Assert.Equal(2, (int)feedback["platform"]);
        // The log upload asked for its token first.
        Assert.Single(Server()["upload_tokens"].AsArray());
        Assert.False(Directory.Exists(AppHelper.GetConfigPath()));
    }

    [Fact]
    public async Task ASecondConfirmWhileTheFirstRunsWaitsUntilTheFirstHasEnded()
    {
        var vm = Loaded(new MainViewModel { UnInstallAivm = false, ClearUserConfig = false });
        // The first run is held where it shows its progress, before it posts anything.
        var held = new TaskCompletionSource();
        var release = new ManualResetEventSlim();
        vm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(vm.UnInstalling) && vm.UnInstalling && held.TrySetResult())
                release.Wait();
        };
        _ = Task.Run(() => vm.ConfirmUnInstallCommand.Execute(null));
        await held.Task.WaitAsync(TimeSpan.FromSeconds(60));
        _ = Task.Run(() => vm.ConfirmUnInstallCommand.Execute(null));
        await Task.Delay(1000);
        var postedWhileHeld = Server().ContainsKey("bilog");
        release.Set();
        // Each run ends by closing the window.
        await Task.Run(async () => { while (WindowManagementHelper.Closes < 2) await Task.Delay(50); }).WaitAsync(TimeSpan.FromSeconds(60));

        Assert.False(postedWhileHeld);
        Assert.Equal(2, Server()["feedback"].AsArray().Count);
    }

    [Fact]
    public void CancelClosesTheWindowWithoutUninstalling()
    {
        var vm = Loaded(new MainViewModel());
        Assert.IsType<custom_uninstall.MainWindow>(WindowManagementHelper.Wins["main_win"]);
        vm.CancelCommand.Execute(null);

        Assert.Equal("main_win", WindowManagementHelper.Closed.Task.Result);
        Assert.False(vm.UnInstall);
    }

    [Fact]
    public void ReasonsAreJoinedWithUnderscoresOnceEachAndRemovedWithTheirSeparator()
    {
        var vm = Loaded(new MainViewModel());
        foreach (var r in new[] { "a", "b", "c", "b" })
            vm.CheckUninstallTypeCommand.Execute(r);
        Assert.Equal("a_b_c", vm.UninstallType);

        vm.UnCheckUninstallTypeCommand.Execute("b");
        Assert.Equal("a_c", vm.UninstallType);
        vm.UnCheckUninstallTypeCommand.Execute("a");
        Assert.Equal("c", vm.UninstallType);
    }
}
