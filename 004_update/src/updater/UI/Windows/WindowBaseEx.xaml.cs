/*
 * Base window class that adds dependency properties with defaults for styles and templates to
 * bind: a title bar style, a corner radius and a set of effect values for direction, color, shadow
 * depth, blur radius and opacity. The class only stores these values and does not read any of them
 * itself. Its own WindowStartupLocation property forwards each change to the inherited Window
 * property. Each instance hooks its Closing event in the constructor and removes itself through
 * WindowManagementHelper when closing.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using updater.Tools;

namespace updater.UI.Windows
{
    public class WindowBaseEx : Window
    {
       
        #region 依赖属性
        public static readonly DependencyProperty TitleBarStyleProperty = DependencyProperty.Register("TitleBarStyle", typeof(Style), typeof(WindowBaseEx), new PropertyMetadata(null));
        public Style TitleBarStyle
        {
            get { return (Style)GetValue(TitleBarStyleProperty); }
            set { SetValue(TitleBarStyleProperty, value); }
        }

        /// <summary>
        /// The default of all zeros gives square corners.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(WindowBaseEx), new PropertyMetadata(new CornerRadius(0,0,0,0)));
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public static readonly DependencyProperty WindowDirectionProperty = DependencyProperty.Register("WindowDirection", typeof(double), typeof(WindowBaseEx), new PropertyMetadata(278d));
        public double WindowDirection
        {
            get { return (double)GetValue(WindowDirectionProperty); }
            set { SetValue(WindowDirectionProperty, value); }
        }

        public static readonly DependencyProperty WindowEffectColorProperty = DependencyProperty.Register("WindowEffectColor", typeof(Color), typeof(WindowBaseEx), new PropertyMetadata(ColorConverter.ConvertFromString("#000000")));
        public Color WindowEffectColor
        {
            get { return (Color)GetValue(WindowEffectColorProperty); }
            set { SetValue(WindowEffectColorProperty, value); }
        }
        public static readonly DependencyProperty WindowShadowDepthProperty = DependencyProperty.Register("WindowShadowDepth", typeof(double), typeof(WindowBaseEx), new PropertyMetadata(10d));
        public double WindowShadowDepth
        {
            get { return (double)GetValue(WindowShadowDepthProperty); }
            set { SetValue(WindowShadowDepthProperty, value); }
        }
        public static readonly DependencyProperty WindowBlurRadiusProperty = DependencyProperty.Register("WindowBlurRadius", typeof(double), typeof(WindowBaseEx), new PropertyMetadata(20d));


        public double WindowBlurRadius
        {
            get { return (double)GetValue(WindowBlurRadiusProperty); }
            set { SetValue(WindowBlurRadiusProperty, value); }
        }
        public static readonly DependencyProperty WindowEffectOpacityProperty = DependencyProperty.Register("WindowEffectOpacity", typeof(double), typeof(WindowBaseEx), new PropertyMetadata(0.2));


        public double WindowEffectOpacity
        {
            get { return (double)GetValue(WindowEffectOpacityProperty); }
            set { SetValue(WindowEffectOpacityProperty, value); }
        }
        /// <summary>
        /// This is registered under the same name as the inherited Window property and hides it,
        /// with a change callback that copies each new value down to the inherited property.
        /// </summary>
        public static readonly DependencyProperty WindowStartupLocationProperty =
DependencyProperty.Register("WindowStartupLocation", typeof(WindowStartupLocation), typeof(WindowBaseEx),
new UIPropertyMetadata(WindowStartupLocation.Manual, (s, e) =>
{
    // Because win is typed as Window, the assignment below sets the inherited property rather than
    // this one, so the callback does not call itself again; it only runs on a real change, and its
    // Manual default matches the inherited default.
    Window win = s as Window;
    if (win != null)
    {
        win.WindowStartupLocation = (WindowStartupLocation)e.NewValue;
    }
}));

        /// <summary>
        /// Code that holds this window through a Window reference sets the inherited property
        /// directly and bypasses this wrapper and its callback.
        /// </summary>
        public WindowStartupLocation WindowStartupLocation
        {
            get { return (WindowStartupLocation)GetValue(WindowStartupLocationProperty); }
            set { SetValue(WindowStartupLocationProperty, value); }
        }
        #endregion

        #region 构造和退出方法
        /// <summary>
        /// Subscribing in the constructor means every instance, including derived windows, runs the
        /// handler.
        /// </summary>
        public WindowBaseEx()
        {
            Closing += new CancelEventHandler(WindowBase_Closing);
        }




        /// <summary>
        /// Called when Closing is raised, while the window is still open, and passes this instance
        /// to RemoveWin.
        /// </summary>
        void WindowBase_Closing(object sender, CancelEventArgs e)
        {
            //记录已关闭的窗口
            WindowManagementHelper.RemoveWin(this);
        }
        #endregion
    }
}
