using CommunityToolkit.Mvvm.ComponentModel;
using op.MVVM.Model.Enum;
using opaccelerlib.Extension;
using opaccelerlib.Model;

namespace op.MVVM
{
    /// <summary>
    /// The signed-in user, whom the BI events name. Sign-in is not part of this client's code: it keeps the user in
    /// the settings store (op_user_info, a LocalUserInfo's JSON), read here as it is at each use, so a later sign-in,
    /// sign-out or verification counts; null while nobody is signed in.
    /// </summary>
    public class UserInfoViewModel : ObservableObject
    {
        public UserInfo UserInfo => AppSettingViewModel.Read<UserInfo>(LocalSettingEnum.op_user_info.GetDescription());

        public AccountState LoginState => UserInfo == null ? AccountState.NotLogged : AccountState.Logged;

        /// <summary>
        /// Whether a user is signed in and has a verified real name; if not, msg says which is missing.
        /// </summary>
        public bool CheckUserRealAuth(out string msg)
        {
            var user = UserInfo;
            msg = user == null ? "用户未登录" : user.IsAdult != 1 ? "用户未实名" : "";
            return msg == "";
        }
    }
}
