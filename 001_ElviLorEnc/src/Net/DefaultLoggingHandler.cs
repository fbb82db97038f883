using System;
using System.Net;
using System.Threading.Tasks;
using ElviLor.Enc.Common;
using Microsoft.Extensions.Logging;

namespace ElviLor.Enc.Net;

/// <summary>
/// Default logging handler.
/// </summary>
public class DefaultLoggingHandler : AbstractLoggingHandler
{
    public DefaultLoggingHandler() : base() { }
    public DefaultLoggingHandler(string name) : base(name) { }
    public DefaultLoggingHandler(string name, LogLevel level) : base(name, level) { }
    /// <summary>
    /// Only this overload names LogLevel.Debug explicitly. The others leave the level to the base
    /// class.
    /// </summary>
    public DefaultLoggingHandler(Type type) : base(type, LogLevel.Debug) { }
    public DefaultLoggingHandler(LogLevel level) : base(level) { }
    public DefaultLoggingHandler(Type type, LogLevel level) : base(type, level) { }

    /// <summary>
    /// Channel registeration status change handler.
    /// </summary>
    /// <param name="ctx">Channel handler context.</param>
    public override void ChannelRegistered(IChannelHandlerContext ctx)
    {
        // Logs before forwarding, so this entry is written before the event reaches the next
        // handler.
        Logger.Log(Level, Format(ctx, "REGISTERED"));
        // Forwarding is required, or later handlers never see the event. With a null context
        // nothing is forwarded.
        ctx?.FireChannelRegistered();
    }

    /// <summary>
    /// Channel unregisteration status change handler.
    /// </summary>
    /// <param name="ctx">Channel handler context.</param>
    public override void ChannelUnregistered(IChannelHandlerContext ctx)
    {
        // Same pattern as registration: log first, then forward.
        Logger.Log(Level, Format(ctx, "UNREGISTERED"));
        ctx?.FireChannelUnregistered();
    }

    /// <summary>
    /// Channel active status change handler.
    /// </summary>
    /// <param name="ctx">Channel handler context.</param>
    public override void ChannelActive(IChannelHandlerContext ctx)
    {
        Logger.Log(Level, Format(ctx, "ACTIVE"));
        ctx?.FireChannelActive();
    }

    /// <summary>
    /// Channel inactive status change handler.
    /// </summary>
    /// <param name="ctx">Channel handler context.</param>
    public override void ChannelInactive(IChannelHandlerContext ctx)
    {
        // Inactive is logged and forwarded like the other state changes.
        Logger.Log(Level, Format(ctx, "INACTIVE"));
        ctx?.FireChannelInactive();
    }

    /// <summary>
    /// Channel exception handler.
    /// </summary>
    /// <param name="ctx">Channel handler context.</param>
    /// <param name="cause">Channel exception.</param>
    public override void ExceptionCaught(IChannelHandlerContext ctx, Exception cause)
    {
        // The cause goes into the message and is also passed as the exception argument, so the
        // logger records its stack trace.
        Logger.Log(Level, cause, Format(ctx, "EXCEPTION", cause));
        ctx?.FireExceptionCaught(cause);
    }

    /// <summary>
    /// Channel user event handler.
    /// </summary>
    /// <param name="ctx">Channel handler context.</param>
    /// <param name="evt">Channel event.</param>
    public override void UserEventTriggered(IChannelHandlerContext ctx, object evt)
    {
        // The event object is given to Format as is and then forwarded unchanged.
        Logger.Log(Level, Format(ctx, "USER_EVENT", evt));
        ctx?.FireUserEventTriggered(evt);
    }

    /// <summary>
    /// Channel bind handler.
    /// </summary>
    /// <param name="context">Channel handler context.</param>
    /// <param name="localAddress">Local address to bind to.</param>
    /// <returns></returns>
    public override Task BindAsync(IChannelHandlerContext context, EndPoint localAddress)
    {
        Logger.Log(Level, Format(context, "BIND", localAddress));
        // Callers get a separate task, which LinkOutcome ties to the result of the next handler's
        // bind.
        var task = new TaskCompletionSource();
        context?.BindAsync(localAddress).LinkOutcome(task);
        return task.Task;
    }

    /// <summary>
    /// Channel connect handler.
    /// </summary>
    /// <param name="ctx">Channel handler context.</param>
    /// <param name="remoteAddress">Remote address to connect to.</param>
    /// <param name="localAddress">Local address.</param>
    /// <returns></returns>
    public override Task ConnectAsync(IChannelHandlerContext ctx, EndPoint remoteAddress, EndPoint localAddress)
    {
        // Logs the remote address first, then the local one.
        Logger.Log(Level, Format(ctx, "CONNECT", remoteAddress, localAddress));
        var task = new TaskCompletionSource();
        // The returned task reflects the outcome of the downstream connect.
        ctx?.ConnectAsync(remoteAddress, localAddress).LinkOutcome(task);
        return task.Task;
    }

    /// <summary>
    /// Channel disconnect handler.
    /// </summary>
    /// <param name="ctx">Channel handler context.</param>
    /// <returns></returns>
    public override Task DisconnectAsync(IChannelHandlerContext ctx)
    {
        Logger.Log(Level, Format(ctx, "DISCONNECT"));
        var task = new TaskCompletionSource();
        // Disconnect uses the same linking as bind and connect.
        ctx?.DisconnectAsync().LinkOutcome(task);
        return task.Task;
    }

    /// <summary>
    /// Channel close handler.
    /// </summary>
    /// <param name="ctx">Channel handler context.</param>
    /// <returns></returns>
    public override Task CloseAsync(IChannelHandlerContext ctx)
    {
        Logger.Log(Level, Format(ctx, "CLOSE"));
        var task = new TaskCompletionSource();
        // Close is logged before it is passed on, so the entry appears even if closing fails.
        ctx?.CloseAsync().LinkOutcome(task);
        return task.Task;
    }

    /// <summary>
    /// Channel deregister handler event.
    /// </summary>
    /// <param name="ctx">Channel handler context.</param>
    /// <returns></returns>
    public override Task DeregisterAsync(IChannelHandlerContext ctx)
    {
        Logger.Log(Level, Format(ctx, "DEREGISTER"));
        var task = new TaskCompletionSource();
        // The deregister outcome is carried over to the returned task.
        ctx?.DeregisterAsync().LinkOutcome(task);
        return task.Task;
    }

    /// <summary>
    /// Channel handler add event.
    /// </summary>
    /// <param name="ctx">Channel handler context.</param>
    public override void HandlerAdded(IChannelHandlerContext ctx)
    {
        // Only logs. Handler add and remove events are not forwarded.
        Logger.Log(Level, Format(ctx, "HANDLER_ADDED"));
    }

    /// <summary>
    /// Channel handler remove event.
    /// </summary>
    /// <param name="ctx">Channel handler context.</param>
    public override void HandlerRemoved(IChannelHandlerContext ctx)
    {
        Logger.Log(Level, Format(ctx, "HANDLER_REMOVED"));
    }
}
