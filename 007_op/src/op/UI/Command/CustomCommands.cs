using System.Windows.Input;

namespace op.UI.Command
{
    /// <summary>
    /// Commands that list items bind to while their owner sets them, e.g. the node pick of the node window.
    /// </summary>
    public static class CustomCommands
    {
        public static ICommand OPGameNodeChangedCommand { get; set; }
    }
}
