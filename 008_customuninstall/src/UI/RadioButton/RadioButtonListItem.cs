/*
 * Provides a list box item that carries a RadioButtonStyle and a GameType string for its template
 * and bindings, and forwards mouse input as a custom routed event. Any mouse button press first
 * gives keyboard focus to the item. Each left press then raises the bubbling RadioButtonClick
 * event in the preview phase, so ancestors can react without handling mouse events themselves.
 */
using System.Windows;
using System.Windows.Controls;

namespace custom_uninstall.UI.RadioButton
{
    /// <summary>
    /// A list item that raises RadioButtonClick on every left press, before the item handles it.
    /// </summary>
    public class RadioButtonListItem : ListBoxItem
    {
        public static readonly DependencyProperty RadioButtonStyleProperty = DependencyProperty.Register(
                                                           "RadioButtonStyle", typeof(Style), typeof(RadioButtonListItem),
                                                           new PropertyMetadata());

        public Style RadioButtonStyle
        {
            get { return (Style)GetValue(RadioButtonStyleProperty); }
            set { SetValue(RadioButtonStyleProperty, value); }
        }
        public static readonly DependencyProperty GameTypeProperty = DependencyProperty.Register(
                                                           "GameType", typeof(string), typeof(RadioButtonListItem),
                                                           new PropertyMetadata());

        public string GameType
        {
            get { return (string)GetValue(GameTypeProperty); }
            set { SetValue(GameTypeProperty, value); }
        }
        /// <summary>
        /// 定义路由事件
        /// </summary>
        public static readonly RoutedEvent RadioButtonClickEvent = EventManager.RegisterRoutedEvent("RadioButtonClick",
                                                   RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextBlock.InputValidationTextBlock));
        /// <summary>
        /// 按键事件
        /// </summary>
        public event RoutedEventHandler RadioButtonClick
        {
            add
            {
                AddHandler(RadioButtonClickEvent, value);
            }
            remove
            {
                RemoveHandler(RadioButtonClickEvent, value);
            }
        }

        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Focus moves on every mouse button press, before base handling runs, so the element
            // that had focus loses it first.
            this.Focus();//点击其他区域关闭hoverbutton开关
            base.OnPreviewMouseDown(e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Removing before adding keeps a single subscription when the template is applied more
            // than once, so each press raises RadioButtonClick once.
            PreviewMouseLeftButtonDown -= RadioButtonListItem_PreviewMouseLeftButtonDown;
            PreviewMouseLeftButtonDown += RadioButtonListItem_PreviewMouseLeftButtonDown;
            return;
        }

        private void RadioButtonListItem_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The mouse args are passed as the source argument of the new args. Setting Handled on
            // the new args does not mark the mouse press, so the press still reaches the item.
            RaiseEvent(new RoutedEventArgs(RadioButtonClickEvent, e));
        }
    }
}
