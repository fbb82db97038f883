namespace ElviLor.Enc.Net;

/// <summary>
/// Represents an instance of DDS (Data Distribution Service) that can be disposed of and supports lookup entity
/// configuration.
/// </summary>
/// <remarks>Implementations of this interface manage resources associated with DDS instances, including proper
/// cleanup when the instance is no longer needed. The IsLookupEntity property allows clients to determine if the
/// instance supports lookup operations against DDS entities. Callers should ensure that Dispose is called to release
/// unmanaged resources when the instance is no longer required.</remarks>
public interface IDdsInstance : IDisposable
{
    /// <summary>
    /// Gets a value indicating whether the entity is a lookup entity.
    /// </summary>
    bool IsLookupEntity { get; }
}
