using opacceler.MVVM;

namespace op.MVVM
{
    /// <summary>
    /// The client's shared view models, one each, made on first use. Pages with their own state (the game
    /// libraries, the search) make theirs in their markup. The download dialog's comes after the download manager,
    /// whose events it takes in its constructor.
    /// </summary>
    public static class ViewModelLocator
    {
        public static MainWinViewModel MainWinVM { get; } = new MainWinViewModel();
        public static GameDetailViewModel GameDetailVM { get; } = new GameDetailViewModel();
        public static LocalGameViewModel LocalGameVM { get; } = new LocalGameViewModel();
        public static GameNodeViewModel GameNodeVM { get; } = new GameNodeViewModel();
        public static MsgViewModel MsgVM { get; } = new MsgViewModel();
        public static UserInfoViewModel UserInfoVM { get; } = new UserInfoViewModel();
        public static AppSettingViewModel AppSettingVM { get; } = new AppSettingViewModel();
        public static AivmViewModel AivmVM { get; } = new AivmViewModel();
        public static OPAccServiceViewModel AccServiceVM { get; } = new OPAccServiceViewModel();
        public static InstallQueueViewModel InstallQueueVM { get; } = new InstallQueueViewModel();
        public static PcDownloadManagerViewModel PcDMVM { get; } = new PcDownloadManagerViewModel();
        public static PCGameDownloadChoiceViewModel PCGameDownloadChoiceVM { get; } = new PCGameDownloadChoiceViewModel();
    }
}
