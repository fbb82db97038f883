using System;
using System.Collections.Generic;

namespace ElviLor.Enc.Common;

/// <summary>
/// 컬렉션 확장 메서드
/// </summary>
public static class EnumerableExtensions
{
    /// <summary>
    /// 시드로부터 시작하여 반복자 함수를 적용한 결과를 지정한 횟수만큼 또는 조건이 만족될 때까지 반복하여 열거합니다
    /// </summary>
    /// <typeparam name="T">시드 및 결과 요소의 타입</typeparam>
    /// <param name="seed">형식이 T인 시작 값</param>
    /// <param name="iterator">형식이 Func&lt;T, T&gt;인 변환 함수</param>
    /// <param name="count">생성할 요소의 수. null이면 무한히 생성합니다</param>
    /// <param name="cancellationToken">작업 취소를 위한 토큰</param>
    /// <returns>지정된 횟수만큼 또는 조건이 만족될 때까지 반복된 값들의 IEnumerable</returns>
    /// <exception cref="ArgumentNullException">iterator가 null인 경우</exception>
    /// <exception cref="ArgumentOutOfRangeException">count가 null이 아니면서 0보다 작은 경우</exception>
    public static IEnumerable<T> Repeat<T>(this T seed, Func<T, T> iterator, int? count = default, CancellationToken cancellationToken = default)
    {
        // Arguments are checked eagerly here because the iterator body below runs only on first
        // enumeration.
        ArgumentNullException.ThrowIfNull(iterator);
        if (count.HasValue && count.Value < 0)
            throw new ArgumentOutOfRangeException(nameof(count), "count는 0 이상이어야 합니다.");

        return GenerateIterator(seed, iterator, count, cancellationToken);
    }

    /// <summary>
    /// 시드로부터 시작하여 반복자 함수를 적용한 결과를 조건이 더 이상 만족되지 않을 때까지 열거합니다
    /// </summary>
    /// <typeparam name="T">시드 및 결과 요소의 타입</typeparam>
    /// <param name="seed">형식이 T인 시작 값</param>
    /// <param name="iterator">형식이 Func&lt;T, T&gt;인 변환 함수</param>
    /// <param name="predicate">각 요소가 유지되어야 하는지 여부를 결정하는 함수</param>
    /// <param name="cancellationToken">작업 취소를 위한 토큰</param>
    /// <returns>조건이 만족되는 동안 반복된 값들의 IEnumerable</returns>
    /// <exception cref="ArgumentNullException">iterator 또는 predicate가 null인 경우</exception>
    public static IEnumerable<T> GenerateWhile<T>(this T seed, Func<T, T> iterator, Func<T, bool> predicate, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(iterator);
        ArgumentNullException.ThrowIfNull(predicate);

        // GenerateWhile is itself an iterator, so its null checks run only when enumeration
        // starts, not at the call.
        var current = seed;
        // The predicate is tested before each yield, so a seed that fails it gives an empty
        // sequence.
        while (predicate(current))
        {
            cancellationToken.ThrowIfCancellationRequested();
            yield return current;
            try
            {
                // The iterator is called only after the consumer asks for the next element, so the
                // last yielded value is never transformed needlessly.
                current = iterator(current);
            }
            catch
            {
                throw;
            }
        }
    }

    private static IEnumerable<T> GenerateIterator<T>(T current, Func<T, T> iterator, int? count, CancellationToken cancellationToken)
    {
        var generated = 0;
        while (true)
        {
            // Cancellation is checked before each element, so a cancelled token stops even an
            // unbounded sequence.
            cancellationToken.ThrowIfCancellationRequested();
            // A count of 0 yields nothing; null never ends, so callers must limit or cancel.
            if (count.HasValue && generated >= count.Value)
                yield break;

            // The seed itself is the first element; count 3 yields seed, f(seed), f(f(seed)).
            yield return current;
            generated++;

            try
            {
                current = iterator(current);
            }
            catch
            {
                throw;
            }
        }
    }

    /// <summary>
    /// 단일 항목을 포함하는 시퀀스를 생성합니다
    /// </summary>
    /// <typeparam name="T">항목의 형식</typeparam>
    /// <param name="item">시퀀스에 포함할 항목</param>
    /// <returns>단일 항목을 포함하는 IEnumerable</returns>
    public static IEnumerable<T> Yield<T>(this T item)
    {
        // Wraps one item as a sequence; a null item still yields one null element.
        yield return item;
    }
}
