using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ElviLor.Enc.Common;

/// <summary>
/// 유효성 검사를 위한 유틸리티 클래스
/// </summary>
public static class Validation
{
    /// <summary>
    /// 값이 null인지 확인합니다
    /// </summary>
    /// <typeparam name="T">검증할 값의 타입</typeparam>
    /// <param name="value">검증할 값</param>
    /// <param name="paramName">파라미터 이름 (자동으로 제공됨)</param>
    /// <exception cref="ArgumentNullException">값이 null인 경우 발생</exception>
    public static void NotNull<T>(
        [NotNull] T? value,
        [CallerArgumentExpression(nameof(value))] string? paramName = null)
    {
        // NotNull lets the compiler treat value as non-null after this returns.
        if (value is null)
            throw new ArgumentNullException(paramName);
    }

    /// <summary>
    /// 값이 지정된 범위 내에 있는지 확인합니다
    /// </summary>
    /// <typeparam name="T">비교 가능한 타입</typeparam>
    /// <param name="value">검증할 값</param>
    /// <param name="min">최소 허용 값</param>
    /// <param name="max">최대 허용 값</param>
    /// <param name="paramName">파라미터 이름 (자동으로 제공됨)</param>
    /// <exception cref="ArgumentNullException">value, min, max 중 하나라도 null인 경우 발생</exception>
    /// <exception cref="ArgumentException">min이 max보다 큰 경우 발생</exception>
    /// <exception cref="ArgumentOutOfRangeException">값이 범위를 벗어난 경우 발생</exception>
    public static void InRange<T>(
        T value,
        T min,
        T max,
        [CallerArgumentExpression(nameof(value))] string? paramName = null)
        where T : IComparable<T>
    {
        // For value types these null checks never fire; they matter only for reference types.
        if (value is null)
            throw new ArgumentNullException(paramName, "값은 null일 수 없습니다.");
        if (min is null)
            throw new ArgumentNullException(nameof(min), "최소값은 null일 수 없습니다.");
        if (max is null)
            throw new ArgumentNullException(nameof(max), "최대값은 null일 수 없습니다.");
        // An inverted range is a caller bug, so it throws ArgumentException before the value is
        // even tested.
        if (min.CompareTo(max) > 0)
            throw new ArgumentException($"최소값({min})은 최대값({max})보다 클 수 없습니다.", nameof(min));

        // Both bounds are inclusive: value equal to min or max passes.
        if (value.CompareTo(min) < 0)
            throw new ArgumentOutOfRangeException(paramName, value, $"값은 최소값({min}) 이상이어야 합니다.");

        if (value.CompareTo(max) > 0)
            throw new ArgumentOutOfRangeException(paramName, value, $"값은 최대값({max}) 이하여야 합니다.");
    }

    /// <summary>
    /// 값이 최소값보다 크거나 같은지 확인합니다
    /// </summary>
    /// <typeparam name="T">비교 가능한 타입</typeparam>
    /// <param name="value">검증할 값</param>
    /// <param name="min">최소 허용 값</param>
    /// <param name="paramName">파라미터 이름 (자동으로 제공됨)</param>
    /// <exception cref="ArgumentNullException">value 또는 min이 null인 경우 발생</exception>
    /// <exception cref="ArgumentOutOfRangeException">값이 최소값보다 작은 경우 발생</exception>
    public static void GreaterThanOrEqual<T>(
        T value,
        T min,
        [CallerArgumentExpression(nameof(value))] string? paramName = null)
        where T : IComparable<T>
    {
        if (value is null)
            throw new ArgumentNullException(paramName, "값은 null일 수 없습니다.");
        if (min is null)
            throw new ArgumentNullException(nameof(min), "최소값은 null일 수 없습니다.");

        // Inclusive: a value equal to min passes.
        if (value.CompareTo(min) < 0)
            throw new ArgumentOutOfRangeException(paramName, value, $"값은 {min} 이상이어야 합니다.");
    }

    /// <summary>
    /// 값이 최대값보다 작거나 같은지 확인합니다
    /// </summary>
    /// <typeparam name="T">비교 가능한 타입</typeparam>
    /// <param name="value">검증할 값</param>
    /// <param name="max">최대 허용 값</param>
    /// <param name="paramName">파라미터 이름 (자동으로 제공됨)</param>
    /// <exception cref="ArgumentNullException">value 또는 max가 null인 경우 발생</exception>
    /// <exception cref="ArgumentOutOfRangeException">값이 최대값보다 큰 경우 발생</exception>
    public static void LessThanOrEqual<T>(
        T value,
        T max,
        [CallerArgumentExpression(nameof(value))] string? paramName = null)
        where T : IComparable<T>
    {
        if (value is null)
            throw new ArgumentNullException(paramName, "값은 null일 수 없습니다.");
        if (max is null)
            throw new ArgumentNullException(nameof(max), "최대값은 null일 수 없습니다.");

        // Inclusive: a value equal to max passes.
        if (value.CompareTo(max) > 0)
            throw new ArgumentOutOfRangeException(paramName, value, $"값은 {max} 이하여야 합니다.");
    }

    /// <summary>
    /// 값이 지정된 범위 내에 있는지 확인합니다
    /// </summary>
    /// <typeparam name="T">비교 가능한 타입</typeparam>
    /// <param name="value">검증할 값</param>
    /// <param name="min">최소 허용 값</param>
    /// <param name="max">최대 허용 값</param>
    /// <returns>값이 범위 내에 있으면 true, 아니면 false</returns>
    public static bool IsInRange<T>(T value, T min, T max)
        where T : IComparable<T>
    {
        // Returns false instead of throwing, so a null bound means "not in range".
        if (value is null || min is null || max is null)
            return false;

        // Unlike InRange, an inverted range (min above max) is not reported; it simply returns
        // false.
        return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
    }

    /// <summary>
    /// 문자열이 null이 아니고 비어 있지 않은지 확인합니다
    /// </summary>
    /// <param name="value">검증할 문자열</param>
    /// <param name="paramName">파라미터 이름 (자동으로 제공됨)</param>
    /// <exception cref="ArgumentException">문자열이 null이거나 비어 있는 경우 발생</exception>
    public static void NotNullOrEmpty([NotNull] string? value, 
        [CallerArgumentExpression(nameof(value))] string? paramName = null)
    {
        // Whitespace-only strings pass this check; use NotNullOrWhiteSpace to reject them.
        if (string.IsNullOrEmpty(value))
            throw new ArgumentException("문자열은 null이거나 비어 있을 수 없습니다.", paramName);
    }

    /// <summary>
    /// 문자열이 null이 아니고 공백 문자가 아닌지 확인합니다
    /// </summary>
    /// <param name="value">검증할 문자열</param>
    /// <param name="paramName">파라미터 이름 (자동으로 제공됨)</param>
    /// <exception cref="ArgumentException">문자열이 null이거나 공백인 경우 발생</exception>
    public static void NotNullOrWhiteSpace([NotNull] string? value, 
        [CallerArgumentExpression(nameof(value))] string? paramName = null)
    {
        // Strings of only spaces, tabs or newlines are rejected as well as null and empty.
        if (string.IsNullOrWhiteSpace(value))
            throw new ArgumentException("문자열은 null이거나 공백 문자로만 구성될 수 없습니다.", paramName);
    }

    /// <summary>
    /// 컬렉션이 null이 아니고 비어 있지 않은지 확인합니다
    /// </summary>
    /// <typeparam name="T">요소의 타입</typeparam>
    /// <param name="collection">검증할 컬렉션</param>
    /// <param name="paramName">파라미터 이름 (자동으로 제공됨)</param>
    /// <exception cref="ArgumentNullException">컬렉션이 null인 경우 발생</exception>
    /// <exception cref="ArgumentException">컬렉션이 비어 있는 경우 발생</exception>
    public static void NotNullOrEmpty<T>([NotNull] IEnumerable<T>? collection, 
        [CallerArgumentExpression(nameof(collection))] string? paramName = null)
    {
        // paramName comes from the caller's argument expression, so messages name the real
        // argument.
        if (collection is null)
            throw new ArgumentNullException(paramName, "컬렉션은 null일 수 없습니다.");

        // Uses a known count when available so collections are not enumerated; otherwise Any reads
        // at most one element, which still consumes a one-shot sequence.
        if (collection.TryGetNonEnumeratedCount(out var count) ? count == 0 
            : !collection.Any())
            throw new ArgumentException("컬렉션은 비어 있을 수 없습니다.", paramName);
    }
}
