using op.MVVM.Model.Enum;

namespace op.MVVM.Model
{
    public class AppErrInfo
    {
        public AppErrType ErrType { get; set; }
        public string ErrMsg { get; set; }
    }

    /// <summary>
    /// What the user set for one game (by its ID): its exe path, site acceleration off, the last node first, only run
    /// it without acceleration.
    /// </summary>
    public class LocalGameInfo
    {
        public string ID { get; set; }
        public string Path { get; set; }
        public bool CloseSiteAcc { get; set; }
        public bool PriorityHistoryNode { get; set; }
        public bool IsOnlyRunGame { get; set; }
    }
}
