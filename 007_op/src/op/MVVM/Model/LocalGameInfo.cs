using op.MVVM.Model.Enum;

namespace op.MVVM.Model
{
    /// <summary>
    /// What the user set for one game (by its ID): its exe path or the launcher it starts from, site acceleration off,
    /// the last node first, only run it without acceleration.
    /// </summary>
    public class LocalGameInfo
    {
        public string ID { get; set; }
        public string Path { get; set; }
        public PlatTypeEnum RunPlat { get; set; }
        public bool CloseSiteAcc { get; set; }
        public bool PriorityHistoryNode { get; set; }
        public bool IsOnlyRunGame { get; set; }
    }
}
