using System.Buffers;
using System.Reflection.Metadata;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging.Console;

namespace ElviLor.Enc.Net;

public static class SpanExtension
{
    /// <summary>
    /// 단일 인스턴스를 읽기 전용으로 표시된 '바이트 스팬'으로 감쌉니다.
    /// 해당 값의 메모리를 바이트 뷰로 노출합니다.
    /// 스팬은 원래 값의 위치를 참조하므로 값이 변경되면 스팬의 내용도 함께 바뀝니다.
    /// </summary>
    public static ReadOnlySpan<byte> AsReadOnlyBytes<T>(this ref T @this)
        where T : unmanaged
    {
        // The span aliases the variable itself, so it is valid only while that storage lives; a T
        // of 8 bytes gives an 8-byte span.
        return MemoryMarshal.Cast<T, byte>(MemoryMarshal.CreateReadOnlySpan(in @this, 1));
    }

    /// <summary>
    /// 배열을 읽기 전용 '바이트 스팬'으로 감쌉니다.
    /// 배열의 메모리를 바이트 뷰로 노출합니다.
    /// </summary>
    public static ReadOnlySpan<byte> AsReadOnlyBytes<T>(this T[] @this)
        where T : unmanaged
    {
        ArgumentNullException.ThrowIfNull(@this);
        return MemoryMarshal.Cast<T, byte>(@this.AsSpan());
    }

    public static Span<byte> AsBytes<T>(this ref T @this) where T : unmanaged
    {
        // Writing through the span changes the value in place.
        return MemoryMarshal.Cast<T, byte>(MemoryMarshal.CreateSpan(ref @this, 1));
    }

    public static Span<byte> AsBytes<T>(this T[] @this) where T : unmanaged
    {
        ArgumentNullException.ThrowIfNull(@this);
        return MemoryMarshal.Cast<T, byte>(@this.AsSpan());
    }
}
