/*
 * Shape layer with a native shape-layer pointer and fields for a progress handler and callback.
 * Its Dispose follows the same pattern as the contexts: it picks a release step by the native flag
 * and ends in base disposal.
 */
using System.Windows;
using System.Windows.Controls;
using ElviLorPresentation.Dump;
using System.Windows.Interop;
using System.Security;

namespace ElviLorPresentation
{
    public class ShapeLayer : EncLayer
    {
        unsafe private _iencx.IEncShapeLayer* m_iShapeLayer;
        private ChartProgressHandler mChartProgressHandler;
        private ChartProgressCallback mChartProgressCallback;

        #region Constructor / Destructor
        public ShapeLayer(uint id, bool isShow)
            : base(id, isShow)
        {

        }
        #endregion

        private void OnDestroy()
        {
        }

        private void DisposeRelease()
        {
        }

        protected override bool OnRelease()
        {
            return true;
        }
        #region Destructor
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
                // Placed in finally so base disposal runs even if the chosen release step throws.
                base.Dispose(isNativeDispose);
            }
        }




        #endregion
    }
}
