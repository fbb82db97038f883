/*
 * Per-member CDR conversion contract; each call receives the CdrSerializer, and size, position and
 * offset are passed by reference so the callee can advance them.
 */
using System.Buffers;
using System.Reflection;

namespace ElviLor.Enc.Net;

public interface ICdrMemberConverter
{
    bool CanConvert(Type type, MemberInfo member);

    void SizeOf(CdrSerializer serializer, Type type, object value, MemberInfo member, ref int size);

    void Write(CdrSerializer serializer, IBufferWriter<byte> buffer, Type type, object value, MemberInfo member, ref int position);

    object Read(CdrSerializer serializer, ReadOnlySequence<byte> buffer, Type type, object existingValue, MemberInfo member, ref int offset);
}
