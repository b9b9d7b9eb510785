using System.Windows;
using System.Windows.Media;

namespace AivmLib.Control.Button
{
    /// <summary>
    /// A button showing an icon over a text; its look comes from the style it is given (the editor's palette styles).
    /// </summary>
    public class ImageTextButton : System.Windows.Controls.Button
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(Geometry), typeof(ImageTextButton), new PropertyMetadata(null));
        public Geometry Icon { get => (Geometry)GetValue(IconProperty); set => SetValue(IconProperty, value); }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ImageTextButton), new PropertyMetadata(""));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    }
}
