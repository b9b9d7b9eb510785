using AivmLib.Model;
using System.Collections.Generic;
using System.Windows.Controls;

namespace AivmLib.Tools
{
    public partial class VirtualBtnManagementHelper
    {
        /// <summary>As SetVirtualKeyMap(maps, fit): the layout's points are already guest pixels, read off the canvas.</summary>
        public void SetVirtualKeyMap(List<KeyboardMap> maps, Canvas canvas, float fit) => SetVirtualKeyMap(maps, fit);
    }
}
