using System;

using Rti.Dds.Publication;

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
