namespace ElviLor.Enc.Net;

public interface ITransport
{
    /// <summary>
    /// Raised when the transport becomes active, indicating that incoming and outgoing data flow 
    /// events are enabled.
    /// </summary>
    event Action<ITransport> Active;

    /// <summary>
    /// Raised when the transport becomes inactive, indicating that incoming and outgoing data flow 
    /// events are disabled.
    /// </summary>
    event Action<ITransport> Inactive;

    /// <summary>
    /// Raised when the channel pipeline encounters an exception during data processing.
    /// </summary>
    event Action<ITransport, Exception> ExceptionCaught;

    /// <summary>
    /// Raised when a user-defined event occurs in the transport and handled by handlers.
    /// </summary>
    event Action<ITransport, object> UserEventTriggered;

    /// <summary>
    /// Raised when the transport receives raw bytes from the underlying connection.
    /// </summary>
    event Action<ITransport, IReadOnlyRentedBuffer<byte>> RawDataReceived;

    /// <summary>
    /// Raised when the transport receives application data sent by the peer.
    /// </summary>
    event Action<ITransport, object> DataReceived;

    /// <summary>
    /// Raised when the active read operation has completed.
    /// </summary>
    event Action<ITransport> ReadCompleted;

    /// <summary>
    /// Raised when the writability state of the transport changes.
    /// </summary>
    event Action<ITransport> WritabilityChanged;

    /// <summary>
    /// Gets the current operational state of the transport.
    /// </summary>
    TransportState State { get; }

    /// <summary>
    /// Gets a value indicating whether the pipeline is open and accepting operations.
    /// </summary>
    bool IsOpen { get; }

    /// <summary>
    /// Gets a value indicating whether the transport is currently active.
    /// </summary>
    bool IsActive { get; }

    /// <summary>
    /// Gets a value indicating whether the pipeline can accept outgoing data.
    /// </summary>
    bool IsWritable { get; }

    /// <summary>
    /// Gets the communications channel associated with this instance.
    /// </summary>
    IChannel Channel { get; }

    /// <summary>
    /// Gets a value indicating whether the transport performs automatic read operations upon activation.
    /// </summary>
    bool AutoRead { get; }

    /// <summary>
    /// Gets the type of data transport channel used for communication.
    /// </summary>
    ChannelType TransportChannelType { get; }

    /// <summary>
    /// Writes the specified sample object to the underlying stream or resource.
    /// </summary>
    /// <param name="sample">The object to be written. Must not be null.</param>
    void Write(object sample);

    /// <summary>
    /// Typed write, constrained to the same sample types as the DDS writers.
    /// </summary>
    void Write<TSample>(TSample sample) where TSample : class, IEquatable<TSample>;

    /// <summary>
    /// Begins an asynchronous read operation by reading data from the underlying stream or device.
    /// </summary>
    /// <param name="readSize">The size, in bytes, of the operation used to read data from the underlying stream or source.</param>
    void Read(int readSize = -1);
}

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
