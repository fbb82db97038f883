/*
 * Creates handles that allocate receive buffers.
 */
namespace ElviLor.Enc.Net;

public interface IRecvByteBufAllocator
{
    IReceiveByteBufAllocatorHandle NewHandle();
}
