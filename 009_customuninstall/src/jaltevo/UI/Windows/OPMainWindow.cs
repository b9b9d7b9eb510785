using opaccelerlib;
using System;
using System.Windows;
using Wpf.Ui.Controls;

namespace jaltevo.UI.Windows
{
    public class OPMainWindow : UiWindow
    {
        public OPMainWindow()
        {
            // Hands this window to WindowManagementHelper.RemoveWin on Closed, after the close has
            // finished; OPWindowBase calls it on Closing instead.
            Closed += new EventHandler(OPMainWindow_Closed);
        }

        private void OPMainWindow_Closed(object? sender, EventArgs e)
        {
            WindowManagementHelper.RemoveWin(this);
        }

        public Visibility MaskVisibility
        {
            get { return (Visibility)GetValue(MaskVisibilityProperty); }
            set { SetValue(MaskVisibilityProperty, value); }
        }
        /// <summary>
        /// Defaults to Collapsed; only bindings give it effect.
        /// </summary>
        public static readonly DependencyProperty MaskVisibilityProperty = DependencyProperty.Register(nameof(MaskVisibility), typeof(Visibility), typeof(OPMainWindow), new PropertyMetadata(Visibility.Collapsed));
    }
}
