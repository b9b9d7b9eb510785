/*
 * Carries one game_install BI record. The constructor copies its fourteen arguments as given and
 * sets the event name without converting anything, so callers turn values such as the install
 * status or acquisition into text first.
 */
namespace opaccelerlib.OpLog.Model
{
  /// <summary>
  /// A PC game's download and install: started, failed or done, with how the game was got (acquisition).
  /// </summary>
  public class GameInstallEvent : VoEvent
  {
    public string page { get; set; }
    public string area_type { get; set; }
    public string expose_site { get; set; }
    public string expose_sort { get; set; }
    public string install_status { get; set; }
    /// <summary>
    /// run_status is the only status kept as a number, while install_status is text; the two are
    /// separate fields and are not checked against each other.
    /// </summary>
    public int run_status { get; set; }
    public string msg { get; set; }
    public string acquisition { get; set; }
    public string game_name { get; set; }
    public string package_name { get; set; }
    public string terminal { get; set; }
    public string area { get; set; }
    public string remark { get; set; }
    public int game_id { get; set; }

    public GameInstallEvent(string page, string area_type, string expose_site, string expose_sort, string install_status, int run_status,
      string msg, string acquisition, string game_name, string package_name, string terminal, string area, string remark, int game_id)
    {
      // The event name is fixed here, so every instance serializes as a "game_install" record.
      opevent = "game_install";
      this.page = page;
      this.area_type = area_type;
      this.expose_site = expose_site;
      this.expose_sort = expose_sort;
      this.install_status = install_status;
      this.run_status = run_status;
      this.msg = msg;
      this.acquisition = acquisition;
      this.game_name = game_name;
      this.package_name = package_name;
      this.terminal = terminal;
      this.area = area;
      this.remark = remark;
      this.game_id = game_id;
    }
  }
}
