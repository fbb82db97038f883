using System.Threading;

namespace ElviLor.Enc.Common;

/// <summary>
/// 원자적 참조 타입 유틸리티
/// </summary>
public class AtomicReference<T> where T : class
{
    private T _value;

    public AtomicReference(T value)
    {
        _value = value;
    }

    public T Value
    {
        // Volatile read so other threads see the latest stored reference.
        get => Volatile.Read(ref _value);
        set => Volatile.Write(ref _value, value);
    }

    /// <summary>
    /// 원자적 교환
    /// </summary>
    public T Exchange(T newValue)
    {
        return Interlocked.Exchange(ref _value, newValue);
    }

    /// <summary>
    /// 비교 교환
    /// </summary>
    public T CompareExchange(T newValue, T comparand)
    {
        // Returns the value found before the call; it equals comparand exactly when the swap
        // happened.
        return Interlocked.CompareExchange(ref _value, newValue, comparand);
    }
}

public static class AtomicExtensions
{
    private const int DefaultMaxRetries = 100;

    /// <summary>
    /// 원자적 업데이트 연산
    /// </summary>
    /// <typeparam name="T">원자적 레퍼런스 타입</typeparam>
    /// <param name="atomic">The AtomicReference instance to update</param>
    /// <param name="updateFunction">업데이트 함수</param>
    /// <param name="maxRetries">최대 재시도 횟수</param>
    /// <returns>업데이트된 값</returns>
    public static T UpdateAtomically<T>(this AtomicReference<T> atomic, Func<T, T> updateFunction, int maxRetries = DefaultMaxRetries) where T : class
    {
        var retries = 0;
        while (retries < maxRetries)
        {
            // Optimistic loop: updateFunction may run several times, so it must have no side
            // effects.
            var currentValue = atomic.Value;
            var newValue = updateFunction(currentValue);

            // Reference comparison: succeeds only if no other thread replaced the value meanwhile.
            if (atomic.CompareExchange(newValue, currentValue) == currentValue)
                return newValue;

            retries++;
            // Back-off doubles each retry up to 1024 spins: 2, 4, 8 … 1024.
            if (retries < maxRetries)
                Thread.SpinWait(1 << Math.Min(retries, 10));
        }
        // With the default 100 retries under heavy contention, callers must be ready for this
        // exception.
        throw new InvalidOperationException($"원자적 업데이트 실패: {maxRetries}회 재시도 후 실패");
    }
}
