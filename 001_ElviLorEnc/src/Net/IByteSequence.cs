namespace ElviLor.Enc.Net;


/// <summary>
/// Defines methods for iterating and retrieving bytes from a byte sequence.
/// </summary>
public interface IByteSequence
{
    /// <summary>
    /// Copies bytes from a <see cref="IByteSequence"/> to a destination span.
    /// </summary>
    /// <param name="destination">The span to copy bytes into.</param>
    void CopyTo(Span<byte> destination);

    /// <summary>
    /// Start and length are given in bytes relative to this sequence.
    /// </summary>
    IByteSequence Slice(long start, long length);

    long Length { get; }
}
