/*
 * A reference-counted region that reports its position, count and bytes transferred, and copies to
 * a Stream from a given position.
 */
using System.IO;

namespace ElviLor.Enc.Net;

public interface IFileRegion : IReferenceCounted
{
    long Position { get; }

    long Transferred { get; }

    long Count { get; }

    long TransferTo(Stream target, long position);
}
