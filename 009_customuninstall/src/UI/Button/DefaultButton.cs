using opaccelerlib.AntiOperator;
using opaccelerlib.UI.Controls;
using Serilog;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace custom_uninstall.UI.Button
{
    public class DefaultButton : System.Windows.Controls.Button
    {
        #region 依赖属性

        #region 内部元素的属性依赖
        /// <summary>
        /// These properties only store values; they take effect only where the button's template
        /// binds them.
        /// </summary>
        public static readonly DependencyProperty ButtonCornerRadiusProperty = DependencyProperty.Register(nameof(ButtonCornerRadius), typeof(CornerRadius), typeof(DefaultButton), new PropertyMetadata(new CornerRadius(bottomLeft: 0, bottomRight: 0, topLeft: 0, topRight: 0)));
        public CornerRadius ButtonCornerRadius
        {
            get { return (CornerRadius)GetValue(ButtonCornerRadiusProperty); }
            set { SetValue(ButtonCornerRadiusProperty, value); }
        }

        /// <summary>
        /// The default is 278, the same as OPWindowBase.WindowDirection.
        /// </summary>
        public static readonly DependencyProperty ButtonDirectionProperty = DependencyProperty.Register(nameof(ButtonDirection), typeof(double), typeof(DefaultButton), new PropertyMetadata(278d));
        public double ButtonDirection
        {
            get { return (double)GetValue(ButtonDirectionProperty); }
            set { SetValue(ButtonDirectionProperty, value); }
        }

        /// <summary>
        /// ConvertFromString yields a boxed Color, which satisfies the registered Color type. A
        /// default of another type would make Register throw.
        /// </summary>
        public static readonly DependencyProperty ButtonEffecrColorProperty = DependencyProperty.Register(nameof(ButtonEffecrColor), typeof(Color), typeof(DefaultButton), new PropertyMetadata(ColorConverter.ConvertFromString("#3262E6")));
        public Color ButtonEffecrColor
        {
            get { return (Color)GetValue(ButtonEffecrColorProperty); }
            set { SetValue(ButtonEffecrColorProperty, value); }
        }

        public static readonly DependencyProperty ButtonShadowDepthProperty = DependencyProperty.Register(nameof(ButtonShadowDepth), typeof(double), typeof(DefaultButton), new PropertyMetadata(10d));
        public double ButtonShadowDepth
        {
            get { return (double)GetValue(ButtonShadowDepthProperty); }
            set { SetValue(ButtonShadowDepthProperty, value); }
        }

        public static readonly DependencyProperty ButtonBlurRadiusProperty = DependencyProperty.Register(nameof(ButtonBlurRadius), typeof(double), typeof(DefaultButton), new PropertyMetadata(20d));
        public double ButtonBlurRadius
        {
            get { return (double)GetValue(ButtonBlurRadiusProperty); }
            set { SetValue(ButtonBlurRadiusProperty, value); }
        }

        public static readonly DependencyProperty ButtonEffecrOpacityProperty = DependencyProperty.Register(nameof(ButtonEffecrOpacity), typeof(double), typeof(DefaultButton), new PropertyMetadata(0.2d));
        public double ButtonEffecrOpacity
        {
            get { return (double)GetValue(ButtonEffecrOpacityProperty); }
            set { SetValue(ButtonEffecrOpacityProperty, value); }
        }

        /// <summary>
        /// A single double, not a Thickness, so one value serves any sides the template applies it
        /// to.
        /// </summary>
        public static readonly DependencyProperty ButtonBorderThicknessProperty = DependencyProperty.Register(nameof(ButtonBorderThickness), typeof(double), typeof(DefaultButton), new PropertyMetadata(0d));
        public double ButtonBorderThickness
        {
            get { return (double)GetValue(ButtonBorderThicknessProperty); }
            set { SetValue(ButtonBorderThicknessProperty, value); }
        }

        /// <summary>
        /// No default is given, so this stays null until it is set. A template binding it gets a
        /// null brush until then.
        /// </summary>
        public static readonly DependencyProperty DisableColorProperty = DependencyProperty.Register(nameof(DisableColor), typeof(Brush), typeof(DefaultButton), new PropertyMetadata());
        public Brush DisableColor
        {
            get { return (Brush)GetValue(DisableColorProperty); }
            set { SetValue(DisableColorProperty, value); }
        }

        public static readonly DependencyProperty DisableBorderColorProperty = DependencyProperty.Register(nameof(DisableBorderColor), typeof(Brush), typeof(DefaultButton), new PropertyMetadata());
        public Brush DisableBorderColor
        {
            get { return (Brush)GetValue(DisableBorderColorProperty); }
            set { SetValue(DisableBorderColorProperty, value); }
        }

        #endregion 内部元素的属性依赖

        #endregion 依赖属性

        static DefaultButton()
        {
            // WPF looks up a style keyed by typeof(DefaultButton) rather than Button. If no such
            // style is in reach, the button gets no template and Button's style is not used as a
            // fallback.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DefaultButton), new FrameworkPropertyMetadata(typeof(DefaultButton)));
        }
    }
}
