/*
 * Encodes a message either into a rented read-only buffer, returned through out, or directly into
 * a given byte buffer.
 */
namespace ElviLor.Enc.Net;

public interface IEncoder
{
    bool Encode(object message, out IReadOnlyRentedBuffer<byte> buffer);
    bool EncodeDirect(object message, IByteBuffer buffer);
}
