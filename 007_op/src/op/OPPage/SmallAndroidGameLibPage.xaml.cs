/*
 * Code-behind for a small Android game library page. When unloaded, it runs the
 * OPGameLibViewModel's OPPageUnloadedCommand if one is set, clears its data context and main grid,
 * and forces a garbage collection.
 */
using op.MVVM;
using op.OPMessageBox;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace op.OPPage
{
    /// <summary>
    /// Interaction logic for SmallAndroidGameLibPage.xaml
    /// </summary>
    public partial class SmallAndroidGameLibPage : Page
    {
        public SmallAndroidGameLibPage()
        {
            InitializeComponent();
            this.Unloaded += SmallAndroidGameLibPage_Unloaded;
        }

        #region [ 언로드 시 메모리 해제 ]
        private void SmallAndroidGameLibPage_Unloaded(object sender, RoutedEventArgs e)
        {
            //--------- 공통 처리
            (DataContext as OPGameLibViewModel).OPPageUnloadedCommand?.Execute(null);
            DataContext = null;

            // Removing the grid's children detaches the page's visual content once the page leaves
            // the tree.
            mainGrid.Children.Clear();
            GC.Collect();
        }
        #endregion
    }
}
