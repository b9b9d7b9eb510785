using System.Windows;

namespace opaccelerlib
{
    /// <summary>
    /// Base of the product's windows. WPF on .NET scales each window to its monitor's DPI by itself, given the
    /// per-monitor awareness that the program's manifest declares, so this class adds nothing to Window.
    /// </summary>
    public class DpiAwareWindow : Window
    {
    }
}
