using opaccelerlib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace custom_uninstall.UI.Windows
{
    /// <summary>
    /// Adds caption dragging and a closing hook on top of DpiAwareWindow.
    /// </summary>
    public class OPWindowBase : DpiAwareWindow
    {
        public OPWindowBase()
        {
            // RemoveWin runs on Closing, so it still runs if a later handler cancels the close.
            Closing += new System.ComponentModel.CancelEventHandler(WindowBase_Closing);
            MouseMove += new MouseEventHandler(WindowBase_MouseMove);
        }

        private void WindowBase_MouseMove(object sender, MouseEventArgs e)
        {
            // Dragging needs the left button held and WindowMove left true, which is its default.
            if (e.LeftButton is MouseButtonState.Pressed && WindowMove)
            {
                Point p = e.GetPosition(this);
                // Only the top CaptionHeight units of the window act as a caption. p is measured
                // from the window's top-left corner.
                if (p.Y <= CaptionHeight)
                {
                    // A maximized window is restored instead of dragged. Top is set from the
                    // cursor's screen Y while the window is still maximized, and the return skips
                    // DragMove for this event.
                    if (WindowState is WindowState.Maximized)
                    {
                        var p1 = PointToScreen(e.GetPosition(this));
                        Top = p1.Y;
                        SystemCommands.RestoreWindow(this);
                        return;
                    }
                    // DragMove throws unless the left button is down; the check above keeps that
                    // true.
                    DragMove();
                }
            }
        }

        private void WindowBase_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            WindowManagementHelper.RemoveWin(this);
        }

        #region 依赖属性

        #region 标题栏

        public Style TitileBarStyle
        {
            get { return (Style)GetValue(TitileBarStyleProperty); }
            set { SetValue(TitileBarStyleProperty, value); }
        }
        public static readonly System.Windows.DependencyProperty TitileBarStyleProperty = System.Windows.DependencyProperty.Register(nameof(TitileBarStyle), typeof(Style), typeof(OPWindowBase), new PropertyMetadata(null));

        public CornerRadius CornerRadius
        {
            get { return (System.Windows.CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(nameof(CornerRadius), typeof(System.Windows.CornerRadius), typeof(OPWindowBase), new PropertyMetadata(new System.Windows.CornerRadius(bottomLeft: 0, bottomRight: 0, topLeft: 0, topRight: 0)));
        #endregion 标题栏

        #region Window 相关

        /// <summary>
        /// This class reads only WindowMove and CaptionHeight itself; the other properties here
        /// take effect only where a style or template binds them.
        /// </summary>
        public double WindowDirection
        {
            get { return (double)GetValue(WindowDirectionProperty); }
            set { SetValue(WindowDirectionProperty, value); }
        }
        public static readonly DependencyProperty WindowDirectionProperty = DependencyProperty.Register(nameof(WindowDirection), typeof(double), typeof(OPWindowBase), new PropertyMetadata(278d));

        public Color WindowEffecrColor
        {
            get { return (Color)GetValue(WindowEffecrColorProperty); }
            set { SetValue(WindowEffecrColorProperty, value); }
        }
        /// <summary>
        /// ConvertFromString returns a boxed Color, which matches the registered Color type. A
        /// default of any other type would make Register throw.
        /// </summary>
        public static readonly DependencyProperty WindowEffecrColorProperty = DependencyProperty.Register(nameof(WindowEffecrColor), typeof(Color), typeof(OPWindowBase), new PropertyMetadata(ColorConverter.ConvertFromString("#000000")));

        public double WindowShadowDepth
        {
            get { return (double)GetValue(WindowShadowDepthProperty); }
            set { SetValue(WindowShadowDepthProperty, value); }
        }
        public static readonly DependencyProperty WindowShadowDepthProperty = DependencyProperty.Register(nameof(WindowShadowDepth), typeof(double), typeof(OPWindowBase), new PropertyMetadata(10d));

        public double WindowBlurRadius
        {
            get { return (double)GetValue(WindowBlurRadiusProperty); }
            set { SetValue(WindowBlurRadiusProperty, value); }
        }
        public static readonly DependencyProperty WindowBlurRadiusProperty = DependencyProperty.Register(nameof(WindowBlurRadius), typeof(double), typeof(OPWindowBase), new PropertyMetadata(20d));

        public bool WindowMove
        {
            get { return (bool)GetValue(WindowMoveProperty); }
            set { SetValue(WindowMoveProperty, value); }
        }
        public static readonly DependencyProperty WindowMoveProperty = DependencyProperty.Register(nameof(WindowMove), typeof(bool), typeof(OPWindowBase), new PropertyMetadata(true));

        public double WindowEffecrOpacity
        {
            get { return (double)GetValue(WindowEffecrOpacityProperty); }
            set { SetValue(WindowEffecrOpacityProperty, value); }
        }
        public static readonly DependencyProperty WindowEffecrOpacityProperty = DependencyProperty.Register(nameof(WindowEffecrOpacity), typeof(double), typeof(OPWindowBase), new PropertyMetadata(0.2d));

        /// <summary>
        /// 窗体位置
        /// </summary>
        public WindowStartupLocation WindowStartupLocation
        {
            get { return (WindowStartupLocation)GetValue(WindowStartupLocationProperty); }
            set { SetValue(WindowStartupLocationProperty, value); }
        }
        /// <summary>
        /// This hides Window.WindowStartupLocation, which is not a dependency property, and the
        /// callback copies each new value onto it. It fires only on change, so the default Manual
        /// is never copied, and Manual is Window's own default too.
        /// </summary>
        public static readonly DependencyProperty WindowStartupLocationProperty = DependencyProperty.Register(nameof(WindowStartupLocation), typeof(WindowStartupLocation), typeof(OPWindowBase), new UIPropertyMetadata(WindowStartupLocation.Manual, new PropertyChangedCallback((DependencyObject s, DependencyPropertyChangedEventArgs e) =>
        {
            if (s is Window win)
            {
                win.WindowStartupLocation = (WindowStartupLocation)e.NewValue;
            }
        })));

        public bool OpenGray
        {
            get { return (bool)GetValue(OpenGrayProperty); }
            set { SetValue(OpenGrayProperty, value); }
        }
        public static readonly DependencyProperty OpenGrayProperty = DependencyProperty.Register(nameof(OpenGray), typeof(bool), typeof(OPWindowBase), new PropertyMetadata(false));

        public int CaptionHeight
        {
            get { return (int)GetValue(CaptionHeightProperty); }
            set { SetValue(CaptionHeightProperty, value); }
        }
        /// <summary>
        /// An int compared against a double Y, so fractional caption heights cannot be set.
        /// </summary>
        public static readonly DependencyProperty CaptionHeightProperty = DependencyProperty.Register(nameof(CaptionHeight), typeof(int), typeof(OPWindowBase), new PropertyMetadata(30));
        #endregion Window 相关

        #endregion 依赖属性
    }
}
