using opaccelerlib.NetService.Model;

namespace op.MVVM.Model
{
    /// <summary>
    /// A click on a game card: the game, the object whose row holds the card (a GameTypeViewModel for a
    /// category row) and the card's one-based row and column.
    /// </summary>
    public class HomeGameInfoClickData
    {
        public OPGameBaseInfo OPGameBaseInfo { get; set; }
        public object ParentObject { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
    }
}
