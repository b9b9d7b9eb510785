/*
 * Holds one static string key; it is not readonly, so callers can reassign it.
 */
namespace custom_uninstall.UI
{
    class WindowsResources
    {
        public static string MainWin = "main_win";
    }
}
