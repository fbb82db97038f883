namespace ElviLor.Enc.Net;

/// <summary>
/// Provides internal methods for managing data transport operations, including reading, writing, and channel management.
/// </summary>
internal interface ITransportInternal
{
    /// <summary>
    /// A read size of -1 uses the implementation default size.
    /// </summary>
    void BeginRead(int readSize = -1);

    /// <summary>
    /// A channel attach and detach pair; writes and flushes go through the attached channel.
    /// </summary>
    void AttachChannel(IChannel channel);

    void DetachChannel(IChannel channel);

    void Write(object message);

    void Flush();
}
