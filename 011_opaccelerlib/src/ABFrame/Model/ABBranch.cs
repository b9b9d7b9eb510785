/*
 * Experiment branches; None, the first member, is the enum's default value.
 */
namespace opaccelerlib.ABFrame.Model
{
  public enum ABBranch
  {
    None,
    A,
    B,
    C,
  }
}
