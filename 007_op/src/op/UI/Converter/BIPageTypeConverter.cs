/*
 * Maps a main window page to its BI page name.
 */
using op.MVVM.Model.Enum;
using opaccelerlib.OpLog.Model;

namespace op.UI.Converter
{
    /// <summary>
    /// The BI name of a main window page.
    /// </summary>
    public class BIPageTypeConverter
    {
        public BIAppPage CurrentClientPageConverter(MainPage page)
        {
            // HomePage equals PCGamePage, so it maps to the PC library; GameDetailPage and any
            // undefined value fall to the default Android detail page.
            return page switch
            {
                MainPage.PCGamePage => BIAppPage.PC游戏库,
                MainPage.PCGameAllPage => BIAppPage.PC全部游戏,
                MainPage.AndroidGamePage => BIAppPage.安卓游戏库,
                MainPage.GameSearchPage => BIAppPage.游戏搜索页,
                MainPage.PCGameDetailPage => BIAppPage.PC游戏详情页,
                _ => BIAppPage.安卓游戏详情页,
            };
        }
    }
}
