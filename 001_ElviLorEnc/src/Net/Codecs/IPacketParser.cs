namespace ElviLor.Enc.Net.Codecs;

/// <summary>
/// Splits a byte stream into frames for PacketDecoder: checks that a header is present, reads it
/// at an offset, and builds the message from one whole frame (header included).
/// </summary>
public interface IPacketParser
{
    int MinimumFrameLength { get; }

    bool ValidatePacketHeaderLength(IReadOnlyRentedBuffer<byte> buffer);

    PacketHeaderInfo OnParseHeader(IReadOnlyRentedBuffer<byte> buffer, int offset);

    bool OnParsePacket(IReadOnlyRentedBuffer<byte> buffer, PacketHeaderInfo headerInfo, out object instance);
}
