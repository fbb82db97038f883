using Microsoft.Extensions.Logging;

namespace ElviLor.Enc.Common;

/// <summary>
/// Receives log messages; IsEnabled lets callers skip building messages for levels the listener
/// ignores.
/// </summary>
public interface ILogListener
{
    bool IsEnabled(LogLevel logLevel);

    void Log(LogMessage message);
}

/// <summary>
/// One log entry as handed to an <see cref="ILogListener"/>.
/// </summary>
public sealed record LogMessage(DateTimeOffset Timestamp, LogLevel Level, string Category, string Message, Exception? Exception = null);
