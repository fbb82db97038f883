using System.Net;

namespace ElviLor.Enc.Net.Codecs;

/// <summary>
/// Represents an addressed message that includes sender and recipient endpoints along with content.
/// </summary>
/// <typeparam name="T">The type of the message content.</typeparam>
public interface IAddressedEnvelope<out T>
{
    /// <summary>
    /// Gets the message content.
    /// </summary>
    T Content { get; }

    /// <summary>
    /// Gets the sender's endpoint.
    /// </summary>
    EndPoint Sender { get; }

    /// <summary>
    /// Gets the recipient's endpoint.
    /// </summary>
    EndPoint Recipient { get; }
}
