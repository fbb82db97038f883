using ElviLor.Enc.Common;
using Microsoft.Extensions.Logging;
using Xunit;

namespace ElviLor.Enc.Tests;

// LoggerConfiguration is a process-wide singleton: every test that changes it runs in this one
// class, one after another.
public class LoggingTests
{
    private static string WaitForText(string path, string text)
    {
        for (var i = 0; i < 100; i++)
        {
            if (File.Exists(path))
            {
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
        logger.LogDebug("dropped-debug");

        var second = Path.Combine(dir, "second.log");
        config.LogFilePath = second;
        config.MinimumLevel = LogLevel.Debug;
        logger.LogDebug("kept-debug");
        internalLogger.Log(LogLevel.Error, "internal-line", new InvalidOperationException("boom"));
        logger.Info("Connect", "structured-line", properties: [("Port", 5000), ("Host", "local")]);

        var text = WaitForText(second, "structured-line");
        Assert.Contains("kept-debug", text);
        Assert.Contains("internal-line", text);
        Assert.Contains("InvalidOperationException: boom", text);
        Assert.Contains("[Connect] Port: 5000 Host: local - structured-line", text);
        Assert.DoesNotContain("dropped-debug", text);
    }
}
