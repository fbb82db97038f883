using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using ElviLor.Enc.Common;



namespace ElviLor.Enc.Net;

/// <summary>
/// 읽기/쓰기가 가능한 메모리 풀에서 임대된 버퍼를 관리하는 클래스
/// AbstractRentedBuffer 및 IWritableRentedBuffer 인터페이스를 구현합니다.
/// </summary>
/// <typeparam name="T">버퍼에 저장되는 요소의 타입</typeparam>
[JsonConverter(typeof(AbstractRentedBufferJsonConverterFactory))]
public class WritableRentedBuffer<T>(int capacity, bool allowResize) : AbstractRentedBuffer<T>(capacity), IWritableRentedBuffer<T>
{
    /// <summary>
    /// 용량 확장 시 사용하는 기본 배율 계수
    /// </summary>
    private const int DefaultGrowFactor = 2;

    /// <summary>
    /// 버퍼의 용량 확장 허용 여부를 나타내는 값
    /// 읽기 버퍼와의 의미 차별화
    /// </summary>
    private readonly bool _allowResize = allowResize;

    /// <summary>
    /// 버퍼가 확장될 수 있는 최대 용량
    /// </summary>
    private readonly int _maxCapacity = Array.MaxLength;

    /// <summary>
    /// 사용 가능한 빈 공간의 크기를 가져옵니다.
    /// </summary>
    public int FreeCapacity => Capacity - WriterIndex;

    /// <summary>
    /// 쓰기 가능한 바이트 수를 가져옵니다.
    /// </summary>
    /// <returns>쓰기 가능한 바이트 수</returns>
    public int WritableBytes
    {
        // Math.Max guards against a negative value if Length ever exceeds Capacity.
        get
        {
            ThrowIfDisposed();
            return Math.Max(0, FreeCapacity);
        }
    }

    /// <summary>
    /// 버퍼에 쓰기가 가능한지 확인합니다.
    /// </summary>
    /// <returns>쓰기 가능 여부</returns>
    public bool IsWritable => !IsDisposed && FreeCapacity > 0;

    /// <summary>
    /// 쓰기 위치를 설정합니다. Offset과 Capacity 사이 값만 허용합니다.
    /// </summary>
    /// <param name="writerIndex">설정할 인덱스</param>    
    /// <returns>쓰기 위치 설정 성공 여부</returns>
    public bool SetWriterIndex(int writerIndex)
    {
        ThrowIfDisposed();

        // The writer index can never fall below the reader index, which keeps ReadableBytes
        // non-negative.
        if (writerIndex < Offset || writerIndex > Capacity)
        {
            return false;
        }

        Length = writerIndex;
        return true;
    }

    /// <summary>
    /// 지정된 인덱스의 요소를 가져오거나 설정합니다.
    /// 쓰기 가능한 버퍼는 설정까지 지원합니다.
    /// </summary>
    /// <param name="index">요소의 인덱스 (Index 타입으로 ^ 지원)</param>
    /// <returns>지정된 인덱스의 요소</returns>
    /// <exception cref="ObjectDisposedException">버퍼가 이미 해제된 경우</exception>
    /// <exception cref="ArgumentOutOfRangeException">인덱스가 범위를 벗어난 경우</exception>
    public new T this[Index index]
    {
        get => base[index];
        set
        {
            ThrowIfDisposed();
            ObjectDisposedException.ThrowIf(RentedArray == null, GetType().Name);

            int actualIndex = index.IsFromEnd ? Length - index.Value : index.Value;

            if (actualIndex < 0 || actualIndex >= Length)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            RentedArray[actualIndex] = value;
        }
    }

    /// <summary>
    /// 지정된 크기의 메모리 버퍼를 반환합니다.
    /// </summary>
    /// <param name="sizeHint">요청하는 최소 크기 (0은 무시)</param>
    /// <returns>메모리 버퍼</returns>
    /// <exception cref="OutOfMemoryException">메모리 할당에 실패한 경우</exception>
    /// <exception cref="ObjectDisposedException">버퍼가 이미 해제된 경우</exception>
    public Memory<T> GetMemory(int sizeHint = 0)
    {
        ThrowIfDisposed();
        ArgumentOutOfRangeException.ThrowIfNegative(sizeHint);

        // At least one free slot is guaranteed even for sizeHint 0; the long sum avoids int
        // overflow before the capacity check.
        EnsureCapacity((long)Length + Math.Max(sizeHint, 1));
        // The returned region runs to the end of the array, so it can be longer than sizeHint.
        return RentedArray.AsMemory(Length);
    }

    /// <summary>
    /// 지정된 크기의 연속된 메모리 영역을 반환합니다.
    /// </summary>
    /// <param name="sizeHint">요청하는 최소 크기 (0은 무시)</param>
    /// <returns>변경 가능한 메모리 영역</returns>
    /// <exception cref="OutOfMemoryException">메모리 할당에 실패한 경우</exception>
    /// <exception cref="ObjectDisposedException">버퍼가 이미 해제된 경우</exception>
    public Span<T> GetSpan(int sizeHint = 0)
    {
        ThrowIfDisposed();
        ArgumentOutOfRangeException.ThrowIfNegative(sizeHint);

        EnsureCapacity((long)Length + Math.Max(sizeHint, 1));
        return RentedArray.AsSpan(Length);
    }

    /// <summary>
    /// 버퍼의 내용을 초기화하고 메모리를 정리합니다.
    /// </summary>
    /// <exception cref="ObjectDisposedException">버퍼가 이미 해제된 경우</exception>
    public void Reset()
    {
        ThrowIfDisposed();

        // 참조 카운트가 1 이하일 때만 메모리를 정리
        if (ReferenceCount <= 1)
        {
            // Shared arrays are not cleared because a read-only view over the same array may still
            // be reading them.
            RentedArray.AsSpan(..Length).Clear();
        }

        // 위치 정보 초기화
        Offset = 0;
        Length = 0;
    }

    /// <summary>
    /// 지정된 데이터를 버퍼에 씁니다. 필요 시 버퍼 크기를 자동 확장합니다.
    /// </summary>
    /// <param name="data">쓸 데이터</param>
    /// <param name="destinationIndex">복사를 시작할 인덱스</param>
    /// <exception cref="ObjectDisposedException">버퍼가 이미 해제된 경우</exception>
    /// <exception cref="ArgumentOutOfRangeException">복사를 시작할 인덱스가 음수인 경우</exception>
    public void Write(ReadOnlyMemory<T> data, int destinationIndex = 0)
    {
        ThrowIfDisposed();
        // 인수 유효성 검사
        if (destinationIndex < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(destinationIndex), "Destination index cannot be negative.");
        }


        // 필요한 용량 계산 및 확보
        EnsureCapacity((long)destinationIndex + data.Length);

        // 데이터 영역에 복사 (destinationIndex부터 시작)
        data.CopyTo(RentedArray.AsMemory(destinationIndex));

        // 버퍼의 길이 업데이트 (기존 길이와 새 데이터 끝 중 큰 값 사용)
        Length = Math.Max(Length, destinationIndex + data.Length);

        // 쓰기 위치 업데이트
        SetWriterIndex(Length);
    }

    /// <summary>
    /// 기록된 데이터의 끝(쓰기 위치)에 데이터를 이어 쓰고 길이 정보를 업데이트합니다.
    /// </summary>
    /// <param name="data">쓸 데이터</param>
    /// <exception cref="ObjectDisposedException">버퍼가 이미 해제된 경우</exception>
    public void WriteAtOffset(ReadOnlyMemory<T> data)
    {
        // Appends after the written data, at the writer index.
        Write(data, Length);
    }

    /// <summary>
    /// 버퍼의 쓰기 위치를 앞으로 진행시킵니다. 
    /// GetSpan/GetMemory로 확보한 영역에 데이터를 쓴 후 호출하여 길이 정보를 업데이트합니다.
    /// </summary>
    /// <param name="count">진행시킬 상대적 거리</param>
    /// <exception cref="ObjectDisposedException">버퍼가 이미 해제된 경우</exception>
    /// <exception cref="ArgumentOutOfRangeException">유효하지 않은 크기인 경우</exception>
    /// <exception cref="InvalidOperationException">진행 후 위치가 버퍼 범위를 벗어나는 경우</exception>
    public override void Advance(int count)
    {
        ThrowIfDisposed();

        // 인수 유효성 검사
        if (count < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(count), "Advance size must be positive.");
        }
        // The long sum keeps Length + count from wrapping past int.MaxValue before it is compared
        // to Capacity.
        long requiredAdvance = (long)Length + count;

        if (requiredAdvance > Capacity)
        {
            throw new InvalidOperationException("GetSpan/GetMemory로 확보하지 않은 영역은 Advance할 수 없습니다.");
        }

        SetWriterIndex((int)requiredAdvance);
    }

    /// <summary>
    /// 이 버퍼에 대한 읽기 전용 참조를 생성합니다.
    /// 원본 버퍼는 수정하지 않으며, 읽기 전용 메모리를 제공합니다.
    /// </summary>
    /// <returns>읽기 전용 버퍼 참조</returns>
    /// <exception cref="ObjectDisposedException">버퍼가 이미 해제된 경우</exception>
    public IReadOnlyRentedBuffer<T> AsReadOnly()
    {
        ThrowIfDisposed();

        // The returned view shares this buffer's array and holds one reference, so it must be
        // disposed for the array to return to the pool.
        return new ReadOnlyRentedBuffer<T>(this);
    }

    /// <summary>
    /// 버퍼의 용량이 요청된 크기 이상이 되도록 확장합니다.
    /// </summary>
    /// <param name="requiredCapacity">필요한 용량</param>
    /// <exception cref="ArgumentException">확장이 허용되지 않는 경우</exception>
    /// <exception cref="InvalidOperationException">최대 용량을 초과한 경우</exception>
    /// <exception cref="OutOfMemoryException">메모리 할당에 실패한 경우</exception>
    private void EnsureCapacity(long requiredCapacity)
    {
        if (requiredCapacity <= Capacity)
        {
            return;
        }

        if (!_allowResize)
        {
            throw new ArgumentException("Requested size exceeds capacity and resizing is not allowed");
        }

        if (requiredCapacity > _maxCapacity)
        {
            throw new InvalidOperationException($"Required capacity {requiredCapacity} exceeds maximum capacity {_maxCapacity}");
        }

        // Growth at least doubles: with Capacity 16 and a need for 20, 32 is rented, capped at
        // _maxCapacity.
        int newCapacity = (int)Math.Min(Math.Max((long)Capacity * DefaultGrowFactor, requiredCapacity), _maxCapacity);
        T[] oldArray = RentedArray;
        T[]? newRentedArray = null;

        try
        {
            // 1단계: 새로운 배열 할당
            newRentedArray = ArrayPoolAllocator<T>.Default.Rent(newCapacity);

            // 2단계: 데이터 복사 (현재 쓰기 위치까지만)
            oldArray.AsSpan(..Length).CopyTo(newRentedArray);

            // 3단계: 참조 업데이트
            RentedArray = newRentedArray;

            // 참조 카운트가 1보다 크면 풀에 반환하지 않음 (다른 참조자가 여전히 사용 중)
            if (ReferenceCount <= 1)
            {
                ArrayPoolAllocator<T>.Default.Return(oldArray, RuntimeHelpers.IsReferenceOrContainsReferences<T>());
            }

            // 성공 시 사전할당된 배열은 반환하지 않음
        }
        catch
        {
            // 실패 시 사전할당된 배열 정리
            if (newRentedArray != null && newRentedArray != RentedArray)
            {
                ArrayPoolAllocator<T>.Default.Return(newRentedArray, RuntimeHelpers.IsReferenceOrContainsReferences<T>());
            }
            throw;
        }
    }
    /// <summary>
    /// 버퍼의 용량을 현재 사용량에 맞게 축소합니다.
    /// 사용하지 않는 메모리를 반환하여 메모리를 절약합니다.
    /// </summary>
    /// <returns>축소 성공 여부. 이미 최소 용량인 경우 false 반환</returns>
    /// <exception cref="ObjectDisposedException">버퍼가 이미 해제된 경우</exception>
    public bool Shrink() => ShrinkTo(Length);

    /// <summary>
    /// 버퍼의 용량을 지정된 크기로 축소합니다.
    /// 새로운 용량은 현재 데이터 길이보다 작을 수 없습니다.
    /// </summary>
    /// <param name="newCapacity">원하는 새로운 용량</param>
    /// <returns>축소 성공 여부</returns>
    /// <exception cref="ObjectDisposedException">버퍼가 이미 해제된 경우</exception>
    /// <exception cref="ArgumentOutOfRangeException">새로운 용량이 유효하지 않은 경우</exception>
    public bool ShrinkTo(int newCapacity)
    {
        ThrowIfDisposed();

        if (newCapacity < Length)
        {
            throw new ArgumentOutOfRangeException(nameof(newCapacity), "New capacity cannot be smaller than current data length");
        }

        if (newCapacity > _maxCapacity)
        {
            throw new ArgumentOutOfRangeException(nameof(newCapacity), "New capacity cannot exceed maximum capacity");
        }

        // 축소할 필요가 없거나 허용되지 않은 경우
        if (!_allowResize || newCapacity == Capacity)
        {
            return false;
        }

        T[] oldArray = RentedArray;
        T[]? newRentedArray = null;

        try
        {
            // 1단계: 새로운 배열 할당
            newRentedArray = ArrayPoolAllocator<T>.Default.Rent(newCapacity);

            // 2단계: 기존 데이터 복사
            oldArray.AsSpan(..Length).CopyTo(newRentedArray);

            // 3단계: 참조 업데이트
            RentedArray = newRentedArray;

            // 참조 카운트가 1보다 크면 풀에 반환하지 않음 (다른 참조자가 여전히 사용 중)
            if (ReferenceCount <= 1)
            {
                ArrayPoolAllocator<T>.Default.Return(oldArray, RuntimeHelpers.IsReferenceOrContainsReferences<T>());
            }

            return true;
        }
        catch
        {
            // 실패 시 할당한 새 배열 정리하지만 예외는 재발생시키지 않음            
            if (newRentedArray != null && newRentedArray != RentedArray)
            {
                ArrayPoolAllocator<T>.Default.Return(newRentedArray, RuntimeHelpers.IsReferenceOrContainsReferences<T>());
            }

            // 축소 실패는 치명적이지 않으므로 false 반환
            return false;
        }
    }

    bool IRentedBuffer<T>.IsDisposed => IsDisposed;
}
