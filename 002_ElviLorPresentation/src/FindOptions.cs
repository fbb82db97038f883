using System.Windows;

namespace ElviLorPresentation
{
    /// <summary>
    /// Defines the <see cref="FindOptions" />
    /// </summary>
    public class FindOptions
    {
        /// <summary>
        /// Defines the Mode
        /// </summary>
        public FindMode Mode;

        /// <summary>
        /// Defines the ID
        /// </summary>
        public uint ID;

        /// <summary>
        /// Defines the ScreenPoint
        /// </summary>
        public Point ScreenPoint;

        /// <summary>
        /// Defines the ScreenRect
        /// </summary>
        public Rect ScreenRect;

        /// <summary>
        /// Defines the ObjectFilter
        /// </summary>
        public ObjType ObjectFilter;

        /// <summary>
        /// Initializes a new instance of the <see cref="FindOptions"/> class.
        /// </summary>
        public FindOptions()
        {
            // By default this searches by ID. uint.MaxValue is the starting ID, with an empty
            // point and rectangle and no object-type filter.
            this.Mode = FindMode.ID;
            // uint.MaxValue is the largest possible value. It is the same value EncLabel uses for
            // an owner that has not been set.
            this.ID = uint.MaxValue;
            this.ScreenPoint = new Point(0, 0);
            this.ScreenRect = new Rect(0, 0, 0, 0);
            this.ObjectFilter = ObjType.None;
        }
    }
}
