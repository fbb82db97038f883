using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using ElviLor.Enc.Common;



namespace ElviLor.Enc.Net;

/// <summary>
/// 메모리 풀에서 임대된 버퍼를 관리하는 기본 클래스
/// 참조 카운팅 기반 메모리 관리와 스레드 안전성을 제공합니다.
/// </summary>
/// <typeparam name="T">버퍼에 저장되는 요소의 타입</typeparam>
[JsonConverter(typeof(AbstractRentedBufferJsonConverterFactory))]

public abstract class AbstractRentedBuffer<T> : DisposableBase, IReadOnlyRentedBuffer<T>, IRentedBuffer<T>
{
    private T[] _array;
    private int _length;
    private int _offset;
    private readonly bool _isPooled;

    protected AbstractRentedBuffer(int capacity)
    {
        if (capacity < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(capacity), "Capacity cannot be negative.");
        }

        // A zero capacity still rents one element, so a pooled buffer never holds an empty array;
        // Capacity may exceed the request because the pool can hand back a larger array.
        _array = ArrayPoolAllocator<T>.Default.Rent(Math.Max(capacity, 1));
        _isPooled = true;
    }

    /// <summary>
    /// Wraps a caller-supplied array without pooling, so disposal drops the reference but never
    /// returns it to the pool.
    /// </summary>
    protected AbstractRentedBuffer(T[] array, int length)
    {
        _array = array;
        Length = length;
        _isPooled = false;
    }

    private protected AbstractRentedBuffer(T[] array, int length, bool isSingleton) : this(array, length)
    {
        _isSingleton = isSingleton;
    }

    /// <summary>
    /// Singleton 인스턴스 여부를 확인합니다.
    /// Singleton인 경우 Retain/Release가 무의미하므로 최적화 경로를 사용합니다.
    /// </summary>
    internal bool IsSingleton => _isSingleton;
    public abstract void Advance(int count);
    private readonly bool _isSingleton;
    /// <summary>
    /// Starts at 1 so the creator owns one reference; the buffer is torn down when the count
    /// returns to 0.
    /// </summary>
    private int _referenceCount = 1; // 초기 참조 카운트는 1로 설정

    /// <summary>
    /// 현재 버퍼의 참조 카운트를 반환합니다.
    /// </summary>
    public int ReferenceCount => _isSingleton ? int.MaxValue : !IsDisposed ? Volatile.Read(in _referenceCount) : 0;

    /// <summary>
    /// 참조 카운트를 증가시킵니다. (스레드 안전)
    /// Singleton 인스턴스의 경우 호출이 무의미합니다.
    /// </summary>
    /// <returns>증가된 참조 카운트</returns>
    /// <exception cref="ObjectDisposedException">이미 해제된 버퍼에 대해 호출 시</exception>
    public int Retain()
    {
        // Singleton 인스턴스는 카운트 변경 없이 즉시 리턴
        if (_isSingleton)
        {
            return int.MaxValue;
        }

        ThrowIfDisposed();

        // Compare-and-swap loop instead of Interlocked.Increment so a count that already hit 0 is
        // never revived by a racing Retain.
        int currentCount, newCount;
        do
        {
            currentCount = Volatile.Read(in _referenceCount);
            if (currentCount <= 0)
            {
                throw new ObjectDisposedException(GetType().Name, "이미 해제된 버퍼의 참조 카운트를 증가시킬 수 없습니다.");
            }

            newCount = currentCount + 1;
        }
        while (Interlocked.CompareExchange(ref _referenceCount, newCount, currentCount) != currentCount);

        return newCount;
    }

    /// <summary>
    /// 참조 카운트를 감소시킵니다. (스레드 안전)
    /// Singleton 인스턴스의 경우 호출이 무의미합니다.
    /// 참조 카운트가 0이 되면 자동으로 리소스를 해제합니다.
    /// </summary>
    /// <returns>감소 후 참조 카운트가 0이 되었는지 여부 (리소스 해제 시 true)</returns>
    public bool Release()
    {
        // Singleton 인스턴스는 카운트 변경 없이 즉시 리턴
        if (_isSingleton)
        {
            return false;
        }

        // Each Dispose or DisposeAsync call also lands here, so disposing twice consumes two
        // references.
        int newCount = Interlocked.Decrement(ref _referenceCount);

        // 정상적인 참조 카운트 감소
        if (newCount > 0)
        {
            return false;
        }

        // 참조 카운트가 0 이하로 떨어지면 리소스 해제
        if (newCount < 0)
        {
            // 비정상적인 상황: 카운트를 다시 0으로 설정
            Interlocked.Exchange(ref _referenceCount, 0);
            return false;
        }

        // 카운트가 정확히 0이 되면 해제
        base.Dispose();
        return true;
    }

    /// <summary>
    /// Dispose means "drop one reference", not "free now"; the array is returned only when every
    /// Retain has been matched.
    /// </summary>
    public override void Dispose()
    {
        Release();
    }

    public override ValueTask DisposeAsync()
    {
        Release();
        return ValueTask.CompletedTask;
    }
    /// <summary>
    /// 버퍼의 길이를 가져오거나 설정합니다.
    /// </summary>
    internal int Length { get => _length; set => _length = value; }

    /// <summary>
    /// 버퍼의 현재 오프셋을 가져오거나 설정합니다.
    /// </summary>
    internal int Offset { get => _offset; set => _offset = value; }

    /// <summary>
    /// ArrayPool로부터 대여한 배열에 접근합니다.
    /// </summary>
    internal T[] RentedArray { get => _array; set => _array = value; }

    /// <summary>
    /// 버퍼의 전체 용량을 가져옵니다.
    /// </summary>
    public int Capacity => _array?.Length ?? 0;

    /// <summary>
    /// 현재 읽기 위치(인덱스)를 가져옵니다.
    /// </summary>
    public int ReaderIndex => Offset;

    /// <summary>
    /// 현재 쓰기 위치(인덱스)를 가져옵니다.
    /// </summary>
    public int WriterIndex => Length;

    /// <summary>
    /// 버퍼의 끝에 도달했는지를 나타내는 값을 가져옵니다.
    /// </summary>
    public bool IsEndOfBuffer => Offset >= Length;

    /// <summary>
    /// 읽을 수 있는 바이트 수를 가져옵니다.
    /// </summary>
    public int ReadableBytes => WriterIndex - ReaderIndex;


    /// <summary>
    /// 읽을 수 있는 데이터가 있는지를 나타내는 값을 가져옵니다.
    /// </summary>
    public bool IsReadable => ReadableBytes > 0;

    /// <summary>
    /// 기록된 데이터에 접근하기 위한 메모리 리전을 가져옵니다.
    /// </summary>
    public ReadOnlyMemory<T> WrittenMemory
    {
        get
        {
            ThrowIfDisposed();
            return _array != null ? _array.AsMemory(0, Length) : throw new ObjectDisposedException(GetType().Name);
        }
    }

    /// <summary>
    /// 기록된 데이터에 접근하기 위한 읽기 전용 span을 가져옵니다.
    /// </summary>
    public ReadOnlySpan<T> WrittenSpan
    {
        get
        {
            ThrowIfDisposed();
            return _array != null ? _array.AsSpan(0, Length) : throw new ObjectDisposedException(GetType().Name);
        }
    }

    /// <summary>
    /// 지정된 범위의 인덱서입니다.
    /// </summary>
    /// <param name="range">가져오거나 설정할 범위</param>
    /// <returns>지정된 범위에 해당하는 버퍼</returns>
    /// <exception cref="ObjectDisposedException">버퍼가 이미 해제된 경우</exception>
    /// <exception cref="ArgumentOutOfRangeException">범위가 유효하지 않은 경우</exception>
    public ReadOnlySequence<T> this[Range range]
    {
        get
        {
            (int start, int length) = range.GetOffsetAndLength(Length);

            if (start >= 0 && length >= 0 && start + length <= Length)
            {
                return ReadOnlySequence.Slice(start, length);
            }

            throw new ArgumentOutOfRangeException(nameof(range), "지정된 범위가 버퍼의 유효한 범위를 벗어났습니다.");
        }
    }

    /// <summary>
    /// ReadOnlySequence로 변환하는 속성입니다.
    /// </summary>
    public ReadOnlySequence<T> ReadOnlySequence
    {
        get
        {
            ThrowIfDisposed();
            return _array != null ? new ReadOnlySequence<T>(_array, 0, Length) : throw new ObjectDisposedException(GetType().Name);
        }
    }

    /// <summary>
    /// ArraySegment로 변환하는 속성입니다.
    /// </summary>
    public ArraySegment<T> ArraySegment
    {
        get
        {
            ThrowIfDisposed();
            return _array != null ? new ArraySegment<T>(_array, 0, Length) : throw new ObjectDisposedException(GetType().Name);
        }
    }

    /// <summary>
    /// 지정된 인덱스의 요소를 가져오거나 설정합니다.
    /// 인덱스는 기록된 데이터 영역(0 ~ Length) 내의 위치입니다.
    /// </summary>
    /// <param name="index">요소의 인덱스 (Index 타입으로 ^ 지원)</param>
    /// <returns>지정된 인덱스의 요소</returns>
    /// <exception cref="ObjectDisposedException">버퍼가 이미 해제된 경우</exception>
    /// <exception cref="ArgumentOutOfRangeException">인덱스가 데이터 범위를 벗어난 경우</exception>
    public virtual T this[Index index]
    {
        get
        {
            ThrowIfDisposed();
            ObjectDisposedException.ThrowIf(_array == null, GetType().Name);

            // For example, with Length 10, ^1 maps to 9 and ^0 maps to 10, which the bounds check
            // rejects.
            int actualIndex = index.IsFromEnd ? Length - index.Value : index.Value;

            if (actualIndex >= 0 && actualIndex < Length)
            {
                return _array[actualIndex];
            }

            throw new ArgumentOutOfRangeException(nameof(index));
        }
    }

    /// <summary>
    /// 읽기 인덱스(Offset)를 지정한 위치로 이동합니다.
    /// 쓰기 인덱스는 변경하지 않으며, 이동 가능한 범위는 쓰기 인덱스까지입니다.
    /// </summary>
    /// <param name="readerIndex">이동할 읽기 인덱스</param>
    /// <returns>이동 성공 여부</returns>
    /// <exception cref="ObjectDisposedException">버퍼가 이미 해제된 경우</exception>
    public virtual bool SetReaderIndex(int readerIndex)
    {
        ThrowIfDisposed();

        // The reader index may equal the writer index, which marks the buffer as fully read.
        if (readerIndex < 0 || readerIndex > WriterIndex)
        {
            return false;
        }

        Offset = readerIndex;
        return true;
    }

    protected override void DisposeManagedResources()
    {
        // Exchange makes the array slot null before returning it, so a second teardown finds null
        // and cannot return the same array twice.
        var oldArray = Interlocked.Exchange(ref _array, null);
        if (oldArray != null && _isPooled)
        {
            // Arrays of reference-containing types are cleared so the pool does not keep those
            // objects alive.
            ArrayPoolAllocator<T>.Default.Return(oldArray, clearArray: RuntimeHelpers.IsReferenceOrContainsReferences<T>());
        }
    }

    bool IRentedBuffer<T>.IsDisposed => IsDisposed;
}
