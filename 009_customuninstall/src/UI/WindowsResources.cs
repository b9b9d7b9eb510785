namespace custom_uninstall.UI
{
    internal class WindowsResources
    {
        /// <summary>
        /// Static and not readonly, so any code can reassign it for every reader.
        /// </summary>
        public static string MainWin = "main_win";
    }
}
