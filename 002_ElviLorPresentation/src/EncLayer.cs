using System;

namespace ElviLorPresentation
{
    /// <summary>
    /// A chart layer. The engine layer is made when a context adds the layer (Init) and removed
    /// when the context removes it (Release); objects can be added only in between.
    /// </summary>
    public class EncLayer : IChartLayer, IDisposable
    {
        internal unsafe _iencx.IEncLayer* m_iLayer;

        private uint mId;

        private bool mIsShow;

        public EncLayer(uint id, bool isShow)
        {
            mId = id;
            mIsShow = isShow;
        }

        /// <summary>
        /// Wraps a layer the engine already holds; its ID is read from the engine.
        /// </summary>
        internal unsafe EncLayer(_iencx.IEncLayer* layer)
        {
            m_iLayer = layer;
            mId = EncNative.LayerGetId(layer);
        }

        public uint ID
        {
            get
            {
                return mId;
            }
        }

        /// <summary>
        /// A wrapped layer is already in the engine, so only a layer without one gets it made.
        /// </summary>
        public virtual unsafe bool Init(ElviLorContext context)
        {
            if (m_iLayer == null)
            {
                m_iLayer = EncNative.LayerCreate(context.m_iLayerMng, mId, mIsShow);
            }
            return m_iLayer != null;
        }

        public virtual unsafe bool Release(ElviLorContext context)
        {
            bool result = OnRelease();
            result &= EncNative.LayerDestroy(context.m_iLayerMng, m_iLayer) == 1;
            m_iLayer = null;
            return result;
        }

        /// <summary>
        /// Releases what a subclass holds besides the engine layer; the base holds nothing.
        /// </summary>
        protected virtual bool OnRelease()
        {
            return true;
        }

        /// <summary>
        /// False when the object cannot be built or the layer is not in the engine.
        /// </summary>
        public unsafe bool AddObject(EncObject obj)
        {
            void* native = null;
            if (!obj.Build(this, &native))
            {
                return false;
            }
            obj.ID = EncNative.LayerAddObject(m_iLayer, native);
            return obj.ID != uint.MaxValue;
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public partial class OverlayLayer
    {
        internal unsafe OverlayLayer(_iencx.IEncLayer* layer)
            : base(layer)
        {
        }
    }
}
