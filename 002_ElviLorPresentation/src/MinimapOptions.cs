namespace ElviLorPresentation
{
    /// <summary>
    /// Defines the <see cref="MinimapOptions" />
    /// </summary>
    public class MinimapOptions
    {
        /// <summary>
        /// Defines the lon
        /// </summary>
        public double lon = 127;

        /// <summary>
        /// Defines the lat
        /// </summary>
        public double lat = 34;

        /// <summary>
        /// Defines the width
        /// </summary>
        public int width = 256;

        /// <summary>
        /// Defines the height
        /// </summary>
        public int height = 256;

        /// <summary>
        /// Defines the scale
        /// </summary>
        public double scale = 10000;

        /// <summary>
        /// Defines the dueTime
        /// </summary>
        public int dueTime = 1;

        /// <summary>
        /// Defines the isMove
        /// </summary>
        public bool isMove = true;

        /// <summary>
        /// Defines the isOwnship
        /// </summary>
        public bool isOwnship = true;

        /// <summary>
        /// Defines the isTrack
        /// </summary>
        public bool isTrack = true;

        /// <summary>
        /// Defines the isShow
        /// </summary>
        public bool isShow = true;

        /// <summary>
        /// Defines the position
        /// </summary>
        public ScreenPosition position = ScreenPosition.RightBottom;
    }

}
