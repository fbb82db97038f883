using Microsoft.Extensions.Logging;

namespace ElviLor.Enc.Net
{
    /// <summary>
    /// Flag values are powers of two so types can be combined, with All covering every transport.
    /// </summary>
    [Flags]
    public enum ChannelType
    {
        None = 0,
        Tcp = 1,
        Udp = 2,
        Dds = 4,
        Serial = 8,
        All = Tcp | Udp | Dds | Serial
    }

    public interface IChannel : IWritable, IClosable, IAttributeMap, IComparable<IChannel>
    {
        /// <summary>
        /// Returns the globally unique identifier of this <see cref="IChannel"/>.
        /// </summary>
        IChannelId Id { get; }
        /// <summary>
        /// Return the ChannelType of this {@link Channel}
        /// </summary>
        ChannelType ChannelType { get; }

        /// <summary>
        /// Returns the <see cref="IByteBufferAllocator"/> which will be used to allocate
        /// when allocating buffers.
        /// </summary>
        IByteBufferAllocator Allocator { get; }

        /// <summary>
        /// Returns the <see cref="IEventLoop"/> which is handled by this <see cref="Channel"/>.
        /// </summary>
        IEventLoop EventLoop { get; }

        /// <summary>
        /// Returns the parent of this channel group.
        /// </summary>
        IChannel Parent { get; }

        /// <summary>
        /// Returns <c>true</c>
        /// if the <see cref="Channel"/> is active and so connected.
        /// </summary>
        bool Active { get; }
        bool Registered { get; }

        /// <summary>
        /// Returns <c>true</c> if and only if the I/O thread will perform the requested write operation immediately.
        /// Any write requests made when this method returns <c>false</c> are queued until the I/O thread is ready to
        /// process the queued write requests.
        /// </summary>
        bool IsWritable { get; }

        /// <summary>
        /// Unsafe
        /// </summary>
        IChannelUnsafe Unsafe { get; }

        IChannelPipeline Pipeline { get; }
        IChannelConfiguration Configuration { get; }
        ChannelMetadata Metadata { get; }

        Task RegisterAsync(IEventLoop eventLoop);
        Task DeregisterAsync();
        Task StartAsync();
        Task StopAsync();
    }
    /// <summary>
    /// A named set of channels whose operations run on every member or on those the matcher
    /// selects.
    /// </summary>
    public interface IChannelGroup : ICollection<IChannel>, IComparable<IChannelGroup>
    {
        string Name { get; }
        IChannel? Find(IChannelId id);

        Task WriteAsync(object message);
        Task WriteAsync(object message, IChannelMatcher matcher);

        IChannelGroup Flush();
        IChannelGroup Flush(IChannelMatcher matcher);

        Task WriteAndFlushAsync(object message);
        Task WriteAndFlushAsync(object message, IChannelMatcher matcher);

        Task StartAsync();
        Task StartAsync(IChannelMatcher matcher);

        Task StopAsync();
        Task StopAsync(IChannelMatcher matcher);

        Task DeregisterAsync();
        Task DeregisterAsync(IChannelMatcher matcher);
    }
    public interface IChannelBootstrapper : IDisposable
    {
        Task StartAsync();
        Task StopAsync();
    }
    /// <summary>
    /// Tracks the per-channel tasks of one group operation and the failures they produced.
    /// </summary>
    public interface IChannelGroupTaskCompletionSource : IEnumerator<Task>, IDisposable
    {
        IChannelGroup Group { get; }

        ChannelGroupException Cause { get; }

        Task Find(IChannel channel);

        /// <summary>
        /// Returns {@code true} if and only if some operations succeededs and others failed
        /// </summary>
        bool IsPartialSucess();

        /// <summary>
        /// Returns {@code true} if and only if all operations succeeded and no failures
        /// </summary>
        bool IsSucess();

        /// <summary>
        /// Returns {@code true} if and only if all operations failed and none succeeded
        /// </summary>
        bool IsPartialFailure();
    }
}
