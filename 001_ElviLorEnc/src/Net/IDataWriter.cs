using System;

using Rti.Dds.Publication;
using Rti.Dds.Domain;

namespace ElviLor.Enc.Net;

/// <summary>
/// Write and Flush return an IDataWriter, so calls can be chained.
/// </summary>
public interface IDataWriter
{
    AnyDataWriter Writer { get; }

    IDataWriter Write(object message);
    IDataWriter Flush();

    IDataWriter WriteAndFlush(object message);
    IDataWriter Write<T>(T message) where T : class, IEquatable<T>;
    IDataWriter WriteAndFlush<T>(T message) where T : class, IEquatable<T>;
    /// <summary>
    /// Takes a bound on how long to wait for asynchronous publishing.
    /// </summary>
    void WaitForAsynchronousPublishing(TimeSpan duration);
}

/// <summary>
/// Provides a generic interface for writing instances of a specific type to a data stream, supporting instance
/// registration and tracking.
/// </summary>
/// <remarks>IDataWriter<T> enables explicit registration of instances before writing, allowing for advanced
/// scenarios such as change tracking, batching, or association with identifiers. This is particularly useful in
/// distributed or messaging systems where instance identity and lifecycle management are required. Inherits from
/// IDataWriter, so all base writing operations are also available.</remarks>
/// <typeparam name="T">The type of data that can be written. Must be a reference type that implements IEquatable<T>.</typeparam>
public interface IDataWriter<T> : IDataWriter where T : class, IEquatable<T>
{
    /// <summary>
    /// Registers an instance before writing and returns a sample handle through the out parameter.
    /// Returning the writer allows chained calls.
    /// </summary>
    IDataWriter<T> RegisterInstance(T message, out ISampleData<T> sample);

    /// <summary>
    /// Writes the message directly, without a prior registration handle.
    /// </summary>
    IDataWriter<T> Write(T message);

    /// <summary>
    /// Writes through a sample obtained from RegisterInstance, so that sample's write parameters
    /// can apply.
    /// </summary>
    IDataWriter<T> Write(ISampleData<T> data);
}
