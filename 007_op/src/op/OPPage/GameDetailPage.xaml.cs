/*
 * Code-behind for a game detail page. The thumbnail paging buttons run commands on the shared
 * GameDetailVM from ViewModelLocator, and the back button returns through the navigation journal.
 * Mouse moves are marked handled here. On unload the page clears its main grid, drops its
 * background brushes and data context, and forces a garbage collection.
 */
using op.MVVM;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace op.OPPage
{
    /// <summary>
    /// Interaction logic for GameDetailPage.xaml
    /// </summary>
    public partial class GameDetailPage : Page
    {
        public GameDetailPage()
        {
            InitializeComponent();
            this.MouseMove += GameDetailPage_MouseMove;

            this.Unloaded += GameDetailPage_Unloaded;
        }
        #region [ 언로드 시 메모리 해제 ]
        private void GameDetailPage_Unloaded(object sender, RoutedEventArgs e)
        {
            mainGrid.Children.Clear(); 
            gameBack.Background = null;
            gameBack.UpdateLayout();
            mainThumbnailImage.Background = null;
            mainThumbnailImage.UpdateLayout();
            accBack.Background = null;
            accBack.UpdateLayout();

            // Clearing DataContext detaches the page's bindings from its view model before the
            // forced collection.
            DataContext = null;
            GC.Collect();


        }
        #endregion

        /// <summary>
        /// 게임_디테일_페이지_마우스_무브
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GameDetailPage_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Marking the routed event handled stops it from bubbling on to handlers above the
            // page.
            e.Handled = true;
        }

        private void PageDown_Click(object sender, RoutedEventArgs e)
        {
            ViewModelLocator.GameDetailVM.ThumbnailPageDownCommand.Execute(null);
        }

        private void PageUp_Click(object sender, RoutedEventArgs e)
        {
            ViewModelLocator.GameDetailVM.ThumbnailPageUpCommand.Execute(null);
        }

        private void Thumbnails_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // GoBack throws when the journal holds no earlier entry, so it is guarded by
            // CanGoBack.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack(); // ✅ 이전 페이지로 이동
            }
        }
    }
}
