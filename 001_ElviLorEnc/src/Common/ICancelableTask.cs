/*
 * Contract for running cancellable asynchronous work, with or without a result, and cancelling it
 * synchronously or asynchronously.
 */
namespace ElviLor.Enc.Common;

public interface ICancelableTask
{
    bool IsRunning { get; }

    Task<TResult> RunAsync<TResult>(Func<CancellationToken, Task<TResult>> action, CancellationToken token = default);

    Task RunAsync(Func<CancellationToken, Task> action, CancellationToken token = default);

    Task CancelAsync();

    bool Cancel();
} 
