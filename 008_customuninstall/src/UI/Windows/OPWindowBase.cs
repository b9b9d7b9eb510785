using custom_uninstall.MVVM;
using opaccelerlib;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace custom_uninstall.UI.Windows
{
    /// <summary>
    /// Base window with bindable title-bar style, corner radius and shadow settings. A press in the
    /// top CaptionHeight units drags the window.
    /// </summary>
    public class OPWindowBase : DpiAwareWindow
    {
        public Style TitleBarStyle
        {
            get { return (Style)GetValue(TitleBarStyleProperty); }
            set { SetValue(TitleBarStyleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for TitleBarStyle.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TitleBarStyleProperty =
            DependencyProperty.Register("TitleBarStyle", typeof(Style), typeof(OPWindowBase), new PropertyMetadata(null));


        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CornerRadius.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(OPWindowBase), new PropertyMetadata(new CornerRadius(0)));


        public double WindowDirection
        {
            get { return (double)GetValue(WindowDirectionProperty); }
            set { SetValue(WindowDirectionProperty, value); }
        }

        // Using a DependencyProperty as the backing store for WindowDirection.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WindowDirectionProperty =
            DependencyProperty.Register("WindowDirection", typeof(double), typeof(OPWindowBase), new PropertyMetadata(278d));


        /// <summary>
        /// Shadow colour, depth (default 10), blur radius (default 20) and opacity (default 0.2)
        /// are only exposed for templates to bind. This class reads none of them itself.
        /// </summary>
        public Color WindowEffectColor
        {
            get { return (Color)GetValue(WindowEffectColorProperty); }
            set { SetValue(WindowEffectColorProperty, value); }
        }

        // Using a DependencyProperty as the backing store for WindowEffectColor.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WindowEffectColorProperty =
            DependencyProperty.Register("WindowEffectColor", typeof(Color), typeof(OPWindowBase), new PropertyMetadata((Color)ColorConverter.ConvertFromString("#000000")));


        public double WindowShadowDepth
        {
            get { return (double)GetValue(WindowShadowDepthProperty); }
            set { SetValue(WindowShadowDepthProperty, value); }
        }

        // Using a DependencyProperty as the backing store for WindowShadowDepth.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WindowShadowDepthProperty =
            DependencyProperty.Register("WindowShadowDepth", typeof(double), typeof(OPWindowBase), new PropertyMetadata(10d));


        public double WindowBlurRadius
        {
            get { return (double)GetValue(WindowBlurRadiusProperty); }
            set { SetValue(WindowBlurRadiusProperty, value); }
        }

        // Using a DependencyProperty as the backing store for WindowBlurRadius.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WindowBlurRadiusProperty =
            DependencyProperty.Register("WindowBlurRadius", typeof(double), typeof(OPWindowBase), new PropertyMetadata(20d));

        public bool WindowMove
        {
            get { return (bool)GetValue(WindowMoveProperty); }
            set { SetValue(WindowMoveProperty, value); }
        }

        // Using a DependencyProperty as the backing store for WindowMove.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WindowMoveProperty =
            DependencyProperty.Register("WindowMove", typeof(bool), typeof(OPWindowBase), new PropertyMetadata(true));


        public double WindowEffectOpacity
        {
            get { return (double)GetValue(WindowEffectOpacityProperty); }
            set { SetValue(WindowEffectOpacityProperty, value); }
        }

        // Using a DependencyProperty as the backing store for WindowEffectOpacity.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WindowEffectOpacityProperty =
            DependencyProperty.Register("WindowEffectOpacity", typeof(double), typeof(OPWindowBase), new PropertyMetadata(0.2d));


        /// <summary>
        /// Hides Window.WindowStartupLocation, which is a plain CLR property. The change callback
        /// copies each new value to the base property so styles and bindings can set it. The
        /// callback fires only on change. The default Manual matches Window's own default, so
        /// leaving it unset keeps Manual.
        /// </summary>
        public WindowStartupLocation WindowStartupLocation
        {
            get { return (WindowStartupLocation)GetValue(WindowStartupLocationProperty); }
            set { SetValue(WindowStartupLocationProperty, value); }
        }

        // Using a DependencyProperty as the backing store for WindowStartupLocationProperty.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WindowStartupLocationProperty =
            DependencyProperty.Register("WindowStartupLocation", typeof(WindowStartupLocation), typeof(OPWindowBase), new UIPropertyMetadata(WindowStartupLocation.Manual, new PropertyChangedCallback((s, e) =>
            {
                var window = s as Window;
                // The null check skips objects that are not windows.
                if (window != null)
                {
                    window.WindowStartupLocation = (WindowStartupLocation)e.NewValue;
                }
            })));


        public bool OpenGray
        {
            get { return (bool)GetValue(OpenGrayProperty); }
            set { SetValue(OpenGrayProperty, value); }
        }

        // Using a DependencyProperty as the backing store for OpenGray.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty OpenGrayProperty =
            DependencyProperty.Register("OpenGray", typeof(bool), typeof(OPWindowBase), new PropertyMetadata(false));

        /// <summary>
        /// Height of the drag strip in device-independent units, measured from the window's top
        /// edge. The default is 30.
        /// </summary>
        public int CaptionHeight
        {
            get { return (int)GetValue(CaptionHeightProperty); }
            set { SetValue(CaptionHeightProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CaptionHeight.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CaptionHeightProperty =
            DependencyProperty.Register("CaptionHeight", typeof(int), typeof(OPWindowBase), new PropertyMetadata(30));


        public OPWindowBase() 
        {
            // Removal is hooked to Closing, so it happens before the window closes and does not
            // depend on whether the close goes through.
            Closing += WindowBase_Closing;
            MouseMove += WindowBase_MouseMove;
        }

        private void WindowBase_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left button is down, so this check must stay ahead of it.
            // MouseMove fires on every move, so the check runs often.
            if (e.LeftButton == MouseButtonState.Pressed && WindowMove)
            {
                var pos = e.GetPosition(this);
                // Y is relative to the window's top-left corner. With CaptionHeight 30, a press at
                // Y 25 drags the window and a press at Y 31 does not.
                if (pos.Y <= CaptionHeight)
                {
                    // A maximized window is restored instead of dragged. Top is set from the
                    // pointer first, so the restored window starts at pointer height. The next
                    // move with the button still held reaches DragMove.
                    if (WindowState == WindowState.Maximized)
                    {
                        var p = PointToScreen(e.GetPosition(this));

                        Top = p.Y;
                        System.Windows.SystemCommands.RestoreWindow(this);
                    }
                    else
                        DragMove();
                }
            }
        }

        private void WindowBase_Closing(object? sender, CancelEventArgs e)
        {
            WindowManagementHelper.RemoveWin<OPWindowBase>(this);
        }
    }
}
