/*
 * Rewrites the app's stored channel values through AppHelper using a fixed table of ten
 * sub-channel names. MapChannel is reached through the lazily created Current instance; it checks
 * three cases in order, returns as soon as either of the first two matches, and otherwise fills
 * numeric defaults.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace opaccelerlib.Utils
{
  /// <summary>
  /// *** 用于渠道号内存映射 ***
  /// </summary>
  [SupportedOSPlatform("windows")]
  public class ChannelMapUtil
  {
    public static ChannelMapUtil Current
    {
      get
      {
        return _instance.Value;
      }
    }
    private static readonly Lazy<ChannelMapUtil> _instance = new Lazy<ChannelMapUtil>(() => new ChannelMapUtil());
    private Dictionary<string, string> sub_channel = new Dictionary<string, string>();

    public ChannelMapUtil()
    {
      sub_channel["jiujiu"] = "710001";
      sub_channel["kuangbiao"] = "710002";
      sub_channel["jisu"] = "710003";
      sub_channel["jiebao"] = "710004";
      sub_channel["shunyou"] = "710005";
      sub_channel["dianguang"] = "710006";
      sub_channel["jinfeng"] = "710007";
      sub_channel["mengqin"] = "710008";
      sub_channel["guangnian"] = "710009";
      sub_channel["changlian"] = "710010";
    }

    /// <summary>
    /// 渠道映射
    /// </summary>
    public void MapChannel()
    {
      // A null channel makes ToLower throw; the empty catch then drops the error, keeping any
      // values already set.
      try
      {
        string original_channel = AppHelper.GetOriginalChannel();
        string main_channel = AppHelper.GetChannel();
        string second_channel = AppHelper.GetSecondChannel();
        string o_sc_channel = AppHelper.GetOriginalScChannel();

        // A second channel matching a key in any casing under main channel "bdsem" maps all four
        // values; e.g. "JiSu" sets channel and main_channel to "710003" and both secondary values
        // to "1".
        foreach (string key in sub_channel.Keys)
        {
          if (main_channel.ToLower() == "bdsem" && second_channel.ToLower() == key)
          {
            AppHelper.SetChannel("channel", sub_channel[key]);
            AppHelper.SetChannel("second_channel", "1");
            AppHelper.SetChannel("main_channel", sub_channel[key]);
            AppHelper.SetChannel("o_sc_channel", "1");
            return;
          }
        }

        if (main_channel.ToLower() == "siyu")
        {
          AppHelper.SetChannel("channel", "810002");
          AppHelper.SetChannel("second_channel", "1");
          AppHelper.SetChannel("main_channel", "810002");
          AppHelper.SetChannel("o_sc_channel", "1");
          return;
        }

        // A failed parse leaves 0, so a non-numeric or empty original channel is also replaced;
        // "123" is replaced but "710001" is kept.
        int.TryParse(original_channel, out int original_channel_int);
        if (original_channel_int < 100000)
          AppHelper.SetChannel("channel", "810003");      //大搜通用截流渠道

        int.TryParse(main_channel, out int main_channel_int);
        if (main_channel_int < 100000)
          AppHelper.SetChannel("main_channel", "810003");

        // Here only a value that does not parse is replaced; any integer, even 0, is kept.
        if (!int.TryParse(second_channel, out int second_channel_int))
          AppHelper.SetChannel("second_channel", "1");      //默认次级渠道号为1

        if (!int.TryParse(o_sc_channel, out int o_sc_channel_int))
          AppHelper.SetChannel("o_sc_channel", "1");  //默认原始次级渠道为1
      }
      catch
      {
      }
    }
  }
}
