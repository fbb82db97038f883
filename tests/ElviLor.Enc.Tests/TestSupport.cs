/*
 * Supplies shared test helpers. Collector is a sharable handler placed at the end of a pipeline:
 * it records lifecycle events in Events and queues each message, exception and decoded buffer on
 * an unbounded in-memory channel that tests await. Wait polls a condition until a deadline.
 */
using System.Text;
using System.Threading.Channels;
using ElviLor.Enc.Net;

namespace ElviLor.Enc.Tests;

/// <summary>Records what reaches the end of a pipeline, turning byte buffers into text.</summary>
public sealed class Collector : ChannelHandlerAdapter
{
    /// <summary>
    /// Unbounded, so TryWrite from the pipeline does not block or fail, however slowly the test
    /// reads.
    /// </summary>
    private readonly Channel<object> _received = Channel.CreateUnbounded<object>();

    public List<string> Events { get; } = [];

    public override bool IsSharable => true;

    public override void ChannelActive(IChannelHandlerContext context)
    {
        // Records which thread ran ChannelActive, so a test can assert that it ran on the
        // channel's loop.
        lock (Events) Events.Add(context.Channel.EventLoop.IsEventLoop ? "active" : "active off the loop");
        base.ChannelActive(context);
    }

    public override void ChannelInactive(IChannelHandlerContext context)
    {
        lock (Events) Events.Add("inactive");
        base.ChannelInactive(context);
    }

    public override void ChannelRead(IChannelHandlerContext context, object message)
    {
        lock (Events) Events.Add("read");
        if (message is IReadOnlyRentedBuffer<byte> buffer)
        {
            // Decodes only the bytes from the reader index on, then releases the buffer, because
            // it is not passed further down.
            _received.Writer.TryWrite(Encoding.UTF8.GetString(buffer.WrittenSpan[buffer.ReaderIndex..]));
            buffer.Release();
        }
        else _received.Writer.TryWrite(message);
    }

    public override void ExceptionCaught(IChannelHandlerContext context, Exception exception)
        => _received.Writer.TryWrite(exception);

    public async Task<object> NextAsync(int timeoutMs = 5000)
    {
        using var cts = new CancellationTokenSource(timeoutMs);
        // After timeoutMs the token cancels the read, which throws OperationCanceledException and
        // fails the waiting test.
        return await _received.Reader.ReadAsync(cts.Token);
    }

    /// <summary>Text received until it holds <paramref name="length"/> characters (TCP may split or join writes).</summary>
    public async Task<string> TextAsync(int length)
    {
        var text = "";
        while (text.Length < length) text += (string)await NextAsync();
        return text;
    }
}

public static class Wait
{
    public static async Task UntilAsync(Func<bool> condition, int timeoutMs = 5000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            // The deadline is checked only after a failed check, so a condition that is already
            // true returns without waiting.
            if (DateTime.UtcNow > end) throw new TimeoutException("condition not met");
            await Task.Delay(10);
        }
    }
}
