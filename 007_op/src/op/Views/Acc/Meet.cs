using System.Windows.Controls;

namespace op.Views.Acc
{
    /// <summary>
    /// The view the main window shows while a started game is played; the acceleration's game-start check looks for
    /// it. No view of these files shows it yet.
    /// </summary>
    public class Meet : UserControl
    {
    }
}
