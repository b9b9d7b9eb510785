using Alampy.ManagedMmkv;
using op.MVVM;
using op.MVVM.Model.Enum;
using opaccelerlib.NetService;

// Sets the settings store that GameNodeTests also sets, so it runs in that class's collection.
[Collection("OP_API_URL")]
public class UserInfoTests
{
    [Fact]
    public void OnlyTheSignedInUserKeptInTheStoreWithAVerifiedRealNamePassesTheCheck()
    {
        Mmkv.Init(Directory.CreateTempSubdirectory("mk").FullName);
        var store = Mmkv.Default(MmkvMode.MultiProcess, "app");
        OPNetGlobalSetting.SetMmkv(store);
        var vm = new UserInfoViewModel();

        Assert.False(vm.CheckUserRealAuth(out var msg));
        Assert.Equal(("用户未登录", AccountState.NotLogged), (msg, vm.LoginState));

        store.Set("op_user_info", """{"rid": 42, "isAdult": 0}""");
        Assert.False(vm.CheckUserRealAuth(out msg));
        Assert.Equal(("用户未实名", AccountState.Logged, 42), (msg, vm.LoginState, vm.UserInfo.Rid));

        store.Set("op_user_info", """{"rid": 42, "isAdult": 1}""");
        // A verification after the first check counts at the next one.
        Assert.True(vm.CheckUserRealAuth(out msg));
    }
}
