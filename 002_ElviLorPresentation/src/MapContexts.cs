/*
 * Adds engine-backed minimap and tracemap contexts that follow an ElviLorContext. Each one creates
 * its engine object from the chart's engine chart. It raises its own ChartUpdated both when the
 * engine calls back and when the chart raises ChartUpdated. DisposeRelease first unhooks from the
 * chart, then destroys the engine object.
 */
using System;
using System.Windows;

namespace ElviLorPresentation
{
    /// <summary>
    /// The minimap follows its chart: each ChartUpdated of the chart is raised here too.
    /// </summary>
    public partial class EnMiniMapContext
    {
        /// <summary>
        /// The delegate subscribed to the chart's ChartUpdated, kept so DisposeRelease can remove
        /// it.
        /// </summary>
        private ChartUpdatedHandler m_chartUpdatedHandler;

        public unsafe EnMiniMapContext(ElviLorContext context, MinimapOptions options)
        {
            m_context = context;
            m_options = options;
            m_iMinimap = EncNative.MinimapCreate(context.m_iChart, options, () => raise_ChartUpdated(this, EventArgs.Empty));
            // raise_ChartUpdated passes this context as the sender, so views of the minimap see
            // the minimap, not the chart, even when the chart fired.
            m_chartUpdatedHandler = new ChartUpdatedHandler(raise_ChartUpdated);
            m_context.ChartUpdated += m_chartUpdatedHandler;
        }

        public unsafe bool SetShow(bool isShow, bool isOwnship, bool isTrack)
        {
            return EncNative.MinimapSetShow(m_iMinimap, isShow, isOwnship, isTrack) == 1;
        }

        /// <summary>
        /// origin.X is the longitude, origin.Y the latitude.
        /// </summary>
        public unsafe bool Move(Point origin, bool isAnimated)
        {
            return EncNative.MinimapMove(m_iMinimap, origin.X, origin.Y, isAnimated) == 1;
        }

        public override unsafe bool CopyToControl(byte* buffer, uint stride, uint height)
        {
            return EncNative.MinimapCopy(m_iMinimap, buffer, stride, height) == 1;
        }

        private unsafe void DisposeRelease()
        {
            // Without this unhooking, a later chart update would still reach this context after
            // its minimap is destroyed, and its views would try to copy from it.
            m_context.ChartUpdated -= m_chartUpdatedHandler;
            EncNative.MinimapDestroy(m_iMinimap);
            m_iMinimap = null;
        }
    }

    /// <summary>
    /// The tracemap follows its chart like the minimap.
    /// </summary>
    public partial class EnTraceMapContext
    {
        private ChartUpdatedHandler m_chartUpdatedHandler;

        public unsafe EnTraceMapContext(ElviLorContext context, MinimapOptions options)
        {
            m_context = context;
            m_options = options;
            m_iTracemap = EncNative.TracemapCreate(context.m_iChart, options, () => raise_ChartUpdated(this, EventArgs.Empty));
            m_chartUpdatedHandler = new ChartUpdatedHandler(raise_ChartUpdated);
            m_context.ChartUpdated += m_chartUpdatedHandler;
        }

        public override unsafe bool CopyToControl(byte* buffer, uint stride, uint height)
        {
            return EncNative.TracemapCopy(m_iTracemap, buffer, stride, height) == 1;
        }

        private unsafe void DisposeRelease()
        {
            // Same order as the minimap's: unhook from the chart before destroying the engine
            // tracemap.
            m_context.ChartUpdated -= m_chartUpdatedHandler;
            EncNative.TracemapDestroy(m_iTracemap);
            m_iTracemap = null;
        }
    }
}
