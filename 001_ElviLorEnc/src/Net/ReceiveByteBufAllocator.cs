namespace ElviLor.Enc.Net;

/// <summary>Sizes the buffers of one read loop and tells when the loop should stop.</summary>
public interface IReceiveByteBufAllocatorHandle
{
    IByteBuffer Allocate(IByteBufferAllocator allocator);

    void Reset(IChannelConfiguration? config);

    void IncMessagesRead(int numMessages);

    int LastBytesRead { get; set; }

    bool ContinueReading();

    void ReadComplete();
}

/// <summary>
/// Fixed-size buffers, at most <see cref="MaxMessagesPerRead"/> reads a loop; the loop goes on
/// only while the last read filled its whole buffer.
/// </summary>
public sealed class DefaultRecvByteBufAllocator(int bufferSize = 2048, int maxMessagesPerRead = 16) : IMaxMessagesRecvByteBufAllocator
{
    public int MaxMessagesPerRead { get; set; } = maxMessagesPerRead;

    public IReceiveByteBufAllocatorHandle NewHandle() => new Handle(this, bufferSize);

    private sealed class Handle(DefaultRecvByteBufAllocator owner, int bufferSize) : IReceiveByteBufAllocatorHandle
    {
        private IChannelConfiguration? _config;
        private int _messagesRead;

        public int LastBytesRead { get; set; }

        public IByteBuffer Allocate(IByteBufferAllocator allocator) => allocator.Buffer(bufferSize);

        public void Reset(IChannelConfiguration? config)
        {
            _config = config;
            _messagesRead = 0;
            LastBytesRead = 0;
        }

        public void IncMessagesRead(int numMessages) => _messagesRead += numMessages;

        public bool ContinueReading()
            => (_config?.AutoRead ?? false) && _messagesRead < owner.MaxMessagesPerRead && LastBytesRead == bufferSize;

        public void ReadComplete()
        {
        }
    }
}
