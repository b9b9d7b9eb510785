// Stand-in for WPF-UI 2.x (assembly Wpf.Ui, not served here): UiWindow, the window base, and TitleBar, the
// caption strip of a window without system chrome: the window's title, its minimize, maximize and close
// buttons, and dragging. Both XAML forms reach
// them: the package's URI below and clr-namespace:Wpf.Ui.Controls;assembly=Wpf.Ui.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]
[assembly: XmlnsPrefix("http://schemas.lepo.co/wpfui/2022/xaml", "ui")]

namespace Wpf.Ui.Controls
{
    public class UiWindow : Window
    {
    }

    public class TitleBar : Control
    {
        static TitleBar()
        {
            var title = new FrameworkElementFactory(typeof(TextBlock));
            title.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Window.Title)) { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(Window), 1) });
            title.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            title.SetValue(FrameworkElement.MarginProperty, new Thickness(12, 0, 0, 0));
            var bar = new FrameworkElementFactory(typeof(DockPanel));
            bar.SetValue(Panel.BackgroundProperty, System.Windows.Media.Brushes.Transparent);
            foreach (var (text, command) in new[] { ("✕", SystemCommands.CloseWindowCommand), ("□", SystemCommands.MaximizeWindowCommand), ("—", SystemCommands.MinimizeWindowCommand) })
            {
                var button = new FrameworkElementFactory(typeof(Button));
                button.SetValue(DockPanel.DockProperty, Dock.Right);
                button.SetValue(ContentControl.ContentProperty, text);
                button.SetValue(FrameworkElement.WidthProperty, 44d);
                button.SetValue(Button.CommandProperty, command);
                bar.AppendChild(button);
            }
            bar.AppendChild(title);
            TemplateProperty.OverrideMetadata(typeof(TitleBar), new FrameworkPropertyMetadata(new ControlTemplate(typeof(TitleBar)) { VisualTree = bar }));
            HeightProperty.OverrideMetadata(typeof(TitleBar), new FrameworkPropertyMetadata(32d));
            VerticalAlignmentProperty.OverrideMetadata(typeof(TitleBar), new FrameworkPropertyMetadata(VerticalAlignment.Top));
        }

        public TitleBar()
        {
            // The window has no system caption, so the bar drags it.
            MouseLeftButtonDown += (s, e) => Window.GetWindow(this)?.DragMove();
            // The window commands the buttons send, carried out on the window that holds the bar.
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, (s, e) => SystemCommands.CloseWindow(Window.GetWindow(this))));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, (s, e) => SystemCommands.MinimizeWindow(Window.GetWindow(this))));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, (s, e) =>
            {
                var win = Window.GetWindow(this);
                if (win.WindowState == WindowState.Maximized) SystemCommands.RestoreWindow(win); else SystemCommands.MaximizeWindow(win);
            }));
        }
    }
}
