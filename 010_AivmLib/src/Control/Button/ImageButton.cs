/*
 * Builds on DefaultButton with dependency properties for an image-based button: icon size, stretch
 * and visibility, a foreground and a background image given as strings, a separate effect color,
 * background opacity, a hover brush and two flags. Like the base class it only stores values and
 * registers its own default style key, so its look comes from a style keyed by ImageButton, while
 * the inherited corner, effect and disabled-brush properties stay available to that style.
 */
using System.Windows;
using System.Windows.Media;

namespace AivmLib.Control.Button
{
    public class ImageButton : DefaultButton
    {
        /// <summary>
        /// The two size properties are the only ones here flagged AffectsRender, so changing either
        /// invalidates the visual and WPF re-renders the control; both default to 30.0, giving a
        /// square icon area before any size is set.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register("ImageWidth", typeof(double), typeof(ImageButton), new FrameworkPropertyMetadata(30.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double ImageWidth { get => (double)GetValue(ImageWidthProperty); set => SetValue(ImageWidthProperty, value); }

        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register("ImageHeight", typeof(double), typeof(ImageButton), new FrameworkPropertyMetadata(30.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double ImageHeight { get => (double)GetValue(ImageHeightProperty); set => SetValue(ImageHeightProperty, value); }

        /// <summary>
        /// Overrides the key set in DefaultButton's static constructor; without this an ImageButton
        /// would be styled by the DefaultButton style and never use a template keyed by
        /// ImageButton.
        /// </summary>
        static ImageButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
        }
        /// <summary>
        /// The image is held as a string path rather than an ImageSource, with a pack URI into
        /// application resources as the default; nothing here checks that the string resolves.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty = DependencyProperty.Register("NormalImage", typeof(string), typeof(ImageButton), new PropertyMetadata("pack://application:,,,/op;component/Resources/close.svg"));
        public string NormalImage { get => (string)GetValue(NormalImageProperty); set => SetValue(NormalImageProperty, value); }

        /// <summary>
        /// The default 1 leaves the background fully opaque; values are not coerced, so nothing
        /// here stops a number outside 0 to 1.
        /// </summary>
        public static readonly DependencyProperty ButtonBackgroundOpacityProperty = DependencyProperty.Register("ButtonBackgroundOpacity", typeof(double), typeof(ImageButton), new PropertyMetadata((double)1));
        public double ButtonBackgroundOpacity { get => (double)GetValue(ButtonBackgroundOpacityProperty); set => SetValue(ButtonBackgroundOpacityProperty, value); }


        /// <summary>
        /// No default, so it stays null until set, unlike NormalImage, which starts with a path.
        /// </summary>
        public static readonly DependencyProperty BackgroundNormalImageProperty = DependencyProperty.Register("BackgroundNormalImage", typeof(string), typeof(ImageButton), new PropertyMetadata());
        public string BackgroundNormalImage { get => (string)GetValue(BackgroundNormalImageProperty); set => SetValue(BackgroundNormalImageProperty, value); }


        /// <summary>
        /// Uniform scales the image to fit its box while keeping its aspect ratio.
        /// </summary>
        public static readonly DependencyProperty NormalImageStretchProperty = DependencyProperty.Register("NormalImageStretch", typeof(Stretch), typeof(ImageButton), new PropertyMetadata(Stretch.Uniform));
        public Stretch NormalImageStretch { get => (Stretch)GetValue(NormalImageStretchProperty); set => SetValue(NormalImageStretchProperty, value); }

        public static readonly DependencyProperty IconVisibilityProperty = DependencyProperty.Register("IconVisibility", typeof(Visibility), typeof(ImageButton), new PropertyMetadata(Visibility.Visible));
        public Visibility IconVisibility { get => (Visibility)GetValue(IconVisibilityProperty); set => SetValue(IconVisibilityProperty, value); }

        /// <summary>
        /// Separate from the inherited ButtonEffectColor; with no default given it is the default
        /// Color value until set.
        /// </summary>
        public static readonly DependencyProperty EffectColorProperty = DependencyProperty.Register("EffectColor", typeof(Color), typeof(ImageButton), new PropertyMetadata());
        public Color EffectColor { get => (Color)GetValue(EffectColorProperty); set => SetValue(EffectColorProperty, value); }

        /// <summary>
        /// Both flags default to false and have no change callback; ButtonMouseOver is a settable
        /// property of its own and is not linked in this class to the built-in IsMouseOver.
        /// </summary>
        public static readonly DependencyProperty IsInformProperty = DependencyProperty.Register("IsInform", typeof(bool), typeof(ImageButton), new PropertyMetadata(false));
        public bool IsInform { get => (bool)GetValue(IsInformProperty); set => SetValue(IsInformProperty, value); }

        public static readonly DependencyProperty ButtonMouseOverProperty = DependencyProperty.Register("ButtonMouseOver", typeof(bool), typeof(ImageButton), new PropertyMetadata(false));
        public bool ButtonMouseOver { get => (bool)GetValue(ButtonMouseOverProperty); set => SetValue(ButtonMouseOverProperty, value); }

        /// <summary>
        /// Defaults to the shared transparent brush, so hovering shows no background change until
        /// another brush is set.
        /// </summary>
        public static readonly DependencyProperty MouseOverBackgroundProperty = DependencyProperty.Register("MouseOverBackground", typeof(Brush), typeof(ImageButton), new PropertyMetadata(Brushes.Transparent));
        public Brush MouseOverBackground { get => (Brush)GetValue(MouseOverBackgroundProperty); set => SetValue(MouseOverBackgroundProperty, value); }
    }
}
