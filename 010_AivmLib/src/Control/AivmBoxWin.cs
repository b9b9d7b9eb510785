using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AivmLib.Control
{
    /// <summary>
    /// The VM's display window as this library sees it: the canvas of virtual controls laid over the guest screen.
    /// The guest screen itself is drawn by the VM engine (outside this library) as the window's background.
    /// </summary>
    public class AivmBoxWin : Window
    {
        public readonly Canvas virtualBtnCanvas = new Canvas { Background = Brushes.Transparent, Visibility = Visibility.Hidden };

        public AivmBoxWin()
        {
            Content = virtualBtnCanvas;
        }
    }
}
