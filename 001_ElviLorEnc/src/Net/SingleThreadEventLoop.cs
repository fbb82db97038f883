/*
 * Runs queued work and channel events on dedicated threads by adapting DotNetty's single-thread
 * executor to the library's own event-loop interfaces. A SingleThreadEventLoop acts as a group of
 * one: it lists only itself as an executor and always hands out itself. Its Schedule calls forward
 * to DotNetty and wrap DotNetty's scheduled task in an adapter. MultithreadEventLoopGroup builds a
 * fixed array of these loops and hands them out in turn through a shared counter. Registration,
 * execution and scheduling on the group each go to the next loop, and shutdown reaches every loop
 * and waits for all of them.
 */
using System.Runtime.CompilerServices;
using DotNetty.Common.Concurrency;

namespace ElviLor.Enc.Net;

/// <summary>
/// An event loop on one dedicated thread, built on DotNetty's single-thread executor: channels
/// registered to it run their I/O events and queued work on that thread, in order.
/// </summary>
public sealed class SingleThreadEventLoop : SingleThreadEventExecutor, IEventLoop
{
    /// <summary>
    /// Given to DotNetty's executor as its breakout interval, 100 ms, for every loop made here.
    /// </summary>
    private static readonly TimeSpan DefaultBreakoutInterval = TimeSpan.FromMilliseconds(100);

    /// <summary>
    /// With no group, Parent stays null; a null name gives the thread the name "EventLoop".
    /// </summary>
    public SingleThreadEventLoop(string? threadName = null) : this(null, threadName)
    {
    }

    public SingleThreadEventLoop(IEventLoopGroup? parent, string? threadName = null)
        : base(threadName ?? "EventLoop", DefaultBreakoutInterval)
    {
        Parent = parent;
    }

    /// <summary>
    /// Hides the base's Parent so it can be typed as the library's group; it is null for a loop
    /// made on its own.
    /// </summary>
    public new IEventLoopGroup? Parent { get; }

    IEventExecutorGroup? Net.IEventExecutor.Parent => Parent;

    /// <summary>
    /// InEventLoop is DotNetty's test of whether the calling thread is this loop's thread.
    /// </summary>
    public bool IsEventLoop => InEventLoop;

    /// <summary>
    /// Being a group of one, the loop lists only itself, and both GetNext methods return this loop.
    /// </summary>
    IEnumerable<IEventLoop> IEventLoopGroup.Executors => [this];

    IEnumerable<Net.IEventExecutor> IEventExecutorGroup.Executors => [this];

    IEventLoop IEventLoopGroup.GetNext() => this;

    Net.IEventExecutor IEventExecutorGroup.GetNext() => this;

    /// <summary>
    /// The channel does the registration itself and is handed this loop.
    /// </summary>
    public Task RegisterAsync(IChannel channel) => channel.RegisterAsync(this);

    /// <summary>
    /// Unwraps the runnable into its Run delegate, so DotNetty's Execute(Action) queues it.
    /// </summary>
    public void Execute(Net.IRunnable task) => Execute(task.Run);

    /// <summary>
    /// Each Schedule overload forwards to DotNetty's Schedule of the same shape and wraps the
    /// returned task in ScheduledTask.
    /// </summary>
    Net.IScheduledTask IScheduledExecutorService.Schedule(Net.IRunnable action, TimeSpan delay)
        => new ScheduledTask(Schedule(action.Run, delay));

    Net.IScheduledTask IScheduledExecutorService.Schedule(Action action, TimeSpan delay)
        => new ScheduledTask(Schedule(action, delay));

    Net.IScheduledTask IScheduledExecutorService.Schedule(Action<object> action, object state, TimeSpan delay)
        => new ScheduledTask(Schedule(action, state, delay));

    Net.IScheduledTask IScheduledExecutorService.Schedule(Action<object, object> action, object context, object? state, TimeSpan delay)
        => new ScheduledTask(Schedule(action, context, state, delay));

    /// <summary>
    /// Exposes a DotNetty scheduled task through the library's interface by forwarding each member
    /// to the inner task.
    /// </summary>
    private sealed class ScheduledTask(DotNetty.Common.Concurrency.IScheduledTask inner) : Net.IScheduledTask
    {
        public bool Cancel() => inner.Cancel();

        public PreciseTimeSpan Deadline => inner.Deadline;

        public Task Completion => inner.Completion;

        /// <summary>
        /// Lets the wrapper be awaited directly, the way the inner task is.
        /// </summary>
        public TaskAwaiter GetAwaiter() => inner.GetAwaiter();
    }
}

/// <summary>A fixed set of event loops, handed out in turn.</summary>
public sealed class MultithreadEventLoopGroup : IEventLoopGroup
{
    /// <summary>
    /// Filled once in the constructor and never resized, so indexing in GetNext stays in range.
    /// </summary>
    private readonly SingleThreadEventLoop[] _loops;
    /// <summary>
    /// Starts at -1 so the first Increment returns 0 and the first GetNext hands out loop 0.
    /// </summary>
    private int _next = -1;

    public MultithreadEventLoopGroup(int loopCount = 0)
    {
        // A count of 0 or less uses one loop per processor, so 8 processors give 8 loops.
        if (loopCount <= 0) loopCount = Environment.ProcessorCount;
        _loops = new SingleThreadEventLoop[loopCount];
        // Each loop gets this group as its Parent and a numbered thread name such as
        // "EventLoop-0".
        for (var i = 0; i < loopCount; i++)
            _loops[i] = new SingleThreadEventLoop(this, $"EventLoop-{i}");
    }

    /// <summary>
    /// Interlocked gives each concurrent caller its own count, so 4 loops are handed out as 0, 1,
    /// 2, 3, 0, and so on. The uint cast keeps the remainder non-negative once the int wraps:
    /// int.MaxValue gives 2147483647 % 3 = 1, then int.MinValue read as 2147483648 gives 2.
    /// </summary>
    public IEventLoop GetNext() => _loops[(uint)Interlocked.Increment(ref _next) % _loops.Length];

    Net.IEventExecutor IEventExecutorGroup.GetNext() => GetNext();

    public IEnumerable<IEventLoop> Executors => _loops;

    IEnumerable<Net.IEventExecutor> IEventExecutorGroup.Executors => _loops;

    /// <summary>
    /// The channel is registered on one loop, chosen in turn, and stays with that loop.
    /// </summary>
    public Task RegisterAsync(IChannel channel) => GetNext().RegisterAsync(channel);

    /// <summary>
    /// These three states are true only once every loop reports them.
    /// </summary>
    public bool IsShuttingDown => _loops.All(l => l.IsShuttingDown);

    public bool IsShutdown => _loops.All(l => l.IsShutdown);

    public bool IsTerminated => _loops.All(l => l.IsTerminated);

    /// <summary>
    /// Task.WhenAll completes when all loops have terminated and faults if any one of them faults.
    /// </summary>
    public Task TerminationCompletion => Task.WhenAll(_loops.Select(l => l.TerminationCompletion));

    public Task ShutdownGracefullyAsync()
    {
        // Starts shutdown on every loop without waiting for each one; the returned task waits for
        // all of them to terminate.
        foreach (var loop in _loops) loop.ShutdownGracefullyAsync();
        return TerminationCompletion;
    }

    public Task ShutdownGracefullyAsync(TimeSpan quietPeriod, TimeSpan timeout)
    {
        foreach (var loop in _loops) loop.ShutdownGracefullyAsync(quietPeriod, timeout);
        return TerminationCompletion;
    }

    // Work handed to the group itself goes to the next loop.
    public void Execute(Net.IRunnable task) => GetNext().Execute(task);
    /// <summary>
    /// Each call picks a new loop, so two calls in a row may run on different threads, with no
    /// order kept between them.
    /// </summary>
    public void Execute(Action<object> action, object? state) => GetNext().Execute(action, state);
    public void Execute(Action action) => GetNext().Execute(action);
    public void Execute(Action<object, object> action, object? context, object? state) => GetNext().Execute(action, context, state);
    public Task<T> SubmitAsync<T>(Func<T> task) => GetNext().SubmitAsync(task);
    public Task<T> SubmitAsync<T>(Func<T> task, CancellationToken cancellationToken) => GetNext().SubmitAsync(task, cancellationToken);
    public Task<T> SubmitAsync<T>(Func<object, T> task, object? state) => GetNext().SubmitAsync(task, state);
    public Task<T> SubmitAsync<T>(Func<object, T> task, object? state, CancellationToken cancellationToken) => GetNext().SubmitAsync(task, state, cancellationToken);
    public Task<T> SubmitAsync<T>(Func<object, object?, T> task, object? context, object? state) => GetNext().SubmitAsync(task, context, state);
    public Task<T> SubmitAsync<T>(Func<object, object?, T> task, object? context, object? state, CancellationToken cancellationToken)
        => GetNext().SubmitAsync(task, context, state, cancellationToken);
    /// <summary>
    /// Returns whatever the chosen loop returns; a SingleThreadEventLoop returns its wrapper around
    /// DotNetty's task.
    /// </summary>
    public Net.IScheduledTask Schedule(Net.IRunnable action, TimeSpan delay) => GetNext().Schedule(action, delay);
    public Net.IScheduledTask Schedule(Action action, TimeSpan delay) => GetNext().Schedule(action, delay);
    public Net.IScheduledTask Schedule(Action<object> action, object state, TimeSpan delay) => GetNext().Schedule(action, state, delay);
    public Net.IScheduledTask Schedule(Action<object, object> action, object context, object? state, TimeSpan delay) => GetNext().Schedule(action, context, state, delay);
    public Task ScheduleAsync(Action action, TimeSpan delay) => GetNext().ScheduleAsync(action, delay);
    public Task ScheduleAsync(Action action, TimeSpan delay, CancellationToken cancellationToken) => GetNext().ScheduleAsync(action, delay, cancellationToken);
    public Task ScheduleAsync(Action<object> action, object? state, TimeSpan delay) => GetNext().ScheduleAsync(action, state, delay);
    public Task ScheduleAsync(Action<object> action, object? state, TimeSpan delay, CancellationToken cancellationToken) => GetNext().ScheduleAsync(action, state, delay, cancellationToken);
    public Task ScheduleAsync(Action<object, object> action, object? context, object? state, TimeSpan delay) => GetNext().ScheduleAsync(action, context, state, delay);
    public Task ScheduleAsync(Action<object, object> action, object? context, object? state, TimeSpan delay, CancellationToken cancellationToken)
        => GetNext().ScheduleAsync(action, context, state, delay, cancellationToken);
}
