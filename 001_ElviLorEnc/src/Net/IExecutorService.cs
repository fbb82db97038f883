using System.Threading;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net;

/// <summary>
/// Adds shutdown and termination state, plus submission of functions whose result comes back as a
/// Task.
/// </summary>
public interface IExecutorService : IExecutor
{
    /// <summary>
    /// Is shutdown
    /// </summary>
    bool IsShutdown { get; }

    /// <summary>
    /// Is termincated
    /// </summary>
    bool IsTerminated { get; }

    /// <summary>
    /// Submit Async func
    /// </summary>
    Task<T> SubmitAsync<T>(System.Func<T> task);

    /// <summary>
    /// Submit async func
    /// </summary>
    Task<T> SubmitAsync<T>(System.Func<T> task, System.Threading.CancellationToken cancellationToken);

    /// <summary>
    /// Submit async
    /// </summary>
    Task<T> SubmitAsync<T>(System.Func<object, T> task, object? state);

    /// <summary>
    /// Submit task
    /// </summary>
    Task<T> SubmitAsync<T>(System.Func<object, T> task, object? state,
        System.Threading.CancellationToken cancellationToken);

    /// <summary>
    /// Submit async
    /// </summary>
    Task<T> SubmitAsync<T>(System.Func<object, object?, T> task, object? context, object? state);

    /// <summary>
    /// Context and state overloads mirror IExecutor, and each submit form has a variant taking a
    /// CancellationToken.
    /// </summary>
    Task<T> SubmitAsync<T>(System.Func<object, object?, T> task, object? context, object? state,
        CancellationToken cancellationToken);
}
