/*
 * Contract for running an action that receives a cancellation token, with a running flag and both
 * asynchronous and synchronous cancellation.
 */
namespace ElviLor.Enc.Presentation {
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    public interface ICancelableTask {
        bool IsRunning { get; }

        Task<TResult> RunAsync<TResult>(Func<CancellationToken, Task<TResult>> action, CancellationToken token = default);
        Task RunAsync(Func<CancellationToken, Task> action, CancellationToken token = default);
        Task CancelAsync();
        bool Cancel();
    }
}
