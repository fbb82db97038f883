/*
 * Stores a curve as an array of points. The Edges setter and SetEdges both keep the array they are
 * given, and Edges stays null until one of them is called.
 */
using System.Windows;

namespace ElviLorPresentation
{
    public class EncCurve : EncObject, IEncEdges
    {
        private Point[] points;

        public EncCurve()
        {
        }

        public virtual Point[] Edges
        {
            get
            {
                return this.points;
            }
            set
            {
                SetEdges(value);
            }
        }

        /// <summary>
        /// Returns the object so calls can be chained; calling it with no arguments stores an empty
        /// array.
        /// </summary>
        public virtual IEncEdges SetEdges(params Point[] points)
        {
            this.points = points;
            return this;
        }
    }
}
