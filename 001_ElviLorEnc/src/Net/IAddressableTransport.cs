namespace ElviLor.Enc.Net;

/// <summary>
/// Represents a transport capable of addressing specific endpoints for message delivery.
/// </summary>
/// <remarks>
/// Implementations of this interface enable clients to write messages directly to a designated remote endpoint,
/// rather than relying on implicit or pre-established connection state. This is particularly useful for scenarios
/// requiring dynamic addressing, such as multi-destination communication patterns or client-server architectures
/// where the destination varies per message. The <paramref name="message"/> parameter allows zero-copy transmission
/// of data, enhancing performance for high-volume or latency-sensitive applications.
/// </remarks>
public interface IAddressableTransport
{
    /// <summary>
    /// Sends a message to the given remote endpoint without a prior connect. The memory must stay
    /// valid until the write has consumed it.
    /// </summary>
    void WriteTo(ReadOnlyMemory<byte> message, System.Net.EndPoint remote);
}
