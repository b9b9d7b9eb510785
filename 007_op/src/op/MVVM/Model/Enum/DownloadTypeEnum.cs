namespace op.MVVM.Model.Enum;

/// <summary>
/// OPGameInfo.DownloadType: DirectDl when DownloadAddress is the file itself; otherwise it is a page to open.
/// </summary>
public enum DownloadTypeEnum
{
    DirectDl = 1,
}
