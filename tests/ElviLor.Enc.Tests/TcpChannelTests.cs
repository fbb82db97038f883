/*
 * Drives TCP channels end to end over loopback on a shared single-thread loop. The echo server is
 * built from TcpServerTransport and ServerChannelAcceptor. Each client's TcpTransport connects
 * before a channel is started on it. Every transport goes into a list that Dispose disposes before
 * shutting the loop down. The tests check echo round trips, two clients at once, and closing and
 * reconnecting. They also check that a started channel fires active once on its loop, that last
 * data from a closing peer arrives before inactive, logging pass-through, and removal of a
 * departed client from the simulation engine.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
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

    private async Task<int> StartEchoServerAsync(Action<IChannel>? childInitializer = null)
    {
        var server = new TcpServerTransport();
        _transports.Add(server);
        // Port 0 lets the OS pick a free port, which is read back from LocalAddress after the
        // server starts.
        server.Listen(new IPEndPoint(IPAddress.Loopback, 0));
        await new TransportChannelBootstrapper().Group(_loop)
            .Handler(new ServerChannelAcceptor(childInitializer ?? (child => child.Pipeline.AddLast(new EchoChannelHandler()))))
            .Transport(server).StartAsync();
        return ((IPEndPoint)server.LocalAddress!).Port;
    }

    private async Task<IChannel> ConnectAsync(int port, IChannelHandler handler)
    {
        var client = new TcpTransport();
        _transports.Add(client);
        // The README's order: wait for the Active event, then start the channel.
        var connected = new TaskCompletionSource();
        // Subscribed before Connect so an Active event raised at once is not missed; TrySetResult
        // tolerates a repeated event.
        client.Active += _ => connected.TrySetResult();
        client.Connect(new IPEndPoint(IPAddress.Loopback, port));
        await connected.Task;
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
        // Inactive arrives asynchronously after CloseAsync, so the test polls for it.
        await Wait.UntilAsync(() => first.Events.Contains("inactive"));
        Assert.False(channel.Active);

        var second = new Collector();
        var again = await ConnectAsync(port, second);
        await again.WriteAndFlushAsync(Encoding.UTF8.GetBytes("again"));
        // The server still accepts and echoes after its earlier client has gone.
        Assert.Equal("again", await second.TextAsync(5));
    }

    [Fact]
    public async Task ChannelStartedOnAnActiveTransportIsActiveOnceOnItsLoop()
    {
        var port = await StartEchoServerAsync();
        for (var i = 0; i < 5; i++)
        {
            var collector = new Collector();
            var channel = await ConnectAsync(port, collector);
            await channel.WriteAndFlushAsync(Encoding.UTF8.GetBytes("x"));
            await collector.TextAsync(1);
            // Exactly one "active", raised on the loop thread, then one "read"; an off-loop or
            // repeated activation would add a different or an extra entry.
            Assert.Equal(["active", "read"], collector.Events);
        }
    }

    [Fact]
    public async Task DataSentJustBeforeThePeerClosesArrivesBeforeInactive()
    {
        // Client channels: a plain server answers and closes at once.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            for (var i = 0; i < 10; i++)
            {
                var collector = new Collector();
                // The accept is started before connecting, so the server-side socket is ready to
                // send as soon as the client is up.
                var accepted = listener.AcceptSocketAsync();
                await ConnectAsync(((IPEndPoint)listener.LocalEndpoint).Port, collector);
                // Sending and then disposing at once closes the connection right after the data,
                // so the read races the close.
                using (var peer = await accepted) peer.Send("BYE"u8);
                Assert.Equal("BYE", await collector.TextAsync(3));
                await Wait.UntilAsync(() => collector.Events.Contains("inactive"));
                // The last read must come before inactive, so no data is delivered after the
                // channel reports being closed.
                Assert.True(collector.Events.LastIndexOf("read") < collector.Events.IndexOf("inactive"));
            }
        }
        finally { listener.Stop(); }

        // Accepted children: plain clients send a last byte and close at once.
        var children = new Collector();
        // Every child shares the one Collector, which its IsSharable override allows.
        var port = await StartEchoServerAsync(child => child.Pipeline.AddLast(children));
        for (var i = 0; i < 10; i++)
        {
            using var peer = new Socket(SocketType.Stream, ProtocolType.Tcp);
            peer.Connect(IPAddress.Loopback, port);
            // The socket is disposed at the end of each iteration, closing right after its single
            // byte.
            peer.Send([(byte)('0' + i)]);
        }
        // Children read independently, so the digits can arrive in any order; sorting them before
        // the comparison ignores that order.
        Assert.Equal("0123456789", string.Concat((await children.TextAsync(10)).Order()));
    }

    [Fact]
    public async Task JsonFormatLoggingHandlerPassesReceivedDataOn()
    {
        var port = await StartEchoServerAsync();
        var collector = new Collector();
        var channel = await ConnectAsync(port, collector);
        // Added at the head, ahead of the collector, so the echoed data passes through it and must
        // still arrive unchanged.
        channel.Pipeline.AddFirst("json", new JsonFormatLoggingHandler("json"));

        await channel.WriteAndFlushAsync(Encoding.UTF8.GetBytes("json"));

        Assert.Equal("json", await collector.TextAsync(4));
    }

    [Fact]
    public async Task DepartedClientLeavesTheSimulationEngine()
    {
        var engine = DispatchProxy.Create<ISimulationEngine, PipelineTests.CallLog>();
        var handler = new SimulationEngineHandler(DispatchProxy.Create<ITypeUtil, PipelineTests.CallLog>()).Register(engine);
        IChannel? child = null;
        // The accepted child is captured so the expected RemoveConnectedDomain call can name it;
        // every child shares the one handler.
        var port = await StartEchoServerAsync(c => { child = c; c.Pipeline.AddLast(handler); });
        var channel = await ConnectAsync(port, new Collector());

        await channel.CloseAsync();

        var calls = ((PipelineTests.CallLog)(object)engine).Calls;
        // The removal happens on the server side some time after the client closes, so the call
        // list is polled under its lock.
        await Wait.UntilAsync(() => { lock (calls) return calls.Contains($"RemoveConnectedDomain({child})"); });
    }
}
