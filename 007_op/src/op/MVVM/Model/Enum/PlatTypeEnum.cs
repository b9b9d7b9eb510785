using System.ComponentModel;

namespace op.MVVM.Model.Enum;

/// <summary>
/// The launcher a PC game starts from (OPGamePlatformInfo.ID); the Description is what the user reads.
/// </summary>
public enum PlatTypeEnum
{
    None = 0,
    [Description("独立游戏")] Independent = 4,
    [Description("游戏试玩")] Trial = 5,
    [Description("Epic")] Epic = 6,
    [Description("Origin")] Origin = 7,
    [Description("Steam")] Steam = 8,
    [Description("Steam试玩")] TrialSteam = 9,
    [Description("GOG")] GOG = 10,
    [Description("Ubisoft Connect")] Ubisoft = 11,
    [Description("PlayCover")] PlayCover = 12,
    [Description("自购")] SelfPurchase = 13,
    [Description("网易")] NetEase = 14,
}
