/*
 * Joins two targets identified by uint values, which start at 0, with optional unfilled arrowheads
 * of size 8.
 */
namespace ElviLorPresentation
{
    public class EncPairingLine : EncObject
    {
        public uint Target1;
        public uint Target2;
        public bool IsArrowFilled;
        public bool IsStartArrow;
        public bool IsEndArrow;
        public float ArrowHeadSize;

        public EncPairingLine()
        {            
            IsArrowFilled = false;
            IsStartArrow = false;
            IsEndArrow = false;
            ArrowHeadSize = 8;
        }
    }
}
