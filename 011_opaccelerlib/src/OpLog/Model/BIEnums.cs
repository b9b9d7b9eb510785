using System.ComponentModel;

namespace opaccelerlib.OpLog.Model
{
  // The BI values of the events' fields: a member's [Description], or its name without one. Where the files
  // spell one value in several ways, each spelling is a member of the same value with the same description.

  /// The client page an event happened on.
  public enum BIAppPage
  {
    PC游戏库,
    PC全部游戏,
    安卓游戏库,
    游戏搜索页,
    PC游戏详情页,
    安卓游戏详情页,
    GameList,
    GameGfx,
  }

  public enum BIAreaType
  {
    游戏列表,
    游戏详情页,
    All,
    cloud,
  }

  public enum BIShowWindowType
  {
    无,
    游戏节点选择弹窗,
    FastGameWin,
    noCache,
    [Description("登录弹窗")] Login,
    [Description("确定弹窗")] OKS,
  }

  public enum BIControlType
  {
    游戏卡片,
    加速按钮,
    选择重新加载节点按钮,
    ManualSetting,
    OneClickDownload,
    AllOptions,
    IndependentGame,
    TrialGameself,
    EpicGames,
    Origin,
    Steam,
    TrialSteam,
    GOG,
    UbisoftConnect,
    PlayCover,
    SelfPurchase,
    NetEase,
    Confirm,
    OtherlauncherPath,
    PlatformDownloadPath,
  }

  public enum BIControlFunType
  {
    Jump,
    加速按钮,
    重新加载按钮,
    Download,
    Copywriting,
    ShowWindow,
  }

  /// The page a click leads to.
  public enum BIAppPageLink
  {
    无,
    游戏详情页,
    重新加载节点选择列表的按钮,
    GameOptWin,
    [Description("游戏启动插件")] GameStartPlugin,
  }

  public enum BIExposeSite
  {
    中部,
    No,
    游戏加速面板,
  }

  public enum BIStartActionType
  {
    手动加速,
  }

  public enum BIGameTerminal
  {
    [Description("PC")] PC,
    [Description("PC")] win = PC,
    [Description("Android")] Android,
    [Description("Android")] cloud = Android,
  }

  public enum BIArea
  {
    [Description("国内")] 国内,
    [Description("国内")] domestic = 国内,
    [Description("国内")] Domestic = 国内,
    [Description("国内")] Inland = 国内,
    [Description("国内")] Mainland = 国内,
    [Description("国外")] 国外,
    [Description("国外")] GOABROAD = 国外,
    [Description("国外")] Abroad = 国外,
    [Description("国外")] Overseas = 国外,
    [Description("国外")] Oversea = 国外,
  }

  /// How a PC game was got: the publisher's own file or an imported one.
  public enum BIGameAcquisition
  {
    官方直投,
    ImportProject,
  }

  public enum BIInstallStatus
  {
    InstallStart,
    InstallFail,
    InstallSuccess,
  }

  public enum BIGameRunStatus
  {
    NotStart,
    Error,
  }

  /// How an acceleration start ended, as a game_start event's status.
  public enum BIStartStatus
  {
    [Description("成功")] Success,
    [Description("失败")] Fail,
    [Description("加速成功")] AccSuccess,
    [Description("加速失败")] AccFailed,
    加速器参数缺失,
  }

  /// Whether a lookup came back empty: "否" when the game was found, "是" when not.
  public enum BIIsResultNull
  {
    [Description("否")] No,
    [Description("否")] Exist = No,
    [Description("是")] Yes,
    [Description("是")] NotExist = Yes,
  }

  /// When a started game was seen running: in which minute of the check, or not at all.
  public enum BIGameStartStatusType
  {
    [Description("失败")] Fail = -1,
    第1分钟,
    第2分钟,
    第3分钟,
    第4分钟,
    第5分钟,
  }

  /// The settings a click changes (none of the clicks here names one).
  public enum BIAppSettingConfigType
  {
  }
}
