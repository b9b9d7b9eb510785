namespace op
{
    /// <summary>
    /// Keys of the windows kept in WindowManagementHelper.
    /// </summary>
    public static class WindowsResources
    {
        public static string AccelerMain = "acceler_main";
        public static string OPGameNodeSelectWin = "op_game_node_select_win";
        public static string PCGameDownloadChoiceWin = "pc_game_download_choice_win";
    }
}
