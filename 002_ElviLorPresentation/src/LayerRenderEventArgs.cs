/*
 * Event data for a layer render, carrying the rendered width and height as plain read-write
 * properties; OverlayLayerEx fills both before raising LayerRendered.
 */
using System;
using System.Windows;
using System.Security;
using System.Security.Permissions;

namespace ElviLorPresentation
{
    public class LayerRenderEventArgs : System.EventArgs
    {
        #region variables

        private int m_width;
        private int m_height;

        #endregion

        #region properties

        public int Width
        {
            get { return this.m_width; }
            set { this.m_width = value; }
        }

        public int Height
        {
            get { return this.m_height; }
            set { this.m_height = value; }
        }

        #endregion
    }
}
