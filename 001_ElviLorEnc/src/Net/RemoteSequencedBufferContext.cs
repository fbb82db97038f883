using System.Net;

namespace ElviLor.Enc.Net;

/// <summary>
/// Pairs received or outgoing bytes with the endpoint they came from or go to.
/// </summary>
public class RemoteSequencedBufferContext(EndPoint remoteAddr, ReadOnlyMemory<byte> buf) : ReadOnlyRentedBuffer<byte>(buf)
{
	public EndPoint RemoteAddress { get; private set; } = remoteAddr;
}
