using System.ComponentModel;

namespace AivmLib.Model
{
    /// <summary>
    /// The kinds of virtual control. Each [Description] names the control class that the editor creates for the
    /// kind by reflection (ReflectionHelper.CreateInstance). Saved layouts hold the kind as its number.
    /// </summary>
    public enum VirtualBtnType
    {
        [Description("AivmLib.Control.Customize.VirtualDirectionBtn")]
        Direction,
        [Description("AivmLib.Control.Customize.VirtualCustomizeBtn")]
        Customize,
        [Description("AivmLib.Control.Customize.VirtualSightBeadBtn")]
        SightBead,
        [Description("AivmLib.Control.Customize.VirtualMouseTrigger")]
        MouseTrigger,
        [Description("AivmLib.Control.Customize.VirtualSkillBtn")]
        Skill,
        [Description("AivmLib.Control.Customize.VirtualCustomizeLineBtn")]
        CustomizeLine,
        [Description("AivmLib.Control.Customize.VirtualObserverBtn")]
        Observer,
        [Description("AivmLib.Control.Customize.VirtualContinuityClickBtn")]
        ContinuityClick,
        [Description("AivmLib.Control.Customize.VirtualPerspectiveBtn")]
        Perspective,
    }
}
