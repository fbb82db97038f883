using System;
using System.Threading.Tasks;
using ElviLor.Enc.Common;
using Microsoft.Extensions.Logging;

namespace ElviLor.Enc.Net;

/// <summary>
/// Raw data logging handler.
/// </summary>
public class RawDataLoggingHandler: AbstractLoggingHandler
{
    public RawDataLoggingHandler() : base() { }
    public RawDataLoggingHandler(string name) : base(name) { }
    public RawDataLoggingHandler(string name, LogLevel level) : base(name, level) { }
    public RawDataLoggingHandler(Type type) : base(type, LogLevel.Debug) { }
    public RawDataLoggingHandler(LogLevel level) : base(level) { }
    public RawDataLoggingHandler(Type type, LogLevel level) : base(type, level) { }

    /// <summary>
    /// Channel read event.
    /// </summary>
    /// <param name="ctx">Channel handler context.</param>
    /// <param name="message">Channel input message.</param>
    public override void ChannelRead(IChannelHandlerContext ctx, object message)
    {
        // The message object is handed to Format as is, so how it is rendered depends on Format
        // and the message type.
        Logger.Log(Level, Format(ctx, "RECEIVED", message));
        // The same message is forwarded after logging.
        ctx?.FireChannelRead(message);
    }

    /// <summary>
    /// Channel read complete event.
    /// </summary>
    /// <param name="ctx">Channel handler context.</param>
    public override void ChannelReadComplete(IChannelHandlerContext ctx)
    {
        Logger.Log(Level, Format(ctx, "RECEIVED_COMPLETE"));
        ctx?.FireChannelReadComplete();
    }

    /// <summary>
    /// Channel write ability status change event.
    /// </summary>
    /// <param name="ctx">Channel handler context.</param>
    public override void ChannelWritabilityChanged(IChannelHandlerContext ctx)
    {
        // Logs the new writability, which is null when the context or channel is null.
        Logger.Log(Level, Format(ctx, "WRITABILITY", ctx?.Channel?.IsWritable));
        ctx?.FireChannelWritabilityChanged();
    }

    /// <summary>
    /// Channel read request event.
    /// </summary>
    /// <param name="ctx">Channel handler context.</param>
    public override void Read(IChannelHandlerContext ctx)
    {
        Logger.Log(Level, Format(ctx, "READ"));
        // Read is outbound and continues through ctx.Read.
        ctx?.Read();
    }

    /// <summary>
    /// Channel write event.
    /// </summary>
    /// <param name="ctx">Channel handler context.</param>
    /// <param name="msg">Channel input message.</param>
    /// <returns></returns>
    public override Task WriteAsync(IChannelHandlerContext ctx, object msg)
    {
        // Logs before the write is passed on.
        Logger.Log(Level, Format(ctx, "WRITE", msg));

        // The returned task is tied by LinkOutcome to the downstream write.
        var task = new TaskCompletionSource();
        ctx?.WriteAsync(msg).LinkOutcome(task);
        return task.Task;
    }

    /// <summary>
    /// Channel flush event.
    /// </summary>
    /// <param name="ctx">Channel handler context.</param>
    public override void Flush(IChannelHandlerContext ctx)
    {
        Logger.Log(Level, Format(ctx, "FLUSH"));
        // Flush is logged, then passed on.
        ctx?.Flush();
    }
}
