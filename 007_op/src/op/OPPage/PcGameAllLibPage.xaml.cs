/*
 * Code-behind for a page listing the whole PC game library. On unload it runs the
 * OPGameLibViewModel's OPPageUnloadedCommand when one is set, then clears the data context and
 * main grid.
 */
using op.OPMessageBox;
using op.MVVM;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace op.OPPage
{
    /// <summary>
    /// Interaction logic for PcGameAllLibPage.xaml
    /// </summary>
    public partial class PcGameAllLibPage : Page
    {
        public PcGameAllLibPage()
        {
            InitializeComponent();
            this.Unloaded += PcGameAllLibPage_Unloaded;
        }

        #region [ 언로드 시 메모리 해제 ]
        private void PcGameAllLibPage_Unloaded(object sender, RoutedEventArgs e)
        {
            //--------- 공통 처리
            (DataContext as OPGameLibViewModel).OPPageUnloadedCommand?.Execute(null);
            DataContext = null;

            mainGrid.Children.Clear();
            // GC.Collect forces a blocking collection of all generations right after the page
            // drops its references.
            GC.Collect();
        }
        #endregion
    }
}
