using CommunityToolkit.Mvvm.ComponentModel;
using op.MVVM.Model.Enum;
using opaccelerlib.Extension;
using opaccelerlib.Model;

namespace op.MVVM
{
    /// <summary>
    /// The signed-in user, whom the BI events name. Sign-in is not part of this client's code: it keeps the user in
    /// the settings store (op_user_info, a LocalUserInfo's JSON), read here while no user is set; null while nobody
    /// is signed in.
    /// </summary>
    public class UserInfoViewModel : ObservableObject
    {
        private UserInfo _UserInfo;

        public UserInfo UserInfo
        {
            get => _UserInfo ??= AppSettingViewModel.Read<UserInfo>(LocalSettingEnum.op_user_info.GetDescription());
            set => SetProperty(ref _UserInfo, value, nameof(UserInfo));
        }

        public AccountState LoginState => UserInfo == null ? AccountState.NotLogged : AccountState.Logged;

        /// <summary>
        /// Whether a user is signed in and has a verified real name; if not, msg says which is missing.
        /// </summary>
        public bool CheckUserRealAuth(out string msg)
        {
            msg = UserInfo == null ? "用户未登录" : UserInfo.IsAdult != 1 ? "用户未实名" : "";
            return msg == "";
        }
    }
}
