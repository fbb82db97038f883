using System.Runtime.InteropServices;

namespace ElviLor.Enc.Net.Codecs;

/// <summary>
/// The ids read from a frame header and the packet type they name (null when unknown).
/// </summary>
public readonly record struct PacketHeaderInfo(Type? Type, short NamespaceId, short MessageTypeId)
{
    /// <summary>
    /// Whole frame, header included: the marshalled size of the packet type (packets are
    /// Sequential with Pack = 1). An unknown type has no known size, so only its two ids count.
    /// </summary>
    public long Length => Type is null ? sizeof(short) * 2 : Marshal.SizeOf(Type);
}
