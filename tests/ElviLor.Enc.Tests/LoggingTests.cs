/*
 * Checks that logging follows LoggerConfiguration.Instance as it changes. A logger and an internal
 * logger made under one file path and level keep working after both change, and the three logging
 * handlers in a pipeline each write a read and an exception in their own format. Both tests point
 * the shared configuration at file output, make log calls, then poll the file through WaitForText
 * until a marker appears before asserting on its whole text.
 */
using ElviLor.Enc.Common;
using ElviLor.Enc.Net;
using Microsoft.Extensions.Logging;
using Xunit;

namespace ElviLor.Enc.Tests;

// LoggerConfiguration is a process-wide singleton: every test that changes it runs in this one
// class, one after another.
public class LoggingTests
{
    /// <summary>
    /// Polls up to 100 times, 50 ms apart, so about five seconds, and returns the content as soon
    /// as it holds text. On timeout it returns whatever the file holds, or an empty string, so the
    /// asserts that follow fail against the real content.
    /// </summary>
    private static string WaitForText(string path, string text)
    {
        for (var i = 0; i < 100; i++)
        {
            if (File.Exists(path))
            {
                // FileShare.ReadWrite lets this read open a file that the logger may still hold
                // open for writing.
                using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var content = new StreamReader(stream).ReadToEnd();
                if (content.Contains(text)) return content;
            }
            Thread.Sleep(50);
        }
        return File.Exists(path) ? File.ReadAllText(path) : "";
    }

    [Fact]
    public void LoggerMadeBeforeReconfigureWritesToNewFileAtNewLevel()
    {
        var config = LoggerConfiguration.Instance;
        var dir = Directory.CreateTempSubdirectory().FullName;
        config.LogFilePath = Path.Combine(dir, "first.log");
        config.Targets = LoggerTarget.File;
        config.MinimumLevel = LogLevel.Information;
        var logger = DefaultLoggerFactory.CreateLogger<LoggingTests>();
        var internalLogger = InternalLoggerFactory.GetInstance<LoggingTests>();
        // Logged while the minimum level is Information, so it must not be written; the final
        // DoesNotContain checks that it never reached second.log.
        logger.LogDebug("dropped-debug");

        var second = Path.Combine(dir, "second.log");
        config.LogFilePath = second;
        config.MinimumLevel = LogLevel.Debug;
        logger.LogDebug("kept-debug");
        internalLogger.Log(LogLevel.Error, "internal-line", new InvalidOperationException("boom"));
        // The structured entry is the one waited for, and it is logged last, so once it shows up
        // the earlier lines are expected in the file too.
        logger.Info("Connect", "structured-line", properties: [("Port", 5000), ("Host", "local")]);

        var text = WaitForText(second, "structured-line");
        Assert.Contains("kept-debug", text);
        Assert.Contains("internal-line", text);
        Assert.Contains("InvalidOperationException: boom", text);
        Assert.Contains("[Connect] Port: 5000 Host: local - structured-line", text);
        Assert.DoesNotContain("dropped-debug", text);
    }

    [Fact]
    public void LoggingHandlersLogEachEventInTheirForm()
    {
        var config = LoggerConfiguration.Instance;
        // A fresh temporary directory gives this test a log file of its own, even though the
        // configuration object is shared.
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "handlers.log");
        config.LogFilePath = path;
        config.Targets = LoggerTarget.File;
        config.MinimumLevel = LogLevel.Debug;
        var pipeline = new DefaultTransportChannel(new TcpTransport()).Pipeline.AddLast(
            new DefaultLoggingHandler("default-handler"), new RawDataLoggingHandler("raw-handler"), new JsonFormatLoggingHandler("json-handler"));

        // The two bytes pass through all three handlers, so each of them logs the same read in its
        // own form.
        pipeline.FireChannelRead(RentedBuffer.Create(new byte[] { 0xAB, 0xCD }.AsMemory()));
        pipeline.FireExceptionCaught(new InvalidOperationException("handler-boom"));

        // The json-handler name is waited for because the asserts that follow need all three
        // handlers' output in the file.
        var text = WaitForText(path, "json-handler");
        Assert.Contains("RECEIVED: 2B ABCD", text);
        Assert.Contains("[ReadOnlyRentedBuffer`1] => \"q80=\"", text);
        Assert.Contains("EXCEPTION: System.InvalidOperationException: handler-boom", text);
        // The cause is logged as the exception too, not only in the message.
        Assert.Contains("EXCEPTION: System.InvalidOperationException: handler-boom" + Environment.NewLine + "System.InvalidOperationException: handler-boom", text);
    }
}
