using System.Buffers;

namespace ElviLor.Enc.Net;


/// <summary>
/// Defines a packet encoder that serializes messages into packet format using an encoding pipeline.
/// </summary>
public interface IPacketEncoder
{
    /// <summary>
    /// The encoding pipeline used by Encode.
    /// </summary>
    IEncoder Encoder { get; }
    
    /// <summary>
    /// Encodes a message into packet format.
    /// </summary>
    /// <param name="message">The message to encode.</param>
    /// <param name="buffer">The encoded packet buffer.</param>
    /// <returns>True if encoding succeeded, false otherwise.</returns>
    bool Encode(object message, out IReadOnlyRentedBuffer<byte> buffer);
}
