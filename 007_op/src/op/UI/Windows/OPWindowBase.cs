using opaccelerlib;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace op.UI.Windows
{
    /// <summary>
    /// Base of the client's borderless windows (taken from the uninstaller's): a press in the top CaptionHeight
    /// units drags the window, and a closing window leaves WindowManagementHelper.
    /// </summary>
    public class OPWindowBase : DpiAwareWindow
    {
        public int CaptionHeight
        {
            get { return (int)GetValue(CaptionHeightProperty); }
            set { SetValue(CaptionHeightProperty, value); }
        }

        public static readonly DependencyProperty CaptionHeightProperty =
            DependencyProperty.Register("CaptionHeight", typeof(int), typeof(OPWindowBase), new PropertyMetadata(30));

        public OPWindowBase()
        {
            Closing += WindowBase_Closing;
            MouseMove += WindowBase_MouseMove;
        }

        private void WindowBase_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left button is down.
            if (e.LeftButton == MouseButtonState.Pressed && e.GetPosition(this).Y <= CaptionHeight)
            {
                if (WindowState == WindowState.Maximized)
                {
                    Top = PointToScreen(e.GetPosition(this)).Y;
                    SystemCommands.RestoreWindow(this);
                }
                else
                    DragMove();
            }
        }

        private void WindowBase_Closing(object sender, CancelEventArgs e)
        {
            WindowManagementHelper.RemoveWin<OPWindowBase>(this);
        }
    }
}
