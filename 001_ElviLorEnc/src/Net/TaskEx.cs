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
}
