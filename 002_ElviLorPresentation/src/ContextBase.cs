using System;
using System.Collections.Generic;

namespace ElviLorPresentation
{
    /// <summary>
    /// Common part of the chart, minimap and tracemap contexts. A view set on a context renders on
    /// each ChartUpdated by calling CopyToControl, and attaches the context's Handlers to itself.
    /// </summary>
    public abstract class ContextBase : IDisposable
    {
        private ChartUpdatedHandler mChartUpdated;

        private List<IChartHandler> mHandlers;

        protected ContextBase()
        {
            mHandlers = new List<IChartHandler>();
        }

        public event ChartUpdatedHandler ChartUpdated
        {
            add
            {
                mChartUpdated += value;
            }
            remove
            {
                mChartUpdated -= value;
            }
        }

        /// <summary>
        /// Handlers added before the context is set on a view are attached to that view.
        /// </summary>
        public List<IChartHandler> Handlers
        {
            get
            {
                return mHandlers;
            }
        }

        /// <summary>
        /// Handlers receive this context as the sender.
        /// </summary>
        protected void raise_ChartUpdated(object sender, EventArgs args)
        {
            ChartUpdatedHandler handler = mChartUpdated;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Copies the engine's pixels (Bgra32) into a back buffer of the given stride and height.
        /// </summary>
        public abstract unsafe bool CopyToControl(byte* buffer, uint stride, uint height);

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
