/*
 * Runs the serial channel against a pseudo-terminal pair created by an external socat process. The
 * channel opens one end through SerialBootstrapper and a SerialPort opens the other, so bytes can
 * be checked in each direction. Each test gets its own link name, event loop and socat process.
 * Dispose tears them down in order: the channel, the peer port, the process, the link files, then
 * the loop. The tests also cover DTR and RTS option round trips, a steady stack depth over many
 * reads, and the failure of a write that is not a byte buffer.
 */
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using DotNetty.Buffers;
using ElviLor.Enc.Net;
using Xunit;

namespace ElviLor.Enc.Tests;

/// <summary>The serial channel path over a pseudo-terminal pair made by socat.</summary>
public class SerialChannelTests : IDisposable
{
    private readonly SingleThreadEventLoop _loop = new();
    /// <summary>
    /// A GUID in the name keeps test runs from sharing links; socat creates the name plus A and the
    /// name plus B.
    /// </summary>
    private readonly string _link = Path.Combine(Path.GetTempPath(), "elvilor-pty-" + Guid.NewGuid().ToString("N"));
    private Process? _socat;
    private ISerialChannel? _channel;
    private SerialPort? _peer;

    public void Dispose()
    {
        // Waits at most two seconds for the close, before the peer port and the pseudo-terminals
        // go away.
        _channel?.CloseAsync().Wait(2000);
        _peer?.Dispose();
        if (_socat is { HasExited: false })
        {
            _socat.Kill();
            _socat.WaitForExit(2000);
        }
        _socat?.Dispose();
        File.Delete(_link + "A");
        File.Delete(_link + "B");
        _loop.ShutdownGracefullyAsync(TimeSpan.Zero, TimeSpan.FromSeconds(1));
    }

    /// <summary>Starts the channel on one end of a new pty pair and opens the other end.</summary>
    private async Task StartAsync(Collector collector)
    {
        _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={_link}A pty,raw,echo=0,link={_link}B")
        {
            UseShellExecute = false,
            RedirectStandardError = true
        });
        // socat creates the links asynchronously, so the channel must not open the port until both
        // exist.
        await Wait.UntilAsync(() => File.Exists(_link + "A") && File.Exists(_link + "B"));

        _channel = await new SerialBootstrapper().Group(_loop).Handler(collector).Channel<SerialChannel>()
            .Option(SerialChannelOptions.PortName, _link + "A")
            .StartAsync().WaitAsync(TimeSpan.FromSeconds(5));
        _peer = new SerialPort(_link + "B") { ReadTimeout = 5000, WriteTimeout = 5000 };
        _peer.Open();
    }

    /// <summary>Text of the byte buffers the collector gets until it holds <paramref name="length"/> characters.</summary>
    private static async Task<string> ReceiveAsync(Collector collector, int length)
    {
        var text = "";
        while (text.Length < length)
        {
            var message = await collector.NextAsync();
            // An exception that reaches the collector is rethrown, so the test fails with the
            // channel's own error.
            if (message is Exception exception) throw exception;
            var buffer = (IByteBuffer)message;
            text += buffer.ToString(Encoding.ASCII);
            // The collector decodes only its own rented buffers and passes an IByteBuffer on
            // unchanged, so it is released here after being read.
            buffer.Release();
        }
        return text;
    }

    private string ReadPeer(int length)
    {
        var bytes = new byte[length];
        // Read may return fewer bytes than requested, so the loop runs until length bytes have
        // arrived; ReadTimeout bounds each call.
        for (var read = 0; read < length;) read += _peer!.Read(bytes, read, length - read);
        return Encoding.ASCII.GetString(bytes);
    }

    [Fact]
    public async Task BootstrapperOpensPortAndCarriesBytesBothWays()
    {
        var collector = new Collector();
        await StartAsync(collector);

        _peer!.Write("ping");
        Assert.Equal("ping", await ReceiveAsync(collector, 4));

        await _channel!.WriteAndFlushAsync(Unpooled.WrappedBuffer(Encoding.ASCII.GetBytes("pong")))
            .WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal("pong", ReadPeer(4));
        Assert.Contains("active", collector.Events);
    }

    [Fact]
    public void DtrAndRtsOptionsRoundTrip()
    {
        // A channel that is never started is enough here, since only the configuration's option
        // storage is checked.
        var config = new SerialChannel().Configuration;

        Assert.True(config.SetOption(SerialChannelOptions.DTR, true));
        Assert.True(config.SetOption(SerialChannelOptions.RTS, true));

        Assert.True(config.GetOption(SerialChannelOptions.DTR));
        Assert.True(config.GetOption(SerialChannelOptions.RTS));
    }

    [Fact]
    public async Task ManyReadsRunAtTheSameStackDepth()
    {
        var collector = new Collector();
        await StartAsync(collector);
        var probe = new StackDepthProbe();
        // Added at the head, so the depth is taken as each read enters the pipeline.
        _channel!.Pipeline.AddFirst("probe", probe);

        for (var i = 0; i < 30; i++)
        {
            // The D2 format makes every round exactly two characters, from 00 to 29, and each
            // round is received before the next is sent.
            _peer!.Write($"{i:D2}");
            Assert.Equal($"{i:D2}", await ReceiveAsync(collector, 2));
        }

        // Each read starts afresh from a DataReceived event; a read that schedules the next one
        // itself nests a level deeper every time.
        Assert.InRange(probe.Depths.Max() - probe.Depths.Min(), 0, 10);
    }

    [Fact]
    public async Task WriteOfAMessageThatIsNoBufferFails()
    {
        await StartAsync(new Collector());

        // A string rather than a byte buffer, so the write is expected to fault with
        // NotSupportedException.
        await Assert.ThrowsAsync<NotSupportedException>(() => _channel!.WriteAndFlushAsync("text").WaitAsync(TimeSpan.FromSeconds(5)));
    }

    /// <summary>Records the stack depth of every read and passes the message on.</summary>
    private sealed class StackDepthProbe : ChannelHandlerAdapter
    {
        public List<int> Depths { get; } = [];

        public override void ChannelRead(IChannelHandlerContext context, object message)
        {
            Depths.Add(new StackTrace().FrameCount);
            context.FireChannelRead(message);
        }
    }
}
