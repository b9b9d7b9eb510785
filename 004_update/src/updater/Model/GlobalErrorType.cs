/*
 * Two error severities; as plain enum values, warning is 0 and error is 1.
 */
namespace updater.Model
{
    public enum GlobalErrorType
    {
        warning,
        error
    }
}
