namespace op.MVVM.Model.Enum;

/// <summary>
/// The pages of the main window. Both detail pages show GameDetailPage: GameDetailPage for an Android game,
/// PCGameDetailPage for a PC one.
/// </summary>
public enum MainPage
{
    PCGamePage,
    /// The start page.
    HomePage = PCGamePage,
    PCGameAllPage,
    AndroidGamePage,
    GameSearchPage,
    GameDetailPage,
    PCGameDetailPage,
}
