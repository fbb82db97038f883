/*
 * Layer that lets managed code take part in drawing. Init registers OnRender with the engine, and
 * OnRender packs the width and height into event data and raises LayerRendered to the subscribers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Security;

namespace ElviLorPresentation
{
    public class OverlayLayerEx : OverlayLayer
    {
        #region variables

        private LayerRenderEvent m_renderevent;
        //managed 렌더링을 위하여
        private LayerRenderHandler m_renderHandler;

        #endregion

        #region constructors

        /// <summary>
        /// This constructor wraps an existing native layer and leaves m_renderHandler null, so Init
        /// registers no render handler for such layers.
        /// </summary>
        unsafe internal OverlayLayerEx(_iencx.IEncLayer* layer) : base(layer) { }

        public OverlayLayerEx(uint id, bool isShow)
            : base(id, isShow)
        {
            // The delegate is kept in a field so the same instance stays referenced for as long as
            // the layer object lives.
            m_renderHandler = OnRender;
        }

        #endregion

        /// <summary>
        /// Hands the render handler to the engine once the layer is made, so LayerRendered is
        /// raised each time the engine draws the layer.
        /// </summary>
        public override unsafe bool Init(ElviLorContext context)
        {
            bool result = base.Init(context);
            if (m_renderHandler != null)
            {
                EncNative.LayerSetRenderHandler(m_iLayer, m_renderHandler);
            }
            return result;
        }

        #region Events

        public event LayerRenderEvent LayerRendered
        {
            add
            {
                m_renderevent += value;
            }
            remove
            {
                m_renderevent -= value;
            }
        }

        unsafe public void raise_LayerRendered(Object sender, LayerRenderEventArgs args)
        {
            // The sender argument is ignored and handlers always get this layer. Copying the event
            // to a local avoids a null call if the last handler is removed between the check and
            // the call.
            LayerRenderEvent handler = m_renderevent;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #endregion

        internal void OnRender(int width, int height)
        {
            LayerRenderEventArgs args = new LayerRenderEventArgs();
            args.Width = width;
            args.Height = height;

            LayerRenderEvent renderEvent = this.m_renderevent;
            if (renderEvent != null)
            {
                renderEvent(this, args);
            }
        }

    }
}
