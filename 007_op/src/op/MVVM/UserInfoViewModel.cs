using CommunityToolkit.Mvvm.ComponentModel;
using opaccelerlib.Model;

namespace op.MVVM
{
    /// <summary>
    /// The signed-in user, whom the BI events name; null while nobody is signed in (sign-in is not part of
    /// this client's code).
    /// </summary>
    public class UserInfoViewModel : ObservableObject
    {
        private UserInfo _UserInfo;

        public UserInfo UserInfo
        {
            get => _UserInfo;
            set => SetProperty(ref _UserInfo, value, nameof(UserInfo));
        }
    }
}
