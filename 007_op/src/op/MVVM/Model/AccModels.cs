/*
 * Holds one application error: its AppErrType kind and its message text.
 */
using op.MVVM.Model.Enum;

namespace op.MVVM.Model
{
    public class AppErrInfo
    {
        public AppErrType ErrType { get; set; }
        public string ErrMsg { get; set; }
    }
}
