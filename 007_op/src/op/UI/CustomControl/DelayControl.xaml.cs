using System.Windows;
using System.Windows.Controls;

namespace op.UI.CustomControl
{
    /// <summary>
    /// DelayControl.xaml 的交互逻辑
    /// </summary>
    public partial class DelayControl : System.Windows.Controls.UserControl
    {
        public DelayControl()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Latency text for the label, kept as a string so the caller controls the formatting; it
        /// defaults to "0".
        /// </summary>
        public string Delay
        {
            get { return (string)GetValue(DelayProperty); }
            set { SetValue(DelayProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Delay.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DelayProperty =
            DependencyProperty.Register("Delay", typeof(string), typeof(DelayControl), new PropertyMetadata("0"));
    }
}
