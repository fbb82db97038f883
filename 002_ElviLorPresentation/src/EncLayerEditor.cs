using System;
using System.Windows;

namespace ElviLorPresentation
{
    /// <summary>
    /// Thin wrapper that forwards edit calls to the native layer it holds.
    /// </summary>
    public class EncLayerEditor : IChartLayerEditor
    {
        internal EncLayer m_iLayer;

        public EncLayerEditor(EncLayer layer)
        {
            this.m_iLayer = layer;
        }

        /// <summary>
        /// uint.MaxValue signals that there is no layer; otherwise the native result is returned.
        /// </summary>
        public virtual uint End()
        {
            // With a null layer the native call never runs.
            if (this.m_iLayer == null)
            {
                GC.KeepAlive(this);
                return uint.MaxValue;
            }
            // GC.KeepAlive keeps this editor reachable until the native call returns.
            uint result = EncNative.LayerEnd(this.m_iLayer);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Native calls report success as 1; any other value maps to false.
        /// </summary>
        public virtual bool Remove()
        {
            if (this.m_iLayer == null)
            {
                GC.KeepAlive(this);
                return false;
            }
            bool result = EncNative.LayerRemove(this.m_iLayer) == 1;
            GC.KeepAlive(this);
            return result;
        }

        public virtual bool RemovePoint()
        {
            if (this.m_iLayer == null)
            {
                GC.KeepAlive(this);
                return false;
            }
            bool result = EncNative.LayerRemovePoint(this.m_iLayer) == 1;
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// The base Dispose has nothing to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Arguments for starting a new object; an ID of uint.MaxValue and a screen point of 0,0
        /// are the defaults.
        /// </summary>
        public class BeginNewParams
        {

            public uint ID;

            public ObjType ObjectType;

            public Point ScreenPoint;

            public EncPaint Paint;

            public BeginNewParams()
            {
                this.ID = uint.MaxValue;
                Point origin = new Point(0, 0);
                this.ScreenPoint = origin;
            }

        }
    }
}
