/*
 * Exercises the channel pipeline on a TCP-transport channel that is never connected. It covers the
 * order of events across handlers, removal of a handler while an event passes through it, routing
 * of exceptions, and the event loop group's alternation and scheduling. It also checks which calls
 * the simulation engine handler makes. Recorder adds each read and write to a shared list and
 * forwards it, so a test can compare that list with the expected sequence. CallLog stands in for
 * the engine and type-utility interfaces through DispatchProxy and records each call.
 */
using System.Reflection;
using System.Text;
using ElviLor.Enc.Net;
using Xunit;

namespace ElviLor.Enc.Tests;

public class PipelineTests
{
    /// <summary>Notes each read and write it sees, then passes it on.</summary>
    private sealed class Recorder(string name, List<string> log) : ChannelHandlerAdapter
    {
        /// <summary>
        /// When set, it decides for each read whether the message goes on. Only an explicit false
        /// stops it, so a null callback or a true result forwards the message.
        /// </summary>
        public Func<IChannelHandlerContext, object, bool>? OnRead { get; init; }

        public override void ChannelRead(IChannelHandlerContext context, object message)
        {
            lock (log) log.Add($"{name}:read:{message}");
            if (OnRead?.Invoke(context, message) != false) context.FireChannelRead(message);
        }

        public override Task WriteAsync(IChannelHandlerContext context, object message)
        {
            lock (log) log.Add($"{name}:write:{message}");
            return context.WriteAsync(message);
        }

        public override void HandlerRemoved(IChannelHandlerContext context)
        {
            lock (log) log.Add($"{name}:removed");
        }
    }

    private static IChannelPipeline NewPipeline() => new DefaultTransportChannel(new TcpTransport()).Pipeline;

    [Fact]
    public async Task InboundRunsHeadToTailAndOutboundTailToHead()
    {
        var log = new List<string>();
        var pipeline = NewPipeline().AddLast(new Recorder("a", log), new Recorder("b", log), new Recorder("c", log));

        pipeline.FireChannelRead("in");
        await pipeline.WriteAsync("out");

        // The read enters at the head and passes a, b, c; the write starts at the tail and passes
        // c, b, a.
        Assert.Equal(["a:read:in", "b:read:in", "c:read:in", "c:write:out", "b:write:out", "a:write:out"], log);
    }

    [Fact]
    public void HandlerRemovedMidStreamIsSkippedFromThenOn()
    {
        var log = new List<string>();
        var pipeline = NewPipeline();
        // b removes itself during its first read but still returns true, so read 1 goes on to c,
        // and read 2 goes from a straight to c.
        var b = new Recorder("b", log) { OnRead = (ctx, _) => { ctx.Channel.Pipeline.Remove(ctx.Handler); return true; } };
        pipeline.AddLast(new Recorder("a", log), b, new Recorder("c", log));

        pipeline.FireChannelRead(1);
        pipeline.FireChannelRead(2);

        // "b:removed" comes before "c:read:1" because HandlerRemoved runs inside Remove, while b's
        // context has not yet forwarded the message.
        Assert.Equal(["a:read:1", "b:read:1", "b:removed", "c:read:1", "a:read:2", "c:read:2"], log);
    }

    [Fact]
    public async Task ExceptionsReachExceptionCaughtAndFaultWrites()
    {
        var collector = new Collector();
        var pipeline = NewPipeline().AddLast(
            new Recorder("a", []) { OnRead = (_, _) => throw new InvalidOperationException("bad read") },
            collector);
        // AddFirst puts the thrower at the head, the last handler an outbound write reaches.
        pipeline.AddFirst("thrower", new ThrowingWriter());

        pipeline.FireChannelRead("x");

        // The exception thrown inside a's read is expected to reach the collector's
        // ExceptionCaught instead of escaping FireChannelRead.
        Assert.Equal("bad read", Assert.IsType<InvalidOperationException>(await collector.NextAsync()).Message);
        // A handler that throws during a write is expected to fault the returned task, not to
        // throw from the call.
        await Assert.ThrowsAsync<NotSupportedException>(() => pipeline.WriteAsync("y"));
    }

    private sealed class ThrowingWriter : ChannelHandlerAdapter
    {
        public override Task WriteAsync(IChannelHandlerContext context, object message) => throw new NotSupportedException();
    }

    [Fact]
    public async Task EventLoopRunsAndSchedulesWorkOnItsThread()
    {
        var group = new MultithreadEventLoopGroup(2);
        try
        {
            var first = group.GetNext();
            // With two loops, GetNext alternates: the second call returns the other loop and the
            // third returns the first loop again.
            Assert.NotSame(first, group.GetNext());
            Assert.Same(first, group.GetNext());

            var onLoop = new TaskCompletionSource<bool>();
            first.Execute(() => onLoop.SetResult(first.IsEventLoop));
            Assert.True(await onLoop.Task);

            var ran = new TaskCompletionSource<bool>();
            var started = DateTime.UtcNow;
            first.Schedule(() => ran.SetResult(first.IsEventLoop), TimeSpan.FromMilliseconds(100));
            Assert.True(await ran.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            // A lower bound of 90 ms still shows that the 100 ms delay was kept, while allowing
            // for clock granularity.
            Assert.True(DateTime.UtcNow - started >= TimeSpan.FromMilliseconds(90));
            // The test thread is not the loop's thread, so IsEventLoop is false here, though it
            // was true inside both queued actions.
            Assert.False(first.IsEventLoop);
        }
        finally
        {
            // Runs in finally so the two loop threads shut down even when an assertion fails.
            await group.ShutdownGracefullyAsync(TimeSpan.Zero, TimeSpan.FromSeconds(1));
        }
    }

    /// <summary>The caller's engine and type utility: notes each call; every int answer is 7.</summary>
    public class CallLog : DispatchProxy
    {
        public List<string> Calls { get; } = [];

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            lock (Calls) Calls.Add($"{method!.Name}({string.Join(", ", args ?? [])})");
            // Methods that return int get 7 and all others get null, so the 7 can be traced as it
            // flows into later recorded calls.
            return method.ReturnType == typeof(int) ? 7 : null;
        }
    }

    [Fact]
    public async Task SimulationEngineHandlerHandsEachReadToItsEngines()
    {
        var engine = DispatchProxy.Create<ISimulationEngine, CallLog>();
        var typeUtil = DispatchProxy.Create<ITypeUtil, CallLog>();
        var collector = new Collector();
        var channel = new DefaultTransportChannel(new TcpTransport());
        channel.Pipeline.AddLast(new SimulationEngineHandler(typeUtil).Register(engine), collector);

        channel.Pipeline.FireChannelRead("sample");

        Assert.Equal("sample", await collector.NextAsync());
        // The handler is expected to call UpdateConnectedDomain with a 7 from a CallLog answer and
        // the channel, then Read with the transport kind, the message and 7. It then forwards the
        // message unchanged to the collector.
        Assert.Equal([$"UpdateConnectedDomain(7, {channel})", "Read(Tcp, sample, 7)"], ((CallLog)(object)engine).Calls);
    }
}
