/*
 * Names the page control button actions: go back, next, update and reset.
 */
using System.Windows.Controls;

namespace op.UI.CustomControl;

/// <summary>
/// 页面按键控制类型
/// </summary>
public enum PageControlEnum
{
    GoBack,
    Next,
    Updater,
    Reset,
}
