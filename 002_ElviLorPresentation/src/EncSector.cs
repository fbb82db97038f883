namespace ElviLorPresentation
{
    /// <summary>
    /// Defines the <see cref="EncSector" />
    /// </summary>
    public class EncSector : EncObject
    {
        /// <summary>
        /// Defines the Radius
        /// </summary>
        public double Radius;

        /// <summary>
        /// Defines the InnerRadius
        /// </summary>
        public double InnerRadius;

        /// <summary>
        /// Defines the StartAngle
        /// </summary>
        public double StartAngle;

        /// <summary>
        /// Defines the SweepAngle
        /// </summary>
        public double SweepAngle;

        /// <summary>
        /// Defines the Unit
        /// </summary>
        public UnitType Unit;

        /// <summary>
        /// Defines the Longitude
        /// </summary>
        public double Longitude;

        /// <summary>
        /// Defines the Latitude
        /// </summary>
        public double Latitude;

        /// <summary>
        /// Initializes a new instance of the <see cref="EncSector"/> class.
        /// </summary>
        public EncSector()
        {
            // Zero radius and zero sweep give an empty sector at 0,0 until set. Both radii use
            // Unit, which defaults to UnitType.M.
            this.Radius = 0;
            this.InnerRadius = 0;
            this.StartAngle = 0;
            this.SweepAngle = 0;
            this.Unit = UnitType.M;
            this.Longitude = 0;
            this.Latitude = 0;
        }
    }
}
