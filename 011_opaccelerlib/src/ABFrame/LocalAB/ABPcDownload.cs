/*
 * Describes the PC download experiment to the AB framework via IABConfig, with three branches A, B
 * and C selected by the values "AA-0" to "AA-2"; the framework keeps this experiment's state in
 * the four properties.
 */
using opaccelerlib.ABFrame.Instance;
using opaccelerlib.ABFrame.Model;
using opaccelerlib.Extension;

using Serilog;
using System.Runtime;

namespace opaccelerlib.ABFrame.LocalAB
{
  public class ABPcDownload : IABConfig
  {
    /// 是否可以在ABFile.db中查到了对应的本地key（是否保存了该实验结果）
    /// true转换为1， false转换为0，存储在ABFile.db中
    /// 做何用途？
    /// 答：是否是第一次计算该实验的标记
    /// 场景：该实验如果是从104迁移到105，那么要保证在105客户端不再重新计算该实验
    public bool LocalCache { get; set; }

    /// 当前ABKey对应的value（决定走A、B、还是C分支）
    public string CurrentABValue { get; set; }

    /// 用于实现是否禁用平台实验：被禁用的情况下，永远获取默认ABType
    public bool Disabled { get; set; }

    //仅仅使用本地计算结果
    public bool OnlyUseLocalCache { get; set; }

    //构造函数
    public ABPcDownload() { }

    /// 返回对应实验的Key
    public string GetABKey()
    {
      // The key is the PcDownload description, so it changes if that description does.
      return ABType.PcDownload.GetDescription();
    }

    /// 返回对应实验的类型
    public ABType GetABType()
    {
      return ABType.PcDownload;
    }

    /// 返回分支（A、B、C）
    public object GetBranch(string abValue)
    {
      switch (abValue)
      {
        case "AA-0":
          return ABBranch.A;
        case "AA-1":
          return ABBranch.B;
        case "AA-2":
          return ABBranch.C;
      }
      // Any other value, including null or different casing, yields None.
      return ABBranch.None;
    }
  }
}
