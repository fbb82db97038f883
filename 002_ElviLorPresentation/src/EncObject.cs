namespace ElviLorPresentation
{
    /// <summary>
    /// Base of the chart objects. A layer builds the object for the engine and adds it; the engine
    /// then gives it its ID. Until then ID is uint.MaxValue; an Order of -1 means no order.
    /// </summary>
    public class EncObject : IChartObject
    {
        private uint mId;

        private int mOrder;

        public EncObject()
        {
            mId = uint.MaxValue;
            mOrder = -1;
        }

        public uint ID
        {
            get
            {
                return mId;
            }
            internal set
            {
                mId = value;
            }
        }

        public int Order
        {
            get
            {
                return mOrder;
            }
            set
            {
                mOrder = value;
            }
        }

        /// <summary>
        /// The engine takes the object as it is, so the base makes no native object and leaves
        /// outObj as given; it fails only without a layer.
        /// </summary>
        internal unsafe virtual bool Build(EncLayer layer, void** outObj)
        {
            return layer != null;
        }
    }

    public class EncImageStreamBase : EncObject
    {
    }
}
