// Opens the virtual-control editor over a VM window as the VM session does (a 1280x720 guest shown at half size,
// the guest screen left grey), and prints the key map that Save or Quit hands to the VM. Layouts are kept in
// .\vmkeyconfig\. Double-click the VM window to open the editor again. Windows only.
using AivmLib;
using AivmLib.Control;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        var app = new Application();
        var vm = AivmHelper.Instance;
        vm.CurrentPackName = args.Length > 0 ? args[0] : "com.example.game";
        vm.GuestWidth = 1280;
        vm.GuestHeight = 720;
        vm.CurrentFit = 0.5;
        var box = new AivmBoxWin { Title = "VM " + vm.CurrentPackName, Background = Brushes.DarkSlateGray, SizeToContent = SizeToContent.WidthAndHeight };
        box.virtualBtnCanvas.Width = vm.GuestWidth * vm.CurrentFit;
        box.virtualBtnCanvas.Height = vm.GuestHeight * vm.CurrentFit;
        vm.AivmBoxWin = box;
        vm.KeyMapChanged += () => Console.WriteLine("key map:" + string.Concat(vm.KeyMap.Select(m =>
            $"{Environment.NewLine}  {m.Type}: keys {string.Join("+", m.Keys)} at {string.Join(", ", m.Data.Select(d => Math.Round(d)))}")));
        box.ContentRendered += (s, e) => vm.SetVirtualCanvasVisibility(true);
        box.MouseDoubleClick += (s, e) => vm.SetVirtualCanvasVisibility(true);
        app.Run(box);
    }
}
