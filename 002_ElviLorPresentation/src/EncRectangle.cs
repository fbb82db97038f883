namespace ElviLorPresentation
{
    /// <summary>
    /// Defines the <see cref="EncRectangle" />
    /// </summary>
    public class EncRectangle : EncObject
    {
        /// <summary>
        /// Defines the Left
        /// </summary>
        public double Left;

        /// <summary>
        /// Defines the Top
        /// </summary>
        public double Top;

        /// <summary>
        /// Defines the Right
        /// </summary>
        public double Right;

        /// <summary>
        /// Defines the Bottom
        /// </summary>
        public double Bottom;

        /// <summary>
        /// Defines the RotateAngle
        /// </summary>
        public float RotateAngle;

        /// <summary>
        /// Initializes a new instance of the <see cref="EncRectangle"/> class.
        /// </summary>
        public EncRectangle()
        {
            // All edges start at 0, so a new rectangle has no area, and it has no rotation.
            this.Left = 0;
            this.Top = 0;
            this.Right = 0;
            this.Bottom = 0;
            this.RotateAngle = 0;
        }
    }
}
