// Stand-in for the native chart engine: its interface types. The chart control only holds them as
// pointers (handles); the state behind each handle is kept in EncNative.
namespace _iencx
{
    public struct IElviLor { }

    public struct IEncLayerMgr { }

    public struct IEncSettings { }

    public struct IEncMinimap { }

    public struct IEncTracemap { }

    public struct IEncLayer { }

    public struct IEncOverlayLayer { }

    public struct IEncShapeLayer { }

    public struct IEncSymbolLayer { }
}
