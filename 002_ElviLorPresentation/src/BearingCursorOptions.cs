using System.Windows.Media;

namespace ElviLorPresentation
{
    /// <summary>
    /// Defines the <see cref="BearingCursorOptions" />
    /// </summary>
    public class BearingCursorOptions
    {
        /// <summary>
        /// Defines the UsePivot
        /// </summary>
        public bool UsePivot;

        /// <summary>
        /// Defines the PivotLon
        /// </summary>
        public double PivotLon;

        /// <summary>
        /// Defines the PivotLat
        /// </summary>
        public double PivotLat;

        /// <summary>
        /// Defines the Width
        /// </summary>
        public double Width;

        /// <summary>
        /// Defines the Color
        /// </summary>
        public Color Color;

        /// <summary>
        /// Initializes a new instance of the <see cref="BearingCursorOptions"/> class.
        /// </summary>
        public BearingCursorOptions()
        {
            // The pivot is off by default. PivotLon 360 and PivotLat 180 are the starting values,
            // and the line is 1 wide and red.
            this.UsePivot = false;
            this.PivotLon = 360;
            this.PivotLat = 180;
            this.Width = 1;
            this.Color = Colors.Red;
        }
    }

}
