using System;
using System.Threading.Tasks;
using ElviLor.Enc.Common;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace ElviLor.Enc.Net;

/// <summary>
/// JSON-format logging handler.
/// </summary>
public class JsonFormatLoggingHandler : AbstractLoggingHandler
{
    public JsonFormatLoggingHandler() : base() { }
    public JsonFormatLoggingHandler(string name) : base(name) { }
    public JsonFormatLoggingHandler(string name, LogLevel level) : base(name, level) { }
    public JsonFormatLoggingHandler(Type type) : base(type, LogLevel.Debug) { }
    public JsonFormatLoggingHandler(LogLevel level) : base(level) { }
    public JsonFormatLoggingHandler(Type type, LogLevel level) : base(type, level) { }

    /// <summary>
    /// Channel read event.
    /// </summary>
    /// <param name="ctx">Channel handler context.</param>
    /// <param name="message">Channel input message.</param>
    public override void ChannelRead(IChannelHandlerContext ctx, object message)
    {
        // Serialization runs on every read before Logger.Log. A type System.Text.Json cannot
        // serialize throws here, before the message is forwarded.
        var formatted = JsonSerializer.Serialize(
            message, new JsonSerializerOptions { WriteIndented = true });
        // The type name is logged separately. A null message gives empty brackets and serializes
        // as null.
        Logger.Log(Level, Format(
            ctx, "RECEIVED", $"[{message?.GetType().Name}] => {formatted}"));
        // The original message object is forwarded, not the JSON text.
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
        // Read is outbound, so it continues through ctx.Read rather than a Fire call.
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
        // Same serialization as ChannelRead, done before the write is passed on.
        var formatted = JsonSerializer.Serialize(
            msg, new JsonSerializerOptions { WriteIndented = true });
        Logger.Log(Level, Format(
            ctx, "WRITE", $"[{msg?.GetType().Name}] => {formatted}"));

        // The returned task completes with the result of the next handler's write.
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
