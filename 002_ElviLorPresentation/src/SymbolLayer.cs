/*
 * Symbol layer that keeps a native symbol-layer pointer; its constructor only forwards the id and
 * show flag to the base layer.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using ElviLorPresentation.Dump;
using System.Windows.Interop;

namespace ElviLorPresentation
{
    public class SymbolLayer : EncLayer
    {
        unsafe _iencx.IEncSymbolLayer* m_iSymbol;

        #region Constructor / Destructor
        public SymbolLayer(uint id, bool isShow)
            :base(id, isShow)
        {

        }
        #endregion
    }
}
