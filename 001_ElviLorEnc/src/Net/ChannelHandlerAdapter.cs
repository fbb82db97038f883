/*
 * Pass-through base handlers: every inbound event and outbound operation is forwarded unchanged to
 * the next handler through the context, so a subclass overrides only what it intercepts. The
 * generic variant gives each instance a logger categorized by the concrete handler type, while the
 * non-generic base shares one static logger. WriteAndFlushAsync is built from the virtual
 * WriteAsync and Flush, so overriding either one changes it too.
 */
using ElviLor.Enc.Common;

using Microsoft.Extensions.Logging;

namespace ElviLor.Enc.Net;

/// <summary>Netty 의 <c>ChannelHandlerAdapter</c> 에 대응하는 기초 핸들러.
/// 핸들러 형식별 로거를 제공한다.</summary>
public class ChannelHandlerAdapter<THandler> : ChannelHandlerAdapter
    where THandler : ChannelHandlerAdapter<THandler>
{
    /// <summary>
    /// Created once per instance and keyed by the concrete handler type THandler rather than by
    /// this generic base.
    /// </summary>
    private readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<THandler>();
    protected override ILogger Logger => _logger;
}

/// <summary>
/// Base handler: every event and operation is passed on unchanged to the next handler, so a
/// handler overrides only what it handles.
/// </summary>
public class ChannelHandlerAdapter : DisposableBase, IChannelHandler
{
    /// <summary>
    /// One logger shared by every handler that does not override Logger.
    /// </summary>
    private static readonly ILogger DefaultLogger = DefaultLoggerFactory.CreateLogger<ChannelHandlerAdapter>();

    protected virtual ILogger Logger => DefaultLogger;

    /// <summary>Whether one instance may be added to several pipelines.</summary>
    public virtual bool IsSharable => false;

    /// <summary>
    /// Inbound events move forward through the context's Fire* calls; the outbound operations
    /// further down call the context method of the same name.
    /// </summary>
    public virtual void ChannelRegistered(IChannelHandlerContext context) => context.FireChannelRegistered();
    public virtual void ChannelUnregistered(IChannelHandlerContext context) => context.FireChannelUnregistered();
    public virtual void ChannelActive(IChannelHandlerContext context) => context.FireChannelActive();
    public virtual void ChannelInactive(IChannelHandlerContext context) => context.FireChannelInactive();
    public virtual void ChannelRead(IChannelHandlerContext context, object message) => context.FireChannelRead(message);
    public virtual void ChannelReadComplete(IChannelHandlerContext context) => context.FireChannelReadComplete();
    public virtual void ChannelWritabilityChanged(IChannelHandlerContext context) => context.FireChannelWritabilityChanged();
    /// <summary>
    /// These lifecycle callbacks concern only this handler, so the default does nothing and
    /// forwards nothing.
    /// </summary>
    public virtual void HandlerAdded(IChannelHandlerContext context) { }
    public virtual void HandlerRemoved(IChannelHandlerContext context) { }
    public virtual Task WriteAsync(IChannelHandlerContext context, object message) => context.WriteAsync(message);
    public virtual void Flush(IChannelHandlerContext context) => context.Flush();
    public virtual void Read(IChannelHandlerContext context) => context.Read();
    /// <summary>This handler's WriteAsync, then its Flush, so handlers that only override WriteAsync (codecs, loggers) see it.</summary>
    public virtual Task WriteAndFlushAsync(IChannelHandlerContext context, object message)
    {
        // Flush is called right after the write starts, without awaiting it; the returned task
        // still completes with the write.
        var task = WriteAsync(context, message);
        Flush(context);
        return task;
    }
    /// <summary>
    /// Start and stop are forwarded like the other outbound operations.
    /// </summary>
    public virtual Task StartAsync(IChannelHandlerContext context) => context.StartAsync();
    public virtual Task StopAsync(IChannelHandlerContext context) => context.StopAsync();
    public virtual void UserEventTriggered(IChannelHandlerContext context, object evt) => context.FireUserEventTriggered(evt);
    public virtual Task BindAsync(IChannelHandlerContext context, System.Net.EndPoint localAddress) => context.BindAsync(localAddress);
    public virtual Task ConnectAsync(IChannelHandlerContext context, System.Net.EndPoint remoteAddress, System.Net.EndPoint localAddress)
        => context.ConnectAsync(remoteAddress, localAddress);
    public virtual Task DisconnectAsync(IChannelHandlerContext context) => context.DisconnectAsync();
    public virtual Task CloseAsync(IChannelHandlerContext context) => context.CloseAsync();
    public virtual Task DeregisterAsync(IChannelHandlerContext context) => context.DeregisterAsync();
    /// <summary>
    /// An exception keeps moving down the pipeline until some handler overrides this and handles
    /// it.
    /// </summary>
    public virtual void ExceptionCaught(IChannelHandlerContext context, Exception exception) => context.FireExceptionCaught(exception);
}
