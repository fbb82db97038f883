/*
 * Adds leveled logging extension methods to ILogger that each write one entry of the form
 * "[operation] properties - message". Each public method checks IsEnabled first. It then turns the
 * name/value pairs into one text through FormatProperties and FormatValue, and passes operation,
 * that text and the message to a source-generated method for its level. The operation defaults to
 * the calling member's name through CallerMemberName, and values are formatted with the invariant
 * culture unless a format provider is given.
 */
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace ElviLor.Enc.Common
{
    // ==================== 扩展方法 ====================
    public static partial class LoggerExtensions
    {
        // ==================== 高性能源生成日志方法 ====================
        [LoggerMessage(EventId = 0, Level = LogLevel.Trace,
            Message = "[{Operation}] {Properties} - {Message}")]
        private static partial void LogTraceInternal(
            this ILogger logger,
            string operation,
            string properties,
            string message);

        /// <summary>
        /// The generator emits these bodies. Event ids 0 to 5 follow the levels Trace to Critical,
        /// and Operation, Properties and Message stay named fields in the structured state.
        /// </summary>
        [LoggerMessage(EventId = 1, Level = LogLevel.Debug,
            Message = "[{Operation}] {Properties} - {Message}")]
        private static partial void LogDebugInternal(
            this ILogger logger,
            string operation,
            string properties,
            string message);

        [LoggerMessage(EventId = 2, Level = LogLevel.Information,
            Message = "[{Operation}] {Properties} - {Message}")]
        private static partial void LogInformationInternal(
            this ILogger logger,
            string operation,
            string properties,
            string message);

        [LoggerMessage(EventId = 3, Level = LogLevel.Warning,
            Message = "[{Operation}] {Properties} - {Message}")]
        private static partial void LogWarningInternal(
            this ILogger logger,
            string operation,
            string properties,
            string message);

        /// <summary>
        /// Only the Error and Critical forms take an exception, which goes to the logger's
        /// exception argument rather than into the message template.
        /// </summary>
        [LoggerMessage(EventId = 4, Level = LogLevel.Error,
            Message = "[{Operation}] {Properties} - {Message}")]
        private static partial void LogErrorInternal(
            this ILogger logger,
            string operation,
            string properties,
            string message,
            Exception? exception);

        [LoggerMessage(EventId = 5, Level = LogLevel.Critical,
            Message = "[{Operation}] {Properties} - {Message}")]
        private static partial void LogCriticalInternal(
            this ILogger logger,
            string operation,
            string properties,
            string message,
            Exception? exception);

        // ==================== 核心写入方法 ====================
        /// <summary>
        /// 写入日志（自动检测Operation）
        /// </summary>
        public static void Write(
            this ILogger logger,
            LogLevel logLevel,
            [CallerMemberName] string operation = "",
            string message = "",
            Exception? exception = null,
            IFormatProvider? formatProvider = null,
            params (string Name, object? Value)[] properties)
        {
            // operation comes before message, so a single positional string argument binds to
            // operation; pass message by name.
            ArgumentNullException.ThrowIfNull(logger);

            // Checked before formatting so that disabled levels cost no string building.
            if (!logger.IsEnabled(logLevel))
                return;

            // 将参数值转换为字符串 传递给 Log
            var propertiesString = FormatProperties(formatProvider, properties);

            // LogLevel.None and any value outside Trace to Critical match no case and write
            // nothing; the exception is passed on only for Error and Critical.
            switch (logLevel)
            {
                case LogLevel.Trace:
                    logger.LogTraceInternal(operation, propertiesString, message);
                    break;
                case LogLevel.Debug:
                    logger.LogDebugInternal(operation, propertiesString, message);
                    break;
                case LogLevel.Information:
                    logger.LogInformationInternal(operation, propertiesString, message);
                    break;
                case LogLevel.Warning:
                    logger.LogWarningInternal(operation, propertiesString, message);
                    break;
                case LogLevel.Error:
                    logger.LogErrorInternal(operation, propertiesString, message, exception);
                    break;
                case LogLevel.Critical:
                    logger.LogCriticalInternal(operation, propertiesString, message, exception);
                    break;
            }
        }

        // ==================== 便捷方法 ====================
        public static void Trace(
            this ILogger logger,
            [CallerMemberName] string operation = "",
            string message = "",
            IFormatProvider? formatProvider = null,
            params (string Name, object? Value)[] properties)
        {
            // Same path as Write with the level fixed to Trace; this level and Debug, Info and
            // Warn take no exception parameter.
            ArgumentNullException.ThrowIfNull(logger);
            if (!logger.IsEnabled(LogLevel.Trace))
                return;

            // 将参数值转换为字符串 传递给 Log
            var propertiesString = FormatProperties(formatProvider, properties);

            logger.LogTraceInternal(operation, propertiesString, message);
        }

        public static void Debug(
            this ILogger logger,
            [CallerMemberName] string operation = "",
            string message = "",
            IFormatProvider? formatProvider = null,
            params (string Name, object? Value)[] properties)
        {
            ArgumentNullException.ThrowIfNull(logger);

            if (!logger.IsEnabled(LogLevel.Debug))
                return;

            // 将参数值转换为字符串 传递给 Log
            var propertiesString = FormatProperties(formatProvider,properties);

            logger.LogDebugInternal(operation, propertiesString, message);
        }

        public static void Info(
            this ILogger logger,
            [CallerMemberName] string operation = "",
            string message = "",
            IFormatProvider? formatProvider = null,
            params (string Name, object? Value)[] properties)
        {
            ArgumentNullException.ThrowIfNull(logger);

            if (!logger.IsEnabled(LogLevel.Information))
                return;
            // 将参数值转换为字符串 传递给 Log
            var propertiesString = FormatProperties(formatProvider, properties);

            logger.LogInformationInternal(operation, propertiesString, message);
        }

        public static void Warn(
            this ILogger logger,
            [CallerMemberName] string operation = "",
            string message = "",
            IFormatProvider? formatProvider = null,
            params (string Name, object? Value)[] properties)
        {
            ArgumentNullException.ThrowIfNull(logger);

            if (!logger.IsEnabled(LogLevel.Warning))
                return;
            // 将参数值转换为字符串 传递给 Log
            var propertiesString = FormatProperties(formatProvider, properties);

            logger.LogWarningInternal(operation, propertiesString, message);
        }

        /// <summary>
        /// Error and Critical accept an exception, which is logged as the entry's exception rather
        /// than appended to the message.
        /// </summary>
        public static void Error(
            this ILogger logger,
            [CallerMemberName] string operation = "",
            string message = "",
            Exception? exception = null,
            IFormatProvider? formatProvider = null,
            params (string Name, object? Value)[] properties)
        {
            ArgumentNullException.ThrowIfNull(logger);
            if (!logger.IsEnabled(LogLevel.Error))
                return;

            // 将参数值转换为字符串 传递给 Log
            var propertiesString = FormatProperties(formatProvider, properties);

            logger.LogErrorInternal(operation, propertiesString, message, exception);
        }

        public static void Critical(
            this ILogger logger,
            [CallerMemberName] string operation = "",
            string message = "",
            Exception? exception = null,
            IFormatProvider? formatProvider = null,
            params (string Name, object? Value)[] properties)
        {
            ArgumentNullException.ThrowIfNull(logger);
            
            if (!logger.IsEnabled(LogLevel.Critical))
                return;

            // 将参数值转换为字符串 传递给 Log
            var propertiesString = FormatProperties(formatProvider, properties);

            logger.LogCriticalInternal(operation, propertiesString, message, exception);
        }
        // ==================== 辅助方法 ====================
        private static string FormatProperties(
        IFormatProvider? formatProvider = null,
        params (string Name, object? Value)[] properties)
        {
            // A null or empty list gives an empty string, so the entry reads "[op]  - message"
            // with the properties slot blank.
            if (properties is null || properties.Length == 0)
                return string.Empty;

            // 默认使用不变化的Invariant格式
            formatProvider ??= CultureInfo.InvariantCulture;

            // Pairs are joined by single spaces; for example ("Id", 5) and ("Tags", new[] { "a",
            // "b" }) give "Id: 5 Tags: [a, b]".
            return string.Join(" ",
                properties.Select(p =>
                    $"{p.Name}: {FormatValue(p.Value, formatProvider)}"));
        }

        /// <summary>
        /// Sequences are formatted element by element through this same method, so nested lists
        /// nest their brackets, as in [[1, 2], [3]]. TimeSpan custom formats never print a sign, so
        /// "-" is added by hand: minus 90 minutes gives -01:30:00.000, and one day two hours gives
        /// 1.02:00:00.000.
        /// </summary>
        private static string FormatValue(object? value, IFormatProvider formatProvider)
        {
            // Order matters: string is tested before IEnumerable because a string is also a
            // sequence of chars, and the date and time types come before IFormattable so their
            // fixed formats win. Other numbers follow the provider, so 1.5 prints as 1.5 under the
            // invariant default.
            return value switch
            {
                null => "null",
                string s => s,
                DateTime dt => dt.ToString("yyyy-MM-dd HH:mm:ss.fff", formatProvider),
                DateTimeOffset dto => dto.ToString("yyyy-MM-dd HH:mm:ss.fff zzz", formatProvider),
                TimeSpan ts => (ts < TimeSpan.Zero ? "-" : "") + ts.ToString(ts.Days != 0 ? @"d\.hh\:mm\:ss\.fff" : @"hh\:mm\:ss\.fff", formatProvider),
                System.Collections.IEnumerable enumerable when value is not string
                    => $"[{string.Join(", ", enumerable.Cast<object?>().Select(o => FormatValue(o, formatProvider)))}]",
                IFormattable formattable => formattable.ToString(null, formatProvider),
                _ => value.ToString() ?? "null"
            };
        }
    }
}
