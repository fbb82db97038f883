/*
 * Drives DDS channels built by DdsBootstrapper over the in-process Connext classes. Each test
 * starts a channel in its own domain, gets topics, writers, readers, publishers and subscribers
 * through it, writes Samples, and checks what readers and the pipeline handler receive. Channels
 * and participants a test makes are kept in a list and disposed after it, together with the event
 * loop. Lists filled by Received are checked right after Write without waiting, which relies on
 * delivery completing during the Write call.
 */
using ElviLor.Enc.Net;
using ElviLor.Enc.Net.Extensions;
using Rti.Dds.Publication;
using Rti.Dds.Subscription;
using Xunit;

namespace ElviLor.Enc.Tests;

/// <summary>
/// Value equality on Id and Name lets Assert.Equal compare a received sample with a newly built
/// one.
/// </summary>
public sealed class Sample : IEquatable<Sample>
{
    public Sample() { }

    public Sample(Sample other) : this(other.Id, other.Name) { }

    public Sample(int id, string name)
    {
        Id = id;
        Name = name;
    }

    public int Id { get; set; }

    public string Name { get; set; } = "";

    public bool Equals(Sample? other) => other is not null && Id == other.Id && Name == other.Name;

    public override bool Equals(object? obj) => Equals(obj as Sample);

    public override int GetHashCode() => HashCode.Combine(Id, Name);
}

/// <summary>
/// A second sample type, used to show that a writer of the wrong type for T1 is refused.
/// </summary>
public sealed record OtherSample(int Id);

/// <summary>Counts the messages written into the pipeline (WriteAndFlushAsync comes through WriteAsync).</summary>
internal sealed class WriteCounter : ChannelHandlerAdapter
{
    public int Writes;

    public override Task WriteAsync(IChannelHandlerContext context, object message)
    {
        // Interlocked because writes can enter the pipeline from the test thread as well as from
        // the loop's thread.
        Interlocked.Increment(ref Writes);
        return base.WriteAsync(context, message);
    }
}

// The stand-in's participant factory serves the whole process: each test uses its own domain ids.
public class DdsTests : IDisposable
{
    private static readonly TopicKey T1 = TopicKey.Create(typeof(Sample), "T1");
    private readonly SingleThreadEventLoop _loop = new();
    private readonly List<IDisposable> _owned = [];

    public void Dispose()
    {
        foreach (var d in _owned) d.Dispose();
        _loop.ShutdownGracefullyAsync(TimeSpan.Zero, TimeSpan.FromSeconds(1));
    }

    private DdsBootstrapper Bootstrapper(int domain, IChannelHandler handler)
        => new DdsBootstrapper().Group(_loop).Handler(handler).DomainID(domain);

    private async Task<DdsChannel> StartAsync(DdsBootstrapper bootstrapper)
    {
        var channel = (DdsChannel)(await bootstrapper.StartAsync())!;
        _owned.Add(channel);
        return channel;
    }

    private static List<Sample> Received(IDataReader reader, IChannel? channel = null, QueryCondition? condition = null)
    {
        var received = new List<Sample>();
        reader.DataAvailable<Sample>(channel, condition: condition).Subscribe(received.Add);
        return received;
    }

    [Fact]
    public async Task WrittenSampleReachesReaderAndHandlerOfItsDomainOnly()
    {
        var collector = new Collector();
        var channel = await StartAsync(Bootstrapper(81, collector)
            .RegisterTopic(new DdsTopic<Sample> { TopicName = "T1" })
            .RegisterDataWriter(new DdsWriter<Sample> { TopicName = "T1" })
            .RegisterDataReader(new DdsReader<Sample> { TopicName = "T1" }));
        // A participant in domain 82 with a reader of the same topic name; it must get nothing
        // from the domain-81 write.
        var elsewhere = DomainParticipantInstance.Create(82);
        _owned.Add(elsewhere);
        var inDomain = Received(channel.GetSubscriber()!.GetOrCreateDataReader(T1), channel);
        var inOtherDomain = Received(elsewhere.GetOrCreateSubscriber().GetOrCreateDataReader(T1));

        Assert.True(channel.Write(new Sample(1, "a"), "T1"));

        Assert.Equal(81, channel.Participant!.Entity.DomainId);
        Assert.Equal(new Sample(1, "a"), Assert.Single(inDomain));
        Assert.Equal(new Sample(1, "a"), await collector.NextAsync());
        Assert.Empty(inOtherDomain);
    }

    [Fact]
    public async Task FilteredTopicAndQueryConditionPassOnlyMatchingSamples()
    {
        var channel = await StartAsync(Bootstrapper(83, new Collector()));
        // The parameter "5" fills %0, so of the three samples only (7, "a") passes: (3, "a") fails
        // Id > 5 and (9, "b") fails Name = 'a'.
        var filtered = channel.GetTopic<Sample>(T1)!.WithFilter("F1", "Id > %0 AND Name = 'a'", "5");
        var byFilter = Received(channel.GetSubscriber()!.GetOrCreateDataReader(filtered));
        var plain = channel.GetSubscriber()!.GetOrCreateDataReader(T1);
        // The condition matches Name b, so only (9, "b") is taken from this plain reader, though
        // all three samples reach it.
        var byCondition = Received(plain, condition: plain.CreateQueryCondition("Name = %0", "b"));

        foreach (var sample in new[] { new Sample(3, "a"), new Sample(7, "a"), new Sample(9, "b") })
            channel.Write(sample, "T1");

        Assert.Equal(new Sample(7, "a"), Assert.Single(byFilter));
        Assert.Equal(new Sample(9, "b"), Assert.Single(byCondition));
    }

    [Fact]
    public async Task BadFilterFailsWhenCreatedAndOtherReadersKeepReceiving()
    {
        var channel = await StartAsync(Bootstrapper(91, new Collector()));
        var topic = channel.GetTopic<Sample>(T1)!;
        var plain = channel.GetSubscriber()!.GetOrCreateDataReader(T1);
        var received = Received(plain);

        // Sample has no Temperature member, so filter validation throws ArgumentException, which
        // WithFilter wraps in an InvalidOperationException.
        var unknownMember = Assert.Throws<InvalidOperationException>(() => topic.WithFilter("BadMember", "Temperature > 5"));
        Assert.IsType<ArgumentException>(unknownMember.InnerException);
        // Two tokens make no complete member, operator and value comparison, so validation reports
        // the expression as incomplete.
        Assert.Throws<InvalidOperationException>(() => topic.WithFilter("Malformed", "Id >"));
        // One parameter allows only %0, so %1 fails, and on this path the ArgumentException comes
        // out unwrapped.
        Assert.Throws<ArgumentException>(() => plain.CreateQueryCondition("Id > %1", "5"));

        Assert.True(channel.Write(new Sample(1, "a"), "T1"));
        Assert.Equal(new Sample(1, "a"), Assert.Single(received));
    }

    [Fact]
    public async Task EntitiesAndQosComeFromChannelAndGoWithIt()
    {
        var channel = await StartAsync(Bootstrapper(84, new Collector()));
        var topic = channel.GetTopic<Sample>(T1)!;
        var publisher = channel.GetPublisher("P1")!;
        var subscriber = channel.GetSubscriber("S1")!;
        var writer = channel.GetDataWriter<Sample>(T1, publisherName: "P1")!;
        var qos = PublisherQos.Default.WithPublisherName(b => b.Name = "P1");

        Assert.True(publisher.SetQos(qos));
        Assert.Equal(qos, publisher.Qos);
        Assert.True(writer.SetQos("Lib::Reliable"));
        Assert.True(subscriber.SetQos("Lib::Reliable"));
        Assert.NotNull(QosResolver.GetDataWriterQos("T1", "Lib::Reliable"));
        Assert.NotNull(Net.Transport.Channels.internals.QosProvider.GetTopicQos("T1", "Lib::Reliable"));
        // T1 is registered for Sample, so asking for an OtherSample writer on it throws.
        Assert.Throws<InvalidOperationException>(() => channel.GetDataWriter<OtherSample>(T1, publisherName: "P1"));
        try
        {
            // QosResolver is process-wide, so the finally resets it even when the assertion fails,
            // and later tests don't inherit the Lib::Reliable default profile.
            QosResolver.Initialize("file:///qos.xml", "Lib", "Reliable");
            Assert.Equal("Lib::Reliable", QosResolver.DefaultDataWriterQosProfile);
        }
        finally
        {
            QosResolver.Initialize("file:///qos.xml");
            QosResolver.Initialize();
        }

        // Disposing the channel must release everything it made; the checks below read those
        // entities afterwards, including the factory's lookup of domain 84.
        channel.Dispose();

        Assert.Null(writer.Writer);
        Assert.False(topic.IsInitialized);
        Assert.Null(publisher.Qos);
        Assert.Null(subscriber.Qos);
        Assert.Null(Rti.Dds.Domain.DomainParticipantFactory.Instance.LookupParticipant(84));
    }

    [Fact]
    public async Task MatchedEventsArriveWhenWriterAndReaderMeet()
    {
        var channel = await StartAsync(Bootstrapper(85, new Collector()));
        var key = TopicKey.Create(typeof(Sample));
        var writer = channel.GetDataWriter<Sample>(key)!;
        var published = 0;
        // published rises when the reader created next matches this writer.
        using var writerEvents = writer.PublicationMatched().Subscribe(e => published++);

        var reader = channel.GetSubscriber()!.GetOrCreateDataReader(key);
        var subscribed = 0;
        // The match happened when the reader was created, before this handler was attached, so
        // counting 1 relies on a match being reported to the first handler attached later.
        using var readerEvents = reader.SubscriptionMatched().Subscribe(e => subscribed++);

        Assert.Equal(1, published);
        Assert.Equal(1, subscribed);
    }

    [Fact]
    public async Task ChannelWritesEnterPipelineOnceAndComplete()
    {
        var counter = new WriteCounter();
        var channel = await StartAsync(Bootstrapper(86, counter));
        var writer = channel.GetDataWriter<Sample>(T1)!;

        writer.WriteAndFlush(new Sample(1, "a"));
        Assert.Equal(1, counter.Writes);

        Assert.True(channel.WriteAsync(new Sample(2, "b")).Wait(5000));
        Assert.True(await channel.WriteAsync(new Sample(3, "c"), T1));
    }

    [Fact]
    public async Task CloneBuildsTheRegistrationsInTheSameDomain()
    {
        var original = Bootstrapper(87, new Collector()).RegisterDataWriter(new DdsWriter<Sample> { TopicName = "T1" });

        // Clone must carry the domain and the writer registration into the new bootstrapper; the
        // writer is then found under DefaultPublisher with topic name T1.
        var channel = await StartAsync(original.Clone());

        Assert.Equal(87, channel.Participant!.Entity.DomainId);
        Assert.NotNull(channel.Participant.Entity.LookupPublisher("DefaultPublisher")!.LookupDataWriter<Sample>("T1"));
    }

    [Fact]
    public async Task ParticipantGivenByUseParticipantServesTheChannelAndOutlivesIt()
    {
        var participant = DomainParticipantInstance.Create(88);
        _owned.Add(participant);
        var collector = new Collector();
        // The channel uses the test's participant instead of making its own; the participant is in
        // _owned, so the test, not the channel, disposes it.
        var channel = await StartAsync(Bootstrapper(88, collector).UseParticipant(participant));
        var received = Received(participant.GetOrCreateSubscriber().GetOrCreateDataReader(T1), channel);

        participant.Write(new Sample(1, "a"), "T1");
        // Disposed before the checks: the participant must stay initialized, and the sample
        // already delivered must still be there.
        channel.Dispose();

        Assert.Same(participant, channel.Participant);
        Assert.Equal(new Sample(1, "a"), await collector.NextAsync());
        Assert.Single(received);
        Assert.True(participant.IsInitialized);
    }

    [Fact]
    public async Task NamedPublisherAndSubscriberAreFoundByNameFromAnotherChannel()
    {
        var first = await StartAsync(Bootstrapper(89, new Collector())
            .RegisterPublisher(new DdsPublisher { Name = "P1" })
            .RegisterSubscriber(new DdsSubscriber { Name = "S1" }));
        var second = await StartAsync(Bootstrapper(89, new Collector()));

        // first made P1 itself; second finds the same names in the shared domain 89 and gets
        // lookup entities rather than new ones.
        Assert.False(first.GetPublisher("P1")!.IsLookupEntity);
        Assert.True(second.GetPublisher("P1")!.IsLookupEntity);
        Assert.True(second.GetSubscriber("S1")!.IsLookupEntity);
    }

    [Fact]
    public async Task DisposedEntitiesLeaveCachesAndSubscriptions()
    {
        var channel = await StartAsync(Bootstrapper(90, new Collector()));
        var topic = channel.GetTopic<Sample>(T1)!;
        // A filtered topic with an empty name; once it is disposed, the same request must build a
        // new object instead of returning the disposed one.
        var filtered = topic.WithFilter("", "Id > 1");
        var writerEvents = channel.GetDataWriter<Sample>(T1)!.PublicationMatched().Subscribe(_ => { });
        var readerEvents = channel.GetSubscriber()!.GetOrCreateDataReader(T1).SubscriptionMatched().Subscribe(_ => { });

        filtered.Dispose();
        var again = topic.WithFilter("", "Id > 1");
        channel.Dispose();

        Assert.NotSame(filtered, again);
        // Subscriptions disposed after their channel is gone must not throw.
        writerEvents.Dispose();
        readerEvents.Dispose();
    }
}
