namespace ElviLorPresentation
{
    /// <summary>
    /// Defines the <see cref="EncPoint" />
    /// </summary>
    public class EncPoint : EncObject
    {
        /// <summary>
        /// Defines the PointType
        /// </summary>
        public PointExt PointType;

        /// <summary>
        /// Defines the Longitude
        /// </summary>
        public double Longitude;

        /// <summary>
        /// Defines the Latitude
        /// </summary>
        public double Latitude;

        /// <summary>
        /// Defines the Size
        /// </summary>
        public float Size;

        /// <summary>
        /// Defines the Unit
        /// </summary>
        public UnitType Unit;

        /// <summary>
        /// Initializes a new instance of the <see cref="EncPoint"/> class.
        /// </summary>
        public EncPoint()
        {
            // A rectangle marker at 0,0 with size 5 in UnitType.M.
            this.PointType = PointExt.Rect;
            this.Longitude = 0;
            this.Latitude = 0;
            this.Size = 5;
            this.Unit = UnitType.M;
        }
    }
}
