namespace ElviLor.Enc.Common;

public static class GenericExtensions
{
    /// <summary>
    /// For value types this compares against default, so 0, false or an all-default struct counts
    /// as null.
    /// </summary>
    public static bool IsNull<T>(this T source) => !typeof(T).IsValueType
        ? source is null
        : EqualityComparer<T>.Default.Equals(source, default);

    /// <summary>
    /// Follows IsNull, so a value-type default counts as not present here.
    /// </summary>
    public static bool IsNotNull<T>(this T source) => !IsNull(source);

    public static bool IsEquals<T>(this T source, T other) => EqualityComparer<T>.Default.Equals(source, other);

    public static bool IsInRange<T>(this T value, T min, T max)
        where T : IComparable<T>
    {
        // Bounds are inclusive; a null bound makes every check false instead of throwing.
        if (value is null || min is null || max is null)
            return false;

        return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
    }

    public static bool IsGreaterThanOrEqual<T>(this T value, T min)
        where T : IComparable<T>
    {
        if (value is null || min is null)
            return false;

        return value.CompareTo(min) >= 0;
    }

    public static bool IsGreaterThan<T>(this T value, T min)
       where T : IComparable<T>
    {
        if (value is null || min is null)
            return false;

        return value.CompareTo(min) > 0;
    }

    public static bool IsLessThanOrEqual<T>(this T value, T max)
        where T : IComparable<T>
    {
        if (value is null || max is null)
            return false;

        return value.CompareTo(max) <= 0;
    }

    public static bool IsLessThan<T>(this T value, T max)
       where T : IComparable<T>
    {
        if (value is null || max is null)
            return false;

        return value.CompareTo(max) < 0;
    }

    /// <summary>
    /// 문자열이 null이 아니고 비어 있지 않은지 확인합니다
    /// </summary>
    /// <param name="value">검증할 문자열</param>
    /// <returns>문자열이 null이 아니고 비어 있지 않으면 true, 그렇지 않으면 false</returns>
    public static bool IsNotNullOrEmpty(this string? value) => !string.IsNullOrEmpty(value);

    /// <summary>
    /// 문자열이 null이 아니고 공백이 아닌지 확인합니다
    /// </summary>
    /// <param name="value">검증할 문자열</param>
    /// <returns>문자열이 null이 아니고 공백이 아니면 true, 그렇지 않으면 false</returns>
    public static bool IsNotNullOrWhiteSpace(this string? value) => !string.IsNullOrWhiteSpace(value);

    /// <summary>
    /// 컬렉션이 null이거나 비어 있는지 확인합니다
    /// </summary>
    /// <typeparam name="T">컬렉션 요소 타입</typeparam>
    /// <param name="collection">검증할 컬렉션</param>
    /// <returns>컬렉션이 null이거나 비어 있으면 true, 그렇지 않으면 false</returns>
    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? collection)
    {
        if (collection == null)
            return true;

        // A collection's Count avoids enumeration; other sequences are read for one element.
        if (collection is ICollection<T> coll)
            return coll.Count == 0;

        return !collection.Any();
    }

    /// <summary>
    /// 컬렉션이 null이 아니고 비어 있지 않은지 확인합니다
    /// </summary>
    /// <typeparam name="T">컬렉션 요소 타입</typeparam>
    /// <param name="collection">검증할 컬렉션</param>
    /// <returns>컬렉션이 null이 아니고 비어 있지 않으면 true, 그렇지 않으면 false</returns>
    public static bool IsNotNullOrEmpty<T>(this IEnumerable<T>? collection) => !IsNullOrEmpty(collection);
}
