using System.Text;
using ElviLor.Enc.Common;
using Microsoft.Extensions.Logging;

namespace ElviLor.Enc.Net;

/// <summary>
/// Base of the logging handlers: a logger named after the handler (or the given name or type),
/// the level to log at, and the line format "[channel] EVENT: arg, arg".
/// </summary>
public abstract class AbstractLoggingHandler : ChannelHandlerAdapter
{
    private readonly ILogger _logger;

    protected AbstractLoggingHandler() : this(LogLevel.Debug) { }

    protected AbstractLoggingHandler(string name) : this(name, LogLevel.Debug) { }

    protected AbstractLoggingHandler(string name, LogLevel level)
    {
        ArgumentNullException.ThrowIfNull(name);
        _logger = DefaultLoggerFactory.CreateLogger(name);
        Level = level;
    }

    protected AbstractLoggingHandler(Type type, LogLevel level)
    {
        ArgumentNullException.ThrowIfNull(type);
        _logger = DefaultLoggerFactory.CreateLogger(type);
        Level = level;
    }

    protected AbstractLoggingHandler(LogLevel level)
    {
        _logger = DefaultLoggerFactory.CreateLogger(GetType());
        Level = level;
    }

    public LogLevel Level { get; }

    public override bool IsSharable => true;

    protected override ILogger Logger => _logger;

    protected virtual string Format(IChannelHandlerContext? ctx, string eventName)
        => $"{ctx?.Channel} {eventName}";

    protected virtual string Format(IChannelHandlerContext? ctx, string eventName, object? arg)
        => $"{ctx?.Channel} {eventName}: {FormatArg(arg)}";

    protected virtual string Format(IChannelHandlerContext? ctx, string eventName, object? firstArg, object? secondArg)
        => $"{ctx?.Channel} {eventName}: {FormatArg(firstArg)}, {FormatArg(secondArg)}";

    /// <summary>Byte buffers are shown as their length and readable bytes in hex.</summary>
    private static string FormatArg(object? arg) => arg switch
    {
        IReadOnlyRentedBuffer<byte> buffer => $"{buffer.ReadableBytes}B {Convert.ToHexString(buffer.WrittenSpan[buffer.ReaderIndex..])}",
        byte[] bytes => $"{bytes.Length}B {Convert.ToHexString(bytes)}",
        _ => arg?.ToString() ?? "null"
    };
}
