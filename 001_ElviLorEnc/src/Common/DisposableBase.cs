using System;
using System.Text;

namespace ElviLor.Enc.Common;

/// <summary>
/// IDisposable 패턴 구현을 위한 베이스 클래스
/// </summary>
public abstract class DisposableBase : IDisposable, IAsyncDisposable
{
    private int _disposed = 0;

    /// <summary>
    /// 이미 Dispose되었는지 확인 (원자적으로 안전)
    /// </summary>
    public bool IsDisposed => Volatile.Read(ref _disposed) != 0;

    /// <summary>
    /// 소멸자: Dispose를 호출하지 않았을 경우 정리
    /// </summary>
    ~DisposableBase()
    {
        if (TryBeginDispose())
        {
            // From the finalizer, only unmanaged cleanup runs; other managed objects may already
            // be finalized.
            DisposeCore(disposing: false);
        }
    }

    /// <summary>
    /// Dispose되지 않은 상태인지 확인하며 예외를 발생시킵니다
    /// </summary>
    protected void ThrowIfDisposed()
    {
        ObjectDisposedException.ThrowIf(IsDisposed, this);
    }

    /// <summary>
    /// Dispose를 시작합니다. 이미 Dispose 중이거나 완료되었다면 false를 반환합니다
    /// </summary>
    private bool TryBeginDispose()
    {
        // The swap to 1 lets exactly one caller, thread or finalizer, run the cleanup; later calls
        // return false.
        if (Interlocked.Exchange(ref _disposed, 1) == 0)
        {
            return true; // 이번에 Dispose를 시작함
        }

        return false; // 이미 다른 스레드에서 Dispose 중이거나 완료됨
    }

    /// <summary>
    /// 동기 Dispose 구현
    /// </summary>
    public virtual void Dispose()
    {
        if (TryBeginDispose())
        {
            DisposeCore(disposing: true);
            // Cleanup is done, so the finalizer must not run it again.
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// 비동기 Dispose 구현
    /// </summary>
    public virtual async ValueTask DisposeAsync()
    {
        if (TryBeginDispose())
        {
            // Managed resources are released asynchronously first; DisposeCore with false then
            // adds only unmanaged cleanup, avoiding a second managed release.
            await DisposeAsyncManagedResources().ConfigureAwait(false);
            DisposeCore(disposing: false);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// 리소스 해제의 실제 구현
    /// </summary>
    /// <param name="disposing">동기 Dispose인지 여부</param>
    protected virtual void DisposeCore(bool disposing)
    {
        if (disposing)
        {
            // 관리되는 리소스 해제
            DisposeManagedResources();
        }

        // 관리되지 않는 리소스 해제
        DisposeUnmanagedResources();
    }

    /// <summary>
    /// 비동기 환경에서 관리되는 리소스를 해제하기 위한 메서드
    /// 기본적으로 동기 전용 Dispose를 호출하나, 파생 클래스에서 이를 재정의하여 비동기 해제를 구현할 수 있습니다
    /// </summary>
    /// <returns>비동기 리소스 해제를 위한 ValueTask</returns>
    protected virtual ValueTask DisposeAsyncManagedResources()
    {
        // Default path reuses the synchronous cleanup so subclasses overriding only
        // DisposeManagedResources work with DisposeAsync too.
        DisposeManagedResources();
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// 관리되는 리소스 해제를 위한 메서드
    /// </summary>
    protected virtual void DisposeManagedResources()
    {
    }

    /// <summary>
    /// 관리되지 않는 리소스 해제를 위한 메서드
    /// </summary>
    protected virtual void DisposeUnmanagedResources()
    {
    }

    /// <summary>
    /// 개체의 문자열 표현을 반환합니다
    /// </summary>
    /// <returns>개체의 문자열 표현</returns>
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.AppendLine(base.ToString());

        return builder.ToString();
    }
}
