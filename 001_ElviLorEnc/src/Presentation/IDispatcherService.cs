/*
 * Wraps WPF dispatcher access: thread checks, blocking Invoke calls and queued InvokeAsync calls,
 * each taking an optional priority and cancellation token.
 */
namespace ElviLor.Enc.Presentation {
    using System;
    using System.Threading;
    using System.Windows.Threading;

    public interface IDispatcherService {
        bool CheckAccess();
        void VerifyAccess();

        /// <summary>
        /// Only the synchronous Invoke overloads also take an optional timeout.
        /// </summary>
        void Invoke(Action callback, DispatcherPriority? priority = null, CancellationToken? cancellationToken = null, TimeSpan? timeout = null);
        TResult Invoke<TResult>(Func<TResult> callback, DispatcherPriority? priority = null, CancellationToken? cancellationToken = null, TimeSpan? timeout = null);

        /// <summary>
        /// Async variants return the DispatcherOperation, typed when the callback returns a result.
        /// </summary>
        DispatcherOperation InvokeAsync(Action callback, DispatcherPriority? priority = null, CancellationToken? cancellationToken = null);
        DispatcherOperation<TResult> InvokeAsync<TResult>(Func<TResult> callback, DispatcherPriority? priority = null, CancellationToken? cancellationToken = null);
    }
}
