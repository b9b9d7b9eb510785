using op.MVVM.Model.Enum;

namespace op.MVVM.Model
{
    /// <summary>
    /// What the user chose for one game (ID): the game's own program (Path) or the launcher it starts from.
    /// </summary>
    public class LocalGameInfo
    {
        public string ID { get; set; }
        public string Path { get; set; }
        public PlatTypeEnum RunPlat { get; set; }
    }
}
