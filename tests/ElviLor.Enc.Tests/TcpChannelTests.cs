using System.Net;
using System.Text;
using ElviLor.Enc.Net;
using Xunit;

namespace ElviLor.Enc.Tests;

public class TcpChannelTests : IDisposable
{
    private readonly SingleThreadEventLoop _loop = new();
    private readonly List<IDisposable> _transports = [];

    public void Dispose()
    {
        foreach (var t in _transports) t.Dispose();
        _loop.ShutdownGracefullyAsync(TimeSpan.Zero, TimeSpan.FromSeconds(1));
    }

    private async Task<int> StartEchoServerAsync()
    {
        var server = new TcpServerTransport();
        _transports.Add(server);
        server.Listen(new IPEndPoint(IPAddress.Loopback, 0));
        await new TransportChannelBootstrapper().Group(_loop)
            .Handler(new ServerChannelAcceptor(child => child.Pipeline.AddLast(new EchoChannelHandler())))
            .Transport(server).StartAsync();
        return ((IPEndPoint)server.LocalAddress!).Port;
    }

    private async Task<IChannel> ConnectAsync(int port, IChannelHandler handler)
    {
        var client = new TcpTransport();
        _transports.Add(client);
        client.Connect(new IPEndPoint(IPAddress.Loopback, port));
        await Wait.UntilAsync(() => client.IsActive);
        return await new TransportChannelBootstrapper().Group(_loop).Handler(handler).Transport(client).StartAsync();
    }

    [Fact]
    public async Task ClientWritesReachServerAndRepliesReachHandler()
    {
        var port = await StartEchoServerAsync();
        var collector = new Collector();
        var channel = await ConnectAsync(port, collector);

        await channel.WriteAndFlushAsync(Encoding.UTF8.GetBytes("hello"));

        Assert.Equal("hello", await collector.TextAsync(5));
        Assert.Contains("active", collector.Events);
    }

    [Fact]
    public async Task ServerServesTwoClientsAtOnce()
    {
        var port = await StartEchoServerAsync();
        var first = new Collector();
        var second = new Collector();
        var firstChannel = await ConnectAsync(port, first);
        var secondChannel = await ConnectAsync(port, second);

        await firstChannel.WriteAndFlushAsync(Encoding.UTF8.GetBytes("one"));
        await secondChannel.WriteAndFlushAsync(Encoding.UTF8.GetBytes("two"));

        Assert.Equal("one", await first.TextAsync(3));
        Assert.Equal("two", await second.TextAsync(3));
    }

    [Fact]
    public async Task ClosedClientIsInactiveAndANewConnectionIsServed()
    {
        var port = await StartEchoServerAsync();
        var first = new Collector();
        var channel = await ConnectAsync(port, first);

        await channel.CloseAsync();
        await Wait.UntilAsync(() => first.Events.Contains("inactive"));
        Assert.False(channel.Active);

        var second = new Collector();
        var again = await ConnectAsync(port, second);
        await again.WriteAndFlushAsync(Encoding.UTF8.GetBytes("again"));
        Assert.Equal("again", await second.TextAsync(5));
    }
}
