/*
 * Code-behind for a PC game library page. On unload it runs the OPGameLibViewModel's
 * OPPageUnloadedCommand if that command is set. It then clears the data context and main grid and
 * forces a garbage collection.
 */
using op.MVVM;
using op.OPMessageBox;
using System;
using System.Windows;
using System.Windows.Controls;

namespace op.OPPage
{
    /// <summary>
    /// Interaction logic for PCGameLibPage.xaml
    /// </summary>
    public partial class PCGameLibPage : Page
    {
        public PCGameLibPage()
        {
            InitializeComponent();
            this.Unloaded += PCGameLibPage_Unloaded;
        }

        #region [ 언로드 시 메모리 해제 ]
        private void PCGameLibPage_Unloaded(object sender, RoutedEventArgs e)
        {
            //--------- 공통 처리
            (DataContext as OPGameLibViewModel).OPPageUnloadedCommand?.Execute(null);
            // Cleared only after the command, which is reached through DataContext.
            DataContext = null;

            mainGrid.Children.Clear();
            GC.Collect();
        }
        #endregion
    }
}
