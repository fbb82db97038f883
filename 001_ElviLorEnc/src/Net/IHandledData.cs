using Rti.Dds.Publication;

namespace ElviLor.Enc.Net;

/// <summary>
/// Represents a handled data object that provides access to write operation parameters and supports flushing changes to
/// a backing store.
/// </summary>
/// <remarks>Implementations of this interface are typically returned by methods that retrieve, manipulate, or
/// manage data records. The Params property allows callers to inspect or modify the parameters associated with write
/// operations. Calling Flush ensures that any pending changes are persisted. Instances of IHandledData are not
/// thread-safe unless otherwise specified by the implementing class.</remarks>
public interface IHandledData : IDisposable
{
    /// <summary>
    /// Write parameters apply to the Write and Flush calls on this object.
    /// </summary>
    WriteParams Params { get; }

    void Write();

    void Flush();
}
