/*
 * A receive buffer allocator with a settable count of messages per read.
 */
namespace ElviLor.Enc.Net;

public interface IMaxMessagesRecvByteBufAllocator : IRecvByteBufAllocator
{
    int MaxMessagesPerRead { get; set; }
}
