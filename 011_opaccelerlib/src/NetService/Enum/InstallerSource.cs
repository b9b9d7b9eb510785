namespace opaccelerlib.NetService.Enum
{
  /// <summary>
  /// Which program is talking to the server, sent with every request (OPNetGlobalSetting.OPSettingIni).
  /// </summary>
  public enum InstallerSource
  {
    FromLauncherUninstall,
  }
}
