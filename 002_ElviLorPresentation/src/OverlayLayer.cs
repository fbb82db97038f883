/*
 * Overlay layer that adds a native overlay pointer to the base layer; its constructor only passes
 * the id and show flag on to the base.
 */
using System.Windows;
using System.Windows.Controls;
using ElviLorPresentation.Dump;
using System.Windows.Interop;
using System.Security;

using System.Windows.Threading;

namespace ElviLorPresentation
{
    public partial class OverlayLayer : EncLayer
    {
        unsafe protected _iencx.IEncOverlayLayer* m_iOverlay;

        #region Constructor / Destructor

        public OverlayLayer(uint id, bool isShow) :
            base(id, isShow)
        {
        }
        #endregion
    }
}
