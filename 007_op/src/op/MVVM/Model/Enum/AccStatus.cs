namespace op.MVVM.Model.Enum;

/// <summary>
/// State of the game acceleration.
/// </summary>
public enum AccStatus
{
    IDLE,
    AccStarting,
    RUNNING,
    STOPPING,
    Error,
}
