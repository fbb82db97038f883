/*
 * Routes work to an event executor: when the calling thread already is the executor's loop thread
 * the work runs inline, otherwise it is queued with execution-context flow suppressed, or sent to
 * the thread pool when no executor exists. The InvokeLater methods fire and forget, logging
 * thread-pool failures through Trace. The InvokePromise methods report outcomes through a task
 * completion source, failing it when arguments are missing or submission throws.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net;

/// <summary>
/// 이벤트 루프나 실행기에 작업을 안전하게 제출하는 확장 메서드를 제공합니다.
/// 호출한 스레드가 이미 이벤트 루프 스레드면 즉시 실행하고,
/// 아니면 실행기나 스레드 풀로 보냅니다. (호출한 쪽이 끝까지 기다리지 않습니다)
/// </summary>
public static class Operation
{
    /// <summary>
    /// Suppressing flow means work queued during executeOp does not capture the caller's
    /// ExecutionContext, such as AsyncLocal values; suppression is taken only when not already
    /// active, because SuppressFlow throws when flow is already suppressed, and the finally
    /// restores flow only if this call suppressed it.
    /// </summary>
    public static T DoSuppressOperation<T>(this Func<T> executeOp)
    {
        AsyncFlowControl? asyncControl = null;
        try
        {
            if (!ExecutionContext.IsFlowSuppressed())
            {
                asyncControl = ExecutionContext.SuppressFlow();
            }
            return executeOp();
        }
        finally
        {
            if (asyncControl.HasValue)
            {
                asyncControl.Value.Dispose();
            }
        }

    }
    public static void DoSuppressOperation(this Action executeOp)
    {
        AsyncFlowControl? asyncControl = null;
        try
        {
            if (!ExecutionContext.IsFlowSuppressed())
            {
                asyncControl = ExecutionContext.SuppressFlow();
            }
            executeOp();
        }
        finally
        {
            if (asyncControl.HasValue)
            {
                asyncControl.Value.Dispose();
            }
        }
    }

    public static void InvokeLater(this IEventExecutor executor, Action executeOp)
    {
        // On the loop thread the action runs synchronously, so its exceptions reach the caller
        // directly.
        if (executor != null && executor.IsEventLoop)
        {
            executeOp();
        }
        else
        {
            // Queuing happens inside DoSuppressOperation so neither the executor nor the thread
            // pool captures the caller's context.
            DoSuppressOperation(() =>
            {
                if (executor == null)
                {
                    RunObserved(executeOp);
                }
                else
                {
                    executor.Execute(executeOp);
                }
            });
        }
    }

    public static void InvokeLater(this IEventLoop eventLoop, Action executeOp)
    {
        if (eventLoop != null && eventLoop.IsEventLoop)
        {
            executeOp();
        }
        else
        {
            DoSuppressOperation(() =>
            {
                if (eventLoop == null)
                {
                    RunObserved(executeOp);
                }
                else
                {
                    eventLoop.Execute(executeOp);
                }
            });
        }
    }

    private static void RunObserved(Action executeOp)
    {
            // The continuation runs only when the action faults and logs its base exception; the
            // returned task is discarded, so callers never see the failure.
            _ = Task.Run(executeOp).ContinueWith(
            (t) => Trace.TraceError($"[Operation] 지연 실행 작업 실패: {t.Exception?.GetBaseException()}"),
            CancellationToken.None,
            TaskContinuationOptions.OnlyOnFaulted,
            TaskScheduler.Default);
    }

    /// <summary>
    /// 비동기 작업을 executor에 제출하고 그 결과를 나타내는 Task를 반환합니다.
    /// executor 또는 function이 null이면 실패한 Task를 반환합니다.
    /// 이미 이벤트 루프 스레드면 작업을 즉시 실행하고, 아니면 executor에 제출합니다.
    /// 제출 직후 executor가 종료된 상태이면 반환되는 Task는 취소됩니다.
    /// </summary>    
    public static Task InvokePromise(this IEventExecutor executor, Func<Task> function)
    {
        // Argument problems come back as faulted tasks rather than thrown exceptions.
        if (executor == null)
        {
            return Task.FromException(new InvalidOperationException("IEventExecutor가 없어 작업을 실행할 수 없습니다."));
        }

        if (function == null)
        {
            return Task.FromException(new ArgumentNullException(nameof(function)));
        }

        if (executor.IsEventLoop)
        {
            Task task;
            try
            {
                task = function();
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }

            // An already completed task is returned as is; a pending one is wrapped in a
            // completion source created with RunContinuationsAsynchronously, so continuations on
            // the returned task are not run inline by whoever completes it.
            if (task.IsCompleted)
            {
                return task;
            }

            var tcs = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            TaskEx.LinkOutcome(task, tcs);
            return tcs.Task;
        }
        else
        {
            var promise = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                // The lambda is static and receives the completion source and function as state
                // arguments, so it captures nothing; an exception thrown by the function faults
                // the promise instead of escaping on the executor thread.
                executor.Execute(static (p, func) =>
                {
                    var tcs = (TaskCompletionSource<int>?)p;
                    try
                    {
                        var t = ((Func<Task>)func)();
                        TaskEx.LinkOutcome(t, tcs!);
                    }
                    catch (Exception e)
                    {
                        tcs?.TrySetException(e);
                    }
                }, promise, function);

                // track external stop anyway
                if(executor.IsTerminated)
                {
                    // If the executor has already terminated after submission, the promise is
                    // cancelled; when the work has already settled it, TrySetCanceled does
                    // nothing.
                    promise.TrySetCanceled();
                }
            }
            catch (Exception e)
            {
                promise.TrySetException(e);
            }

            return promise.Task;
        }                
    }
    /// <summary>
    /// Only failures complete the promise here: a missing task or executor, or an exception from
    /// running or submitting the task, sets the exception and disposes msg when it is disposable;
    /// on success this method leaves the promise untouched.
    /// </summary>
    public static void InvokePromise(this IEventExecutor executor, IRunnable task, TaskCompletionSource promise, object msg)
    {
        // The finally ensures msg is disposed even if completing the promise throws.
        static void failPromise(TaskCompletionSource promise, Exception e, object msg)
        {
            try
            {
                promise.TrySetException(e);
            }
            finally
            {
                if (msg is IDisposable tmsg)
                {
                    tmsg.Dispose();
                }
            }
        }

        if (task == null)
        {
            failPromise(promise, new ArgumentNullException(nameof(task)), msg);
        }
        else if (executor == null)
        {
            failPromise(promise, new InvalidOperationException("IEventExecutor가 없어 작업을 실행할 수 없습니다."), msg);
        }
        else if (executor.IsEventLoop)
        {
            try
            {
                task.Run();
            }
            catch (Exception e)
            {
                failPromise(promise, e, msg);
            }
        }
        else
        {
            try
            {
                executor.Execute(task);
            }
            catch (Exception e)
            {
                failPromise(promise, e, msg);
            }
        }
    }
}
