/*
 * Holds a line between a start point and an end point in Unit (metres by default), with optional
 * start and end arrowheads that are unfilled by default and 8 in size.
 */
namespace ElviLorPresentation
{
    public class EncOffsetLine : EncObject
    {
        public double StartX;
        public double StartY;
        public double EndX;
        public double EndY;
        public UnitType Unit;
        public bool IsArrowFilled;
        public bool IsStartArrow;
        public bool IsEndArrow;
        public float ArrowHeadSize;

        public EncOffsetLine()
        {
            this.StartX = 0;
            this.StartY = 0;
            this.EndX = 0;
            this.EndY = 0;
            this.Unit = UnitType.M;
            this.IsArrowFilled = false;
            this.IsStartArrow = false;
            this.IsEndArrow = false;
            this.ArrowHeadSize = 8;
        }
    }
}
