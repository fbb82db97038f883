using System;
using System.Collections.Generic;

namespace ElviLor.Enc.Net
{
    /// <summary> 비트 연산을 수행하는 표준 인터페이스 </summary>
    public interface IBitOperations<T>
    {
        /// <summary> 비트 AND (&amp;) </summary>
        T BitwiseAnd(T left, T right);
        
        /// <summary> 비트 OR (|) </summary>
        T BitwiseOr(T left, T right);
        
        /// <summary> 비트 NOT (~) </summary>
        T BitwiseNot(T value);
        
        /// <summary> 좌측 시프트 (&lt;&lt;) </summary>
        T LeftShift(T value, int shift);
        
        /// <summary> 우측 시프트 (&gt;&gt;) </summary>
        T RightShift(T value, int shift);
        
        /// <summary> 크기 비교 (&gt;) </summary>
        bool GreaterThan(T left, T right);
        
        /// <summary> 동등 비교 (==) </summary>
        bool Equals(T left, T right);
        
        /// <summary> 이진 문자열 변환 </summary>
        string ToBinaryString(T value);
        
        /// <summary>
        /// Default member with a ushort parameter for every T; "X4" pads to four hex digits, e.g.
        /// 10 gives 000A.
        /// </summary>
        string ToHexString(ushort value) => value.ToString("X4");
    }

    /// <summary> ushort에 대한 비트 연산 구현 </summary>
    public class UShortBitOperations : IBitOperations<ushort>
    {
        /// <inheritdoc/>
        public ushort BitwiseAnd(ushort left, ushort right) => (ushort)(left & right);

        /// <inheritdoc/>
        public ushort BitwiseOr(ushort left, ushort right) => (ushort)(left | right);

        /// <inheritdoc/>
        public ushort BitwiseNot(ushort value) => (ushort)~value;

        /// <inheritdoc/>
        public ushort LeftShift(ushort value, int shift) => (ushort)(value << shift);

        /// <inheritdoc/>
        public ushort RightShift(ushort value, int shift) => (ushort)(value >> shift);

        /// <inheritdoc/>
        public bool GreaterThan(ushort left, ushort right) => left > right;

        /// <inheritdoc/>
        public bool Equals(ushort left, ushort right) => left == right;

        /// <inheritdoc/>
        public string ToHexString(ushort value) => value.ToString("X4");

        /// <inheritdoc/>
        public string ToBinaryString(ushort value) => Convert.ToString(value, 2).PadLeft(16, '0');
    }

    /// <summary> uint에 대한 비트 연산 구현 </summary>
    public class UIntBitOperations : IBitOperations<uint>
    {
        /// <inheritdoc/>
        public uint BitwiseAnd(uint left, uint right) => left & right;

        /// <inheritdoc/>
        public uint BitwiseOr(uint left, uint right) => left | right;

        /// <inheritdoc/>
        public uint BitwiseNot(uint value) => ~value;

        /// <inheritdoc/>
        public uint LeftShift(uint value, int shift) => value << shift;

        /// <inheritdoc/>
        public uint RightShift(uint value, int shift) => value >> shift;

        /// <inheritdoc/>
        public bool GreaterThan(uint left, uint right) => left > right;

        /// <inheritdoc/>
        public bool Equals(uint left, uint right) => left == right;

        /// <inheritdoc/>
        public static string ToHexString(uint value) => value.ToString("X8");

        /// <inheritdoc/>
        public string ToBinaryString(uint value) => Convert.ToString(value, 2).PadLeft(32, '0');
    }

    /// <summary> ulong에 대한 비트 연산 구현 </summary>
    public class ULongBitOperations : IBitOperations<ulong>
    {
        /// <inheritdoc/>
        public ulong BitwiseAnd(ulong left, ulong right) => left & right;

        /// <inheritdoc/>
        public ulong BitwiseOr(ulong left, ulong right) => left | right;

        /// <inheritdoc/>
        public ulong BitwiseNot(ulong value) => ~value;

        /// <inheritdoc/>
        public ulong LeftShift(ulong value, int shift) => value << shift;

        /// <inheritdoc/>
        public ulong RightShift(ulong value, int shift) => value >> shift;

        /// <inheritdoc/>
        public bool GreaterThan(ulong left, ulong right) => left > right;

        /// <inheritdoc/>
        public bool Equals(ulong left, ulong right) => left == right;

        /// <inheritdoc/>
        public static string ToHexString(ulong value) => value.ToString("X16");

        /// <inheritdoc/>
        public string ToBinaryString(ulong value) => Convert.ToString((long)value, 2).PadLeft(64, '0');
    }

    /// <summary> 비트 필드 연산 </summary>
    public struct BitField<T> : IEquatable<BitField<T>>
    {
        #region #### 속성 ####

        /// <summary> 원본 데이터 </summary>
        public readonly T Source => _source;

        /// <summary> 비트 마스크 </summary>
        public readonly T Mask => _mask;

        /// <summary> 비트 시프트 </summary>
        public readonly int Shift => _shift;

        /// <summary> 하위 비트 추출 </summary>
        public T Low
        {
            // Returns the masked bits in place, not shifted down: source 0x12AB with mask 0x00FF
            // gives 0x00AB.
            readonly get => _operations.BitwiseAnd(_source, _mask);
            set
            {
                // Only values numerically above the mask are rejected; bits of an accepted value
                // outside the mask are still dropped by the AND, e.g. mask 0xF0 with value 0x0F
                // stores 0.
                if (_operations.GreaterThan(value, _mask)) { throw new ArgumentOutOfRangeException(nameof(value), "값이 마스크를 초과합니다."); }
                // Clearing the masked bits first keeps every bit outside the mask unchanged.
                var clear = _operations.BitwiseAnd(_source, _operations.BitwiseNot(_mask));
                _source = _operations.BitwiseOr(clear, _operations.BitwiseAnd(value, _mask));
            }
        }

        /// <summary> 상위 비트 추출 </summary>
        public T High
        {
            // Everything at or above the shift, unmasked: source 0x12AB with shift 8 gives 0x12.
            readonly get => _operations.RightShift(_source, _shift);
            set
            {
                // 값을 시프트하여 비트 손실 확인
                var shiftedValue = _operations.LeftShift(value, _shift);

                // 오버플로우 확인
                if (!_operations.Equals(_operations.RightShift(shiftedValue, _shift), value))
                {
                    // For ushort, value 0x1FF with shift 8 becomes 0xFF00, which shifts back to
                    // 0xFF, not 0x1FF, so it is rejected.
                    throw new ArgumentOutOfRangeException(nameof(value), "값이 이동량에 비해 너무 큽니다.");
                }

                // Only the masked bits survive, so bits between the mask and the shift are
                // cleared: mask 0x000F, shift 8, source 0x12AB and High 0x34 give 0x340B.
                var clear = _operations.BitwiseAnd(_source, _mask);
                _source = _operations.BitwiseOr(clear, shiftedValue);
            }
        }
        #endregion

        #region #### 멤버 변수 ####

        /// <summary> 원본 데이터 </summary>
        private T _source;

        /// <summary> 비트 마스크 </summary>
        private readonly T _mask;

        /// <summary> 비트 시프트 </summary>
        private readonly int _shift;

        /// <summary> 비트 연산 구현 instance </summary>
        private readonly IBitOperations<T> _operations;
        #endregion

        #region #### 생성자 ####

        /// <summary> 원본 데이터와 추가 정보를 이용하여 필드 초기화 </summary>
        public BitField(T source, T mask, int shift, IBitOperations<T> operations)
        {
            // Shift 0 is accepted; no upper bound is checked against the width of T.
            if (shift < 0) { throw new ArgumentOutOfRangeException(nameof(shift), "이동 값은 0보다 커야합니다."); }

            _source = source;
            _mask = mask;
            _shift = shift;
            // Equality and hashing include this operations object, so fields must share one
            // instance to compare equal.
            _operations = operations ?? throw new ArgumentNullException(nameof(operations));
        }

        /// <summary> 상위 데이터와 하위 데이터 분리 및 원본 데이터로 필드 초기화 </summary>
        public BitField(T high, T low, T mask, int shift, IBitOperations<T> operations)
            : this(operations.BitwiseOr(operations.LeftShift(high, shift), operations.BitwiseAnd(low, mask))
                , mask, shift, operations) { }
        #endregion

        #region #### 공개 메서드 ####

        /// <summary> 클래스 인스턴스를 사용자가 보기 쉽도록 변환 </summary>
        public override readonly string ToString()
        {
            // For example: BitField { Source = 4779, Mask = 255, Shift = 8, Low = 171, High = 18
            // }, with values printed in decimal.
            var builder = new System.Text.StringBuilder();
            builder.Append("BitField");
            builder.Append(" { ");
            // PrintMembers always returns true, so the space before the closing brace is always
            // added.
            if (PrintMembers(builder)) { builder.Append(' '); }
            builder.Append('}');

            return builder.ToString();
        }


        /// <summary> 내부 멤버 변수 조합 </summary>
        private readonly bool PrintMembers(System.Text.StringBuilder builder)
        {
            builder.Append("Source = "); builder.Append(Source);
            builder.Append(", Mask = "); builder.Append(Mask);
            builder.Append(", Shift = "); builder.Append(Shift.ToString());
            builder.Append(", Low = "); builder.Append(Low);
            builder.Append(", High = "); builder.Append(High);
            return true;
        }
        #endregion

        #region #### 그 외 ####

        #region ✦ [비교 연산자 및 메서드]
        /// <inheritdoc/>
        public static bool operator !=(BitField<T> left, BitField<T> right) => !(left == right);

        /// <inheritdoc/>
        public static bool operator ==(BitField<T> left, BitField<T> right) => left.Equals(right);

        /// <summary> 인스턴스 해시 코드 반환 </summary>
        public override readonly int GetHashCode() =>
            ((EqualityComparer<T>.Default.GetHashCode(_source!) * -1521134295
              + EqualityComparer<T>.Default.GetHashCode(_mask!)) * -1521134295
              + EqualityComparer<int>.Default.GetHashCode(_shift)) * -1521134295
              + EqualityComparer<IBitOperations<T>>.Default.GetHashCode(_operations!);

        /// <inheritdoc/>
        public override readonly bool Equals(object? obj) => obj is BitField<T> field && Equals(field);

        /// <inheritdoc/>
        public readonly bool Equals(BitField<T> other) => EqualityComparer<T>.Default.Equals(_source, other._source)
                                                       && EqualityComparer<T>.Default.Equals(_mask, other._mask)
                                                       && EqualityComparer<int>.Default.Equals(_shift, other._shift)
                                                       && EqualityComparer<IBitOperations<T>>.Default.Equals(_operations, other._operations);
        #endregion
        #endregion
    }

    /// <summary> 비트 연산 처리 객체 생성 공장 </summary>
    public static class BitFieldFactory
    {
        #region #### 필드 ####

        // 정적 인스턴스 캐싱 처리
        private static readonly UShortBitOperations _ushortOps = new();
        /// <summary>
        /// Shared instances let factory-made fields compare equal, since these classes keep
        /// reference equality and BitField compares its operations object.
        /// </summary>
        private static readonly UIntBitOperations _uintOps = new();
        private static readonly ULongBitOperations _ulongOps = new();
        #endregion

        /// <summary> 16비트 연산 처리 객체 생성 </summary>
        /// <param name="source">데이터 원본</param>
        /// <param name="mask">마스크</param>
        /// <param name="shift">시프트 값</param>
        public static BitField<ushort> CreateUShort(ushort source, ushort mask, int shift) => new(source, mask, shift, _ushortOps);

        /// <summary> 16비트 연산 처리 객체 생성 </summary>
        /// <param name="high">상위 비트</param>
        /// <param name="low">하위 비트</param>
        /// <param name="mask">마스크</param>
        /// <param name="shift">시프트 값</param>
        public static BitField<ushort> CreateUShort(ushort high, ushort low, ushort mask, int shift) => new(high, low, mask, shift, _ushortOps);

        /// <summary> 32비트 연산 처리 객체 생성 </summary>
        /// <param name="source">데이터 원본</param>
        /// <param name="mask">마스크</param>
        /// <param name="shift">시프트 값</param>
        public static BitField<uint> CreateUInt(uint source, uint mask, int shift) => new(source, mask, shift, _uintOps);

        /// <summary> 32비트 연산 처리 객체 생성 </summary>
        /// <param name="high">상위 비트</param>
        /// <param name="low">하위 비트</param>
        /// <param name="mask">마스크</param>
        /// <param name="shift">시프트 값</param>
        public static BitField<uint> CreateUInt(uint high, uint low, uint mask, int shift) => new(high, low, mask, shift, _uintOps);

        /// <summary> 64비트 연산 처리 객체 생성 </summary>
        /// <param name="source">데이터 원본</param>
        /// <param name="mask">마스크</param>
        /// <param name="shift">시프트 값</param>
        public static BitField<ulong> CreateULong(ulong source, ulong mask, int shift) => new(source, mask, shift, _ulongOps);

        /// <summary> 64비트 연산 처리 객체 생성 </summary>
        /// <param name="high">상위 비트</param>
        /// <param name="low">하위 비트</param>
        /// <param name="mask">마스크</param>
        /// <param name="shift">시프트 값</param>
        public static BitField<ulong> CreateULong(ulong high, ulong low, ulong mask, int shift) => new(high, low, mask, shift, _ulongOps);
    }
}
