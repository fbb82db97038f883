using System;
using System.Runtime;

namespace ElviLor.Enc.Common;

/// <summary>
/// Large Object Heap 자동 수집 관리 클래스
/// </summary>
public static class LOHCollector
{
    private const int CollectionIntervalMinutes = 1;
    private const int Generation = 2; // 2세대

    /// <summary>
    /// LOH 자동 수집 시작
    /// </summary>
    /// <param name="cancellationToken">취소 토큰</param>
    /// <returns>작업</returns>
    public static async Task StartAsync(CancellationToken cancellationToken = default)
    {
        await StartAsync(TimeSpan.FromMinutes(CollectionIntervalMinutes), cancellationToken);
    }

    /// <summary>
    /// LOH 자동 수집 시작 (사용자 지정 간격)
    /// </summary>
    /// <param name="interval">수집 간격</param>
    /// <param name="cancellationToken">취소 토큰</param>
    /// <returns>작업</returns>
    public static async Task StartAsync(TimeSpan interval, CancellationToken cancellationToken = default)
    {
        // A zero or negative period is rejected here because PeriodicTimer would also refuse it.
        if (interval <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(interval), "수집 주기는 0보다 커야 합니다.");

        var timer = new PeriodicTimer(interval);
        try
        {
            // Loops until the token is cancelled; cancellation surfaces as
            // OperationCanceledException rather than a normal return.
            while (await timer.WaitForNextTickAsync(cancellationToken))
            {
                // CompactOnce resets itself after the next blocking full collection, so it must be
                // set again before every tick.
                GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                // Blocking, compacting gen-2 collection; with a one-minute default this pauses all
                // threads once per minute.
                GC.Collect(Generation, GCCollectionMode.Aggressive, true, true);
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        finally
        {
            timer?.Dispose();
        }
    }
}
