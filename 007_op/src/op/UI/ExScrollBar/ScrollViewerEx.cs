using System.Windows;
using System.Windows.Controls;

namespace op.UI.ExScrollBar
{
    /// <summary>
    /// A ScrollViewer whose horizontal offset (in pixels) is a dependency property, so it can be animated.
    /// </summary>
    public class ScrollViewerEx : ScrollViewer
    {
        public double HorizontalScrollRatio
        {
            get { return (double)GetValue(HorizontalScrollRatioProperty); }
            set { SetValue(HorizontalScrollRatioProperty, value); }
        }

        public static readonly DependencyProperty HorizontalScrollRatioProperty =
            DependencyProperty.Register("HorizontalScrollRatio", typeof(double), typeof(ScrollViewerEx), new PropertyMetadata(0.0,
                (o, e) => ((ScrollViewerEx)o).ScrollToHorizontalOffset((double)e.NewValue)));
    }
}
