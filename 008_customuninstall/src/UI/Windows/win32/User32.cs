/*
 * Holds Win32 interop types whose values and field order follow the native DPI enums and RECT.
 */
namespace custom_uninstall.UI.Windows.win32
{
    public enum DpiType
    {
        EffectiveDpi = 0,
        AngularDpi = 1,
        RawDpi = 2,
        /// <summary>
        /// Shares the value 0 with EffectiveDpi, so the two compare equal.
        /// </summary>
        Default = EffectiveDpi
    }
    public enum ProcessDpiAwareness
    {
        DpiUnaware = 0,
        SystemDpiAware = 1,
        PerMonitorDpiAware = 2
    }
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
