using System;
using System.IO;
using Salamandra.Engine.Services.Logger;
using Serilog;
using Serilog.Events;

namespace Salamandra.Engine.Services
{
    /// <summary>
    /// Writes log entries to a daily file named after the prefix in the output folder, e.g.
    /// "Salamandra MainPlayer Log - 20240506.txt". Entries made before InitializeLog or after
    /// Dispose are dropped.
    /// </summary>
    public class LogManager : IDisposable
    {
        private const string OutputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] [{Category}] {Message:lj}{NewLine}{Exception}";

        private readonly CaptureFilePathHook _filePathHook;
        private Serilog.Core.Logger? _logger;

        public string OutputFolder { get; }
        public string FilePrefix { get; }

        /// <summary>
        /// When false, Verbose entries are not written.
        /// </summary>
        public bool EnableVerbose { get; }

        /// <summary>
        /// The path of the file being written, known once the first entry is written.
        /// </summary>
        public string? LogFilePath => _filePathHook.Path;

        public LogManager(string outputFolder, string filePrefix, bool enableVerbose)
        {
            OutputFolder = outputFolder;
            FilePrefix = filePrefix;
            EnableVerbose = enableVerbose;
            _filePathHook = new CaptureFilePathHook();
        }

        public void InitializeLog()
        {
            if (_logger != null) { return; }

            Directory.CreateDirectory(OutputFolder);

            _logger = new LoggerConfiguration()
                .MinimumLevel.Is(EnableVerbose ? LogEventLevel.Verbose : LogEventLevel.Information)
                .Enrich.WithProperty("Category", string.Empty)
                .WriteTo.File(Path.Combine(OutputFolder, FilePrefix + ".txt"),
                    rollingInterval: RollingInterval.Day,
                    outputTemplate: OutputTemplate,
                    hooks: _filePathHook)
                .CreateLogger();
        }

        public void Verbose(string message, string category)
        {
            Write(LogEventLevel.Verbose, message, category, null);
        }

        public void Information(string message, string category)
        {
            Write(LogEventLevel.Information, message, category, null);
        }

        public void Warning(string message, string category, Exception? ex = null)
        {
            Write(LogEventLevel.Warning, message, category, ex);
        }

        public void Error(string message, string category, Exception? ex = null)
        {
            Write(LogEventLevel.Error, message, category, ex);
        }

        public void Fatal(string message, string category, Exception? ex = null)
        {
            Write(LogEventLevel.Fatal, message, category, ex);
        }

        private void Write(LogEventLevel level, string message, string category, Exception? ex)
        {
            // The message is passed as a property so braces in it are not read as a template.
            _logger?.ForContext("Category", category).Write(level, ex, "{Message:l}", message);
        }

        public void Dispose()
        {
            _logger?.Dispose();
            _logger = null;
            GC.SuppressFinalize(this);
        }
    }
}
