/*
 * Channel handler adding asynchronous socket bind, connect with an optional local address, and
 * disconnect.
 */
namespace ElviLor.Enc.Net;

public interface ISocketChannelHandler : IChannelHandler
{
    Task BindAsync(System.Net.EndPoint localAddress);

    Task ConnectAsync(System.Net.EndPoint remoteAddress);

    Task ConnectAsync(System.Net.EndPoint remoteAddress, System.Net.EndPoint localAddress);

    Task DisconnectAsync();
}
