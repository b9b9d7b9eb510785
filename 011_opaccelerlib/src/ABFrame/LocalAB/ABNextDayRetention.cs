/*
 * Describes the next-day-retention experiment to the AB framework via IABConfig; unlike the
 * two-branch experiments it maps values to three branches, and the framework reads its key and
 * type and keeps its state in the four properties.
 */
using opaccelerlib.ABFrame;
using opaccelerlib.ABFrame.Instance;
using opaccelerlib.ABFrame.Model;
using opaccelerlib.Extension;
using opaccelerlib.NetService;
using opaccelerlib.NetService.OPResponse;

using Serilog;
using System.Runtime;

namespace opaccelerlib.ABFrame.LocalAB
{
  public class ABNextDayRetention : IABConfig
  {
    /// 用于实现是否禁用平台实验：被禁用的情况下，永远获取默认ABType
    public bool Disabled { get; set; }

    /// 是否可以在ABFile.db中查到了对应的本地key（是否保存了该实验结果）
    /// true转换为1， false转换为0，存储在ABFile.db中
    /// 做何用途？
    /// 答：是否是第一次计算该实验的标记
    /// 场景：该实验如果是从104迁移到105，那么要保证在105客户端不再重新计算该实验
    public bool LocalCache { get; set; }

    /// 当前ABKey对应的value（决定走A、B、还是C分支）
    public string CurrentABValue { get; set; }

    //仅仅使用本地计算结果
    public bool OnlyUseLocalCache { get; set; }

    /// 返回对应实验的Key
    public string GetABKey()
    {
      // The key is derived from the NextDayRetention description rather than written as a literal.
      return ABType.NextDayRetention.GetDescription();
    }

    /// 返回对应实验的类型
    public ABType GetABType()
    {
      return ABType.NextDayRetention;
    }

    /// 返回分支（A、B、C）
    public object GetBranch(string abValue)
    {
      // Example: "AG-2" returns C; matching is exact, so "ag-2", null or "AG-3" fall through to
      // None.
      switch (abValue)
      {
        case "AG-0":
          return ABBranch.A;
        case "AG-1":
          return ABBranch.B;
        case "AG-2":
          return ABBranch.C;
      }
      return ABBranch.None;
    }
  }
}
