/*
 * Tests the shared helpers: argument guards, tolerant double comparison, a token that removes a
 * dictionary entry when disposed, atomic updates and repetition, reflection builders and cloning,
 * and a buffered async queue. Holder<T> and Plain are the fixtures for the reflection and cloning
 * checks. The queue tests register handlers before posting and wait on what the handlers record
 * before disposing, because what disposal does with queued items depends on when it happens.
 */
using System.Collections.Concurrent;
using System.Reflection;
using ElviLor.Enc.Common;
using ElviLor.Enc.Net;
using ElviLor.Enc.Net.interfaces;
using Xunit;

namespace ElviLor.Enc.Tests;

public class UtilityTests
{
    public class Holder<T> : IEquatable<Holder<T>>
    {
        public Holder() { }

        /// <summary>
        /// Reached only through reflection with NonPublic binding flags, as at 66; the copy
        /// constructor chains through it.
        /// </summary>
        private Holder(T value, int count) => (Value, Count) = (value, count);

        public Holder(Holder<T> other) : this(other.Value, other.Count) { }

        public T Value { get; set; }

        public int Count { get; set; }

        /// <summary>
        /// With Value 7, Count 3, TTag string and times 2, this yields "String:7x6".
        /// </summary>
        public string Describe<TTag>(int times) => $"{typeof(TTag).Name}:{Value}x{times * Count}";

        /// <summary>
        /// With Count 3, a ref value of 5 becomes 15; reflection writes it back into the argument
        /// array, which is why scaled[0] changes.
        /// </summary>
        public void Scale(ref int times) => times *= Count;

        /// <summary>
        /// Compares Value and Count, so the test at 88 can check that the clone carries both.
        /// </summary>
        public bool Equals(Holder<T>? other) => other is not null && Equals(Value, other.Value) && Count == other.Count;
    }

    public class Plain
    {
        public List<int> Values { get; set; } = [];
    }

    [Fact]
    public async Task CommonUtilitiesGuardCompareTrackAndRepeat()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => Validation.InRange(11, 0, 10));
        Assert.Throws<ArgumentException>(() => Validation.NotNullOrWhiteSpace(" \t"));
        Assert.True(DoubleUtil.Equals(0.1 + 0.2, 0.3));
        Assert.Equal(-1, DoubleUtil.Compare(1.0, 1.1));
        // The comparer treats these two values as equal, so the set keeps one element.
        Assert.Single(new HashSet<double>(new DoubleComparer()) { 1e6, 1e6 + 1e-5 });

        var map = new ConcurrentDictionary<string, int> { ["a"] = 1 };
        var removed = new List<int>();
        // The callback receives the removed value, recorded to check it was 1.
        var token = new DictionaryRemovalToken<string, int>(map, "a", (_, v) => removed.Add(v));
        await token.DisposeAsync();
        Assert.True(token.WasRemoved && token.IsDisposed && map.IsEmpty);
        Assert.Equal([1], removed);

        var reference = new AtomicReference<string>("a");
        Assert.Equal("ab", reference.UpdateAtomically(v => v + "b"));
        // The seed counts as the first of the four values: 1, 2, 4, 8.
        Assert.Equal([1, 2, 4, 8], 1.Repeat(v => v * 2, 4));
        Assert.True(5.IsInRange(1, 5));
        Assert.Equal(new[] { 1, 2 }.GetSequenceHashCode(), new[] { 1, 2 }.GetSequenceHashCode());

        using var cts = new CancellationTokenSource(100);
        // The token cancels after 100 ms, and the call is expected to end in cancellation rather
        // than return.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => LOHCollector.StartAsync(TimeSpan.FromMilliseconds(10), cts.Token));
    }

    [Fact]
    public void ReflectionBuildersConstructCallAndClone()
    {
        // Generic closes Holder<> over int, and Arguments picks the private (int, int)
        // constructor.
        var holder = (Holder<int>)ConstructorBuilderFactory.Create(typeof(Holder<>))
            .Generic(typeof(int))
            .Arguments(typeof(int), typeof(int))
            .BindingFlags(BindingFlags.NonPublic | BindingFlags.Instance)
            .New(7, 3);

        var described = MethodBuilderFactory.Create(typeof(Holder<int>), nameof(Holder<int>.Describe))
            .Generic(typeof(string))
            .Arguments(typeof(int))
            .BindingFlags(BindingFlags.Public | BindingFlags.Instance)
            .Instance(holder)
            .Call<string>(2);
        // The Net clone must be a separate instance that is still equal to the original.
        var copy = ElviLor.Enc.Net.Extensions.DataExtensions.Clone(holder);
        // Without BindingFlags public instance members are found; a ref argument is accepted.
        var plainHolder = (Holder<int>)ConstructorBuilderFactory.Create(typeof(Holder<int>)).New();
        object[] scaled = [5];
        MethodBuilderFactory.Create(typeof(Holder<int>), nameof(Holder<int>.Scale)).Instance(holder).Call(scaled);
        var plain = new Plain { Values = [1, 2] };
        // The Common clone must give Plain a new list with the same contents.
        var plainCopy = ElviLor.Enc.Common.DataExtensions.Clone(plain);

        Assert.Equal("String:7x6", described);
        Assert.NotSame(holder, copy);
        Assert.True(holder.Equals(copy));
        Assert.Equal(0, plainHolder.Count);
        Assert.Equal(15, scaled[0]);
        Assert.NotSame(plain.Values, plainCopy.Values);
        Assert.Equal([1, 2], plainCopy.Values);
    }

    [Fact]
    public async Task PostedItemsReachEveryRegisteredHandlerInOrder()
    {
        var first = new List<int>();
        var second = new List<int>();
        var queue = new AsyncBufferedQueue<int>();
        queue.RegisterHandler(new ActionHandler<int>("first", i => { first.Add(i); return Task.CompletedTask; }));
        queue.RegisterHandler(new ActionHandler<int>("second", async i => { await Task.Yield(); second.Add(i); }));

        // Post and SendAsync both report that the item was accepted.
        Assert.True(queue.Post(1));
        Assert.True(await queue.SendAsync(2));
        queue.Post(3);
        // Dispose gives the loop only 2 seconds, which a busy thread pool may not start it in.
        await Wait.UntilAsync(() => second.Count == 3, 10000);
        queue.Dispose();

        Assert.Equal([1, 2, 3], first);
        Assert.Equal([1, 2, 3], second);
    }

    [Fact]
    public void ItemsLeftWhenDisposeTimesOutGoToTheDropHandlerOnly()
    {
        var handled = new List<int>();
        var dropped = new List<int>();
        using var started = new ManualResetEventSlim();
        using var release = new ManualResetEventSlim();
        var queue = new AsyncBufferedQueue<int>();
        // Signals once it holds an item, then blocks for up to 5 s until a drop releases it.
        queue.RegisterHandler(new ActionHandler<int>("slow", i => { started.Set(); release.Wait(5000); lock (handled) handled.Add(i); return Task.CompletedTask; }));
        // The first drop lets the slow handler finish while the rest are still being dropped.
        queue.DropHandler = i => { lock (dropped) dropped.Add(i); release.Set(); Thread.Sleep(300); };
        queue.Post(1);
        queue.Post(2);
        queue.Post(3);
        // Dispose only once the loop holds item 1, however late the thread pool starts it.
        Assert.True(started.Wait(10000));

        queue.Dispose();

        // Items 2 and 3 were still queued when disposal timed out, so only the drop handler saw
        // them.
        Assert.Equal([2, 3], dropped);
        lock (handled) Assert.Equal([1], handled);
    }
}
