using Microsoft.Extensions.Logging;

namespace ElviLor.Enc.Common;

/// <summary>
/// Logger of the library's own classes. The plain-message members are declared here so that they
/// bind before the structured <see cref="LoggerExtensions"/> overloads.
/// </summary>
public interface IInternalLogger : ILogger
{
    void Log(LogLevel logLevel, string message);

    void Log(LogLevel logLevel, string message, Exception exception);

    void Info(string message);

    void Error(string message, Exception exception);
}

/// <summary>
/// Hands out <see cref="IInternalLogger"/>s that write through <see cref="DefaultLoggerFactory"/>
/// and, when given, also to a listener.
/// </summary>
public static class InternalLoggerFactory
{
    public static IInternalLogger GetInstance<T>() => GetInstance<T>(true);

    public static IInternalLogger GetInstance<T>(bool enabled) => GetInstance(typeof(T).FullName ?? typeof(T).Name, enabled, null);

    public static IInternalLogger GetInstance(string name) => GetInstance(name, true, null);

    /// <param name="enabled">When false the logger writes only to the listener.</param>
    public static IInternalLogger GetInstance(string name, bool enabled, ILogListener? listener)
        => new InternalLogger(name, enabled ? DefaultLoggerFactory.CreateLogger(name) : null, listener);

    private sealed class InternalLogger(string name, ILogger? logger, ILogListener? listener) : IInternalLogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => logger?.BeginScope(state);

        public bool IsEnabled(LogLevel logLevel)
            => (logger?.IsEnabled(logLevel) ?? false) || (listener?.IsEnabled(logLevel) ?? false);

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
            Func<TState, Exception?, string> formatter)
        {
            logger?.Log(logLevel, eventId, state, exception, formatter);
            if (listener?.IsEnabled(logLevel) == true)
                listener.Log(new LogMessage(DateTimeOffset.Now, logLevel, name, formatter(state, exception), exception));
        }

        public void Log(LogLevel logLevel, string message) => Log(logLevel, message, null!);

        public void Log(LogLevel logLevel, string message, Exception exception)
            => Log(logLevel, default, message, exception, static (m, _) => m);

        public void Info(string message) => Log(LogLevel.Information, message);

        public void Error(string message, Exception exception) => Log(LogLevel.Error, message, exception);
    }
}
