using opaccelerlib;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace op.UI.Toast
{
    /// <summary>
    /// A short notice shown over the middle of a window (the main window when none is given) that goes away
    /// by itself. May be called from any thread: it shows on the UI thread.
    /// </summary>
    public static class Toast
    {
        public static void Show(string msg, Window owner, int ms = 2000)
        {
            if (!DispatcherHelper.UIDispatcher.CheckAccess())
            {
                DispatcherHelper.UIDispatcher.BeginInvoke(() => Show(msg, owner, ms));
                return;
            }
            var popup = new Popup
            {
                PlacementTarget = owner ?? Application.Current?.MainWindow,
                Placement = PlacementMode.Center,
                AllowsTransparency = true,
                Child = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(0xCC, 0x20, 0x20, 0x20)),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(16, 8, 16, 8),
                    Child = new TextBlock { Text = msg, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, MaxWidth = 320 },
                },
            };
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ms) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                popup.IsOpen = false;
            };
            popup.IsOpen = true;
            timer.Start();
        }
    }
}
