using System.Runtime.CompilerServices;

namespace ElviLor.Enc.Common;

/// <summary>
/// 해시코드 생성을 위한 확장 메서드
/// </summary>
public static class HashCodeExtensions
{
    /// <summary>
    /// 여러 타입의 값으로 해시코드 생성
    /// </summary>
    /// <returns>콤바인된 해시코드</returns>
    public static HashCodeBuilder CreateHashCode()
    {
        return new();
    }

    /// <summary>
    /// 두 해시코드 결합
    /// </summary>
    /// <param name="h1">First hash code</param>
    /// <param name="h2">Second hash code</param>
    /// <returns>콤바인된 해시코드</returns>
    public static int Combine(int h1, int h2)
    {
        // h1 * 33 xor h2. Example: Combine(1, 2) gives (32 + 1) ^ 2 = 35. A zero h1 passes h2
        // through unchanged.
        return h1 is 0 ? h2 : ((h1 << 5) + h1) ^ h2;
    }

    /// <summary>
    /// 시퀀스의 해시코드 생성
    /// </summary>
    /// <typeparam name="T">시퀀스 요소 타입</typeparam>
    /// <param name="array">해시코드를 생성할 배열</param>
    /// <returns>시퀀스 해시코드</returns>
    public static int GetSequenceHashCode<T>(this T[] array)
    {
        // Null and empty arrays both give 0, so they cannot be told apart by hash.
        if (array is null || array.Length is 0)
            return 0;

        var hashCodeBuilder = CreateHashCode();
        hashCodeBuilder.AddSequence(array);
        return hashCodeBuilder.ToHashCode();
    }

    /// <summary>
    /// 시퀀스의 해시코드 생성
    /// </summary>
    /// <typeparam name="T">시퀀스 요소 타입</typeparam>
    /// <param name="sequence">해시코드를 생성할 시퀀스</param>
    /// <returns>시퀀스 해시코드</returns>
    public static int GetSequenceHashCode<T>(this IEnumerable<T> sequence)
    {
        // An empty sequence still gets a randomized HashCode result, not 0, unlike the array
        // overload.
        if (sequence is null)
            return 0;

        var hashCodeBuilder = CreateHashCode();
        hashCodeBuilder.AddSequence(sequence);
        return hashCodeBuilder.ToHashCode();
    }

    /// <summary>
    /// 해시코드 생성을 위한 유틸리티 구조체
    /// </summary>
    public struct HashCodeBuilder
    {
        /// <summary>
        /// HashCode is seeded per process, so results differ between runs and must not be stored.
        /// </summary>
        private HashCode _hashCode;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HashCodeBuilder Add<T>(T value)
        {
            _hashCode.Add(value);
            // Returns a copy of this struct; callers must use the return value or call on a
            // variable, not a temporary.
            return this;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HashCodeBuilder AddSequence<T>(IEnumerable<T> values)
        {
            if (values is null)
                return this;

            foreach (var value in values)
            {
                _hashCode.Add(value);
            }
            return this;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly int ToHashCode()
        {
            // Copies the field because ToHashCode on a readonly member must not change the
            // builder's state.
            var hashCode = _hashCode;
            return hashCode.ToHashCode();
        }
    }
}
