/*
 * A custom title bar for a borderless window: dependency properties let XAML set its look (line,
 * title text, icon, which buttons show) and name the window it controls through MainWin. The
 * constructor binds the standard close, maximize, minimize and restore window commands to handlers
 * that act on MainWin, and a mouse move with the left button held drags that window. Closing first
 * asks the shared MainViewModel to end the update and remove temporary files, then closes the
 * window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using update.ViewModel;
using SystemCommands = System.Windows.SystemCommands;

namespace updater.UI.TitleBar
{
	public class TitleBar : UserControl
	{
		#region DependencyProperty

		/// <summary>
		/// Null by default and never set in this class; each command handler passes it straight to
		/// SystemCommands, while dragging checks it for null first.
		/// </summary>
		public Window MainWin {
			get {return (Window)GetValue(MainWinProperty); }
			set {SetValue(MainWinProperty, value); }
		}
		public static readonly DependencyProperty MainWinProperty = DependencyProperty.Register("MainWin", typeof(Window), typeof(TitleBar), new PropertyMetadata(null));

		public Visibility CloseButtonVisibility {
			get {return (Visibility)GetValue(CloseButtonVisibilityProperty); }
			set {SetValue(CloseButtonVisibilityProperty,value); }
		}
		public static readonly DependencyProperty CloseButtonVisibilityProperty = DependencyProperty.Register("CloseButtonVisibility", typeof(Visibility), typeof(TitleBar), new PropertyMetadata(Visibility.Visible));

		public Visibility MaxButtonVisibility {
			get {return (Visibility)GetValue(MaxButtonVisibilityProperty); }
			set {SetValue(MaxButtonVisibilityProperty,value); }
		}
		/// <summary>
		/// Maximize starts collapsed while close and minimize start visible, so a window that wants
		/// a maximize button must set this.
		/// </summary>
		public static readonly DependencyProperty MaxButtonVisibilityProperty = DependencyProperty.Register("MaxButtonVisibility", typeof(Visibility), typeof(TitleBar), new PropertyMetadata(Visibility.Collapsed));

		public Visibility MinButtonVisibility {
			get {return (Visibility)GetValue(MinButtonVisibilityProperty); }
			set {SetValue(MinButtonVisibilityProperty, value); }
		}
		public static readonly DependencyProperty MinButtonVisibilityProperty = DependencyProperty.Register("MinButtonVisibility", typeof(Visibility), typeof(TitleBar), new PropertyMetadata(Visibility.Visible));

		public double TitleBarLine {
			get {return (double)GetValue(TitleBarLineProperty); }
			set {SetValue(TitleBarLineProperty,value); }
		}
		public static readonly DependencyProperty TitleBarLineProperty = DependencyProperty.Register("TitleBarLine", typeof(double), typeof(TitleBar), new PropertyMetadata(1.0));

		public Brush TitleBarLineFill {
			get { return (Brush)GetValue(TitleBarLineFillProperty); }
			set {SetValue(TitleBarLineFillProperty,value); }
		}
		/// <summary>
		/// The default brush is created once from a hex string when the class loads and is the same
		/// object for every TitleBar that does not set its own.
		/// </summary>
		public static readonly DependencyProperty TitleBarLineFillProperty =
		DependencyProperty.Register("TitleBarLineFill", typeof(Brush), typeof(TitleBar),
			new PropertyMetadata(new SolidColorBrush(
				(Color)ColorConverter.ConvertFromString("#3F404C"))));

        public string TitleText
        {
            get { return (string)GetValue(TitleTextProperty); }
            set { SetValue(TitleTextProperty, value); }
        }
        public static readonly DependencyProperty TitleTextProperty = DependencyProperty.Register("TitleText", typeof(string), typeof(TitleBar), new PropertyMetadata(string.Empty));

        public Thickness TitleMargin
        {
            get { return (Thickness)GetValue(TitleMarginProperty); }
            set { SetValue(TitleMarginProperty, value); }
        }
        public static readonly DependencyProperty TitleMarginProperty = DependencyProperty.Register("TitleMargin", typeof(Thickness), typeof(TitleBar), new PropertyMetadata(new Thickness()));

        /// <summary>
        /// Registered as int, so a value set from code or XAML must be a whole number; the default
        /// is 12.
        /// </summary>
        public int TitleTextFontSize
        {
            get { return (int)GetValue(TitleTextFontSizeProperty); }
            set { SetValue(TitleTextFontSizeProperty,value); }
        }
		public static readonly DependencyProperty TitleTextFontSizeProperty = DependencyProperty.Register("TitleTextFontSize", typeof(int), typeof(TitleBar), new PropertyMetadata(12));

		public Brush TitleTextForeground {
			get { return (Brush)GetValue(TitleTextForegroundProperty); }
			set {SetValue(TitleTextForegroundProperty,value); }
		}
		public static readonly DependencyProperty TitleTextForegroundProperty = 
		DependencyProperty.Register("TitleTextForeground", typeof(Brush), 
			typeof(TitleBar),
			new PropertyMetadata( new SolidColorBrush(
				(Color)ColorConverter.ConvertFromString("#F6CA45")) ));

		public double IconWidth {
			get { return (double)GetValue(IconWidthProperty); }
			set {SetValue(IconWidthProperty, value); }
		}
		public static readonly DependencyProperty IconWidthProperty = DependencyProperty.Register("IconWidth", typeof(double), typeof(TitleBar), new PropertyMetadata(20.0));

		public double IconHeight {
			get { return (double)GetValue(IconHeightProperty); }
			set {SetValue(IconHeightProperty, value); }
		}
		public static readonly DependencyProperty IconHeightProperty = DependencyProperty.Register("IconHeight", typeof(double), typeof(TitleBar), new PropertyMetadata(20.0));

		public string Icon {
			get { return (string)GetValue(IconProperty); }
			set {SetValue(IconProperty, value); }
		}
		public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(string), typeof(TitleBar), new PropertyMetadata(""));

        public bool IsDragMove
        {
            get { return (bool)GetValue(IsDragMoveProperty); }
            set { SetValue(IsDragMoveProperty, value); }
        }
        /// <summary>
        /// True by default; false only stops dragging on mouse move, and the buttons still work.
        /// </summary>
        public static readonly DependencyProperty IsDragMoveProperty = DependencyProperty.Register("IsDragMove", typeof(bool), typeof(TitleBar), new PropertyMetadata(true));
        #endregion

        public TitleBar()
		{
			
			// Dragging hangs off MouseMove, not MouseDown, so it starts on the first move while
			// the left button is held.
			this.MouseMove += TitleBarMouseMove;


			// Routed commands raised by elements inside this control bubble up to these bindings;
			// the handlers ignore the command's target and act on MainWin only.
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
			
            // The view model is told to end the update and delete temporary files while the window
            // is still open, with closewin false; the next line then closes MainWin itself.
            ViewModelLocator.Main.CloseUpdate(closewin: false, del_temp_file: true);
			SystemCommands.CloseWindow(MainWin);
		}

		void OnMaximizeWindow(object target, ExecutedRoutedEventArgs e)
		{
			// Maximize, minimize and restore only forward to SystemCommands for MainWin; nothing
			// else changes, such as which buttons are visible.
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

            // WPF only allows DragMove while the left mouse button is down, so this check comes
            // first; DragMove returns once the button is released.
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
