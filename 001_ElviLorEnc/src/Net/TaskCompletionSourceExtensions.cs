namespace ElviLor.Enc.Net;

public static class TaskCompletionSourceExtensions
{
    private static TaskCompletionSource CreateVoidTcs()
    {
        // Completed once at startup, so the shared Void instance always reports success.
        var tcs = new TaskCompletionSource();
        tcs.TryComplete();
        return tcs;
    }

    /// <summary>
    /// TaskCompletionSource를 완료합니다. (<c>SetResult()</c>는 이미 완료된 경우 예외를 냄)
    /// 이미 완료된 상태라면 false를 반환합니다.
    /// </summary>
    public static bool TryComplete(this TaskCompletionSource source) => source.TrySetResult();

    /// <summary>
    /// TaskCompletionSource를 완료합니다. (<c>SetResult()</c>는 이미 완료된 경우 예외를 냄)
    /// 이미 완료된 상태라면 false를 반환합니다.
    /// </summary>
    public static bool TryComplete<T>(this TaskCompletionSource<T> source)
        => source.TrySetResult(default!);

    public static void Complete(this TaskCompletionSource source) => source.SetResult();

    public static void Complete<T>(this TaskCompletionSource<T> source)
        => source.SetResult(default!);

    public static bool SetUnCancellable(this TaskCompletionSource source)
    {
        return true;
    }
    public static bool SetUnCancellable<T>(this TaskCompletionSource<T> source)
    {
        return true;
    }

    /// <summary>
    /// 이미 완료된 void TaskCompletionSource 입니다.
    /// </summary>
    public static readonly TaskCompletionSource Void = CreateVoidTcs();
}
