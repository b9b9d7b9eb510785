/*
 * Lists the local experiment types; EnumExtension.GetDescription turns each member into its key
 * string.
 */
using System.ComponentModel;

namespace opaccelerlib.ABFrame.Model
{
  /// <summary>
  /// Experiment types; each description is the experiment's key.
  /// </summary>
  public enum ABType
  {
    /// <summary>
    /// The key comes from this text, so renaming a member keeps its key.
    /// </summary>
    [Description("pc_download")]
    PcDownload,
    [Description("disabled_simulator")]
    DisabledSimulator,
    [Description("rom_download")]
    RomDownload,
    [Description("perceptual_experiment")]
    PerceptualExperiment,
    [Description("game_detail_page")]
    GameDetailPage,
    [Description("next_day_retention")]
    NextDayRetention,
    [Description("game_lib")]
    GameLib,
    [Description("pc_game_lib")]
    PcGameLib,
  }
}
