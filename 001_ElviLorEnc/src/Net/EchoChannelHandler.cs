using ElviLor.Enc.Common;

namespace ElviLor.Enc.Net;

/// <summary>
/// Echo test handler for channel.
/// </summary>
public class EchoChannelHandler : ChannelHandlerAdapter
{
    private IInternalLogger logger = InternalLoggerFactory.GetInstance<EchoChannelHandler>();

    /// <summary>
    /// Message receive handler.
    /// </summary>
    /// <param name="context">Channel handler context.</param>
    /// <param name="message"></param>
    public override void ChannelRead(IChannelHandlerContext context, object message)
    {
        // Only byte buffers have their readable size logged. Other messages are echoed without
        // logging.
        if (message is IByteBuffer buffer)
        {
            this.logger.Info($"Received from client: " + buffer.ReadableBytes);
        }
        // Writes the same message back without flushing. The flush happens once in
        // ChannelReadComplete for the whole read burst.
        context?.WriteAsync(message);
    }

    /// <summary>
    /// Message receive complete handler.
    /// </summary>
    /// <param name="context">Channel handler context.</param>
    public override void ChannelReadComplete(IChannelHandlerContext context)
    {
        context?.Flush();
    }

    /// <summary>
    /// Exception catching handler.
    /// </summary>
    /// <param name="context">Channel handler context.</param>
    /// <param name="exception">Exception.</param>
    public override void ExceptionCaught(IChannelHandlerContext context, System.Exception exception)
    {
        // Passes the exception on to the next handler rather than handling it here.
        context?.FireExceptionCaught(exception);
    }
}
