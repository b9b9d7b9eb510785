/*
 * Checks that MapChannel rewrites the four stored channel values in place: each case seeds the
 * channel, main, second and o_sc entries in a new MMKV store, runs the mapping, then reads them
 * back through AppHelper's getters.
 */
using Alampy.ManagedMmkv;
using opaccelerlib;
using opaccelerlib.NetService;
using opaccelerlib.Utils;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ChannelMapUtilTests
{
    [Theory]
    [InlineData("5", "BDSEM", "JiSu", "x", "710003", "710003", "1", "1")]
    [InlineData("5", "siyu", "", "", "810002", "810002", "1", "1")]
    [InlineData("99999", "123456", "2", "z", "810003", "123456", "2", "1")]
    public void MapChannelRewritesTheStoredChannels(string channel, string main, string second, string oSc,
        string newChannel, string newMain, string newSecond, string newOSc)
    {
        // Each case opens its store in a new temporary folder.
        Mmkv.Init(Directory.CreateTempSubdirectory("mmkv").FullName);
        OPNetGlobalSetting.SetMmkv(Mmkv.Default(MmkvMode.MultiProcess, "app"));
        AppHelper.SetChannel("channel", channel);
        AppHelper.SetChannel("main_channel", main);
        AppHelper.SetChannel("second_channel", second);
        AppHelper.SetChannel("o_sc_channel", oSc);

        ChannelMapUtil.Current.MapChannel();

        // In the third case, main 123456 and second 2 stay as they are, while channel 99999
        // becomes 810003 and o_sc z becomes 1.
        Assert.Equal(newChannel, AppHelper.GetOriginalChannel());
        Assert.Equal(newMain, AppHelper.GetChannel());
        Assert.Equal(newSecond, AppHelper.GetSecondChannel());
        Assert.Equal(newOSc, AppHelper.GetOriginalScChannel());
    }
}
