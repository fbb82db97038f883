/*
 * Runs the handlers of one channel as a doubly linked chain of HandlerContext nodes fixed between
 * a head and a tail. Inbound events enter at the head, and each context passes them to Next.
 * Outbound operations enter at the tail, and each context hands them to the handler of Prev until
 * HeadHandler turns them into calls on the channel's transport or unsafe. Insert and Remove change
 * the links under one lock, while event passing reads the volatile links without it. Throws inside
 * handlers become ExceptionCaught calls or faulted tasks instead of escaping.
 */
using System.Net;
using ElviLor.Enc.Common;
using Microsoft.Extensions.Logging;

namespace ElviLor.Enc.Net;

/// <summary>
/// The place of one handler in a pipeline. Fire… hands an inbound event to the next handler
/// towards the tail; the outbound calls hand the operation to the previous handler towards the
/// head.
/// </summary>
public interface IChannelHandlerContext
{
    IChannel Channel { get; }

    /// <summary>The transport under a transport channel, else null.</summary>
    ITransport? Transport { get; }

    IByteBufferAllocator Allocator { get; }

    IEventExecutor Executor { get; }

    string Name { get; }

    IChannelHandler Handler { get; }

    bool Removed { get; }

    IChannelHandlerContext FireChannelRegistered();
    IChannelHandlerContext FireChannelUnregistered();
    IChannelHandlerContext FireChannelActive();
    IChannelHandlerContext FireChannelInactive();
    IChannelHandlerContext FireChannelRead(object message);
    IChannelHandlerContext FireChannelReadComplete();
    IChannelHandlerContext FireChannelWritabilityChanged();
    IChannelHandlerContext FireExceptionCaught(Exception exception);
    IChannelHandlerContext FireUserEventTriggered(object evt);

    Task WriteAsync(object message);
    Task WriteAndFlushAsync(object message);
    IChannelHandlerContext Flush();
    IChannelHandlerContext Read();
    Task StartAsync();
    Task StopAsync();
    Task BindAsync(EndPoint localAddress);
    Task ConnectAsync(EndPoint remoteAddress, EndPoint localAddress);
    Task DisconnectAsync();
    Task CloseAsync();
    Task DeregisterAsync();
}

/// <summary>
/// The ordered handlers of one channel, between a head that hands outbound work to the channel
/// and a tail that releases what no handler took.
/// </summary>
public interface IChannelPipeline
{
    IChannel Channel { get; }

    IChannelPipeline AddFirst(string? name, IChannelHandler handler);
    IChannelPipeline AddLast(string? name, IChannelHandler handler);
    IChannelPipeline AddLast(params IChannelHandler[] handlers);
    IChannelPipeline Remove(IChannelHandler handler);

    IChannelPipeline FireChannelRegistered();
    IChannelPipeline FireChannelUnregistered();
    IChannelPipeline FireChannelActive();
    IChannelPipeline FireChannelInactive();
    IChannelPipeline FireChannelRead(object message);
    IChannelPipeline FireChannelReadComplete();
    IChannelPipeline FireChannelWritabilityChanged();
    IChannelPipeline FireExceptionCaught(Exception exception);
    IChannelPipeline FireUserEventTriggered(object evt);

    Task WriteAsync(object message);
    Task WriteAndFlushAsync(object message);
    IChannelPipeline Flush();
    IChannelPipeline Read();
    Task StartAsync();
    Task StopAsync();
    Task BindAsync(EndPoint localAddress);
    Task ConnectAsync(EndPoint remoteAddress, EndPoint localAddress);
    Task DisconnectAsync();
    Task CloseAsync();
    Task DeregisterAsync();
}

public class DefaultChannelPipeline : IChannelPipeline
{
    /// <summary>
    /// Static and shared by all pipelines; HandlerContext and TailHandler log through it too.
    /// </summary>
    private static readonly ILogger Logger = DefaultLoggerFactory.CreateLogger<DefaultChannelPipeline>();

    /// <summary>
    /// Guards only changes to the links; event passing never takes it.
    /// </summary>
    private readonly object _sync = new();
    private readonly HandlerContext _head;
    private readonly HandlerContext _tail;

    /// <summary>
    /// Head and tail are linked straight to each other. An empty pipeline therefore passes inbound
    /// events from HeadHandler to TailHandler, and outbound work from the tail to HeadHandler.
    /// </summary>
    public DefaultChannelPipeline(IChannel channel)
    {
        Channel = channel ?? throw new ArgumentNullException(nameof(channel));
        _head = new HandlerContext(this, "HeadContext", new HeadHandler());
        _tail = new HandlerContext(this, "TailContext", new TailHandler());
        _head.Next = _tail;
        _tail.Prev = _head;
    }

    public IChannel Channel { get; }

    /// <summary>
    /// Inserting right after the head puts the handler first; the head itself never moves.
    /// </summary>
    public IChannelPipeline AddFirst(string? name, IChannelHandler handler) => Insert(name, handler, _head);

    /// <summary>
    /// Inserting after the current last node keeps the tail last; for example, head, A, tail plus B
    /// gives head, A, B, tail.
    /// </summary>
    public IChannelPipeline AddLast(string? name, IChannelHandler handler) => Insert(name, handler, _tail.Prev!);

    /// <summary>
    /// Each handler gets a generated name and is appended in array order, because every call reads
    /// the new last node.
    /// </summary>
    public IChannelPipeline AddLast(params IChannelHandler[] handlers)
    {
        foreach (var handler in handlers)
            AddLast((string?)null, handler);
        return this;
    }

    private DefaultChannelPipeline Insert(string? name, IChannelHandler handler, HandlerContext after)
    {
        ArgumentNullException.ThrowIfNull(handler);
        HandlerContext ctx;
        lock (_sync)
        {
            // Without a name, the context is called by the handler's type name, a '#' and a fresh
            // Guid in 32 hex digits, so generated names do not repeat; given names are not checked
            // for duplicates.
            ctx = new HandlerContext(this, name ?? $"{handler.GetType().Name}#{Guid.NewGuid():N}", handler)
            {
                Prev = after,
                Next = after.Next
            };
            // The new node's own links are set first and after.Next is changed last, so a
            // traversal that reaches the node already finds its Next and Prev.
            after.Next!.Prev = ctx;
            after.Next = ctx;
        }

        // HandlerAdded runs outside the lock; a throw from it goes to that handler's
        // ExceptionCaught, and the handler stays linked.
        ctx.InvokeHandlerAdded();
        return this;
    }

    public IChannelPipeline Remove(IChannelHandler handler)
    {
        HandlerContext? ctx;
        lock (_sync)
        {
            // The search starts after the head and stops at the tail, so neither can be removed.
            // The first context holding this exact handler instance is the one taken.
            ctx = _head.Next;
            while (ctx != _tail && ctx!.Handler != handler)
                ctx = ctx.Next;
            if (ctx == _tail)
                throw new ArgumentException($"{handler.GetType().Name} is not in this pipeline.", nameof(handler));

            // The removed context keeps its links, so an event it is passing on still finds the
            // rest of the chain.
            ctx.Prev!.Next = ctx.Next;
            ctx.Next!.Prev = ctx.Prev;
            // Reported through the context's Removed property once the context is unlinked.
            ctx.Removed = true;
        }

        // HandlerRemoved also runs outside the lock, after the node is already unlinked.
        ctx.InvokeHandlerRemoved();
        return this;
    }

    /// <summary>
    /// Inbound events start at the head's own handler, HeadHandler, not at the first added handler.
    /// </summary>
    public IChannelPipeline FireChannelRegistered() { _head.InvokeChannelRegistered(); return this; }
    public IChannelPipeline FireChannelUnregistered() { _head.InvokeChannelUnregistered(); return this; }
    public IChannelPipeline FireChannelActive() { _head.InvokeChannelActive(); return this; }
    public IChannelPipeline FireChannelInactive() { _head.InvokeChannelInactive(); return this; }
    public IChannelPipeline FireChannelRead(object message) { _head.InvokeChannelRead(message); return this; }
    public IChannelPipeline FireChannelReadComplete() { _head.InvokeChannelReadComplete(); return this; }
    public IChannelPipeline FireChannelWritabilityChanged() { _head.InvokeChannelWritabilityChanged(); return this; }
    public IChannelPipeline FireExceptionCaught(Exception exception) { _head.InvokeExceptionCaught(exception); return this; }
    public IChannelPipeline FireUserEventTriggered(object evt) { _head.InvokeUserEventTriggered(evt); return this; }

    /// <summary>
    /// Outbound calls start at the tail context. Its Outbound runs the handler just before the
    /// tail, which is the last one added, or HeadHandler when none was added.
    /// </summary>
    public Task WriteAsync(object message) => _tail.WriteAsync(message);
    public Task WriteAndFlushAsync(object message) => _tail.WriteAndFlushAsync(message);
    public IChannelPipeline Flush() { _tail.Flush(); return this; }
    public IChannelPipeline Read() { _tail.Read(); return this; }
    public Task StartAsync() => _tail.StartAsync();
    public Task StopAsync() => _tail.StopAsync();
    public Task BindAsync(EndPoint localAddress) => _tail.BindAsync(localAddress);
    public Task ConnectAsync(EndPoint remoteAddress, EndPoint localAddress) => _tail.ConnectAsync(remoteAddress, localAddress);
    public Task DisconnectAsync() => _tail.DisconnectAsync();
    public Task CloseAsync() => _tail.CloseAsync();
    public Task DeregisterAsync() => _tail.DeregisterAsync();

    private sealed class HandlerContext(DefaultChannelPipeline pipeline, string name, IChannelHandler handler) : IChannelHandlerContext
    {
        /// <summary>
        /// Volatile, so event passing on other threads sees link changes made under the lock
        /// without taking it.
        /// </summary>
        internal volatile HandlerContext? Prev;
        internal volatile HandlerContext? Next;

        public IChannel Channel => pipeline.Channel;
        /// <summary>
        /// Only a TransportChannel has a transport; for other channels this is null, and
        /// HeadHandler falls back to the channel's Unsafe.
        /// </summary>
        public ITransport? Transport => (pipeline.Channel as TransportChannel)?.Transport;
        public IByteBufferAllocator Allocator => pipeline.Channel.Allocator;
        public IEventExecutor Executor => pipeline.Channel.EventLoop;
        public string Name => name;
        public IChannelHandler Handler => handler;
        public bool Removed { get; internal set; }

        // Inbound: each Invoke… runs this context's handler; an exception it throws goes to its
        // own ExceptionCaught.
        private void Inbound(Action<IChannelHandler, HandlerContext> action)
        {
            // Passing stops at a handler that throws, because the next context is reached only
            // through that handler's own Fire… call.
            try { action(handler, this); }
            catch (Exception ex) { InvokeExceptionCaught(ex); }
        }

        internal void InvokeHandlerAdded() => Inbound(static (h, c) => h.HandlerAdded(c));
        internal void InvokeHandlerRemoved() => Inbound(static (h, c) => h.HandlerRemoved(c));
        internal void InvokeChannelRegistered() => Inbound(static (h, c) => h.ChannelRegistered(c));
        internal void InvokeChannelUnregistered() => Inbound(static (h, c) => h.ChannelUnregistered(c));
        internal void InvokeChannelActive() => Inbound(static (h, c) => h.ChannelActive(c));
        internal void InvokeChannelInactive() => Inbound(static (h, c) => h.ChannelInactive(c));
        /// <summary>
        /// Not static because it captures the message; the same holds for the user event below.
        /// </summary>
        internal void InvokeChannelRead(object message) => Inbound((h, c) => h.ChannelRead(c, message));
        internal void InvokeChannelReadComplete() => Inbound(static (h, c) => h.ChannelReadComplete(c));
        internal void InvokeChannelWritabilityChanged() => Inbound(static (h, c) => h.ChannelWritabilityChanged(c));
        internal void InvokeUserEventTriggered(object evt) => Inbound((h, c) => h.UserEventTriggered(c, evt));

        internal void InvokeExceptionCaught(Exception exception)
        {
            // A throw from ExceptionCaught itself is only logged, so a failing handler is never
            // called back with its own error.
            try { handler.ExceptionCaught(this, exception); }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "{Handler} threw while handling an exception: {Cause}", name, exception);
            }
        }

        /// <summary>
        /// Each Fire… runs the next handler at once on the calling thread. Insert always copies a
        /// non-null Next, so only the tail context has none.
        /// </summary>
        public IChannelHandlerContext FireChannelRegistered() { Next!.InvokeChannelRegistered(); return this; }
        public IChannelHandlerContext FireChannelUnregistered() { Next!.InvokeChannelUnregistered(); return this; }
        public IChannelHandlerContext FireChannelActive() { Next!.InvokeChannelActive(); return this; }
        public IChannelHandlerContext FireChannelInactive() { Next!.InvokeChannelInactive(); return this; }
        public IChannelHandlerContext FireChannelRead(object message) { Next!.InvokeChannelRead(message); return this; }
        public IChannelHandlerContext FireChannelReadComplete() { Next!.InvokeChannelReadComplete(); return this; }
        public IChannelHandlerContext FireChannelWritabilityChanged() { Next!.InvokeChannelWritabilityChanged(); return this; }
        public IChannelHandlerContext FireExceptionCaught(Exception exception) { Next!.InvokeExceptionCaught(exception); return this; }
        public IChannelHandlerContext FireUserEventTriggered(object evt) { Next!.InvokeUserEventTriggered(evt); return this; }

        // Outbound: the previous handler towards the head gets the operation; a throw becomes a
        // faulted task.
        private Task Outbound(Func<IChannelHandler, HandlerContext, Task> operation)
        {
            // Prev is read once, so the handler and the context used belong to the same node even
            // if the links change meanwhile.
            var prev = Prev!;
            // The handler gets Prev's context, so when it passes the work on it calls Prev's
            // outbound method, and the work keeps moving towards the head.
            try { return operation(prev.Handler, prev); }
            catch (Exception ex) { return Task.FromException(ex); }
        }

        public Task WriteAsync(object message) => Outbound((h, c) => h.WriteAsync(c, message));
        public Task WriteAndFlushAsync(object message) => Outbound((h, c) => h.WriteAndFlushAsync(c, message));
        public Task StartAsync() => Outbound(static (h, c) => h.StartAsync(c));
        public Task StopAsync() => Outbound(static (h, c) => h.StopAsync(c));
        public Task BindAsync(EndPoint localAddress) => Outbound((h, c) => h.BindAsync(c, localAddress));
        public Task ConnectAsync(EndPoint remoteAddress, EndPoint localAddress) => Outbound((h, c) => h.ConnectAsync(c, remoteAddress, localAddress));
        public Task DisconnectAsync() => Outbound(static (h, c) => h.DisconnectAsync(c));
        public Task CloseAsync() => Outbound(static (h, c) => h.CloseAsync(c));
        public Task DeregisterAsync() => Outbound(static (h, c) => h.DeregisterAsync(c));

        /// <summary>
        /// Flush and Read return no task. A throw from the previous handler is fired inbound
        /// instead, starting at the handler after this context.
        /// </summary>
        public IChannelHandlerContext Flush()
        {
            var prev = Prev!;
            try { prev.Handler.Flush(prev); }
            catch (Exception ex) { FireExceptionCaught(ex); }
            return this;
        }

        public IChannelHandlerContext Read()
        {
            var prev = Prev!;
            try { prev.Handler.Read(prev); }
            catch (Exception ex) { FireExceptionCaught(ex); }
            return this;
        }

        public override string ToString() => $"{name} ({pipeline.Channel})";
    }

    /// <summary>
    /// Hands outbound work to the channel: a transport channel's transport, else the channel's
    /// unsafe. Starts reading when the channel becomes active and AutoRead is on.
    /// </summary>
    private sealed class HeadHandler : ChannelHandlerAdapter
    {
        public override bool IsSharable => true;

        /// <summary>
        /// The transport's AutoRead wins when there is a transport; otherwise the configuration's
        /// is used, and false when there is no configuration.
        /// </summary>
        private static bool AutoRead(IChannelHandlerContext ctx)
            => ctx.Transport?.AutoRead ?? ctx.Channel.Configuration?.AutoRead ?? false;

        public override void ChannelActive(IChannelHandlerContext context)
        {
            context.FireChannelActive();
            // Read is sent through the whole pipeline from the tail, so every handler's Read sees
            // it before the head starts the transport or unsafe reading.
            if (AutoRead(context))
                context.Channel.Pipeline.Read();
        }

        public override Task WriteAsync(IChannelHandlerContext context, object message)
        {
            if (context.Transport is { } transport)
            {
                // The task completes as soon as Write returns, without waiting for the transport
                // to send anything.
                transport.Write(message);
                return Task.CompletedTask;
            }
            return context.Channel.Unsafe.WriteAsync(message);
        }

        public override void Flush(IChannelHandlerContext context)
        {
            // A transport that is not ITransportInternal is not flushed at all; the unsafe is
            // flushed only when there is no transport.
            if (context.Transport is { } transport) (transport as ITransportInternal)?.Flush();
            else context.Channel.Unsafe.Flush();
        }

        public override void Read(IChannelHandlerContext context)
        {
            // An unsafe that is not IReadableUnsafe makes Read do nothing.
            if (context.Transport is { } transport) transport.Read();
            else (context.Channel.Unsafe as IReadableUnsafe)?.BeginRead();
        }

        public override Task StartAsync(IChannelHandlerContext context)
        {
            // Calls this handler's Read directly, so other handlers' Read overrides are skipped.
            Read(context);
            return Task.CompletedTask;
        }

        public override Task StopAsync(IChannelHandlerContext context) => CloseAsync(context);

        public override Task BindAsync(IChannelHandlerContext context, EndPoint localAddress)
        {
            // Run turns a synchronous Bind into a completed or faulted task; a transport that is
            // not IBindable yields a completed task and binds nothing.
            if (context.Transport is { } transport)
                return Run(() => (transport as IBindable)?.Bind(localAddress));
            // An unsafe that is not IConnectableUnsafe also yields a completed task, without
            // binding.
            return (context.Channel.Unsafe as IConnectableUnsafe)?.BindAsync(localAddress) ?? Task.CompletedTask;
        }

        public override Task ConnectAsync(IChannelHandlerContext context, EndPoint remoteAddress, EndPoint localAddress)
        {
            if (context.Transport is { } transport)
                return Run(() => (transport as IConnectable)?.Connect(remoteAddress));
            return (context.Channel.Unsafe as IConnectableUnsafe)?.ConnectAsync(remoteAddress, localAddress) ?? Task.CompletedTask;
        }

        public override Task DisconnectAsync(IChannelHandlerContext context)
        {
            if (context.Transport is { } transport)
                return Run(() => (transport as IConnectable)?.Disconnect());
            return (context.Channel.Unsafe as IConnectableUnsafe)?.DisconnectAsync() ?? Task.CompletedTask;
        }

        public override Task CloseAsync(IChannelHandlerContext context)
        {
            // Unlike the other operations, a transport that is not IClosable falls through to
            // closing the unsafe.
            if (context.Transport is IClosable closable)
                return closable.CloseAsync();
            return (context.Channel.Unsafe as IClosableUnsafe)?.CloseAsync() ?? Task.CompletedTask;
        }

        /// <summary>
        /// Deregistering always goes to the unsafe, even for a transport channel.
        /// </summary>
        public override Task DeregisterAsync(IChannelHandlerContext context) => context.Channel.Unsafe.DeregisterAsync();

        private static Task Run(Action action)
        {
            try { action(); return Task.CompletedTask; }
            catch (Exception ex) { return Task.FromException(ex); }
        }
    }

    /// <summary>Ends the inbound chain: releases messages and logs exceptions nobody handled.</summary>
    private sealed class TailHandler : ChannelHandlerAdapter
    {
        public override bool IsSharable => true;

        /// <summary>
        /// These empty overrides end each inbound event at the tail, without passing it on.
        /// </summary>
        public override void ChannelRegistered(IChannelHandlerContext context) { }
        public override void ChannelUnregistered(IChannelHandlerContext context) { }
        public override void ChannelActive(IChannelHandlerContext context) { }
        public override void ChannelInactive(IChannelHandlerContext context) { }
        public override void ChannelReadComplete(IChannelHandlerContext context) { }
        public override void ChannelWritabilityChanged(IChannelHandlerContext context) { }
        /// <summary>
        /// Releases the event when it is reference counted; other events are dropped.
        /// </summary>
        public override void UserEventTriggered(IChannelHandlerContext context, object evt) => ReferenceCountUtil.Release(evt);

        /// <summary>
        /// A message that reaches here was not consumed by any handler. One reference is released
        /// so pooled buffers are freed; uncounted messages are dropped.
        /// </summary>
        public override void ChannelRead(IChannelHandlerContext context, object message) => ReferenceCountUtil.Release(message);

        /// <summary>
        /// The error is only logged at Warning; the channel is not closed.
        /// </summary>
        public override void ExceptionCaught(IChannelHandlerContext context, Exception exception)
            => DefaultChannelPipeline.Logger.LogWarning(exception, "An exception reached the tail of the pipeline of {Channel}", context.Channel);
    }
}
