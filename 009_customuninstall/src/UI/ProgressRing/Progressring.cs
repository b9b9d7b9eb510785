using opaccelerlib.Extension;
using System.Windows;
using System.Windows.Controls;

namespace custom_uninstall.UI.ProgressRing
{
    //定义命名样式，这些状态包括Inactive（未激活）和Active（激活）。
    [TemplateVisualState(Name = "Inactive", GroupName = "ActiveStates")]
    [TemplateVisualState(Name = "Active", GroupName = "ActiveStates")]
    public class ProgressRing : Control
    {
        #region 自定义属性

        /// <summary>
        /// Changing IsActive switches the visual state with animation.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(ProgressRing),
                new PropertyMetadata(false, new PropertyChangedCallback(OnIsActiveChanged)));

        public bool IsActive
        {
            get { return (bool)base.GetValue(IsActiveProperty); }
            set { base.SetValue(IsActiveProperty, value); }
        }

        public static readonly DependencyProperty ProgressRingStyleProperty = DependencyProperty.Register(nameof(ProgressRingStyle), typeof(ProgressRingStyleEnum), typeof(ProgressRing),
                new FrameworkPropertyMetadata(ProgressRingStyleEnum.CircleProgressRingStyle,
                    new PropertyChangedCallback((DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                    {
                        if (s is ProgressRing ring)
                        {
                            ring.OnStyleChanged(e);
                        }
                    })));

        public ProgressRingStyleEnum ProgressRingStyle
        {
            get { return (ProgressRingStyleEnum)base.GetValue(ProgressRingStyleProperty); }
            set { base.SetValue(ProgressRingStyleProperty, value); }
        }
        #endregion 自定义属性

        #region 样式设置

        private void OnStyleChanged(DependencyPropertyChangedEventArgs e)
        {
            // The style is looked up in application resources under
            // ProgressRingStyle.GetDescription(). A missing key yields null, and Style is set to
            // null.
            Style = (Style)Application.Current.Resources[this.ProgressRingStyle.GetDescription()!];
        }

        #endregion 样式设置

        public ProgressRing()
        {
            // This runs before markup attributes are applied, so a Style set in XAML replaces this
            // one afterwards.
            if (Style is null)
            {
                Style = (Style)Application.Current.Resources[this.ProgressRingStyle.GetDescription()!];
            }
        }

        /// <summary>
        /// These names must match the TemplateVisualState attributes and the states in the
        /// template.
        /// </summary>
        private const string GroupActiveStates = "ActiveStates";
        private const string StateInactive = "Inactive";
        private const string StateActive = "Active";

        #region 状态控制

        /// <summary>
        /// 切换后台组件的状态
        /// </summary>
        /// <param name="animate"></param>
        private void GotoCurrentState(bool animate)
        {
            var stateName = IsActive ? StateActive : StateInactive;
            VisualStateManager.GoToState(this, stateName, animate);
        }

        /// <summary>
        /// 把该方法发生修改会调用，在重写该方法时，我们要求务必调用基类的OnApplyTemplate方法
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // No animation here, so a ring that is already active appears in its final state at
            // once.
            GotoCurrentState(animate: false);
        }

        #endregion

        private static void OnIsActiveChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((ProgressRing)o).GotoCurrentState(animate: true);
        }
    }
}
