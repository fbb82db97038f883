/*
 * Decodes a byte sequence into a value, chosen either by generic parameter or by runtime Type, and
 * reports success as a bool.
 */
using System;
using System.Buffers;

namespace ElviLor.Enc.Net;

public interface IDecoder
{
    bool Decode<T>(ReadOnlySequence<byte> buffer, out T? source);

    bool Decode(ReadOnlySequence<byte> buffer, Type type, out object? source);

    /// <summary>
    /// Takes a target object rather than an out parameter.
    /// </summary>
    bool DecodeDirect(ReadOnlySequence<byte> buffer, Type type, object source);
}
