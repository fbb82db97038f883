using System;
using System.Collections.Generic;

namespace ElviLor.Enc.Common;

/// <summary>
/// Double 타입 값 비교를 위한 유틸리티 클래스
/// 부동 소수점 연산의 정밀도 문제를 해결하기 위해 허용 오차를 사용한 비교 제공
/// </summary>
public static class DoubleUtil
{
    /// <summary>
    /// 기본 허용 오차 값
    /// </summary>
    public const double DefaultTolerance = 1e-10;

    /// <summary>
    /// 두 double 값이 허용 오차 내에서 같은지 비교
    /// </summary>
    /// <param name="source">첫 번째 값</param>
    /// <param name="target">두 번째 값</param>
    /// <param name="tolerance">허용 오차 (기본값: 1e-10)</param>
    /// <returns>같으면 true, 다르면 false</returns>
    public static bool Equals(double source, double target, double tolerance = DefaultTolerance)
    {
        // NaN equals only NaN here, unlike the == operator, so NaN keys can match each other.
        if (double.IsNaN(source) || double.IsNaN(target))
            return double.IsNaN(source) && double.IsNaN(target);

        // Infinities match only the same-signed infinity; the relative check below would give NaN
        // for them.
        if (double.IsInfinity(source) || double.IsInfinity(target))
            return source == target;

        if (source == target)
            return true;

        var diff = Math.Abs(source - target);
        var max = Math.Max(Math.Abs(source), Math.Abs(target));

        // Absolute tolerance covers values near zero, relative covers large ones. Example: 1e6 and
        // 1e6+1e-5 differ by 1e-5, above 1e-10, but below 1e6*1e-10 = 1e-4, so they are equal.
        return diff <= tolerance || diff <= max * tolerance;
    }

    /// <summary>
    /// 두 double 값을 비교 (x &lt; y: -1, x == y: 0, x &gt; y: 1)
    /// </summary>
    /// <param name="x">첫 번째 값</param>
    /// <param name="y">두 번째 값</param>
    /// <param name="tolerance">허용 오차 (기본값: 1e-10)</param>
    /// <returns>비교 결과</returns>
    public static int Compare(double x, double y, double tolerance = DefaultTolerance)
    {
        // NaN sorts below every number, giving a total order for sorting.
        if (double.IsNaN(x) && double.IsNaN(y))
            return 0;

        if (double.IsNaN(x))
            return -1;

        if (double.IsNaN(y))
            return 1;

        if (Equals(x, y, tolerance))
            return 0;

        // Reached only when values differ beyond tolerance, so the raw order is never 0 here.
        return x.CompareTo(y);
    }
}

/// <summary>
/// double 값 비교를 위한 Comparer 클래스
/// 부동 소수점 정밀도 문제를 해결하기 위해 허용 오차를 사용합니다
/// </summary>
public class DoubleComparer : EqualityComparer<double>, IComparer<double>
{
    private readonly double _tolerance;
    
    /// <summary>
    /// DoubleComparer 생성자
    /// </summary>
    /// <param name="tolerance">double 값 비교 시 허용할 오차 범위. 기본값은 1e-10</param>
    /// <exception cref="ArgumentOutOfRangeException">tolerance가 0보다 같거나 작은 경우 예외 발생</exception>
    public DoubleComparer(double tolerance = DoubleUtil.DefaultTolerance)
    {
        // A zero, NaN or infinite tolerance would make GetHashCode divide into NaN or infinity.
        if (tolerance <= 0d || double.IsNaN(tolerance) || double.IsInfinity(tolerance))
            throw new ArgumentOutOfRangeException(nameof(tolerance), "허용 오차는 0보다 큰 유한한 값이어야 합니다.");
        
        _tolerance = tolerance;
    }

    /// <summary>
    /// IComparer 구현 메서드
    /// 두 double 값이 허용 오차 내에서 같은지 검사하고, 다른 경우 원본 값의 비교 결과를 반환합니다
    /// </summary>
    /// <param name="x">비교할 첫 번째 double 값</param>
    /// <param name="y">비교할 두 번째 double 값</param>
    /// <returns>x &lt; y인 경우 음수, x == y인 경우 0, x &gt; y인 경우 양수</returns>
    public int Compare(double x, double y)
    {
        return DoubleUtil.Compare(x, y, _tolerance);
    }

    /// <summary>
    /// EqualityComparer 구현 메서드
    /// 두 double 값이 허용 오차 내에서 같은지 검사합니다
    /// </summary>
    /// <param name="x">비교할 첫 번째 double 값</param>
    /// <param name="y">비교할 두 번째 double 값</param>
    /// <returns>두 값이 허용 오차 내에서 같으면 true, 아니면 false</returns>
    public override bool Equals(double x, double y)
    {
        return DoubleUtil.Equals(x, y, _tolerance);
    }

    /// <summary>
    /// EqualityComparer 구현 메서드
    /// double 값의 해시코드를 계산합니다
    /// </summary>
    /// <param name="obj">해시코드를 계산할 double 값</param>
    /// <returns>double 값의 해시코드</returns>
    public override int GetHashCode(double obj)
    {
        if (double.IsNaN(obj))
            return 0;

        if (double.IsPositiveInfinity(obj))
            return int.MaxValue;

        if (double.IsNegativeInfinity(obj))
            return int.MinValue;

        // Equality within a tolerance chains from any finite value to any other (each double
        // equals its neighbour), so no bucketing keeps every equal pair in one bucket: all finite
        // values share one hash and Equals decides.
        return 0;
    }
}
