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
