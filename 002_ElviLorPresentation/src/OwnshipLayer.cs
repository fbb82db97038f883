/*
 * Layer for ownship objects. AddOwnship hands the ownship to the base AddObject and returns its
 * result, and the internal constructor wraps an existing native layer.
 */
using System.Windows;
using System.Windows.Controls;
using ElviLorPresentation.Dump;
using System.Windows.Interop;
using System.Security;

namespace ElviLorPresentation
{
    public class OwnshipLayer : EncLayer
    {
        unsafe internal OwnshipLayer(_iencx.IEncLayer* layer)
            : base(layer)
        { 
        }
        #region Constructors

        public OwnshipLayer(uint id, bool isShow) 
            : base(id, isShow)
        {

        }
        #endregion

        #region methods

        public bool AddOwnship(EncOwnship ownship)
        {
            return AddObject(ownship);
        }
        #endregion
    }
}
