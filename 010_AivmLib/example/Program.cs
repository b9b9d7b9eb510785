// Opens the virtual-control editor over a stand-in VM window (a 1280x720 guest shown at half size) as the VM session
// does, and prints the key map that Save or Quit hands to the VM once the canvas hides. Double-click to edit again.
// Layouts are kept in .\vmkeyconfig\. Windows only.
using AivmLib;
using AivmLib.Control;
using System;
using System.Windows;
using System.Windows.Media;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        var vm = AivmHelper.Instance;
        vm.CurrentPackName = args.Length > 0 ? args[0] : "com.example.game";
        vm.Width = 1280;
        vm.Height = 720;
        vm.CurrentFit = 0.5;
        var box = new AivmBoxWin { Background = Brushes.DarkSlateGray, SizeToContent = SizeToContent.WidthAndHeight };
        box.virtualBtnCanvas.Width = 640;
        box.virtualBtnCanvas.Height = 360;
        vm.AivmBoxWin = box;
        box.virtualBtnCanvas.IsVisibleChanged += (s, e) =>
        {
            if (!box.virtualBtnCanvas.IsVisible)
                foreach (var m in vm.KeyMap) Console.WriteLine($"{m.Type}: keys {string.Join("+", m.Keys)} at {string.Join(", ", m.Data)}");
        };
        box.ContentRendered += (s, e) => vm.SetVirtualCanvasVisibility(true);
        box.MouseDoubleClick += (s, e) => vm.SetVirtualCanvasVisibility(true);
        new Application().Run(box);
    }
}
