/*
 * Declares the callbacks a handler receives for one channel, each given the handler context it
 * runs in. Inbound events such as registration, activation, reads, writability changes, user
 * events and exceptions return void. Outbound operations such as write, bind, connect, disconnect,
 * close and deregister return a Task that callers can await.
 */
using System.Threading.Tasks;

namespace ElviLor.Enc.Net;

public interface IChannelHandler
{
    void ChannelRegistered(IChannelHandlerContext context);
    void ChannelUnregistered(IChannelHandlerContext context);
    void ChannelActive(IChannelHandlerContext context);
    void ChannelInactive(IChannelHandlerContext context);
    void ChannelRead(IChannelHandlerContext context, object message);
    void ChannelReadComplete(IChannelHandlerContext context);
    void ChannelWritabilityChanged(IChannelHandlerContext context);
    void HandlerAdded(IChannelHandlerContext context);
    void HandlerRemoved(IChannelHandlerContext context);
    Task WriteAsync(IChannelHandlerContext context, object message);
    void Flush(IChannelHandlerContext context);
    void Read(IChannelHandlerContext context);
    /// <summary>
    /// Does the work of WriteAsync and Flush in one call, and returns a Task.
    /// </summary>
    Task WriteAndFlushAsync(IChannelHandlerContext context, object message);
    Task StartAsync(IChannelHandlerContext context);
    Task StopAsync(IChannelHandlerContext context);
    void UserEventTriggered(IChannelHandlerContext context, object evt);
    Task BindAsync(IChannelHandlerContext context, System.Net.EndPoint localAddress);
    /// <summary>
    /// Takes both the remote address to connect to and a local address.
    /// </summary>
    Task ConnectAsync(IChannelHandlerContext context, System.Net.EndPoint remoteAddress, System.Net.EndPoint localAddress);
    Task DisconnectAsync(IChannelHandlerContext context);
    Task CloseAsync(IChannelHandlerContext context);
    Task DeregisterAsync(IChannelHandlerContext context);
    void ExceptionCaught(IChannelHandlerContext context, System.Exception exception);
}
