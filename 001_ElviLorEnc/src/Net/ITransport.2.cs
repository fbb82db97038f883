namespace ElviLor.Enc.Net;

/// <summary>
/// Defines a transport mechanism for writing data to the underlying channel.
/// </summary>
/// <typeparam name="TTransport">The concrete type of the transport implementation.</typeparam>
public interface ITransport<TTransport> : ITransport where TTransport : ITransport<TTransport>
{
    /// <summary>
    /// Flushes any buffered data to the underlying output stream or sink.
    /// </summary>
    /// <remarks>
    /// Call <see cref="Flush"/> to ensure that all pending data is transmitted immediately. 
    /// This is useful 
    /// - after batching multiple write operations  
    /// - before expecting a response  
    /// - during connection management or user-triggered events.
    /// </remarks>
    void Flush();

    /// <summary>
    /// Writes the specified raw message to the underlying channel.
    /// </summary>
    void Write(ReadOnlyMemory<byte> message);
}
