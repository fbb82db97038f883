// ElviLor.Enc in short: a TCP echo server and client, a datagram between two UDP channels, a DDS
// sample from a writer to a reader, and, given a serial port name, an echo on that port.
using System.Net;
using System.Text;
using ElviLor.Enc.Net;
using ElviLor.Enc.Net.Extensions;

// The library logs to the console by default; this example prints only what it does.
ElviLor.Enc.Common.LoggerConfiguration.Instance.Targets = ElviLor.Enc.Common.LoggerTarget.None;

var loop = new SingleThreadEventLoop();

// TCP: a server whose accepted clients echo what they read, and a client that prints the reply.
var server = new TcpServerTransport();
server.Listen(new IPEndPoint(IPAddress.Loopback, 0));
await new TransportChannelBootstrapper().Group(loop)
    .Handler(new ServerChannelAcceptor(child => child.Pipeline.AddLast(new EchoChannelHandler())))
    .Transport(server).StartAsync();

var client = new TcpTransport();
var connected = new TaskCompletionSource();
client.Active += _ => connected.TrySetResult();
client.Connect(server.LocalAddress!);
await connected.Task;
var tcpReply = new TextReceiver();
var tcp = await new TransportChannelBootstrapper().Group(loop).Handler(tcpReply).Transport(client).StartAsync();
await tcp.WriteAndFlushAsync(Encoding.UTF8.GetBytes("hello over TCP"));
Console.WriteLine($"TCP echo: {await tcpReply.NextAsync()}");

// UDP: two channels on this machine, each connected to the other.
var udpA = new UdpTransport(System.Net.Sockets.AddressFamily.InterNetwork);
var udpB = new UdpTransport(System.Net.Sockets.AddressFamily.InterNetwork);
udpA.Bind(new IPEndPoint(IPAddress.Loopback, 0));
udpB.Bind(new IPEndPoint(IPAddress.Loopback, 0));
udpA.Connect(udpB.LocalAddress!);
udpB.Connect(udpA.LocalAddress!);
var datagram = new TextReceiver();
var channelA = await new TransportChannelBootstrapper().Group(loop).Handler(new ChannelHandlerAdapter()).Transport(udpA).StartAsync();
await new TransportChannelBootstrapper().Group(loop).Handler(datagram).Transport(udpB).StartAsync();
await channelA.WriteAndFlushAsync(Encoding.UTF8.GetBytes("hello over UDP"));
Console.WriteLine($"UDP datagram: {await datagram.NextAsync()}");

// DDS: a writer and a reader of one topic, on the in-process stand-in of RTI Connext. The reader's
// samples go into the channel's pipeline, where the handler prints them.
var ddsSample = new TextReceiver();
var dds = (DdsChannel)(await new DdsBootstrapper().Group(loop).Handler(ddsSample).DomainID(7)
    .RegisterTopic(new DdsTopic<Greeting> { TopicName = "Greetings" })
    .RegisterDataWriter(new DdsWriter<Greeting> { TopicName = "Greetings" })
    .RegisterDataReader(new DdsReader<Greeting> { TopicName = "Greetings" })
    .StartAsync())!;
using (dds.GetSubscriber()!.GetOrCreateDataReader(TopicKey.Create(typeof(Greeting), "Greetings")).DataAvailable<Greeting>(dds).Subscribe())
{
    dds.Write(new Greeting("hello over DDS"), "Greetings");
    Console.WriteLine($"DDS sample: {await ddsSample.NextAsync()}");
}

// Serial: with a port name, echo what arrives on it until Enter is pressed.
if (args.Length > 0)
{
    var serial = SerialBuilder.Create().WithPortName(args[0]).Build();
    await new TransportChannelBootstrapper().Group(loop).Handler(new EchoChannelHandler()).Transport(serial).StartAsync();
    Console.WriteLine($"Serial: echoing what arrives on {args[0]}; press Enter to stop.");
    Console.ReadLine();
    serial.Dispose();
}

dds.Dispose();
client.Dispose();
server.Dispose();
udpA.Dispose();
udpB.Dispose();
await loop.ShutdownGracefullyAsync(TimeSpan.Zero, TimeSpan.FromSeconds(1));

/// <summary>A DDS sample: readers hand on copies, made with its copy constructor.</summary>
sealed class Greeting : IEquatable<Greeting>
{
    public Greeting() { }
    public Greeting(string text) => Text = text;
    public Greeting(Greeting other) => Text = other.Text;

    public string Text { get; set; } = "";

    public bool Equals(Greeting? other) => other?.Text == Text;
    public override bool Equals(object? obj) => Equals(obj as Greeting);
    public override int GetHashCode() => Text.GetHashCode();
    public override string ToString() => Text;
}

/// <summary>Hands on each message it reads as text.</summary>
sealed class TextReceiver : ChannelHandlerAdapter
{
    private readonly System.Threading.Channels.Channel<string> _texts = System.Threading.Channels.Channel.CreateUnbounded<string>();

    public override void ChannelRead(IChannelHandlerContext context, object message)
    {
        if (message is IReadOnlyRentedBuffer<byte> buffer)
        {
            _texts.Writer.TryWrite(Encoding.UTF8.GetString(buffer.WrittenSpan[buffer.ReaderIndex..]));
            buffer.Release();
        }
        else _texts.Writer.TryWrite(message.ToString()!);
    }

    public async Task<string> NextAsync() => await _texts.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(5));
}
