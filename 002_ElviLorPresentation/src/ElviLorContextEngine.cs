using System;
using System.Collections.Generic;
using System.Windows;

namespace ElviLorPresentation
{
    public partial class ElviLorContext
    {
        /// <summary>
        /// Makes the engine chart and its layer manager. The engine calls back after each change of
        /// the view, which raises ChartUpdated.
        /// </summary>
        public unsafe ElviLorContext()
        {
            mLayers = new Dictionary<uint, IChartLayer>();
            mPluginLayers = new List<IntPtr>();
            m_iChart = EncNative.ChartCreate(() => raise_ChartUpdated(this, EventArgs.Empty));
            m_iLayerMng = EncNative.ChartGetLayerMgr(m_iChart);
        }

        /// <summary>
        /// A size of 0 or less, as before layout, is ignored. The first valid size makes the chart
        /// ready to draw and raises OnStartup.
        /// </summary>
        public unsafe void SetChartSize(int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                return;
            }
            bool firstSize = mWidth == 0;
            mWidth = width;
            mHeight = height;
            EncNative.ChartSetSize(m_iChart, width, height);
            if (firstSize)
            {
                raise_OnStartup(this, EventArgs.Empty);
            }
        }

        public override unsafe bool CopyToControl(byte* buffer, uint stride, uint height)
        {
            return EncNative.ChartCopy(m_iChart, buffer, stride, height) == 1;
        }

        /// <summary>
        /// origin.X is the longitude, origin.Y the latitude.
        /// </summary>
        public unsafe bool SetLonLat(Point origin, bool isAnimated)
        {
            return EncNative.ChartSetLonLat(m_iChart, origin.X, origin.Y, isAnimated) == 1;
        }

        /// <summary>
        /// A step of 0 or less zooms one step.
        /// </summary>
        public unsafe bool ZoomIn(short step)
        {
            return EncNative.ChartZoom(m_iChart, Math.Max((int)step, 1)) == 1;
        }

        public unsafe bool ZoomOut(short step)
        {
            return EncNative.ChartZoom(m_iChart, -Math.Max((int)step, 1)) == 1;
        }

        /// <summary>
        /// Centres the chart on the screen point.
        /// </summary>
        public unsafe bool MoveXY(int x, int y)
        {
            return EncNative.ChartMoveXY(m_iChart, x, y) == 1;
        }

        /// <summary>
        /// Converts a screen point to longitude (X) and latitude (Y).
        /// </summary>
        public unsafe bool XY2LL(float x, float y, out Point result)
        {
            double lon;
            double lat;
            bool converted = EncNative.ChartXY2LL(m_iChart, x, y, out lon, out lat) == 1;
            result = new Point(lon, lat);
            return converted;
        }

        public unsafe bool DragBegin(Point point)
        {
            return EncNative.ChartDragBegin(m_iChart, point.X, point.Y) == 1;
        }

        public unsafe bool DragMove(Point point)
        {
            return EncNative.ChartDragMove(m_iChart, point.X, point.Y) == 1;
        }

        /// <summary>
        /// Destroys the engine chart with its layers; later engine calls on this context fail.
        /// </summary>
        private unsafe void Shutdown()
        {
            EncNative.ChartDestroy(m_iChart);
            m_iChart = null;
            m_iLayerMng = null;
        }
    }
}
