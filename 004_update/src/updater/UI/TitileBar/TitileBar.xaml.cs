using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using update.ViewModel;
using SystemCommands = System.Windows.SystemCommands;

namespace updater.UI.TitileBar
{
	public class TitileBar : UserControl
	{
		#region DependencyProperty

		public Window MainWin {
			get {return (Window)GetValue(MainWinProperty); }
			set {SetValue(MainWinProperty, value); }
		}
		public static readonly DependencyProperty MainWinProperty = DependencyProperty.Register("MainWin", typeof(Window), typeof(TitileBar), new PropertyMetadata(null));

		public Visibility CloseButtonVisibility {
			get {return (Visibility)GetValue(CloseButtonVisibilityProperty); }
			set {SetValue(CloseButtonVisibilityProperty,value); }
		}
		public static readonly DependencyProperty CloseButtonVisibilityProperty = DependencyProperty.Register("CloseButtonVisibility", typeof(Visibility), typeof(TitileBar), new PropertyMetadata(Visibility.Visible));

		public Visibility MaxButtonVisibility {
			get {return (Visibility)GetValue(MaxButtonVisibilityProperty); }
			set {SetValue(MaxButtonVisibilityProperty,value); }
		}
		public static readonly DependencyProperty MaxButtonVisibilityProperty = DependencyProperty.Register("MaxButtonVisibility", typeof(Visibility), typeof(TitileBar), new PropertyMetadata(Visibility.Collapsed));

		public Visibility MinButtonVisibility {
			get {return (Visibility)GetValue(MinButtonVisibilityProperty); }
			set {SetValue(MinButtonVisibilityProperty, value); }
		}
		public static readonly DependencyProperty MinButtonVisibilityProperty = DependencyProperty.Register("MinButtonVisibility", typeof(Visibility), typeof(TitileBar), new PropertyMetadata(Visibility.Visible));

		public double TitileBarLine {
			get {return (double)GetValue(TitileBarLineProperty); }
			set {SetValue(TitileBarLineProperty,value); }
		}
		public static readonly DependencyProperty TitileBarLineProperty = DependencyProperty.Register("TitileBarLine", typeof(double), typeof(TitileBar), new PropertyMetadata(1.0));

		public Brush TitileBarLineFill {
			get { return (Brush)GetValue(TitileBarLineFillProperty); }
			set {SetValue(TitileBarLineFillProperty,value); }
		}
		public static readonly DependencyProperty TitileBarLineFillProperty =
		DependencyProperty.Register("TitileBarLineFill", typeof(Brush), typeof(TitileBar),
			new PropertyMetadata(new SolidColorBrush(
				(Color)ColorConverter.ConvertFromString("#3F404C"))));

        public string TitileText
        {
            get { return (string)GetValue(TitileTextProperty); }
            set { SetValue(TitileTextProperty, value); }
        }
        public static readonly DependencyProperty TitileTextProperty = DependencyProperty.Register("TitileText", typeof(string), typeof(TitileBar), new PropertyMetadata(string.Empty));

        public Thickness TitleMargin
        {
            get { return (Thickness)GetValue(TitleMarginProperty); }
            set { SetValue(TitleMarginProperty, value); }
        }
        public static readonly DependencyProperty TitleMarginProperty = DependencyProperty.Register("TitleMargin", typeof(Thickness), typeof(TitileBar), new PropertyMetadata(new Thickness()));

        public int TitileTextFontSize
        {
            get { return (int)GetValue(TitileTextFontSizeProperty); }
            set { SetValue(TitileTextFontSizeProperty,value); }
        }
		public static readonly DependencyProperty TitileTextFontSizeProperty = DependencyProperty.Register("TitileTextFontSize", typeof(int), typeof(TitileBar), new PropertyMetadata(12));

		public Brush TitileTextForeground {
			get { return (Brush)GetValue(TitileTextForegroundProperty); }
			set {SetValue(TitileTextForegroundProperty,value); }
		}
		public static readonly DependencyProperty TitileTextForegroundProperty = 
		DependencyProperty.Register("TitileTextForeground", typeof(Brush), 
			typeof(TitileBar),
			new PropertyMetadata( new SolidColorBrush(
				(Color)ColorConverter.ConvertFromString("#F6CA45")) ));

		public double IconWidth {
			get { return (double)GetValue(IconWidthProperty); }
			set {SetValue(IconWidthProperty, value); }
		}
		public static readonly DependencyProperty IconWidthProperty = DependencyProperty.Register("IconWidth", typeof(double), typeof(TitileBar), new PropertyMetadata(20.0));

		public double IconHeight {
			get { return (double)GetValue(IconHeightProperty); }
			set {SetValue(IconHeightProperty, value); }
		}
		public static readonly DependencyProperty IconHeightProperty = DependencyProperty.Register("IconHeight", typeof(double), typeof(TitileBar), new PropertyMetadata(20.0));

		public string Icon {
			get { return (string)GetValue(IconProperty); }
			set {SetValue(IconProperty, value); }
		}
		public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(string), typeof(TitileBar), new PropertyMetadata(""));

        public bool IsDragMove
        {
            get { return (bool)GetValue(IsDragMoveProperty); }
            set { SetValue(IsDragMoveProperty, value); }
        }
        public static readonly DependencyProperty IsDragMoveProperty = DependencyProperty.Register("IsDragMove", typeof(bool), typeof(TitileBar), new PropertyMetadata(true));
        #endregion

        public TitileBar()
		{
			
			this.MouseMove += TitleBarMouseMove;


			CommandBindings.Add(new CommandBinding(
			SystemCommands.CloseWindowCommand, OnCloseWindow));

			CommandBindings.Add(new CommandBinding(
			SystemCommands.MaximizeWindowCommand, OnMaximizeWindow));

			CommandBindings.Add(new CommandBinding(
			SystemCommands.MinimizeWindowCommand, OnMinimizeWindow));

			CommandBindings.Add(new CommandBinding(
			SystemCommands.RestoreWindowCommand, OnRestoreWindow));

		}

		void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
		{
			
            ViewModelLocator.Main.CloseUpdate(closewin: false, del_temp_file: true);
			SystemCommands.CloseWindow(MainWin);
		}

		void OnMaximizeWindow(object target, ExecutedRoutedEventArgs e)
		{
			SystemCommands.MaximizeWindow(MainWin);
		}

		void OnMinimizeWindow(object target, ExecutedRoutedEventArgs e)
		{
			SystemCommands.MinimizeWindow(MainWin);
		}

		void OnRestoreWindow(object target, ExecutedRoutedEventArgs e)
		{
			SystemCommands.RestoreWindow(MainWin);
		}

        void TitleBarMouseMove(object sender, MouseEventArgs e)
        {

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (IsDragMove && MainWin != null)
                {
                    MainWin.DragMove();
                }
            }
        }
  
    }
}
