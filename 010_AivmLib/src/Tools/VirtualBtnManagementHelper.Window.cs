using AivmLib.Model;
using System.Collections.Generic;
using System.Windows.Controls;

namespace AivmLib.Tools
{
    public partial class VirtualBtnManagementHelper
    {
        /// <summary>
        /// As SetVirtualKeyMap(maps, fit), from the VM window's canvas: while the VM has not told its fit (0),
        /// it is the canvas width over the guest's shown width.
        /// </summary>
        public void SetVirtualKeyMap(List<KeyboardMap> maps, Canvas canvas, float fit)
        {
            var vm = AivmHelper.Instance;
            double shownWidth = vm.GuestWindowRotation % 180 == 0 ? vm.Width : vm.Height;
            if (fit <= 0 && canvas != null && shownWidth > 0)
                fit = (float)(canvas.ActualWidth / shownWidth);
            SetVirtualKeyMap(maps, fit);
        }
    }
}
