// Stand-in for the native chart engine (EncNative): it does not draw a chart. A chart, minimap or
// tracemap is a view with a centre, a scale and a size; screen points map to longitude/latitude on
// a flat grid, copied pixels are one background colour, and each call that changes a view calls
// the update callback given at creation. Handles are opaque allocations; 1 means success.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ElviLorPresentation;

internal static unsafe class EncNative
{
    /// <summary>
    /// Background colour of every copied pixel, Bgra32.
    /// </summary>
    private const uint Background = 0xFFB5D0E8;

    private class View
    {
        public Action Updated;
        public double Lon = 127;
        public double Lat = 34;
        // Degrees per pixel.
        public double Scale = 0.01;
        public int Width;
        public int Height;
        public bool IsDragging;
        public double DragX;
        public double DragY;
        public double DragLon;
        public double DragLat;
        // Only a chart has a layer manager and layers.
        public IntPtr LayerMgr;
        public List<Layer> Layers = new List<Layer>();
    }

    private class Layer
    {
        public IntPtr Handle;
        public View Chart;
        public uint Id;
        public bool IsShow;
        public List<IntPtr> Objects = new List<IntPtr>();
        public LayerRenderHandler Render;
    }

    private static readonly Dictionary<IntPtr, object> handles = new Dictionary<IntPtr, object>();

    private static IntPtr Add(object state)
    {
        IntPtr handle = (IntPtr)NativeMemory.AllocZeroed(1);
        handles.Add(handle, state);
        return handle;
    }

    private static T Get<T>(void* handle) where T : class
    {
        object state;
        handles.TryGetValue((IntPtr)handle, out state);
        return state as T;
    }

    private static void Remove(IntPtr handle)
    {
        if (handles.Remove(handle))
        {
            NativeMemory.Free((void*)handle);
        }
    }

    private static int Changed(View view)
    {
        if (view == null)
        {
            return 0;
        }
        view.Updated?.Invoke();
        return 1;
    }

    private static int Copy(View view, byte* buffer, uint stride, uint height)
    {
        if (view == null || buffer == null)
        {
            return 0;
        }
        uint rows = Math.Min(height, (uint)view.Height);
        int pixels = (int)(Math.Min(stride, (uint)view.Width * 4) / 4);
        for (uint y = 0; y < rows; y++)
        {
            new Span<uint>(buffer + y * stride, pixels).Fill(Background);
        }
        return 1;
    }

    private static IntPtr CreateMap(_iencx.IElviLor* chart, MinimapOptions options, Action updated)
    {
        if (Get<View>(chart) == null)
        {
            return IntPtr.Zero;
        }
        return Add(new View { Updated = updated, Lon = options.lon, Lat = options.lat, Width = options.width, Height = options.height });
    }

    // Chart

    public static _iencx.IElviLor* ChartCreate(Action updated)
    {
        View chart = new View { Updated = updated };
        chart.LayerMgr = Add(chart);
        return (_iencx.IElviLor*)Add(chart);
    }

    public static _iencx.IEncLayerMgr* ChartGetLayerMgr(_iencx.IElviLor* chart)
    {
        View view = Get<View>(chart);
        return view == null ? null : (_iencx.IEncLayerMgr*)view.LayerMgr;
    }

    public static void ChartDestroy(_iencx.IElviLor* chart)
    {
        View view = Get<View>(chart);
        if (view != null)
        {
            foreach (Layer layer in view.Layers)
            {
                Remove(layer.Handle);
            }
            Remove(view.LayerMgr);
            Remove((IntPtr)chart);
        }
    }

    public static int ChartSetSize(_iencx.IElviLor* chart, int width, int height)
    {
        View view = Get<View>(chart);
        if (view != null)
        {
            view.Width = width;
            view.Height = height;
        }
        return Changed(view);
    }

    /// <summary>
    /// Fills the buffer, then lets each shown layer with a render handler draw over it.
    /// </summary>
    public static int ChartCopy(_iencx.IElviLor* chart, byte* buffer, uint stride, uint height)
    {
        View view = Get<View>(chart);
        int result = Copy(view, buffer, stride, height);
        if (result == 1)
        {
            foreach (Layer layer in view.Layers.ToArray())
            {
                if (layer.IsShow && layer.Render != null)
                {
                    layer.Render(view.Width, view.Height);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// The stand-in does not animate: the view moves at once.
    /// </summary>
    public static int ChartSetLonLat(_iencx.IElviLor* chart, double lon, double lat, bool isAnimated)
    {
        View view = Get<View>(chart);
        if (view != null)
        {
            view.Lon = lon;
            view.Lat = lat;
        }
        return Changed(view);
    }

    /// <summary>
    /// Each step halves (zoom in, steps above 0) or doubles (zoom out) the degrees per pixel.
    /// </summary>
    public static int ChartZoom(_iencx.IElviLor* chart, int steps)
    {
        View view = Get<View>(chart);
        if (view != null)
        {
            view.Scale /= Math.Pow(2, steps);
        }
        return Changed(view);
    }

    public static int ChartXY2LL(_iencx.IElviLor* chart, double x, double y, out double lon, out double lat)
    {
        View view = Get<View>(chart);
        if (view == null || view.Width <= 0 || view.Height <= 0)
        {
            lon = 0;
            lat = 0;
            return 0;
        }
        lon = view.Lon + (x - view.Width / 2.0) * view.Scale;
        lat = view.Lat - (y - view.Height / 2.0) * view.Scale;
        return 1;
    }

    public static int ChartMoveXY(_iencx.IElviLor* chart, int x, int y)
    {
        double lon;
        double lat;
        if (ChartXY2LL(chart, x, y, out lon, out lat) != 1)
        {
            return 0;
        }
        return ChartSetLonLat(chart, lon, lat, false);
    }

    public static int ChartDragBegin(_iencx.IElviLor* chart, double x, double y)
    {
        View view = Get<View>(chart);
        if (view == null)
        {
            return 0;
        }
        view.IsDragging = true;
        view.DragX = x;
        view.DragY = y;
        view.DragLon = view.Lon;
        view.DragLat = view.Lat;
        return 1;
    }

    /// <summary>
    /// The map follows the pointer: the centre moves against the distance from the drag start.
    /// </summary>
    public static int ChartDragMove(_iencx.IElviLor* chart, double x, double y)
    {
        View view = Get<View>(chart);
        if (view == null || !view.IsDragging)
        {
            return 0;
        }
        view.Lon = view.DragLon - (x - view.DragX) * view.Scale;
        view.Lat = view.DragLat + (y - view.DragY) * view.Scale;
        return Changed(view);
    }

    public static int ChartDragEnd(_iencx.IElviLor* chart)
    {
        View view = Get<View>(chart);
        if (view == null || !view.IsDragging)
        {
            return 0;
        }
        view.IsDragging = false;
        return Changed(view);
    }

    /// <summary>
    /// The stand-in keeps no distance calculation, so there is nothing to remove but the redraw.
    /// </summary>
    public static int ChartCalRemove(_iencx.IElviLor* chart)
    {
        return Changed(Get<View>(chart));
    }

    // Layers

    public static _iencx.IEncLayer* LayerCreate(_iencx.IEncLayerMgr* layerMgr, uint id, bool isShow)
    {
        View chart = Get<View>(layerMgr);
        if (chart == null)
        {
            return null;
        }
        Layer layer = new Layer { Chart = chart, Id = id, IsShow = isShow };
        layer.Handle = Add(layer);
        chart.Layers.Add(layer);
        Changed(chart);
        return (_iencx.IEncLayer*)layer.Handle;
    }

    public static int LayerDestroy(_iencx.IEncLayerMgr* layerMgr, _iencx.IEncLayer* layer)
    {
        View chart = Get<View>(layerMgr);
        Layer found = Get<Layer>(layer);
        if (chart == null || found == null || !chart.Layers.Remove(found))
        {
            return 0;
        }
        Remove(found.Handle);
        return Changed(chart);
    }

    public static uint LayerGetId(_iencx.IEncLayer* layer)
    {
        Layer found = Get<Layer>(layer);
        return found == null ? uint.MaxValue : found.Id;
    }

    /// <summary>
    /// Returns the object's ID, its index in the layer; uint.MaxValue when the layer is unknown.
    /// </summary>
    public static uint LayerAddObject(_iencx.IEncLayer* layer, void* obj)
    {
        Layer found = Get<Layer>(layer);
        if (found == null)
        {
            return uint.MaxValue;
        }
        found.Objects.Add((IntPtr)obj);
        Changed(found.Chart);
        return (uint)(found.Objects.Count - 1);
    }

    public static int LayerSetRenderHandler(_iencx.IEncLayer* layer, LayerRenderHandler handler)
    {
        Layer found = Get<Layer>(layer);
        if (found == null)
        {
            return 0;
        }
        found.Render = handler;
        return 1;
    }

    /// <summary>
    /// The edit calls of EncLayerEditor. The stand-in keeps no edit in progress: each succeeds on a
    /// layer the engine holds and redraws its chart.
    /// </summary>
    private static int Edit(EncLayer layer)
    {
        Layer found = Get<Layer>(layer.m_iLayer);
        return found == null ? 0 : Changed(found.Chart);
    }

    public static uint LayerEnd(EncLayer layer)
    {
        return (uint)Edit(layer);
    }

    public static int LayerRemove(EncLayer layer)
    {
        return Edit(layer);
    }

    public static int LayerRemovePoint(EncLayer layer)
    {
        return Edit(layer);
    }

    // Minimap and tracemap: views of their own, sized and centred by the options.

    public static _iencx.IEncMinimap* MinimapCreate(_iencx.IElviLor* chart, MinimapOptions options, Action updated)
    {
        return (_iencx.IEncMinimap*)CreateMap(chart, options, updated);
    }

    public static void MinimapDestroy(_iencx.IEncMinimap* minimap)
    {
        Remove((IntPtr)minimap);
    }

    /// <summary>
    /// The stand-in draws neither ownship nor tracks, so the flags are not kept.
    /// </summary>
    public static int MinimapSetShow(_iencx.IEncMinimap* minimap, bool isShow, bool isOwnship, bool isTrack)
    {
        return Changed(Get<View>(minimap));
    }

    public static int MinimapMove(_iencx.IEncMinimap* minimap, double lon, double lat, bool isAnimated)
    {
        View view = Get<View>(minimap);
        if (view != null)
        {
            view.Lon = lon;
            view.Lat = lat;
        }
        return Changed(view);
    }

    public static int MinimapCopy(_iencx.IEncMinimap* minimap, byte* buffer, uint stride, uint height)
    {
        return Copy(Get<View>(minimap), buffer, stride, height);
    }

    public static _iencx.IEncTracemap* TracemapCreate(_iencx.IElviLor* chart, MinimapOptions options, Action updated)
    {
        return (_iencx.IEncTracemap*)CreateMap(chart, options, updated);
    }

    public static void TracemapDestroy(_iencx.IEncTracemap* tracemap)
    {
        Remove((IntPtr)tracemap);
    }

    public static int TracemapCopy(_iencx.IEncTracemap* tracemap, byte* buffer, uint stride, uint height)
    {
        return Copy(Get<View>(tracemap), buffer, stride, height);
    }
}
