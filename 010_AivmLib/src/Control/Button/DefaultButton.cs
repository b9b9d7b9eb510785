/*
 * Extends the WPF Button with dependency properties for corner radius, a colored effect
 * (direction, depth, blur, opacity, color), border thickness and disabled-state brushes, and
 * points WPF at a style keyed by this type. The class only stores values: each property is
 * registered with a default so bindings and styles read something usable before a caller sets it,
 * and no callback or coercion reacts to changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AivmLib.Control.Button
{
    public class DefaultButton : System.Windows.Controls.Button
    {
        /// <summary>
        /// Registered on DefaultButton, so subclasses such as ImageButton inherit it; the default
        /// of zero on every corner gives square edges until set.
        /// </summary>
        public static readonly DependencyProperty ButtonCornerRadiusProperty = DependencyProperty.Register("ButtonCornerRadius", typeof(CornerRadius), typeof(DefaultButton), new PropertyMetadata(new CornerRadius(0, 0, 0, 0)));
        public CornerRadius ButtonCornerRadius { get => (CornerRadius)GetValue(ButtonCornerRadiusProperty); set => SetValue(ButtonCornerRadiusProperty, value); }
        /// <summary>
        /// Plain PropertyMetadata without FrameworkPropertyMetadataOptions, so changing this or the
        /// other effect values does not itself request a new measure, arrange or render pass. The
        /// default must be written as 278.0 because Register rejects a default whose type does not
        /// match the property type, and an int literal would fail.
        /// </summary>
        public static readonly DependencyProperty ButtonDirectionProperty = DependencyProperty.Register("ButtonDirection", typeof(double), typeof(DefaultButton), new PropertyMetadata(278.0));
        public double ButtonDirection { get => (double)GetValue(ButtonDirectionProperty); set => SetValue(ButtonDirectionProperty, value); }
        /// <summary>
        /// The static constructor runs once before the type is first used; overriding
        /// DefaultStyleKey makes WPF look up a theme style keyed by typeof(DefaultButton) instead
        /// of the base Button style, so the control's look depends on a style registered under that
        /// key.
        /// </summary>
        static DefaultButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DefaultButton), new FrameworkPropertyMetadata(typeof(DefaultButton)));
        }
        /// <summary>
        /// The default is parsed from a hex string once, when the static field is initialized;
        /// ConvertFromString returns object, hence the cast to Color.
        /// </summary>
        public static readonly DependencyProperty ButtonEffectColorProperty = DependencyProperty.Register("ButtonEffectColor", typeof(Color), typeof(DefaultButton), new PropertyMetadata((Color)ColorConverter.ConvertFromString("#3262E6")));
        public Color ButtonEffectColor { get => (Color)GetValue(ButtonEffectColorProperty); set => SetValue(ButtonEffectColorProperty, value); }

        public static readonly DependencyProperty ButtonShadowDepthProperty = DependencyProperty.Register("ButtonShadowDepth", typeof(double), typeof(DefaultButton), new PropertyMetadata((double)10));
        public double ButtonShadowDepth { get => (double)GetValue(ButtonShadowDepthProperty); set => SetValue(ButtonShadowDepthProperty, value); }

        public static readonly DependencyProperty ButtonBlurRadiusProperty = DependencyProperty.Register("ButtonBlurRadius", typeof(double), typeof(DefaultButton), new PropertyMetadata((double)20));
        public double ButtonBlurRadius { get => (double)GetValue(ButtonBlurRadiusProperty); set => SetValue(ButtonBlurRadiusProperty, value); }

        public static readonly DependencyProperty ButtonEffectOpacityProperty = DependencyProperty.Register("ButtonEffectOpacity", typeof(double), typeof(DefaultButton), new PropertyMetadata(0.2));
        public double ButtonEffectOpacity { get => (double)GetValue(ButtonEffectOpacityProperty); set => SetValue(ButtonEffectOpacityProperty, value); }

        /// <summary>
        /// Typed as double rather than Thickness, so it is one uniform value for all sides; the
        /// default 0 means no border.
        /// </summary>
        public static readonly DependencyProperty ButtonBorderThicknessProperty = DependencyProperty.Register("ButtonBorderThickness", typeof(double), typeof(DefaultButton), new PropertyMetadata((double)0));
        public double ButtonBorderThickness { get => (double)GetValue(ButtonBorderThicknessProperty); set => SetValue(ButtonBorderThicknessProperty, value); }

        /// <summary>
        /// No default value is given, so both disabled brushes start as null until a style or
        /// caller assigns them.
        /// </summary>
        public static readonly DependencyProperty DisableColorProperty = DependencyProperty.Register("DisableColor", typeof(Brush), typeof(DefaultButton), new PropertyMetadata());
        public Brush DisableColor { get => (Brush)GetValue(DisableColorProperty); set => SetValue(DisableColorProperty, value); }


        public static readonly DependencyProperty DisableBorderColorProperty = DependencyProperty.Register("DisableBorderColor", typeof(Brush), typeof(DefaultButton), new PropertyMetadata());
        public Brush DisableBorderColor { get => (Brush)GetValue(DisableBorderColorProperty); set => SetValue(DisableBorderColorProperty, value); }

    }
}
