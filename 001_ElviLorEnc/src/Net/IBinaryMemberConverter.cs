/*
 * Per-member binary conversion contract: CanConvert selects a member, SizeOf adds to a running
 * size, and Write and Read take alignment, endianness and text encoding.
 */
using System.Buffers;
using System.Reflection;
using System.Text;

namespace ElviLor.Enc.Net;

public interface IBinaryMemberConverter
{
    bool CanConvert(Type type, MemberInfo member);

    void SizeOf(Type type, MemberInfo member, int align, bool isDefaultAlign, ref int size);

    /// <summary>
    /// The position is passed by reference, so the callee can advance the caller's cursor across
    /// members.
    /// </summary>
    int Write(IBufferWriter<byte> buffer, Type type, object value, MemberInfo member, int align, bool isDefaultAlign, bool isLittleEndian, Encoding encoding, ref int currentPosition);

    int Read(ReadOnlySequence<byte> buffer, Type type, object target, MemberInfo member, int align, bool isDefaultAlign, bool isLittleEndian, Encoding encoding, ref int offset);
}
