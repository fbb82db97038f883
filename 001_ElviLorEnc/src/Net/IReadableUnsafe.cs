/*
 * Starts a low-level read and exposes the handle that allocates receive buffers.
 */
namespace ElviLor.Enc.Net;

public interface IReadableUnsafe
{
    void BeginRead();
    IReceiveByteBufAllocatorHandle RecvBufAllocHandle { get; }
}
