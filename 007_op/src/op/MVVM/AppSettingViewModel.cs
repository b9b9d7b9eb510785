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
                var path = OPNetGlobalSetting.MK?.GetStringOrDefault(LocalSettingEnum.vm_dowonload_path.GetDescription(), "");
                return string.IsNullOrWhiteSpace(path) ? Path.Combine(AppHelper.GetConfigPath(), "download") : path;
            }
        }
    }
}
