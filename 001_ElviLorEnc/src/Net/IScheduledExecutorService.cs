using System;
using System.Threading;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net;

/// <summary>
/// Schedule returns a cancellable IScheduledTask, while ScheduleAsync returns a plain Task and is
/// cancelled through a CancellationToken. Every delay is a relative TimeSpan, and each form takes a
/// plain action, one state object, or a context and state pair.
/// </summary>
public interface IScheduledExecutorService : IExecutorService
{
    /// <summary>
    /// Schedule
    /// </summary>
    IScheduledTask Schedule(IRunnable action, TimeSpan delay);

    /// <summary>
    /// Schedule
    /// </summary>
    IScheduledTask Schedule(Action action, TimeSpan delay);

    /// <summary>
    /// Schedule
    /// </summary>
    IScheduledTask Schedule(System.Action<object> action, object state, TimeSpan delay);

    /// <summary>
    /// Schedule
    /// </summary>
    IScheduledTask Schedule(System.Action<object, object> action, object context, object? state, TimeSpan delay);

    /// <summary>
    /// Schedule
    /// </summary>
    Task ScheduleAsync(Action action, TimeSpan delay);

    /// <summary>
    /// Schedule
    /// </summary>
    Task ScheduleAsync(Action action, TimeSpan delay, CancellationToken cancellationToken);

    /// <summary>
    /// Schedule
    /// </summary>
    Task ScheduleAsync(Action<object> action, object? state, TimeSpan delay);

    /// <summary>
    /// Schedule
    /// </summary>
    Task ScheduleAsync(Action<object> action, object? state, TimeSpan delay, CancellationToken cancellationToken);

    /// <summary>
    /// Schedule
    /// </summary>
    Task ScheduleAsync(System.Action<object, object> action, object? context, object? state, TimeSpan delay);

    /// <summary>
    /// Schedule
    /// </summary>
    Task ScheduleAsync(System.Action<object, object> action, object? context, object? state, TimeSpan delay, CancellationToken cancellationToken);
}
