/*
 * Hands out loggers that route through one lazily built LoggerFactory whose providers (console,
 * debug, a background file writer and, on Windows, the event log) are chosen from
 * LoggerConfiguration.Instance. Callers get wrapper loggers that look up the current factory on
 * each call, so ReconfigureLoggers can swap the factory and every logger already handed out
 * follows it. File output runs from FileLogger, which formats a line, into FileLoggerProcessor's
 * bounded queue, and a dedicated background thread drains that queue to the file in order. The
 * shared state is the current factory and its file provider, both replaced under one lock.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;

namespace ElviLor.Enc.Common
{
    // ==================== 默认LoggerFactory ====================
    public static class DefaultLoggerFactory
    {
        // ==================== 核心字段/属性 ====================
        private static volatile ILoggerFactory? _currentFactory;
        /// <summary>
        /// Guards both building and replacing the factory and the file provider, so the two never
        /// change apart.
        /// </summary>
        private static readonly object _factoryLock = new();
        /// <summary>
        /// Set inside CreateConfiguredFactory when the file target is on, so ReconfigureLoggers can
        /// close that file before building the next factory.
        /// </summary>
        private static FileLoggerProvider? _currentFileProvider;
        // 缓存当前的LoggerFactory（延迟创建）
        private static ILoggerFactory CurrentFactory
        {
            get
            {
                // Double-checked: the first test skips the lock once a factory exists, and because
                // _currentFactory is volatile that test sees a fully built factory; the second
                // test inside the lock stops two threads from each building one.
                if (_currentFactory == null)
                {
                    lock (_factoryLock)
                    {
                        if (_currentFactory == null)
                        {
                            _currentFactory = CreateConfiguredFactory();
                        }
                    }
                }
                return _currentFactory;
            }
        }

        // 手动触发重新加载日志配置
        internal static void ReconfigureLoggers()
        {
            lock (_factoryLock)
            {
                // 释放旧的文件日志Provider，避免句柄泄漏
                _currentFileProvider?.Dispose();
                // Cleared before the new factory is built, because CreateConfiguredFactory sets it
                // again only if the file target is still enabled; otherwise a closed provider
                // would stay referenced.
                _currentFileProvider = null;

                // 创建新的工厂实例，并释放旧工厂及其Provider
                var oldFactory = _currentFactory;
                // The new factory is published before the old one is disposed, so wrappers calling
                // in after this point move to the new one.
                _currentFactory = CreateConfiguredFactory();
                oldFactory?.Dispose();
            }
        }
        // 创建预配置的LoggerFactory
        private static ILoggerFactory CreateConfiguredFactory()
        {
            // Settings are read while this factory is built, so later changes reach existing
            // loggers through ReconfigureLoggers.
            var config = LoggerConfiguration.Instance;

            return LoggerFactory.Create(builder =>
            {
                // 默认最小级别
                builder.SetMinimumLevel(config.MinimumLevel);

                // 默认过滤规则
                builder.AddFilter("Microsoft", LogLevel.Warning);
                // Categories starting with Microsoft or System log only Warning and above,
                // whatever the minimum level is.
                builder.AddFilter("System", LogLevel.Warning);

                // 配置控制台Provider
                if (config.IsTargetEnabled(LoggerTarget.Console))
                {
                    builder.AddSimpleConsole(options =>
                    {
                        options.ColorBehavior = Microsoft.Extensions.Logging.Console.LoggerColorBehavior.Enabled;
                        options.SingleLine = false;
                        // The trailing space separates the timestamp from the message text; times
                        // are local because UseUtcTimestamp is false.
                        options.TimestampFormat = "yyyy-MM-dd HH:mm:ss.fff ";
                        options.UseUtcTimestamp = false;
                        options.IncludeScopes = true;
                    });
                }

                // 配置Debug Provider
                if (config.IsTargetEnabled(LoggerTarget.Debug))
                {
                    builder.AddDebug();
                }

                // 配置文件Provider
                if (config.IsTargetEnabled(LoggerTarget.File))
                {
                    // Each build opens its own provider and its own background writer thread on
                    // the configured path.
                    var fileProvider = new FileLoggerProvider(config.LogFilePath);
                    _currentFileProvider = fileProvider;
                    builder.AddProvider(fileProvider);
                }

                // 配置EventLog Provider（仅Windows）
                if (config.IsTargetEnabled(LoggerTarget.EventLog) && OperatingSystem.IsWindows())
                {
                    // Reached only on Windows, since the OperatingSystem check guards this
                    // platform-specific provider.
                    builder.AddEventLog(options =>
                    {
                        options.SourceName = config.EventLogSourceName;
                    });
                }
            });
        }
        // Loggers handed out resolve through the current factory on each call, so a reconfigure
        // reaches them too.
        private static readonly ILoggerFactory Reconfigurable = new ReconfigurableLoggerFactory();

        /// <summary>
        /// Everything public goes through this wrapper, so callers never hold the real factory.
        /// Dispose does nothing because the wrapped factory's lifetime belongs to
        /// ReconfigureLoggers. AddProvider goes to whatever factory is current now, and that
        /// provider is not carried into the next factory a reconfigure builds.
        /// </summary>
        private sealed class ReconfigurableLoggerFactory : ILoggerFactory
        {
            public ILogger CreateLogger(string categoryName) => new ReconfigurableLogger(categoryName);
            public void AddProvider(ILoggerProvider provider) => CurrentFactory.AddProvider(provider);
            public void Dispose() { }
        }

        private sealed class ReconfigurableLogger(string categoryName) : ILogger
        {
            /// <summary>
            /// Pairs the factory with the logger it made, so both are swapped as one reference and
            /// a reader never matches a logger from one factory with another factory.
            /// </summary>
            private Tuple<ILoggerFactory, ILogger>? _current;

            private ILogger Current
            {
                get
                {
                    var factory = CurrentFactory;
                    var current = _current;
                    // Example: after ReconfigureLoggers, CurrentFactory is a new instance, the
                    // reference test fails and a fresh inner logger is made for the same category;
                    // otherwise the cached one is reused.
                    if (current == null || !ReferenceEquals(current.Item1, factory))
                        _current = current = Tuple.Create(factory, factory.CreateLogger(categoryName));
                    return current.Item2;
                }
            }

            public IDisposable? BeginScope<TState>(TState state) where TState : notnull => Current.BeginScope(state);
            public bool IsEnabled(LogLevel logLevel) => Current.IsEnabled(logLevel);
            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
                Func<TState, Exception?, string> formatter) => Current.Log(logLevel, eventId, state, exception, formatter);
        }

        // ==================== 工厂方法 ====================
        /// <summary>
        /// 创建普通Logger（非泛型类型）
        /// </summary>
        public static ILogger CreateLogger(string categoryName)
            => CreateLogger(categoryName, LoggerType.Console); // 默认为Console
        /// <summary>
        /// Returns a wrapper, so the logger stays valid across reconfiguration.
        /// </summary>
        public static ILogger CreateLogger(string categoryName, LoggerType loggerType)
        {
            ArgumentNullException.ThrowIfNull(categoryName);
            return Reconfigurable.CreateLogger(categoryName);
        }

        /// <summary>
        /// 创建普通Logger（非泛型类型）
        /// </summary>
        public static ILogger CreateLogger(Type type)
            => CreateLogger(type, LoggerType.Console); // 默认为Console

        /// <summary>
        /// 创建普通Logger（非泛型类型）
        /// </summary>
        public static ILogger CreateLogger(Type type, LoggerType loggerType)
        {
            ArgumentNullException.ThrowIfNull(type);
            // This is the Microsoft.Extensions.Logging extension that uses the type's display name
            // as the category.
            return Reconfigurable.CreateLogger(type);
        }

        /// <summary>
        /// 创建强类型Logger（使用类型名作为Category）
        /// </summary>
        public static ILogger<T> CreateLogger<T>()
            => new Logger<T>(Reconfigurable);

        /// <summary>
        /// 获取实例化的强类型Logger
        /// </summary>
        public static ILogger<T> GetInstance<T>()
        {
            return CreateLogger<T>();
        }

        /// <summary>
        /// 获取实例化的非泛型Logger
        /// </summary>
        public static ILogger GetInstance(Type type)
        {
            return CreateLogger(type);
        }
    }
    /// <summary>
    /// 异步文件日志提供器
    /// </summary>
    internal sealed class FileLoggerProvider : ILoggerProvider
    {
        private readonly string _logFilePath;
        private readonly FileLoggerProcessor _processor;
        /// <summary>
        /// There is one FileLogger per category, and all share the single processor, so lines from
        /// every category go through one queue in order.
        /// </summary>
        private readonly ConcurrentDictionary<string, FileLogger> _loggers = new();

        public FileLoggerProvider(string logFilePath)
        {
            _logFilePath = logFilePath;
            _processor = new FileLoggerProcessor(logFilePath);
        }

        public ILogger CreateLogger(string categoryName)
        {
            // Under a race GetOrAdd may run the factory twice, but only one FileLogger is kept and
            // both would share the same processor.
            return _loggers.GetOrAdd(categoryName, name => new FileLogger(name, _processor));
        }

        public void Dispose()
        {
            // Stops the writer thread first, waiting up to five seconds for queued lines to be
            // written.
            _processor.Dispose();
            _loggers.Clear();
        }
    }
    /// <summary>
    /// 文件日志记录器
    /// </summary>
    internal sealed class FileLogger : ILogger
    {
        private readonly string _categoryName;
        private readonly FileLoggerProcessor _processor;

        public FileLogger(string categoryName, FileLoggerProcessor processor)
        {
            _categoryName = categoryName;
            _processor = processor;
        }

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull
        {
            return null; // 不支持作用域上下文
        }

        /// <summary>
        /// Level filtering is left to the factory's rules, such as the minimum level and the
        /// Microsoft and System filters; this only rejects None.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel)
        {
            // 检查日志级别是否不等于None
            return logLevel != LogLevel.None;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state,
                                Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;

            // 格式化日志消息
            var message = formatter(state, exception);

            // 获取当前时间戳（本地时间，包含毫秒）
            var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

            // 构建完整日志行
            var logLine = $"{timestamp} [{logLevel}] {_categoryName}: {message}";

            // 如果有异常，添加堆栈跟踪
            if (exception != null)
            {
                // The exception text, including its stack trace, follows on new lines, so one
                // entry can span several lines in the file.
                logLine += Environment.NewLine + exception.ToString();
            }

            // 添加到队列
            _processor.EnqueueMessage(logLine);
        }
    }
    /// <summary>
    /// 异步日志处理器 - 使用后台线程顺序写入
    /// </summary>
    internal sealed class FileLoggerProcessor : IDisposable
    {
        private readonly string _logFilePath;
        private readonly BlockingCollection<string> _messageQueue;
        private readonly Thread _outputThread;
        private volatile bool _isDisposed;

        public FileLoggerProcessor(string logFilePath)
        {
            _logFilePath = logFilePath;
            // With a bound of 1024 lines, further lines are dropped when writing falls behind
            // rather than blocking the logging thread.
            _messageQueue = new BlockingCollection<string>(boundedCapacity: 1024);

            // 确保日志目录存在
            var directory = Path.GetDirectoryName(logFilePath);
            // Path.GetDirectoryName gives empty or null for a bare file name, in which case the
            // file sits in the current directory and nothing is created.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // 启动后台写入线程
            _outputThread = new Thread(ProcessLogQueue)
            {
                IsBackground = true,
                Name = "FileLogger"
            };
            // A background thread does not keep the process alive, so Dispose is what drains the
            // queue before shutdown.
            _outputThread.Start();
        }

        public void EnqueueMessage(string message)
        {
            // After Dispose, lines are discarded without notice.
            if (_isDisposed) return;

            // TryAdd with no timeout returns false at once when the queue already holds 1024
            // lines, and that line is lost; it throws InvalidOperationException once
            // CompleteAdding has run, which is caught here.
            try
            {
                // 非阻塞添加，如果队列满则丢弃（防止内存溢出）
                _messageQueue.TryAdd(message);
            }
            catch (InvalidOperationException)
            {
                // 集合已完成添加，忽略
            }
        }

        private void ProcessLogQueue()
        {
            StreamWriter? writer = null;

            try
            {
                // Blocks while waiting for lines and ends only when CompleteAdding has been called
                // and the queue is empty, so lines still queued at Dispose get written.
                foreach (var message in _messageQueue.GetConsumingEnumerable())
                {
                    try
                    {
                        // 使用FileStream确保顺序写入
                        if (writer == null)
                        {
                            // The file is opened on the first line and again after a failure;
                            // Append keeps earlier content and FileShare.Read lets other processes
                            // read the file while it stays open.
                            var stream = new FileStream(
                                _logFilePath,
                                FileMode.Append,
                                FileAccess.Write,
                                FileShare.Read);
                            writer = new StreamWriter(stream, Encoding.UTF8);
                        }

                        writer.WriteLine(message);

                        // 队列为空时刷新
                        if (_messageQueue.Count == 0)
                        {
                            // Flushing only when the queue is empty batches bursts: 200 queued
                            // lines are written and then flushed once, while a lone line is
                            // flushed right away.
                            writer.Flush();
                        }
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        // 文件写入失败，尝试重新打开
                        try { writer?.Dispose(); } catch (IOException) { }
                        // The line that failed is not retried; the next line tries to reopen the
                        // file.
                        writer = null;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // 正常结束
            }
            finally
            {
                // Runs on every exit from the loop, so the file handle is released and buffered
                // lines are flushed.
                try { writer?.Dispose(); } catch (IOException) { }
            }
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                // Set first so EnqueueMessage stops taking lines before the queue is completed.
                _isDisposed = true;

                // 停止添加新日志
                _messageQueue.CompleteAdding();

                // 等待后台线程完成（最多等待5秒）
                try
                {
                    // The wait is bounded: if the file is slow, Dispose moves on after five
                    // seconds and lines still queued may not reach the file.
                    _outputThread.Join(TimeSpan.FromSeconds(5));
                }
                catch { /* 忽略join异常 */ }

                _messageQueue.Dispose();
            }
        }
    }
}
