using opacceler.MVVM;

namespace op.MVVM
{
    /// <summary>
    /// The client's shared view models, one each, made on first use. Pages with their own state (the game
    /// libraries, the search) make theirs in their markup.
    /// </summary>
    public static class ViewModelLocator
    {
        public static MainWinViewModel MainWinVM { get; } = new MainWinViewModel();
        public static GameDetailViewModel GameDetailVM { get; } = new GameDetailViewModel();
        public static LocalGameViewModel LocalGameVM { get; } = new LocalGameViewModel();
        public static GameNodeViewModel GameNodeVM { get; } = new GameNodeViewModel();
        public static MsgViewModel MsgVM { get; } = new MsgViewModel();
        public static UserInfoViewModel UserInfoVM { get; } = new UserInfoViewModel();
        public static OPAccServiceViewModel AccServiceVM { get; } = new OPAccServiceViewModel();
        public static AivmViewModel AivmVM { get; } = new AivmViewModel();
        public static AppSettingViewModel AppSettingVM { get; } = new AppSettingViewModel();
    }
}
