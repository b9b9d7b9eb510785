/*
 * A base main window that removes itself through WindowManagementHelper once it has closed. It
 * also adds a MaskVisibility property for templates to bind.
 */
using System;
using System.Windows;

using opaccelerlib;

namespace jaltevo.UI.Windows
{
    public class OPMainWindow : Wpf.Ui.Controls.UiWindow
    {
        public OPMainWindow() 
        {
            this.Closed += OPMainWindow_Closed;
        }



        private void OPMainWindow_Closed(object? sender, EventArgs e)
        {
            WindowManagementHelper.RemoveWin<OPMainWindow>(this);
        }


        public Visibility MaskVisibility
        {
            get { return (Visibility)GetValue(MaskVisibilityProperty); }
            set { SetValue(MaskVisibilityProperty, value); }
        }

        /// <summary>
        /// Defaults to Collapsed, so the mask stays hidden until it is set to something else.
        /// </summary>
        public static readonly DependencyProperty MaskVisibilityProperty =
            DependencyProperty.Register("MaskVisibility", typeof(Visibility), typeof(OPMainWindow), new PropertyMetadata(Visibility.Collapsed));
    }
}
