/*
 * Tests the logging classes: SeqLogger writing to a dated file or to the console, LoggerBase
 * handing one out, and RepeatedEventLog deciding when a repeated error is logged and later
 * reporting how many repeats it held back. Events is an in-memory Serilog sink, so tests can
 * inspect each event written. Throw gives each exception a real stack trace, so its throw site can
 * be recorded.
 */
using Dalrotix.Common.Logging;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Dalrotix.Common.Tests;

public class LoggingTests
{
    private sealed class Events : ILogEventSink
    {
        public List<LogEvent> Written { get; } = [];

        public void Emit(LogEvent logEvent) => Written.Add(logEvent);
    }

    /// <summary>
    /// An empty subclass, enough to reach the base Logger property.
    /// </summary>
    private sealed class Crawler : LoggerBase;

    [Fact]
    public void SeqLogger_Enable_writes_the_log_file_under_logs()
    {
        var directory = Path.Combine(Path.GetTempPath(), "dalrotix-log-" + Guid.NewGuid().ToString("N"));
        try
        {
            var logger = new SeqLogger(directory);
            logger.Enable();

            logger.Debug("Crawled {Count} pages", 12);
            logger.Error(new InvalidOperationException("boom"), "Failed on {Url}", "https://example.com/");

            // The file name carries the local date, so the path is built from DateTime.Now; shared
            // read, write and delete access lets the test read the file while the logger still
            // holds it.
            var file = Path.Combine(directory, "logs", $"log-information-{DateTime.Now:yyyyMMdd}.txt");
            using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
            var text = reader.ReadToEnd();
            Assert.Contains("[Debug] Crawled 12 pages", text);
            // String property values are written in quotes, and the exception's type and message
            // follow the line.
            Assert.Contains("[Error] Failed on \"https://example.com/\"", text);
            Assert.Contains("System.InvalidOperationException: boom", text);
        }
        finally
        {
            Directory.Delete(directory, true);
        }
    }

    [Fact]
    public void SeqLogger_ConfigureForTests_writes_to_the_console_and_Configure_only_keeps_errors_quiet()
    {
        var console = Console.Out;
        var captured = new StringWriter();
        // The console is process-wide, so its output is captured in a StringWriter and restored in
        // finally.
        Console.SetOut(captured);
        try
        {
            var logger = new SeqLogger();
            logger.ConfigureForTests();
            logger.Debug("visible {Value}", 1);
            logger.Fatal("fatal {Value}", 2);

            // After Configure, even an Error call no longer reaches the captured console.
            logger.Configure();
            logger.Error("hidden {Value}", 3);
        }
        finally
        {
            Console.SetOut(console);
        }

        var text = captured.ToString();
        Assert.Contains("DBG visible 1", text);
        Assert.Contains("FTL fatal 2", text);
        Assert.DoesNotContain("hidden", text);
    }

    [Fact]
    public void LoggerBase_hands_a_configured_SeqLogger_through_the_project_ILogger()
    {
        // The full name avoids a clash with Serilog's ILogger, which the using directives also
        // bring in.
        Dalrotix.Common.Logging.ILogger logger = new Crawler().Logger;

        Assert.IsType<SeqLogger>(logger);
        // Calls made before Enable must not throw.
        logger.Debug("nothing is written before Enable");
        logger.Error(new Exception("x"), "nor here");
    }

    [Fact]
    public void RepeatedEventLog_logs_each_cause_once_and_rolls_up_the_repeats()
    {
        var events = new Events();
        var logger = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.Sink(events).CreateLogger();
        var log = new RepeatedEventLog();
        var timeout = Throw(new TimeoutException());

        // The first log for a template and exception logs. The same exception object again, or a
        // new TimeoutException thrown from the same site, is suppressed, while a different
        // exception type, detail or template counts as new.
        Assert.True(log.ShouldLog(logger, "Failed {Url}", timeout));
        Assert.False(log.ShouldLog(logger, "Failed {Url}", timeout));
        Assert.False(log.ShouldLog(logger, "Failed {Url}", Throw(new TimeoutException())));
        Assert.True(log.ShouldLog(logger, "Failed {Url}", new IOException()));
        Assert.True(log.ShouldLog(logger, "Failed {Url}", timeout, detail: "robots"));
        Assert.True(log.ShouldLog(logger, "Other {Url}"));

        // The timeout key held back two repeats; a key that logged once, or never logged, holds
        // none.
        Assert.Equal(2, log.SuppressedCount("Failed {Url}", timeout));
        Assert.Equal(0, log.SuppressedCount("Failed {Url}", new IOException()));
        Assert.Equal(0, log.SuppressedCount("Never logged"));

        // The summary writes one event for the only key with held-back repeats, giving the count,
        // the exception type and the method that threw it, and then resets the counts, so the
        // second call writes nothing.
        log.LogSuppressedCounts();
        var line = Assert.Single(events.Written);
        Assert.Equal(RepeatedEventLog.SuppressedTemplate, line.MessageTemplate.Text);
        Assert.Equal("2", line.Properties["SuppressedCount"].ToString());
        Assert.Equal("\"System.TimeoutException\"", line.Properties["SuppressedExceptionType"].ToString());
        Assert.StartsWith("\"Dalrotix.Common.Tests.LoggingTests.", line.Properties["SuppressedExceptionSite"].ToString());

        log.LogSuppressedCounts();
        Assert.Single(events.Written);
        // The key is still known after the reset, so the next repeat is suppressed again and
        // reported as 1.
        Assert.False(log.ShouldLog(logger, "Failed {Url}", timeout));
        log.LogSuppressedCounts();
        Assert.Equal("1", events.Written[1].Properties["SuppressedCount"].ToString());
    }

    [Fact]
    public void RepeatedEventLog_None_never_suppresses_and_For_keeps_one_log_a_scope()
    {
        var logger = new LoggerConfiguration().CreateLogger();

        // None lets every call log and counts nothing.
        Assert.True(RepeatedEventLog.None.ShouldLog(logger, "t"));
        Assert.True(RepeatedEventLog.None.ShouldLog(logger, "t"));
        Assert.Equal(0, RepeatedEventLog.None.SuppressedCount("t"));

        object crawl = new(), otherCrawl = new();
        // For returns the same instance for the same scope object, so suppression is shared within
        // one crawl and kept apart between crawls.
        Assert.Same(RepeatedEventLog.For(crawl), RepeatedEventLog.For(crawl));
        Assert.True(RepeatedEventLog.For(crawl).ShouldLog(logger, "t"));
        Assert.False(RepeatedEventLog.For(crawl).ShouldLog(logger, "t"));
        Assert.True(RepeatedEventLog.For(otherCrawl).ShouldLog(logger, "t"));
        Assert.Throws<ArgumentNullException>(() => RepeatedEventLog.For(null!));
        Assert.Throws<ArgumentNullException>(() => new RepeatedEventLog().ShouldLog(null!, "t"));
    }

    /// <summary>
    /// Throwing and catching gives the exception the stack trace that a merely constructed one
    /// lacks, and RepeatedEventLog reports its site from it.
    /// </summary>
    private static Exception Throw(Exception exception)
    {
        try
        {
            throw exception;
        }
        catch (Exception caught)
        {
            return caught;
        }
    }
}
