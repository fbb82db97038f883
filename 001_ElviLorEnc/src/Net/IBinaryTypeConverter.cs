/*
 * Converts values of TargetType to and from byte spans, reporting their Size.
 */
namespace ElviLor.Enc.Net;

public interface IBinaryTypeConverter
{
    Type TargetType { get; }

    int Size { get; }

    void Write(Span<byte> destination, object value);

    object Read(ReadOnlySpan<byte> source);
}
