using System.Windows;

namespace ElviLorPresentation
{
    /// <summary>
    /// Defines the <see cref="TrackingOptions" />
    /// </summary>
    public class TrackingOptions
    {
        /// <summary>
        /// Defines the target
        /// </summary>
        public Point target;

        /// <summary>
        /// Defines the objType
        /// </summary>
        public ObjType objType;

        /// <summary>
        /// Initializes a new instance of the <see cref="TrackingOptions"/> class.
        /// </summary>
        public TrackingOptions()
        {
            // The target starts at screen origin (0,0) with no object type, so a new instance does
            // not choose any object.
            this.target = new Point(0, 0);

            this.objType = ObjType.None;
        }
    }
}
