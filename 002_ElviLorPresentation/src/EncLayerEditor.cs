/*
 * Wraps an EncLayer and forwards end, remove and remove-point edit calls to EncNative, guarding
 * each against a null layer. BeginNewParams carries the ID, object type, screen point and paint
 * for a new object.
 */
using System;
using System.Windows;

namespace ElviLorPresentation
{
    public class EncLayerEditor : IChartLayerEditor
    {
        internal EncLayer m_iLayer;

        public EncLayerEditor(EncLayer layer)
        {
            this.m_iLayer = layer;
        }

        public virtual uint End()
        {
            if (this.m_iLayer == null)
            {
                // uint.MaxValue signals that there is no layer; BeginNewParams uses the same value
                // as its unset ID.
                return uint.MaxValue;
            }
            return EncNative.LayerEnd(this.m_iLayer);
        }

        public virtual bool Remove()
        {
            if (this.m_iLayer == null)
            {
                return false;
            }
            // True only when the native call returns exactly 1; the same rule applies to
            // RemovePoint.
            return EncNative.LayerRemove(this.m_iLayer) == 1;
        }

        public virtual bool RemovePoint()
        {
            if (this.m_iLayer == null)
            {
                return false;
            }
            return EncNative.LayerRemovePoint(this.m_iLayer) == 1;
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public class BeginNewParams
        {

            public uint ID;

            public ObjType ObjectType;

            public Point ScreenPoint;

            public EncPaint Paint;

            public BeginNewParams()
            {
                // ObjectType and Paint keep their default values; only the ID and screen point are
                // set here.
                this.ID = uint.MaxValue;
                this.ScreenPoint = new Point(0, 0);
            }

        }
    }
}
