/*
 * Wraps two Serilog loggers behind the project's ILogger: a file logger that receives every level,
 * and a Seq logger that Error and Fatal also write to. Construction only records the log folder
 * and assembly version; no logger exists until Configure, Enable or ConfigureForTests runs, and
 * Write calls made before then are dropped by the null-conditional calls. Configure and
 * EnableErrorsOnly install a sinkless file logger, Enable adds console and rolling-file output
 * when a folder was given, and every path through InitSeqLogger leaves the Seq logger null.
 */
using System;
using System.IO;
using System.Reflection;
using Dalrotix.Common.Extensions;
using Serilog;

namespace Dalrotix.Common.Logging
{
    public class SeqLogger : ILogger
    {
        /// <summary>
        /// Target of every Write and of the Debug, Error and Fatal methods; replaced on each
        /// Configure, Enable, EnableErrorsOnly or ConfigureForTests call.
        /// </summary>
        private Serilog.ILogger _fileLogger;

        /// <summary>
        /// Used only by SeqException; ConfigureForTests is the only method here that gives it a
        /// logger, and every other setup path leaves it null.
        /// </summary>
        private Serilog.ILogger _seqLogger;

        private static SeqLogger _instance;

        private string _logSavePath;

        private string _currentVersion;

        /// <summary>
        /// First access builds, configures and enables a shared instance with no log folder, so its
        /// file logger has no sinks.
        /// </summary>
        public static SeqLogger Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SeqLogger();
                    _instance.Configure();
                    _instance.Enable();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Stores the folder that Enable and EnableErrorsOnly put a logs subfolder under; null
        /// means no file output.
        /// </summary>
        public SeqLogger(string logSavePath = null)
        {
            Assembly assembly = Assembly.GetAssembly(typeof(SeqLogger));
            _currentVersion = assembly.GetName().Version.ToString();
            _logSavePath = logSavePath;
        }

        public void Configure()
        {
            EnableErrorsOnly();
        }

        /// <summary>
        /// Points both loggers at the console at Verbose level with the same short template, so
        /// test output shows every event, including those sent to SeqException.
        /// </summary>
        public void ConfigureForTests()
        {
            _fileLogger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.ColoredConsole(Serilog.Events.LogEventLevel.Verbose, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss} {Level:u3} {Message}{NewLine}{Exception}")
                .CreateLogger();

            _seqLogger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.ColoredConsole(Serilog.Events.LogEventLevel.Verbose, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss} {Level:u3} {Message}{NewLine}{Exception}")
                .CreateLogger();
        }

        /// <summary>
        /// Log.CloseAndFlush flushes Serilog's static logger, not these fields; Disable then
        /// disposes and rebuilds the file logger.
        /// </summary>
        public void CloseAndFlush()
        {
            Log.CloseAndFlush();
            Disable();
        }

        public void FeatureUsage(string featureName)
        {
        }

        public void FeatureUsage(string featureName, object @object)
        {
        }

        public void Enrice()
        {
        }

        /// <summary>
        /// The project's level is cast to Serilog's by numeric value; a null file logger drops the
        /// event silently.
        /// </summary>
        public void Write(LogEventLevel level, string messageTemplate, params object[] propertyValues)
        {
            _fileLogger?.Write((Serilog.Events.LogEventLevel)level, messageTemplate, propertyValues);
        }

        public void Write(LogEventLevel level, Exception exception, string messageTemplate, params object[] propertyValues)
        {
            _fileLogger?.Write((Serilog.Events.LogEventLevel)level, exception, messageTemplate, propertyValues);
        }

        public void SeqException(Serilog.Events.LogEventLevel logEventLevel, string messageTemplate, params object[] propertyValues)
        {
            _seqLogger?.Write(logEventLevel, messageTemplate, propertyValues);
        }

        public void SeqException(Serilog.Events.LogEventLevel logEventLevel, Exception exception, string message, params object[] propertyValues)
        {
            _seqLogger?.Write(logEventLevel, exception, message, propertyValues);
        }

        /// <summary>
        /// Disposing the file logger flushes its sinks, such as the rolling file, before
        /// EnableErrorsOnly replaces it with a sinkless one.
        /// </summary>
        public void Disable()
        {
            Log.CloseAndFlush();
            (_fileLogger as IDisposable)?.Dispose();
            EnableErrorsOnly();
        }

        public void Enable()
        {
            string logSavePath = _logSavePath ?? string.Empty;

            // With a folder, events go to the console and to daily rolling files under logs;
            // without one, the logger has no sinks and drops everything.
            if (logSavePath.IsNotNullOrEmpty())
            {
                string logsDirectory = Path.Combine(logSavePath, "logs");
                logsDirectory.EnsureDirectoryExists();

                // Each file is capped at 1024 * 1024 * 1024 = 1,073,741,824 bytes, the newest 10
                // files are kept, and shared mode lets more than one process write the same file.
                _fileLogger = new LoggerConfiguration()
                    .MinimumLevel.Verbose()
                    .WriteTo.ColoredConsole(Serilog.Events.LogEventLevel.Verbose, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss} {Level:u3} {Message}{NewLine}{Exception}")
                    .WriteTo.RollingFile(Path.Combine(logsDirectory, "log-information-{Date}.txt"), Serilog.Events.LogEventLevel.Verbose, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] {Message}{NewLine}{Exception}", fileSizeLimitBytes: 1024 * 1024 * 1024, retainedFileCountLimit: 10, shared: true)
                    .CreateLogger();
            }
            else
            {
                _fileLogger = new LoggerConfiguration().CreateLogger();
            }

            InitSeqLogger();
        }

        /// <summary>
        /// Still creates the logs folder when a path is set, though the file logger it builds has
        /// no sinks.
        /// </summary>
        public void EnableErrorsOnly()
        {
            string logSavePath = _logSavePath ?? string.Empty;

            if (logSavePath.IsNotNullOrEmpty())
            {
                string logsDirectory = Path.Combine(logSavePath, "logs");
                logsDirectory.EnsureDirectoryExists();
            }

            _fileLogger = new LoggerConfiguration().CreateLogger();

            InitSeqLogger();
        }

        /// <summary>
        /// Clears the Seq logger, so SeqException calls do nothing after any setup path that
        /// reaches here.
        /// </summary>
        private void InitSeqLogger()
        {
            _seqLogger = null;
        }

        #region ILogger Members

        /// <summary>
        /// Debug goes to the file logger only; Error and Fatal send the same template and values to
        /// both loggers, file first.
        /// </summary>
        public void Debug(string messageTemplate, params object[] propertyValues)
        {
            Write(LogEventLevel.Debug, messageTemplate, propertyValues);
        }

        public void Debug(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Write(LogEventLevel.Debug, exception, messageTemplate, propertyValues);
        }

        public void Error(string messageTemplate, params object[] propertyValues)
        {
            Write(LogEventLevel.Error, messageTemplate, propertyValues);
            SeqException(Serilog.Events.LogEventLevel.Error, messageTemplate, propertyValues);
        }

        public void Fatal(string messageTemplate, params object[] propertyValues)
        {
            Write(LogEventLevel.Fatal, messageTemplate, propertyValues);
            SeqException(Serilog.Events.LogEventLevel.Fatal, messageTemplate, propertyValues);
        }

        public void Error(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Write(LogEventLevel.Error, exception, messageTemplate, propertyValues);
            SeqException(Serilog.Events.LogEventLevel.Error, exception, messageTemplate, propertyValues);
        }

        public void Fatal(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Write(LogEventLevel.Fatal, exception, messageTemplate, propertyValues);
            SeqException(Serilog.Events.LogEventLevel.Fatal, exception, messageTemplate, propertyValues);
        }

        #endregion
    }
}
