/*
 * Code-behind for the game search page. When the page is unloaded, it runs the view model's
 * OPPageUnloadedCommand, clears the data context and main grid, and forces a garbage collection.
 * Its mouse-move handler is empty.
 */
using op.MVVM;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace op.OPPage
{
    /// <summary>
    /// Interaction logic for GameSearchPage.xaml
    /// </summary>
    public partial class GameSearchPage : Page
    {
        public GameSearchPage()
        {
            InitializeComponent();
            this.MouseMove += GameSearchPage_MouseMove;
            this.Unloaded += GameSearchPage_Unloaded;
        }

        #region [ 언로드 시 메모리 해제 ]
        private void GameSearchPage_Unloaded(object sender, RoutedEventArgs e)
        {
            //--------- 공통 처리
            (DataContext as GameSearchViewModel).OPPageUnloadedCommand.Execute(null);
            // This must follow the command call, since the command is reached through DataContext.
            DataContext = null;

            mainGrid.Children.Clear();
            GC.Collect();
        }
        #endregion


        #region [ 게임검색 페이지 마우스 무브 ]
        private void GameSearchPage_MouseMove(object sender, MouseEventArgs e)
        {
        }
        #endregion
    }
}
