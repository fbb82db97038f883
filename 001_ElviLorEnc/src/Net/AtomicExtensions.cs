namespace ElviLor.Enc.Net;

using System.Threading;

/// <summary>
/// 원자적 연산을 제공하는 확장 메서드 클래스
/// </summary>
public static class AtomicExtensions
{
    /// <summary>
    /// 값이 다를 때만 원자적으로 업데이트하고 변경 여부를 반환합니다.
    /// </summary>
    /// <param name="source">업데이트할 원본 값</param>
    /// <param name="newValue">새로운 값</param>
    /// <returns>업데이트 성공 여부 (값이 변경된 경우 true)</returns>
    public static bool TryUpdateValue(ref this int source, int newValue)
    {
        // True whenever the previous value differed; the write happens even when the values are
        // equal.
        return Interlocked.Exchange(ref source, newValue) != newValue;
    }
}
