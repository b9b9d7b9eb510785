/*
 * Two plain string settings, an interface and its host address; these auto-properties raise no
 * change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace op.MVVM.Model
{
    public class DebugInterfaceModel : ObservableObject
    {
        /// <summary>
        /// 接口
        /// </summary>
        public string InterfaceUrl { get; set; }
        /// <summary>
        /// 接口地址
        /// </summary>
        public string HostUrl { get; set; }
    }
}
