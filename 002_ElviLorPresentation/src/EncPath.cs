using System.Windows;

namespace ElviLorPresentation
{
    /// <summary>
    /// Defines the <see cref="EncPath" />
    /// </summary>
    public class EncPath : EncObject, IEncEdges
    {
        /// <summary>
        /// Defines the OffsetL
        /// </summary>
        public double[] OffsetL;

        /// <summary>
        /// Defines the OffsetR
        /// </summary>
        public double[] OffsetR;

        /// <summary>
        /// Defines the IntervalUnit
        /// </summary>
        public UnitType IntervalUnit;

        /// <summary>
        /// Defines the IntervalPaint
        /// </summary>
        public EncPaint IntervalPaint;

        /// <summary>
        /// Defines the points
        /// </summary>
        private Point[] points;

        /// <summary>
        /// Initializes a new instance of the <see cref="EncPath"/> class.
        /// </summary>
        public EncPath()
        {
            // Only the interval unit has a default. The offsets, the interval paint, and the edges
            // stay null until they are assigned.
            this.IntervalUnit = UnitType.M;
        }

        /// <summary>
        /// Sets the Edges
        /// </summary>
        public virtual Point[] Edges
        {
            // Returns the array that was stored, not a copy, so changing the caller's array also
            // changes this path.
            get { return this.points; }
            set { this.SetEdges(value); }
        }

        /// <summary>
        /// The SetEdges
        /// </summary>
        /// <param name="points">The points<see cref="Point[]"/></param>
        /// <returns>The <see cref="IEncEdges"/></returns>
        public virtual IEncEdges SetEdges(params Point[] points)
        {
            // The array is kept by reference. Calling this with no arguments stores an empty
            // array, while passing a null array stores null.
            this.points = points;
            // Returns this so that calls can be chained.
            return this;
        }

    }
}
