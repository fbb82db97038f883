using System;
using System.Windows;

namespace ElviLorPresentation
{
    public enum UnitType : short
    {
        M,
        Km,
        NM
    }

    public enum TextPosition : short
    {
        MIDDLE
    }

    public enum TrackType : short
    {
        Surface,
        Air
    }

    public enum RotationMode : short
    {
        None
    }

    public enum PointExt : short
    {
        Rect
    }

    public enum ObjType : short
    {
        None
    }

    public enum FindMode : short
    {
        ID
    }

    public enum CoordType : short
    {
        WGS84
    }

    public enum RangeCircleMode : short
    {
        POSITION
    }

    public enum RadarScanType : short
    {
        Sector
    }

    public enum ScreenPosition : short
    {
        RightBottom
    }

    [Flags]
    public enum SymbolExtensionFlags : short
    {
        None = 0
    }

    public enum TrackDisplayType : short
    {
        Point
    }

    public enum TrackLineType : short
    {
        Speed
    }

    /// <summary>
    /// Raised by a context each time the engine has changed its view; the views then render.
    /// </summary>
    public delegate void ChartUpdatedHandler(object sender, EventArgs e);

    public delegate void LayerRenderEvent(object sender, LayerRenderEventArgs e);

    /// <summary>
    /// Called by the engine when it draws a layer, with the size drawn in pixels.
    /// </summary>
    public delegate void LayerRenderHandler(int width, int height);

    public delegate void ChartProgressHandler(object sender, int progress);

    public delegate void ChartProgressCallback(int progress);

    /// <summary>
    /// A mouse handler: Init hooks a view's events, Release unhooks them.
    /// </summary>
    public interface IChartHandler
    {
        void Init(object source);

        void Release(object source);
    }

    /// <summary>
    /// A layer that a context adds to its engine (Init) and removes from it (Release).
    /// </summary>
    public interface IChartLayer
    {
        uint ID { get; }

        bool Init(ElviLorContext context);

        bool Release(ElviLorContext context);
    }

    public interface IChartObject
    {
        uint ID { get; }

        int Order { get; }
    }

    public interface IChartLabel
    {
    }

    public interface IChartLayerEditor
    {
        uint End();

        bool Remove();

        bool RemovePoint();
    }

    public interface IEncEdges
    {
        Point[] Edges { get; set; }

        IEncEdges SetEdges(params Point[] points);
    }

    /// <summary>
    /// Drawing style handed to the engine with an object or an option; no member of it is read yet.
    /// </summary>
    public class EncPaint
    {
    }
}

// Named by using directives of some files; no type of them is used.
namespace ElviLorPresentation.Dump { }
namespace ElviLorLib { }
