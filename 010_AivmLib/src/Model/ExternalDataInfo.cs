namespace AivmLib.Model
{
    /// <summary>
    /// Settings the client hands in for one game package: whether continuity click is disallowed for it.
    /// </summary>
    public class ExternalDataInfo
    {
        public string pkgName { get; set; }
        public bool DisableVirtualContinuityClick { get; set; }
    }
}
