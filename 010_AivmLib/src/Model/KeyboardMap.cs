namespace AivmLib.Model
{
    /// <summary>
    /// One virtual control of a layout, and one entry of the key map handed to the VM.
    /// </summary>
    public class KeyboardMap
    {
        public VirtualBtnType Type { get; set; }

        /// <summary>
        /// Windows virtual-key codes (1 and 2 are the left and right mouse buttons). The keys of a combination are
        /// held together; the direction pad's four are up, left, down and right, each a key of its own.
        /// </summary>
        public int[] Keys { get; set; }

        /// <summary>
        /// Guest screen pixels: x, y of the touch point; a custom line adds the x, y of its end, the direction pad
        /// its radius.
        /// </summary>
        public double[] Data { get; set; }

        /// <summary>True for the controls the user may resize (direction pad, sight bead).</summary>
        public bool CanSize { get; set; }

        /// <summary>The control's size as a multiple of its default size.</summary>
        public double Stretch { get; set; } = 1;
    }
}
