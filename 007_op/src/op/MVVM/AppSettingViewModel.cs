using op.MVVM.Model.Enum;
using opaccelerlib.Extension;
using opaccelerlib.NetService;

namespace op.MVVM
{
    /// <summary>
    /// The app settings the acceleration reads, from the settings store.
    /// </summary>
    public class AppSettingViewModel
    {
        /// 1: a game starts on its last node while that is still offered.
        public int AccNodeMode => int.TryParse(Get(LocalSettingEnum.acc_node_mode), out var mode) ? mode : 0;

        /// Whether games' DNS lookups go to their own DNS servers through the node.
        public bool RemoteDns => bool.TryParse(Get(LocalSettingEnum.remote_dns), out var on) && on;

        private static string Get(LocalSettingEnum key) => OPNetGlobalSetting.MK?.GetStringOrDefault(key.GetDescription(), null);
    }
}
