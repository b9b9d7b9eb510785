/*
 * Draws a busy indicator whose look comes from a whole Style taken from application resources,
 * keyed by the GetDescription text of the ProgressRingStyle value. IsActive drives the Active or
 * Inactive visual state. The constructor picks the style for the default enum value, and each
 * later ProgressRingStyle change swaps in a new Style. OnApplyTemplate sets the state without
 * animation once a template exists, and each later IsActive change moves to the matching state
 * with animation.
 */
using opaccelerlib.Extension;
using System.Windows;
using System.Windows.Controls;

namespace custom_uninstall.UI.ProgressRing
{
    [TemplateVisualState(GroupName = GroupActiveStates, Name = StateInactive)]
    [TemplateVisualState(GroupName = GroupActiveStates, Name = StateActive)]
    public class ProgressRing : Control
    {
        #region Fields

        private const string GroupActiveStates = "ActiveStates";
        private const string StateInactive = "Inactive";
        private const string StateActive = "Active";

        /// <summary>
        /// The default is false, so a new ring shows Inactive once its template is applied.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(ProgressRing), new PropertyMetadata(false, OnIsActiveChanged));

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public static readonly DependencyProperty ProgressRingStyleProperty = DependencyProperty.Register("ProgressRingStyle", typeof(ProgressRingStyleEnum), typeof(ProgressRing), new FrameworkPropertyMetadata(ProgressRingStyleEnum.CircleProgressRingStyle, (s, e) =>
            {
                ((ProgressRing)s).OnStyleChanged(e);
            }));
        public ProgressRingStyleEnum ProgressRingStyle
        {
            get { return (ProgressRingStyleEnum)GetValue(ProgressRingStyleProperty); }
            set { SetValue(ProgressRingStyleProperty, value); }
        }

        private void OnStyleChanged(DependencyPropertyChangedEventArgs e)
        {
            // A missing key yields null and clears the Style. An entry that is not a Style makes
            // the cast throw. A null Application.Current throws here and in the constructor.
            Style = (Style)Application.Current.Resources[ProgressRingStyle.GetDescription()];
        }

        public ProgressRing()
        {
            // Only the default enum value is visible at this point, because property setters run
            // after the constructor.
            if (Style == null)
            {
                Style = (Style)Application.Current.Resources[ProgressRingStyle.GetDescription()];
            }
        }
        /// <summary>
        /// 状态控制
        /// </summary>
        /// <param name="animate"></param>
        private void GotoCurrentState(bool animate)
        {
            // Before a template exists there are no states to find, so this changes nothing;
            // OnApplyTemplate repeats the call for that reason.
            VisualStateManager.GoToState(this, IsActive ? StateActive : StateInactive, animate);
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Initialize the correct visual state.
            GotoCurrentState(false);
        }
        private static void OnIsActiveChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Make the correct visual state active.
            ((ProgressRing)o).GotoCurrentState(true);
        }
        #endregion
    }
}
