/*
 * Context for a minimap that keeps a native minimap pointer together with the chart context it
 * belongs to and its options. It offers shortcut overloads, and its teardown reaches
 * DisposeRelease on both disposal paths.
 */
using System.Security;
using System.Windows;

namespace ElviLorPresentation
{
    public partial class EnMiniMapContext : ContextBase
    {
        internal unsafe _iencx.IEncMinimap* m_iMinimap;
        internal ElviLorContext m_context;
        internal MinimapOptions m_options;

        public bool SetShow()
        {
            // Shortcut that passes true for all three flags of the full overload.
            return SetShow(true, true, true);
        }

        /// <summary>
        /// 자원 해제
        /// </summary>
        private void OnDestroy()
        {
            DisposeRelease();
        }

        /// <summary>
        /// 미니맵을 지정한 위치로 옮긴다.
        /// </summary>
        /// <param name="origin"></param>
        /// <returns></returns>
        public bool Move(System.Windows.Point origin)
        {
            return Move(origin, false);
        }

        public ElviLorContext GetChartContext()
        {
            return m_context;
        }

        /// <summary>
        /// 소멸함수
        /// </summary>
        protected override void Dispose(bool isNativeDispose)
        {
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
                // Runs in finally so the base class still disposes even when the release step
                // throws.
                base.Dispose(isNativeDispose);
            }
        }


    }
}
