/*
 * Tests the UDP and serial transports under channels started with TransportChannelBootstrapper on
 * one single-thread loop. It covers datagrams between two connected UDP transports with a reply
 * sent back to the sender, IPv4 multicast through the loopback adapter, and the bind address of an
 * IPv6 group join. It also covers a UDP channel reading again after a disconnect and reconnect,
 * and a serial transport over a socat pseudo-terminal pair. Track registers each transport so
 * Dispose disposes it and then shuts the loop down.
 */
using System.Diagnostics;
using System.IO.Ports;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using ElviLor.Enc.Net;
using ElviLor.Enc.Net.Codecs;
using Xunit;

namespace ElviLor.Enc.Tests;

public class UdpSerialTransportTests : IDisposable
{
    private readonly SingleThreadEventLoop _loop = new();
    private readonly List<IDisposable> _disposables = [];

    public void Dispose()
    {
        foreach (var d in _disposables) d.Dispose();
        _loop.ShutdownGracefullyAsync(TimeSpan.Zero, TimeSpan.FromSeconds(1));
    }

    /// <summary>Answers each datagram with a packet addressed to its sender.</summary>
    private sealed class ReplyToSender : ChannelHandlerAdapter
    {
        public override void ChannelRead(IChannelHandlerContext context, object message)
        {
            // Every read is expected to be a RemoteSequencedBufferContext; the packet wraps it and
            // addresses it back to where it came from.
            var received = (RemoteSequencedBufferContext)message;
            context.WriteAndFlushAsync(new UdpPacket(received, received.RemoteAddress));
        }
    }

    /// <summary>
    /// Returns its argument, so a transport can be created, registered for disposal and assigned in
    /// one expression.
    /// </summary>
    private T Track<T>(T disposable) where T : IDisposable
    {
        _disposables.Add(disposable);
        return disposable;
    }

    private Task<IChannel> StartAsync(ITransport transport, IChannelHandler handler)
        => new TransportChannelBootstrapper().Group(_loop).Handler(handler).Transport(transport).StartAsync();

    [Fact]
    public async Task UdpChannelsExchangeDatagramsAndReplyGoesBackToSender()
    {
        var a = Track(new UdpTransport(AddressFamily.InterNetwork));
        var b = Track(new UdpTransport(AddressFamily.InterNetwork));
        a.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        b.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        // Each transport connects to the other's bound address, so the two exchange datagrams only
        // with each other.
        a.Connect(b.LocalAddress!);
        b.Connect(a.LocalAddress!);
        var collector = new Collector();
        var channelA = await StartAsync(a, collector);
        channelA.Pipeline.AddLast(new UdpWriteHandler());
        await StartAsync(b, new ReplyToSender());

        await channelA.WriteAndFlushAsync(RentedBuffer.Create("ping"u8.ToArray()));

        // Comparing with a string passes only when the collector decoded the reply as a rented
        // byte buffer.
        Assert.Equal("ping", await collector.NextAsync());
    }

    /// <summary>
    /// Joins through the loopback adapter and sends out of it, so the datagram arrives only when the
    /// join used the adapter's OS interface index.
    /// </summary>
    [Fact]
    public async Task MulticastMemberOnLoopbackAdapterReceivesGroupDatagrams()
    {
        var group = IPAddress.Parse("239.255.42.99");
        var lo = NetworkInterface.GetAllNetworkInterfaces().First(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
        var member = Track(new UdpTransport());
        member.JoinMulticast(group, 0, lo);
        // The join completes asynchronously, so the test waits for IsActive before starting the
        // channel.
        await Wait.UntilAsync(() => member.IsActive);
        var collector = new Collector();
        await StartAsync(member, collector);

        using var sender = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        // Directs the sender's multicast output to the loopback address, so the datagram leaves
        // through the adapter the member joined on.
        sender.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
        sender.SendTo("to group"u8, new IPEndPoint(group, ((IPEndPoint)member.LocalAddress!).Port));

        Assert.Equal("to group", await collector.NextAsync());
    }

    [Fact]
    public async Task Ipv6GroupJoinBindsToIpv6Any()
    {
        var lo = NetworkInterface.GetAllNetworkInterfaces().First(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
        var member = Track(new UdpTransport(AddressFamily.InterNetworkV6));

        member.JoinMulticast(IPAddress.Parse("ff02::4242"), 0, lo);

        await Wait.UntilAsync(() => member.IsOpen && member.IsActive);
        // The IPv6 join is expected to bind the socket to the IPv6 wildcard address, not to the
        // group address.
        Assert.Equal(IPAddress.IPv6Any, ((IPEndPoint)member.LocalAddress!).Address);
    }

    [Fact]
    public async Task UdpReconnectAfterDisconnectIsActiveAndReadsAgain()
    {
        using var peer = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        peer.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        var transport = Track(new UdpTransport(AddressFamily.InterNetwork));
        transport.Connect(peer.LocalEndPoint!);
        var collector = new Collector();
        var channel = await StartAsync(transport, collector);

        await channel.Pipeline.DisconnectAsync();
        await channel.Pipeline.ConnectAsync(peer.LocalEndPoint!, null!);
        // Sent only after the reconnect, so receiving it shows the channel reads again after the
        // disconnect.
        peer.SendTo("again"u8, new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)transport.LocalAddress!).Port));

        Assert.True(transport.IsActive);
        Assert.Equal("again", await collector.NextAsync());
    }

    [Fact]
    public async Task SerialTransportCarriesBytesBothWaysOverPtyPair()
    {
        var name = $"/tmp/elvilor-pty-{Guid.NewGuid():N}";
        using var socat = Process.Start(new ProcessStartInfo("socat",
            $"-d -d pty,raw,echo=0,link={name}A pty,raw,echo=0,link={name}B") { RedirectStandardError = true })!;
        SerialTransport? transport = null;
        try
        {
            // socat creates the links asynchronously; the port is built only once both exist.
            await Wait.UntilAsync(() => File.Exists(name + "A") && File.Exists(name + "B"));
            transport = SerialBuilder.Create().WithPortName(name + "A").Build();
            var collector = new Collector();
            var channel = await StartAsync(transport, collector);
            using var other = new SerialPort(name + "B");
            other.Open();

            other.BaseStream.Write("to channel"u8);
            // TextAsync keeps reading until ten characters arrive, because the serial bytes may
            // come in more than one read.
            Assert.Equal("to channel", await collector.TextAsync(10));

            await channel.WriteAndFlushAsync(Encoding.UTF8.GetBytes("to port"));
            var back = new byte[7];
            // ReadExactlyAsync waits for all seven bytes however they are split, and the
            // five-second limit keeps a missing reply from hanging the test.
            await other.BaseStream.ReadExactlyAsync(back).AsTask().WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal("to port", Encoding.UTF8.GetString(back));
        }
        finally
        {
            // The port closes before its pseudo-terminal goes away.
            transport?.Dispose();
            // socat is killed and waited on before the link files are deleted, so the deletes run
            // after the process is gone.
            socat.Kill();
            socat.WaitForExit(5000);
            File.Delete(name + "A");
            File.Delete(name + "B");
        }
    }
}
