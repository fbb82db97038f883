/*
 * Wraps a native chart held through pointer fields. Factory methods create minimap, tracemap and
 * layer objects, and AddLayer and RemoveLayer keep a dictionary of layers keyed by ID, calling
 * each layer's Init or Release only while a native layer manager exists. Native-call methods
 * return false when no chart pointer is set. Both dispose paths end in Shutdown before the base
 * class is disposed.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace ElviLorPresentation
{
    public partial class ElviLorContext : ContextBase
    {
        /// <summary>
        /// Width and Height return these fields; when a context reports 0, onContextChanged sizes
        /// the chart from the control's actual width or height instead.
        /// </summary>
        internal int mWidth;

        internal int mHeight;

        internal int MaxWidth;

        internal int MaxHeight;

        /// <summary>
        /// Null until a native chart is attached; DragEnd and CalRemove then return false, and
        /// GetRawPointer returns IntPtr.Zero.
        /// </summary>
        internal unsafe _iencx.IElviLor* m_iChart;

        internal unsafe _iencx.IEncLayerMgr* m_iLayerMng;

        internal unsafe _iencx.IEncSettings* m_iEnSetting;

        private Dictionary<uint, IChartLayer> mLayers;

        private List<IntPtr> mPluginLayers;

        private EventHandler mStartupHandler;

        private void Destroy()
        {
            Shutdown();
        }

        private void Cleanup()
        {
            Shutdown();
        }

        public event System.EventHandler OnStartup
        {
            add
            {
                mStartupHandler += value;
            }
            remove
            {
                mStartupHandler -= value;
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void raise_OnStartup(object sender, System.EventArgs args)
        {
            // The delegate is copied to a local before the null test, so an unsubscribe between
            // the test and the call cannot leave it null; subscribers get this context as sender
            // and null as the event args.
            EventHandler handler = mStartupHandler;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        public int Width
        {
            get
            {
                return mWidth;
            }
        }

        public int Height
        {
            get
            {
                return mHeight;
            }
        }

        public EnMiniMapContext CreateMinimap(MinimapOptions options)
        {
            return new EnMiniMapContext(this, options);
        }

        public EnTraceMapContext CreateTracemap(MinimapOptions options)
        {
            return new EnTraceMapContext(this, options);
        }

        public OverlayLayer CreateOverlayLayer(uint id, bool isShow)
        {
            return new OverlayLayer(id, isShow);
        }

        public OwnshipLayer CreateOwnshipLayer(uint id, bool isShow)
        {
            return new OwnshipLayer(id, isShow);
        }

        public SymbolLayer CreateSymbolLayer(uint id, bool isShow)
        {
            return new SymbolLayer(id, isShow);
        }

        public ShapeLayer CreateShapeLayer(uint id, bool isShow)
        {
            return new ShapeLayer(id, isShow);
        }

        public EncLayer CreateLayer(uint id, bool isShow)
        {
            return new EncLayer(id, isShow);
        }

        /// <summary>
        /// Returns this so calls can be chained. Init runs before the dictionary insert, so a
        /// duplicate ID makes Dictionary.Add throw ArgumentException after the layer has already
        /// been initialised.
        /// </summary>
        public ElviLorContext AddLayer(IChartLayer layer)
        {
            unsafe
            {
                if (this.m_iLayerMng != null)
                {
                    layer.Init(this);
                }
            }
            this.mLayers.Add(layer.ID, layer);
            return this;
        }

        /// <summary>
        /// Matches by ID alone, so any layer object with the same ID removes the stored one; an
        /// unknown ID does nothing and still returns this.
        /// </summary>
        public ElviLorContext RemoveLayer(IChartLayer layer)
        {
            if (this.mLayers.ContainsKey(layer.ID))
            {
                unsafe
                {
                    if (this.m_iLayerMng != null)
                    {
                        layer.Release(this);
                    }
                }
                this.mLayers.Remove(layer.ID);
            }
            return this;
        }

        /// <summary>
        /// Returns null for an unknown ID, where the dictionary indexer would throw
        /// KeyNotFoundException.
        /// </summary>
        public IChartLayer FindLayer(uint id)
        {
            if (this.mLayers.ContainsKey(id))
            {
                return this.mLayers[id];
            }
            return null;
        }

        /// <summary>
        /// Always returns true; pointers are only appended, so adding the same pointer twice stores
        /// it twice.
        /// </summary>
        public bool AddPluginLayer(IntPtr ptr)
        {
            this.mPluginLayers.Add(ptr);
            return true;
        }

        /// <summary>
        /// These three shortcuts forward to their overloads with false or 0 as the extra argument.
        /// </summary>
        public bool SetLonLat(Point origin)
        {
            return this.SetLonLat(origin, false);
        }

        public bool ZoomIn()
        {
            return this.ZoomIn(0);
        }

        public bool ZoomOut()
        {
            return this.ZoomOut(0);
        }

        /// <summary>
        /// True only when the native call returns exactly 1; any other result, or a missing chart,
        /// gives false.
        /// </summary>
        public unsafe bool DragEnd()
        {
            _iencx.IElviLor* chart = this.m_iChart;
            if (chart == null)
            {
                return false;
            }
            return EncNative.ChartDragEnd(chart) == 1;
        }

        public unsafe bool CalRemove()
        {
            _iencx.IElviLor* chart = this.m_iChart;
            if (chart == null)
            {
                return false;
            }
            return EncNative.ChartCalRemove(chart) == 1;
        }

        public unsafe IntPtr GetRawPointer()
        {
            return (IntPtr)this.m_iChart;
        }

        public unsafe IntPtr GetLayerMng()
        {
            return (IntPtr)this.m_iLayerMng;
        }

        /// <summary>
        /// On the disposing path, the return inside try skips the finaliser path, and the finally
        /// still runs base.Dispose(true) even if Shutdown throws. Both paths call Shutdown, through
        /// Destroy or Cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    Destroy();
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            try
            {
                Cleanup();
            }
            finally
            {
                base.Dispose(false);
            }
        }
    }
}
