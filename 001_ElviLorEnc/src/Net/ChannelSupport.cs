/*
 * Names channel settings, holds the settings of one channel, and gathers small channel helpers.
 * ChannelOption.ValueOf pools options in a process-wide dictionary keyed by name.
 * DefaultChannelConfiguration matches options against its AUTO_READ instance by reference and
 * answers only that one. DefaultChannelId wraps a random Guid, and Util completes promises and
 * closes objects so that a second completion or a failed close is logged rather than thrown.
 */
using System.Collections.Concurrent;
using ElviLor.Enc.Common;
using Microsoft.Extensions.Logging;

namespace ElviLor.Enc.Net;

/// <summary>
/// A named channel setting. <see cref="ValueOf{T}(string)"/> hands out one instance per name, so
/// options compare by reference.
/// </summary>
public class ChannelOption(int id, string name) : IConstant
{
    /// <summary>
    /// Shared by every ChannelOption&lt;T&gt; whatever T is, so a name maps to one option of one
    /// type for the life of the process.
    /// </summary>
    private static readonly ConcurrentDictionary<string, ChannelOption> Pool = new();
    /// <summary>
    /// Last id handed out; the first option created gets 1.
    /// </summary>
    private static int _nextId;

    public int Id { get; } = id;

    public string Name { get; } = name;

    /// <summary>
    /// Asking for a name already registered with another T throws InvalidCastException at the cast.
    /// GetOrAdd may run the factory more than once when callers race and keeps one result, so ids
    /// can have gaps.
    /// </summary>
    public static ChannelOption<T> ValueOf<T>(string name)
        => (ChannelOption<T>)Pool.GetOrAdd(name, static n => new ChannelOption<T>(Interlocked.Increment(ref _nextId), n));

    public override string ToString() => Name;
}

public sealed class ChannelOption<T>(int id, string name) : ChannelOption(id, name);

/// <summary>Settings of one channel, read and written through <see cref="ChannelOption{T}"/>.</summary>
public interface IChannelConfiguration
{
    T GetOption<T>(ChannelOption<T> option);

    /// <returns>false when the option is not one this configuration knows.</returns>
    bool SetOption<T>(ChannelOption<T> option, T value);

    bool AutoRead { get; set; }

    IByteBufferAllocator Allocator { get; }

    IRecvByteBufAllocator RecvByteBufAllocator { get; }
}

public class DefaultChannelConfiguration : IChannelConfiguration
{
    /// <summary>
    /// Because ValueOf returns the pooled instance, any ValueOf&lt;bool&gt;("AUTO_READ") call
    /// elsewhere yields this same object.
    /// </summary>
    public static readonly ChannelOption<bool> AutoReadOption = ChannelOption.ValueOf<bool>("AUTO_READ");

    public DefaultChannelConfiguration(IChannel channel) : this(channel, new DefaultRecvByteBufAllocator())
    {
    }

    public DefaultChannelConfiguration(IChannel channel, IRecvByteBufAllocator allocator)
    {
        Channel = channel;
        RecvByteBufAllocator = allocator;
    }

    protected IChannel Channel { get; }

    public bool AutoRead { get; set; } = true;

    public IByteBufferAllocator Allocator { get; set; } = ByteBufferUtil.DefaultAllocator;

    public IRecvByteBufAllocator RecvByteBufAllocator { get; set; }

    /// <summary>
    /// Any option other than AUTO_READ reads as default(T), for example false for a bool or null
    /// for a reference type, without error.
    /// </summary>
    public virtual T GetOption<T>(ChannelOption<T> option)
        => AutoReadOption.Equals(option) ? (T)(object)AutoRead : default!;

    public virtual bool SetOption<T>(ChannelOption<T> option, T value)
    {
        // ChannelOption does not override Equals, so this is reference equality and only the
        // pooled AUTO_READ instance matches.
        if (!AutoReadOption.Equals(option)) return false;
        // The cast through object cannot fail once the option matched, because that instance is a
        // ChannelOption<bool> and so T is bool.
        AutoRead = (bool)(object)value!;
        return true;
    }
}

/// <summary>What a kind of channel can do.</summary>
public sealed class ChannelMetadata(bool hasDisconnect, int defaultMaxMessagesPerRead = 1)
{
    public bool HasDisconnect { get; } = hasDisconnect;

    public int DefaultMaxMessagesPerRead { get; } = defaultMaxMessagesPerRead;
}

/// <summary>Marker of objects that can carry attributes; channels carry none yet.</summary>
public interface IAttributeMap
{
}

public sealed class DefaultChannelId : IChannelId
{
    private readonly Guid _id = Guid.NewGuid();

    public static DefaultChannelId NewInstance() => new();

    /// <summary>
    /// The first 8 of the 32 hex digits of the Guid's N format, so the short texts of two ids can
    /// clash while their long texts differ.
    /// </summary>
    public string AsShortText() => _id.ToString("N")[..8];

    public string AsLongText() => _id.ToString("N");

    /// <summary>
    /// Orders ids by their 32-digit texts, ordinally; a null other sorts first, so the result is
    /// positive.
    /// </summary>
    public int CompareTo(IChannelId? other) => string.CompareOrdinal(AsLongText(), other?.AsLongText());

    public override string ToString() => AsShortText();
}

public class ClosedChannelException : IOException
{
    public ClosedChannelException() : base("The channel is closed.") { }

    public ClosedChannelException(string message, Exception innerException) : base(message, innerException) { }
}

/// <summary>The failures of one operation run on a group of channels.</summary>
public class ChannelGroupException : Exception
{
}

/// <summary>Completes promises and closes channels without letting a failure escape.</summary>
public static class Util
{
    /// <summary>
    /// TrySetResult returns false when the task has already ended in any state; that case is
    /// logged, not thrown, and a null logger skips the log.
    /// </summary>
    public static void SafeSetSuccess(TaskCompletionSource promise, ILogger? logger)
    {
        if (!promise.TrySetResult())
            logger?.LogWarning("Failed to mark a promise as success because it is done already: {Task}", promise.Task);
    }

    public static void SafeSetFailure(TaskCompletionSource promise, Exception cause, ILogger? logger)
    {
        if (!promise.TrySetException(cause))
            logger?.LogWarning(cause, "Failed to mark a promise as failure because it is done already: {Task}", promise.Task);
    }

    /// <summary>
    /// Only a throw raised while CloseAsync starts is caught and logged at Debug; the returned task
    /// is not awaited here, so its later outcome is not observed.
    /// </summary>
    public static void CloseSafe(IClosableUnsafe closable)
    {
        try { closable.CloseAsync(); }
        catch (Exception ex) { DefaultLoggerFactory.CreateLogger(typeof(Util)).LogDebug(ex, "Failed to close {Closable}", closable); }
    }

    public static void CompleteChannelCloseTaskSafely(object? channelObject, Task closeTask)
    {
        // The continuation runs only when closeTask faults and logs its AggregateException.
        // channelObject travels as the state argument, so the static lambda captures nothing.
        closeTask.ContinueWith(static (t, o) => DefaultLoggerFactory.CreateLogger(typeof(Util))
                                    .LogDebug(t.Exception, "Failed to close {Channel}", o),
            channelObject, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
    }
}
