/*
 * Opens site acceleration for the current game: when no webhook service exists it fetches the
 * device ID and calls SiteNodeAcc, otherwise it starts the existing service if stopped. It then
 * clears the game's saved CloseSiteAcc flag and writes the config back. Exceptions are logged, not
 * rethrown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using op.MVVM;
using op.MVVM.Model;
using opaccelerlib;
using opaccelerlib.NetService;
using opaccelerlib.NetService.Model;
using Serilog;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using static opacceler.MVVM.OPAccServiceViewModel;
using System.Runtime.Versioning;

namespace opacceler.MVVM
{
    [SupportedOSPlatform("windows")]
    public partial class OPAccServiceViewModel : ObservableObject
    {
        /// <summary>
        /// 加速结束事件
        /// </summary>
        /// <param name="accSuccess">加速是否成功</param>
        public delegate void AccEndDelegate(bool accSuccess);

        /// <summary>
        /// The check argument is ignored, so every check event opens acceleration.
        /// </summary>
        private void WebHookChecked(object check) => OpenSiteAcc();

        /// <summary>
        /// 开启站点加速
        /// </summary>
        public async void OpenSiteAcc()
        {
            // As an async void method, callers cannot await or catch failures, so all errors are
            // caught and logged here.
            try
            {
                if (CurrentWebHookService == null)
                {
                    // ConfigureAwait(false) lets the remaining steps continue off the UI thread.
                    string deviceId = await AppHelper.GetDeviceIdAsync(false).ConfigureAwait(false);
                    SiteNodeAcc(deviceId, false, false);
                }
                else if (CurrentWebHookService?.IsRun == false)
                {
                    // A service that is already running is left untouched.
                    CurrentWebHookService?.Start();
                }
                // When CurrentAccGame is null, a null ID is passed to the lookup.
                LocalGameInfo localGameInfo = ViewModelLocator.LocalGameVM.GetLocalGameInfo(CurrentAccGame?.ID.ToString());
                // The config is only written when the flag was actually set.
                if (localGameInfo != null && localGameInfo.CloseSiteAcc)
                {
                    localGameInfo.CloseSiteAcc = false;
                    ViewModelLocator.LocalGameVM.SetLocalGameConfig(localGameInfo);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }
    }
}
