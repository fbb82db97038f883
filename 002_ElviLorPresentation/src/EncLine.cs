namespace ElviLorPresentation
{
    /// <summary>
    /// Defines the <see cref="EncLine" />
    /// </summary>
    public class EncLine : EncObject
    {
        /// <summary>
        /// Defines the StartLongitude
        /// </summary>
        public double StartLongitude;

        /// <summary>
        /// Defines the StartLatitude
        /// </summary>
        public double StartLatitude;

        /// <summary>
        /// Defines the EndLongitude
        /// </summary>
        public double EndLongitude;

        /// <summary>
        /// Defines the EndLatitude
        /// </summary>
        public double EndLatitude;

        /// <summary>
        /// Defines the IsArrowFilled
        /// </summary>
        public bool IsArrowFilled;

        /// <summary>
        /// Defines the IsStartArrow
        /// </summary>
        public bool IsStartArrow;

        /// <summary>
        /// Defines the IsEndArrow
        /// </summary>
        public bool IsEndArrow;

        /// <summary>
        /// Defines the ArrowHeadSize
        /// </summary>
        public float ArrowHeadSize;

        /// <summary>
        /// Initializes a new instance of the <see cref="EncLine"/> class.
        /// </summary>
        public EncLine()
        {
            // All end points start at 0,0, so a new line has no length until the coordinates are
            // set. Arrows are off, and the arrow head size is 8.
            this.StartLongitude = 0;
            this.StartLatitude = 0;
            this.EndLongitude = 0;
            this.EndLatitude = 0;
            this.IsArrowFilled = false;
            this.IsStartArrow = false;
            this.IsEndArrow = false;
            // The size is used only when IsStartArrow or IsEndArrow is set.
            this.ArrowHeadSize = 8.0f;
        }
    }
}
