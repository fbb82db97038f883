using System;

namespace ElviLor.Enc.Net;

/// <summary>
/// Each decode reports success as bool; DecodeDirect fills an existing object instead of producing
/// one through out.
/// </summary>
public interface IDecoder
{
    bool Decode<T>(IByteBuffer buffer, out T? source);

    bool Decode(IByteBuffer buffer, Type type, out object? source);

    bool DecodeDirect(IByteBuffer buffer, Type type, object source);
}
