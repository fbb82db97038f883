/*
 * Envelope types for datagrams. One carries a rented byte buffer and the generic one carries any
 * payload; both take a recipient and an optional sender, and dispose their content as
 * DefaultAddressedEnvelope does.
 */
using System.Net;

namespace ElviLor.Enc.Net.Codecs;

public sealed class UdpPacket
    : DefaultAddressedEnvelope<IReadOnlyRentedBuffer<byte>>
{
    public UdpPacket(IReadOnlyRentedBuffer<byte> message, EndPoint recipient)
        : base(message, recipient) { }

    public UdpPacket(IReadOnlyRentedBuffer<byte> message,
                     EndPoint sender,
                     EndPoint recipient)
        : base(message, sender, recipient) { }
}

public sealed class UdpPacket<T> : DefaultAddressedEnvelope<T>
{
    public UdpPacket(T message, EndPoint recipient)
        : base(message, recipient) { }

    public UdpPacket(T message,
                     EndPoint sender,
                     EndPoint recipient)
        : base(message, sender, recipient) { }
}
