/*
 * A read-only reference-counted buffer that either copies data into a pooled array or shares the
 * array of a WritableRentedBuffer. A shared view retains its source on creation and releases it
 * once when disposed, so the source's count stays above one while the view lives. Reads advance
 * only the offset; the written length is fixed at construction.
 */
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using ElviLor.Enc.Common;



namespace ElviLor.Enc.Net;

/// <summary>
/// 메모리 풀에서 임대된 읽기 전용 버퍼를 관리하는 클래스
/// AbstractRentedBuffer를 상속받아 읽기 전용 메모리 관리 기능을 제공합니다.
/// </summary>
/// <typeparam name="T">버퍼에 저장되는 요소의 타입</typeparam>
[JsonConverter(typeof(AbstractRentedBufferJsonConverterFactory))]
public class ReadOnlyRentedBuffer<T> : AbstractRentedBuffer<T>
{
    /// <summary>
    /// 빈 읽기 전용 버퍼의 싱글톤 인스턴스입니다.
    /// </summary>
    public static readonly ReadOnlyRentedBuffer<T> Empty = new ReadOnlyRentedBuffer<T>([], isSingleton: true);
    private AbstractRentedBuffer<T>? _retainedSource;

    /// <summary>
    /// Private and called only for Empty, whose Retain and Release are no-ops, so reference
    /// counting never disposes it.
    /// </summary>
    private ReadOnlyRentedBuffer(T[] array, bool isSingleton) : base(array, array.Length, isSingleton)
    {
    }

    public ReadOnlyRentedBuffer(ReadOnlySpan<T> other) : base(Math.Max(other.Length, 1))
    {
        if (other.Length > 0)
        {
            other.CopyTo(RentedArray);
        }
        Length = other.Length; // 추가: Length 설정
    }

    public ReadOnlyRentedBuffer(T[] array) : this(array.AsSpan())
    {
    }

    public ReadOnlyRentedBuffer(ReadOnlyMemory<T> memory) : this(memory.Span)
    {
    }

    /// <summary>
    /// Shares the source array without copying and is not marked as pooled, so disposing the view
    /// never returns that array; Length and Offset are copied once, and later writes to the source
    /// are not seen.
    /// </summary>
    internal ReadOnlyRentedBuffer(WritableRentedBuffer<T> source) : base(source.RentedArray, source.Length)
    {
        Offset = source.Offset; // 추가: Offset도 복사
        source.Retain();
        _retainedSource = source;
    }

    protected override void DisposeManagedResources()
    {
        base.DisposeManagedResources();
        Interlocked.Exchange(ref _retainedSource, null)?.Release();
    }
    public static implicit operator ReadOnlyMemory<T>(ReadOnlyRentedBuffer<T> buffer) => buffer.WrittenMemory;

    /// <summary>
    /// Moves the reader offset within the written data; for example with Length 10 and Offset 4,
    /// Advance(6) sets Offset to 10, while Advance(7) throws since only 6 elements remain readable.
    /// </summary>
    public override void Advance(int count)
    {
        ThrowIfDisposed();

        if (count < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(count), "Advance size must be positive.");
        }

        if (Offset >= Capacity)
        {
            throw new InvalidOperationException("Buffer is at the end.");
        }

        // ReadableBytes 체크 추가
        if (count > ReadableBytes)
        {
            throw new ArgumentOutOfRangeException(nameof(count),
                $"Cannot advance beyond readable bytes. Available: {ReadableBytes}, Requested: {count}");
        }

        // Overflow 체크 추가
        if (count > Capacity - Offset)
        {
            throw new InvalidOperationException("Advancing would cause integer overflow.");
        }
        // WritableRentedBuffer과 동일한 패턴으로 안전하게 처리
        int newLength = Offset + count;
        if (newLength > Capacity)
        {
            newLength = Capacity;
        }

        Offset = newLength;
    }
}
