using AivmLib;
using System.Threading.Tasks;

namespace op.MVVM
{
    /// <summary>
    /// The Android VM as the client drives it through adb: whether a game is installed, start and stop of a game, the
    /// package running, the VM's DNS cache.
    /// </summary>
    public class AivmViewModel
    {
        public string CurrentRunPackageName { get; private set; }

        public bool AppExists(string pkg)
        {
            return !string.IsNullOrEmpty(pkg) && ADBHelper.Instance.Run($"shell pm path {pkg}").StartsWith("package:");
        }

        public Task StartApp(string pkg)
        {
            return Task.Run(() =>
            {
                ADBHelper.Instance.Run($"shell monkey -p {pkg} -c android.intent.category.LAUNCHER 1");
                CurrentRunPackageName = pkg;
            });
        }

        public void StopApp(string pkg)
        {
            ADBHelper.Instance.Run($"shell am force-stop {pkg}");
            if (pkg == CurrentRunPackageName)
                CurrentRunPackageName = null;
        }

        public Task FlushDnsCache()
        {
            return Task.Run(() => ADBHelper.Instance.Run("shell ndc resolver flushdefaultif"));
        }
    }
}
