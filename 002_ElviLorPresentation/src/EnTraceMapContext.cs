/*
 * Context for a trace map that holds a native trace-map pointer, the owning chart context and
 * minimap options. It releases its resources through DisposeRelease whichever way it is disposed.
 */
using System.Security;
using System.Windows;

namespace ElviLorPresentation
{
    public partial class EnTraceMapContext : ContextBase
    {
        internal unsafe _iencx.IEncTracemap* m_iTracemap;
        internal ElviLorContext m_context;
        internal MinimapOptions m_options;


        /// <summary>
        /// 자원 해제
        /// </summary>
        private void OnDestroy()
        {
            DisposeRelease();
        }


        public ElviLorContext GetChartContext()
        {
            return m_context;
        }
        
        public bool LL2XY(double lon, double lat, out System.Windows.Point result)
        {
            result = new Point();
            return false;
        }
        /// <summary>
        /// 소멸함수
        /// </summary>
        protected override void Dispose(bool isNativeDispose)
        {
            // Both branches end in DisposeRelease; the native path only goes through OnDestroy
            // first, and finally keeps base disposal running if release throws.
            try
            {
                if (isNativeDispose)
                {
                    OnDestroy();
                }
                else
                {
                    DisposeRelease();
                }
            }
            finally
            {
                base.Dispose(isNativeDispose);
            }
        }


    }
}
