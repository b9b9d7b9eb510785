using System.Windows;
using System.Windows.Controls;

namespace custom_uninstall.UI.RadioButton
{
    /// <summary>
    /// A list item that raises RadioBottonClick on every left press, before the item handles it.
    /// </summary>
    public class RadioBottonListItem : ListBoxItem
    {
        public static readonly DependencyProperty RadioButtonStyleProperty = DependencyProperty.Register(
                                                           "RadioButtonStyle", typeof(Style), typeof(RadioBottonListItem),
                                                           new PropertyMetadata());

        public Style RadioButtonStyle
        {
            get { return (Style)GetValue(RadioButtonStyleProperty); }
            set { SetValue(RadioButtonStyleProperty, value); }
        }
        public static readonly DependencyProperty GameTypeProperty = DependencyProperty.Register(
                                                           "GameType", typeof(string), typeof(RadioBottonListItem),
                                                           new PropertyMetadata());

        public string GameType
        {
            get { return (string)GetValue(GameTypeProperty); }
            set { SetValue(GameTypeProperty, value); }
        }
        /// <summary>
        /// 定义路由事件
        /// </summary>
        public static readonly RoutedEvent RadioBottonClickEvent = EventManager.RegisterRoutedEvent("RadioBottonClick",
                                                   RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextBlock.InputValidationTextBlock));
        /// <summary>
        /// 按键事件
        /// </summary>
        public event RoutedEventHandler RadioBottonClick
        {
            add
            {
                AddHandler(RadioBottonClickEvent, value);
            }
            remove
            {
                RemoveHandler(RadioBottonClickEvent, value);
            }
        }

        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Taking focus on any mouse press moves focus away from other controls.
            this.Focus();//点击其他区域关闭hoverbutton开关
            base.OnPreviewMouseDown(e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            PreviewMouseLeftButtonDown -= RadioBottonListItem_PreviewMouseLeftButtonDown;
            PreviewMouseLeftButtonDown += RadioBottonListItem_PreviewMouseLeftButtonDown;
            return;
        }

        private void RadioBottonListItem_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The mouse event args are passed as the source, so the bubbled event reports them as
            // its source.
            RaiseEvent(new RoutedEventArgs(RadioBottonClickEvent, e));
        }
    }
}
