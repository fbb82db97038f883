/*
 * Runs codec and pipeline handlers over loopback TCP and UDP sockets on one event loop, using a
 * Marshal-based codec that turns a Ping into its 8 raw bytes and back, and a type table keyed by
 * namespace and message type ids. The TCP tests start a server whose accepted channels get
 * handlers, connect a client, write through the client and read the results from a Collector.
 * Recording tests write under a per-instance temporary folder, and Dispose closes every transport,
 * stops the loop and deletes that folder.
 */
using System.Buffers;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using ElviLor.Enc.Net;
using ElviLor.Enc.Net.Codecs;
using ElviLor.Enc.Net.Codecs.Transformation;
using Xunit;

namespace ElviLor.Enc.Tests;

public class CodecTests : IDisposable
{
    /// <summary>
    /// Two packed shorts make a 4-byte header with no padding, so Frame(1) begins 1, 0, 2, 0 on a
    /// little-endian machine.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct PingHeader
    {
        public short NamespaceId;
        public short MessageTypeId;
    }

    /// <summary>An 8-byte frame: namespace 1, message type 2, then an int.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private class Ping : Packet<PingHeader, Ping>
    {
        public int Value;

        public Ping() => InitializeHeader();

        public Ping(int value) : this() => Value = value;

        protected override void OnInitializeHeader() => HEADER = new PingHeader { NamespaceId = 1, MessageTypeId = 2 };
    }

    /// <summary>A packet type smaller than a header.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private class Tiny
    {
        public byte Value;
    }

    /// <summary>Copies packets to and from their marshalled bytes.</summary>
    private sealed class MarshalCodec : IEncoder, IDecoder
    {
        /// <summary>
        /// StructureToPtr needs a fixed address, so the array is pinned for the copy and freed in
        /// finally even if marshalling throws; the size comes from the runtime type, which gives 8
        /// bytes for a Ping.
        /// </summary>
        public bool Encode(object message, out IReadOnlyRentedBuffer<byte> buffer)
        {
            var bytes = new byte[Marshal.SizeOf(message.GetType())];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try { Marshal.StructureToPtr(message, handle.AddrOfPinnedObject(), false); }
            finally { handle.Free(); }
            buffer = RentedBuffer.Create(bytes.AsMemory());
            return true;
        }

        public bool EncodeDirect(object message, DotNetty.Buffers.IByteBuffer buffer) => false;

        public bool Decode(ReadOnlySequence<byte> buffer, Type type, out object? source)
        {
            // PtrToStructure reads contiguous memory, so a multi-segment sequence is first copied
            // into one array, which stays pinned while the object is built.
            var handle = GCHandle.Alloc(buffer.ToArray(), GCHandleType.Pinned);
            try { source = Marshal.PtrToStructure(handle.AddrOfPinnedObject(), type); }
            finally { handle.Free(); }
            return true;
        }

        public bool Decode<T>(ReadOnlySequence<byte> buffer, out T? source)
        {
            var decoded = Decode(buffer, typeof(T), out var value);
            source = (T?)value;
            return decoded;
        }

        public bool DecodeDirect(ReadOnlySequence<byte> buffer, Type type, object source) => false;
    }

    private sealed class Utf8StringEncoder : MessageToByteEncoder<string>
    {
        public override void Encode(IChannelHandlerContext context, string message, IWritableRentedBuffer<byte> output)
            => output.Write(Encoding.UTF8.GetBytes(message));
    }

    /// <summary>
    /// Maps the header ids to packet types; (1, 9) names Tiny, so a frame can claim a type smaller
    /// than a header.
    /// </summary>
    private static readonly Dictionary<(long NamespaceId, long MessageTypeId), Type> Table = new()
    {
        [(1, 2)] = typeof(Ping),
        [(1, 9)] = typeof(Tiny),
    };

    private readonly SingleThreadEventLoop _loop = new();
    private readonly List<IDisposable> _transports = [];
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "elvilor-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        foreach (var t in _transports) t.Dispose();
        _loop.ShutdownGracefullyAsync(TimeSpan.Zero, TimeSpan.FromSeconds(1));
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    private static byte[] Frame(int value)
    {
        // Gives the exact bytes a Ping of this value travels as, used both to write raw frames and
        // to check recorded files; the rented buffer is copied out before the using disposes it.
        new MarshalCodec().Encode(new Ping(value), out var buffer);
        using (buffer) return buffer.WrittenSpan.ToArray();
    }

    private static PacketDecoder NewPacketDecoder() => new(new DefaultPacketParser(new MarshalCodec(), Table));

    /// <summary>A TCP server whose accepted channels get the given handlers; returns its port.</summary>
    private async Task<int> StartServerAsync(Func<IChannelHandler[]> handlers)
    {
        var server = new TcpServerTransport();
        _transports.Add(server);
        // Port 0 lets the OS choose a free port, which is read back from LocalAddress after the
        // start.
        server.Listen(new IPEndPoint(IPAddress.Loopback, 0));
        await new TransportChannelBootstrapper().Group(_loop)
            .Handler(new ServerChannelAcceptor(child => child.Pipeline.AddLast(handlers())))
            .Transport(server).StartAsync();
        return ((IPEndPoint)server.LocalAddress!).Port;
    }

    private async Task<IChannel> ConnectAsync(int port, params IChannelHandler[] handlers)
    {
        var client = new TcpTransport();
        _transports.Add(client);
        client.Connect(new IPEndPoint(IPAddress.Loopback, port));
        await Wait.UntilAsync(() => client.IsActive);
        // Only the first handler goes to the bootstrapper; the rest are appended to the started
        // channel's pipeline in the given order, so at least one handler must be given.
        var channel = await new TransportChannelBootstrapper().Group(_loop).Handler(handlers[0]).Transport(client).StartAsync();
        channel.Pipeline.AddLast(handlers[1..]);
        return channel;
    }

    private async Task<int> StartEchoServerAsync() => await StartServerAsync(() => [new EchoChannelHandler()]);

    [Fact]
    public async Task FramedPacketsSplitAndJoinAndEncodedObjectsReachTheWire()
    {
        var collector = new Collector();
        var port = await StartServerAsync(() => [NewPacketDecoder(), collector]);
        var channel = await ConnectAsync(port, new PacketEncoder(new MarshalCodec()));

        // Sixteen bytes in one write: the decoder must split them into two Pings.
        await channel.WriteAndFlushAsync((byte[])[.. Frame(1), .. Frame(2)]);
        var third = Frame(3);
        // Five bytes are the 4-byte header and one byte of the int; the delay makes the remainder
        // likely to come in a later read, so the decoder has to keep the partial frame and join
        // it.
        await channel.WriteAndFlushAsync(third[..5]);
        await Task.Delay(100);
        await channel.WriteAndFlushAsync(third[5..]);
        // An object rather than bytes: PacketEncoder turns it into the frame through MarshalCodec.
        await channel.WriteAndFlushAsync(new Ping(4));

        for (var value = 1; value <= 4; value++)
            Assert.Equal(value, Assert.IsType<Ping>(await collector.NextAsync()).Value);
    }

    [Fact]
    public async Task StringHandlersCarryText()
    {
        var port = await StartEchoServerAsync();
        var collector = new Collector();
        // UTF-16 on the wire: the collector's own UTF-8 reading of raw bytes would not give the text back.
        var channel = await ConnectAsync(port, new StringEncoder(Encoding.Unicode), new StringDecoder(Encoding.Unicode), collector);

        await channel.WriteAndFlushAsync("héllo");

        Assert.Equal("héllo", await collector.TextAsync(5));
    }

    [Fact]
    public async Task UdpPacketEncoderSendsToTheEnvelopesAddress()
    {
        using var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        using var elsewhere = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var sender = new UdpTransport();
        _transports.Add(sender);
        // The transport's own remote is a different socket, so receipt at receiver shows that the
        // envelope's address is the one used.
        sender.Connect(elsewhere.Client.LocalEndPoint!);
        var channel = await new TransportChannelBootstrapper().Group(_loop)
            .Handler(new UdpPacketEncoder<string>(new Utf8StringEncoder())).Transport(sender).StartAsync();

        await channel.WriteAndFlushAsync(new DefaultAddressedEnvelope<string>("datagram", receiver.Client.LocalEndPoint!));

        using var cts = new CancellationTokenSource(5000);
        var received = await receiver.ReceiveAsync(cts.Token);
        Assert.Equal("datagram", Encoding.UTF8.GetString(received.Buffer));
    }

    [Fact]
    public async Task ObservableTapSeesInboundMessagesThatStillReachTheNextHandler()
    {
        var port = await StartEchoServerAsync();
        var collector = new Collector();
        var tap = new ObservableTransformation();
        var seen = new List<string>();
        using var subscription = tap.Observe<string>().Subscribe(text => { lock (seen) seen.Add(text); });
        // The tap sits between the decoder and the collector, so it sees decoded strings and must
        // still pass them on.
        var channel = await ConnectAsync(port, new StringDecoder(Encoding.UTF8), tap, collector);

        await channel.WriteAndFlushAsync(Encoding.UTF8.GetBytes("tap"));

        Assert.Equal("tap", await collector.TextAsync(3));
        lock (seen) Assert.Equal("tap", string.Concat(seen));
    }

    [Fact]
    public async Task RecordingAppendsMessagesOfTheTypeAndReportsWriteErrors()
    {
        var collector = new Collector();
        var recording = new ObjectToBinaryTransformation(new MarshalCodec());
        var schema = new BinaryRecorderSchema { TargetType = typeof(Ping), SavePath = _dir, IsRecording = true };
        recording.AddRecorder(schema);
        var port = await StartServerAsync(() => [NewPacketDecoder(), recording, collector]);
        var channel = await ConnectAsync(port, new PacketEncoder(new MarshalCodec()));

        await channel.WriteAndFlushAsync(new Ping(1));
        await channel.WriteAndFlushAsync(new Ping(2));
        Assert.IsType<Ping>(await collector.NextAsync());
        Assert.IsType<Ping>(await collector.NextAsync());

        // One file for the schema, whose content must be the two frames back to back, 16 bytes,
        // with nothing between them.
        var file = Assert.Single(Directory.GetFiles(_dir));
        byte[] expected = [.. Frame(1), .. Frame(2)];
        // The file writes finish asynchronously, so the test waits for the full length before
        // reading.
        await Wait.UntilAsync(() => new FileInfo(file).Length == expected.Length);
        // FileShare.ReadWrite lets this read while the recorder still holds the file open.
        using (var read = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            var bytes = new byte[expected.Length];
            read.ReadExactly(bytes);
            Assert.Equal(expected, bytes);
        }

        // Disposing the schema cancels its writes and closes its file: the next write fails.
        schema.Dispose();
        await channel.WriteAndFlushAsync(new Ping(3));
        // Two items reach the collector in no fixed order: the Ping itself and the failed write as
        // an OperationCanceledException.
        object[] after = [await collector.NextAsync(), await collector.NextAsync()];
        Assert.Single(after.OfType<Ping>());
        Assert.Single(after.OfType<OperationCanceledException>());
    }

    [Fact]
    public async Task RemovedRecorderFinishesItsPendingWritesFirst()
    {
        var recording = new ObjectToBinaryTransformation(new MarshalCodec());
        recording.AddRecorder(new BinaryRecorderSchema { TargetType = typeof(Ping), SavePath = _dir, IsRecording = true });
        var pipeline = new DefaultTransportChannel(new TcpTransport()).Pipeline.AddLast(recording, new Collector());

        // Fifty Pings go straight into a pipeline with no connection, so the removal comes right
        // after fifty writes were started.
        for (var i = 0; i < 50; i++) pipeline.FireChannelRead(new Ping(i));
        Assert.True(recording.RemoveRecorder(typeof(Ping)));

        var file = Assert.Single(Directory.GetFiles(_dir));
        // Fifty frames of 8 bytes: the file must reach 400 bytes, so no started write was dropped
        // by the removal.
        await Wait.UntilAsync(() => new FileInfo(file).Length == 50 * Frame(0).Length);
    }

    /// <summary>
    /// Each case gives the input bytes, the number of decoded objects and the ReaderIndex
    /// afterwards; the headers are written little-endian, and the 12 is one 4-byte header plus the
    /// 8-byte Frame(5).
    /// </summary>
    public static TheoryData<byte[], int, int> FramingCases => new()
    {
        // A header not yet complete: nothing is read, the bytes wait for more.
        { [1, 0, 2], 0, 0 },
        // A frame shorter than the minimum (Tiny is 1 byte): everything buffered is dropped.
        { [1, 0, 9, 0, .. Frame(5)], 0, 12 },
        // An unknown type: its header is consumed and the frame after it still decodes.
        { [3, 0, 3, 0, .. Frame(5)], 1, 12 },
    };

    [Theory]
    [MemberData(nameof(FramingCases))]
    public void PacketDecoderFramingRules(byte[] bytes, int decoded, int consumed)
    {
        var input = RentedBuffer.Create(bytes.AsMemory());
        var output = new List<object>();

        // Called directly with a null context, so ReaderIndex shows what one Decode call consumed.
        NewPacketDecoder().Decode(null!, input, output);

        Assert.Equal(decoded, output.Count);
        Assert.Equal(consumed, input.ReaderIndex);
    }
}
