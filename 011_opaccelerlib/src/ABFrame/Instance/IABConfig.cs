using opaccelerlib.ABFrame.Model;

namespace opaccelerlib.ABFrame.Instance
{
  /// <summary>
  /// One local A/B experiment: its key, its type and the branch that a value selects.
  /// </summary>
  public interface IABConfig
  {
    bool Disabled { get; set; }
    bool LocalCache { get; set; }
    string CurrentABValue { get; set; }
    bool OnlyUseLocalCache { get; set; }
    string GetABKey();
    ABType GetABType();
    object GetBranch(string abValue);
  }
}
