namespace AivmLib.Model
{
    /// <summary>
    /// What a kind of virtual control does in a game: its title, shown on the control until it has a key, and
    /// a hint shown as its tool tip. A package may bring its own; otherwise the kind's default title is used.
    /// </summary>
    public class KeyBoardMouseDescriptionData
    {
        public KeyBoardMouseDescriptionData()
        {
        }

        public KeyBoardMouseDescriptionData(VirtualBtnType type)
        {
            Type = type;
            Title = type switch
            {
                VirtualBtnType.Direction => "方向键",
                VirtualBtnType.Customize => "自定义按键",
                VirtualBtnType.SightBead => "准星",
                VirtualBtnType.MouseTrigger => "开火",
                VirtualBtnType.Skill => "技能",
                VirtualBtnType.CustomizeLine => "滑动",
                VirtualBtnType.Observer => "观察",
                VirtualBtnType.ContinuityClick => "连击",
                _ => "视角",
            };
        }

        public VirtualBtnType Type { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
