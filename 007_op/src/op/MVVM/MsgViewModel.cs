using op.MVVM.Model.Enum;
using op.OPMessageBox;
using opaccelerlib;
using System;
using System.Threading.Tasks;

namespace op.MVVM
{
    public enum MessageBoxResult
    {
        OK,
        Cancel,
    }

    /// <summary>
    /// The client's message window.
    /// </summary>
    public class MsgViewModel
    {
        /// <summary>
        /// Shows the message window over the main window (from any thread) and completes with the user's
        /// answer once it closes, after running that answer's action; closing the window counts as Cancel.
        /// </summary>
        public Task<MessageBoxResult> ShowMsgWinAsync(string msg, string subMsg = "", string title = "提示", bool showCancel = true,
            string okText = "确定", string cancelText = "取消", Action okAction = null, Action cancelAction = null,
            MsgBoxMsgType type = MsgBoxMsgType.normal)
        {
            var answer = new TaskCompletionSource<MessageBoxResult>();
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    var win = new OPMsgWindow(msg, subMsg, title, showCancel, okText, cancelText);
                    var result = win.ShowDialog() == true ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                    (result == MessageBoxResult.OK ? okAction : cancelAction)?.Invoke();
                    answer.SetResult(result);
                }
                catch (Exception ex)
                {
                    answer.SetException(ex);
                }
            });
            return answer.Task;
        }
    }
}
