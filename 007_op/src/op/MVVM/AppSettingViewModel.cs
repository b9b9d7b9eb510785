using op.MVVM.Model.Enum;
using opaccelerlib;
using opaccelerlib.Extension;
using opaccelerlib.NetService;
using System.IO;

namespace op.MVVM
{
    /// <summary>
    /// The client's settings, kept in the settings store.
    /// </summary>
    public class AppSettingViewModel
    {
        /// <summary>
        /// The download folder: the stored one, else "download" in the config folder.
        /// </summary>
        public string AivmDownloadPath
        {
            get
            {
                var path = Get(LocalSettingEnum.vm_dowonload_path);
                return string.IsNullOrWhiteSpace(path) ? Path.Combine(AppHelper.GetConfigPath(), "download") : path;
            }
        }

        /// 1: a game starts on its last node while that is still offered.
        public int AccNodeMode => int.TryParse(Get(LocalSettingEnum.acc_node_mode), out var mode) ? mode : 0;

        /// Whether games' DNS lookups go to their own DNS servers through the node.
        public bool RemoteDns => bool.TryParse(Get(LocalSettingEnum.remote_dns), out var on) && on;

        private static string Get(LocalSettingEnum key) => OPNetGlobalSetting.MK?.GetStringOrDefault(key.GetDescription(), null);

        /// <summary>
        /// The object kept as JSON under the key in the settings store; empty when nothing is kept there.
        /// </summary>
        public static T Read<T>(string key, T empty = default)
        {
            var json = OPNetGlobalSetting.MK?.GetStringOrDefault(key, null);
            return string.IsNullOrEmpty(json) ? empty : SerializationHelper.ScriptDeserialize<T>(json);
        }
    }
}
