using System.Linq;
using opaccelerlib.Extension;

namespace opaccelerlib.OpLog.Model
{
  /// Where a clicked control sits: page, window, kind of control and what it does.
  public class BIButtonExposeInfo
  {
    public BIAppPage Page { get; }
    public BIShowWindowType WindowType { get; }
    public BIControlType ControlType { get; }
    public BIControlFunType FunType { get; }

    public BIButtonExposeInfo(BIAppPage page, BIShowWindowType windowType, BIControlType controlType, BIControlFunType funType)
    {
      Page = page;
      WindowType = windowType;
      ControlType = controlType;
      FunType = funType;
    }
  }

  /// A click on a control, with the game it concerns.
  public class ClickButtonEvent : VoEvent
  {
    public string page { get; set; }
    public string window_type { get; set; }
    public string control_type { get; set; }
    public string control_fun { get; set; }
    public string link_page { get; set; }
    public string area_type { get; set; }
    public string expose_site { get; set; }
    public string expose_sort { get; set; }
    public string game_name { get; set; }
    public string package_name { get; set; }
    public string terminal { get; set; }
    public string area { get; set; }
    public string remark { get; set; }
    public int game_id { get; set; }
    /// The app settings reported with the click, by their descriptions, comma-separated.
    public string app_setting { get; set; }

    public ClickButtonEvent(BIButtonExposeInfo exposeInfo, string link_page, string area_type, string expose_site, string expose_sort,
      string game_name, string package_name, string terminal, string area, string remark, int game_id,
      BIAppSettingConfigType[] settings = null)
    {
      opevent = "click_button";
      page = exposeInfo.Page.GetDescription();
      window_type = exposeInfo.WindowType.GetDescription();
      control_type = exposeInfo.ControlType.GetDescription();
      control_fun = exposeInfo.FunType.GetDescription();
      this.link_page = link_page;
      this.area_type = area_type;
      this.expose_site = expose_site;
      this.expose_sort = expose_sort;
      this.game_name = game_name;
      this.package_name = package_name;
      this.terminal = terminal;
      this.area = area;
      this.remark = remark;
      this.game_id = game_id;
      app_setting = string.Join(",", (settings ?? []).Select(x => x.GetDescription()));
    }
  }
}
