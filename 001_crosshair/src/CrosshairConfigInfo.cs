using Newtonsoft.Json;

namespace crosshair
{


    /// <summary>
    /// Shape of the watched settings file. Newtonsoft fills the private setters because each
    /// carries JsonProperty and uses the parameterless constructor, so keys missing from the file
    /// keep the defaults below.
    /// </summary>
    public class CrosshairConfigInfo
    {
        /// <summary>
        /// HTML colour string for ColorTranslator.FromHtml; null or blank keeps the colour already
        /// in use.
        /// </summary>
        [JsonProperty("crosshairColor")]
        public string CrosshairColor { get; private set; } = null;

        /// <summary>
        /// When false nothing is drawn, though processes are still hooked.
        /// </summary>
        [JsonProperty("isEnable")]
        public bool IsEnable { get; private set; } = false;

        [JsonProperty("crosshairThickness")]
        public int CrosshairThickness { get; private set; } = 0;

        /// <summary>
        /// Empty space between the centre and the inner end of each cross line.
        /// </summary>
        [JsonProperty("crosshairGap")]
        public int CrosshairGap { get; private set; } = 0;

        [JsonProperty("crosshairLength")]
        public int CrosshairLength { get; private set; } = 0;

        /// <summary>
        /// 显示十字
        /// </summary>
        [JsonProperty("showCrosshair")]
        public bool ShowCrosshair { get; private set; } = false;


        [JsonProperty("showDot")]
        public bool ShowDot { get; private set; } = false;

        /// <summary>
        /// The key spelling "Ellips" must match the file exactly.
        /// </summary>
        [JsonProperty("showOutSideEllips")]
        public bool ShowOutSideEllips { get; private set; } = false;

        [JsonProperty("dotSize")]
        public int DotSize { get; private set; } = 0;

        /// <summary>
        /// Outer diameter of the ring; the drawn path is shrunk by the thickness so the stroke's
        /// outer edge lands on this size.
        /// </summary>
        [JsonProperty("outSideEllipsSize")]
        public int OutSideEllipsSize { get; private set; } = 0;

        [JsonProperty("outSideEllipsThickness")]
        public int OutSideEllipsThickness { get; private set; } = 0;

        /// <summary>
        /// Executable names to follow; null or an empty list clears the followed set on reload.
        /// </summary>
        [JsonProperty("processList")]
        public List<string> ProcessList { get; private set; }

        [JsonProperty("offsetX")]
        public int OffsetX { get; private set; } = 0;

        [JsonProperty("offsetY")]
        public int OffsetY { get; private set; } = 0;

        public CrosshairConfigInfo(int crosshairThickness, int crosshairGap, int crosshairLength, bool showCrosshair, bool showDot, bool showOutSideEllips, int dotSize, int outSideEllipsSize, int outSideEllipsThickness, bool isEnable, List<string> processList, int offsetX, int offsetY, string crosshairColor)
        {
            this.CrosshairThickness = crosshairThickness;
            this.CrosshairGap = crosshairGap;
            this.CrosshairLength = crosshairLength;
            this.ShowCrosshair = showCrosshair;
            this.ShowDot = showDot;
            this.ShowOutSideEllips = showOutSideEllips;
            this.DotSize = dotSize;
            this.OutSideEllipsSize = outSideEllipsSize;
            this.OutSideEllipsThickness = outSideEllipsThickness;
            this.IsEnable = isEnable;
            this.ProcessList = processList;
            this.OffsetX = offsetX;
            this.OffsetY = offsetY;
            this.CrosshairColor = crosshairColor;
        }

        public CrosshairConfigInfo()
        {
        }
    }
}
