/*
 * Pairs a read-only rented byte buffer with the remote endpoint it was received from or is sent
 * to.
 */
using System.Net;
using System.Text.Json.Serialization;

namespace ElviLor.Enc.Net;

[JsonConverter(typeof(AbstractRentedBufferJsonConverterFactory))]
public class RemoteSequencedBufferContext(EndPoint remoteAddr, ReadOnlyMemory<byte> buf) : ReadOnlyRentedBuffer<byte>(buf)
{
	public EndPoint RemoteAddress { get; private set; } = remoteAddr;
}
