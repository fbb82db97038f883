namespace ElviLor.Enc.Net;

/// <summary>
/// Task helpers of the channel pipeline and the codecs.
/// </summary>
public static class TaskEx
{
    /// <summary>An already completed task.</summary>
    public static Task Completed => Task.CompletedTask;

    /// <summary>A task faulted with <paramref name="exception"/>.</summary>
    public static Task FromException(Exception exception) => Task.FromException(exception);

    /// <summary>Completes <paramref name="source"/> the way <paramref name="task"/> completes.</summary>
    public static void LinkOutcome(this Task task, TaskCompletionSource source)
        => task.ContinueWith(static (t, s) =>
        {
            var tcs = (TaskCompletionSource)s!;
            if (t.IsFaulted)
            {
                tcs.TrySetException(t.Exception!.InnerExceptions);
            }
            else if (t.IsCanceled)
            {
                tcs.TrySetCanceled();
            }
            else
            {
                tcs.TrySetResult();
            }
        }, source, TaskContinuationOptions.ExecuteSynchronously);

    /// <summary>
    /// Completes <paramref name="source"/> the way <paramref name="task"/> completes, with the
    /// task's result when it is a <see cref="Task{T}"/>, else the default value.
    /// </summary>
    public static void LinkOutcome<T>(this Task task, TaskCompletionSource<T> source)
        => task.ContinueWith(static (t, s) =>
        {
            var tcs = (TaskCompletionSource<T>)s!;
            if (t.IsFaulted)
            {
                tcs.TrySetException(t.Exception!.InnerExceptions);
            }
            else if (t.IsCanceled)
            {
                tcs.TrySetCanceled();
            }
            else
            {
                tcs.TrySetResult(t is Task<T> typed ? typed.Result : default!);
            }
        }, source, TaskContinuationOptions.ExecuteSynchronously);

    /// <summary>
    /// Lets <paramref name="task"/> run on without awaiting it; a fault is observed, so it is
    /// never rethrown as an unobserved task exception.
    /// </summary>
    public static void SafeFireAndForget(this Task task)
        => task.ContinueWith(static t => _ = t.Exception,
            TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
}
