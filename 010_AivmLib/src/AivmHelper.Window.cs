using AivmLib.Control;
using System.Windows;

namespace AivmLib
{
    public partial class AivmHelper
    {
        private VirtualControlTools m_VirtualControlTools;

        /// <summary>The VM's display window, with the virtual-control canvas over the guest screen; set by the VM session.</summary>
        public AivmBoxWin AivmBoxWin { get; set; }

        /// <summary>
        /// Shows the virtual-control canvas and opens the editor window over it, or hides the canvas and closes the
        /// editor (which clears the canvas). Closing the editor hides the canvas too.
        /// </summary>
        public void SetVirtualCanvasVisibility(bool visible)
        {
            if (AivmBoxWin == null) return;
            AivmBoxWin.virtualBtnCanvas.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            if (visible && m_VirtualControlTools == null)
            {
                m_VirtualControlTools = new VirtualControlTools { Owner = AivmBoxWin };
                m_VirtualControlTools.Closed += (s, e) =>
                {
                    m_VirtualControlTools = null;
                    SetVirtualCanvasVisibility(false);
                };
                m_VirtualControlTools.Show();
            }
            else if (!visible)
            {
                m_VirtualControlTools?.Close();
            }
        }
    }
}
