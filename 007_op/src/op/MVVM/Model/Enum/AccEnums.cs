namespace op.MVVM.Model.Enum;

public enum AccountState
{
    NotLogged,
    Logged,
}

/// <summary>
/// The kind of a message window's question; the plain window shows every kind alike.
/// </summary>
public enum MsgBoxMsgType
{
    normal,
    system_proxy,
}

/// <summary>
/// Why an acceleration failed.
/// </summary>
public enum AppErrType
{
    None,
    Unknown,
    AccParameterLoss,
    NoRealName,
    NotFoundGameInfo,
    NotFoundAnyAccMode,
    NotFoundGameDetails,
    NotFoundNode,
    NotFoundGateway,
    AccModeUnrealized,
    CertificateError,
    FileMissing,
    NotFoundNetfilter,
    SystemErrNotFoundPath,
    NetFilterConflict,
    NetFilterLenovoConflict,
}
