/*
 * Exposes the wrapped Rti.Dds reader as an untyped AnyDataReader.
 */
using Rti.Dds.Subscription;

namespace ElviLor.Enc.Net;

public interface IDataReader
{
    AnyDataReader Reader { get; }
}
