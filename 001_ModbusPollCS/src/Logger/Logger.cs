/*
 * Leveled ILogger that writes timestamped lines to a TextWriter. Every public method funnels into
 * the private Log, which filters by the threshold fixed in the constructor, so at the default Info
 * level debug messages are dropped.
 */
using System;
using System.IO;

namespace Modbus_Poll_CS.Logger {
    public class Logger : IDisposable, ILogger {
        private readonly LogLevel _logLevel;
        private readonly TextWriter _writer;

        public static LogLevel DefaultLogLevel() {
            return LogLevel.Info;
        }

        public Logger(TextWriter writer, LogLevel logLevel = LogLevel.Info) {
            _writer = writer ?? throw new ArgumentNullException(nameof(writer));
            _logLevel = logLevel;
        }

        public void LogDebug(string message) {
            Log(LogLevel.Debug, message);
        }

        public void LogInfo(string message) {
            Log(LogLevel.Info, message);
        }

        public void LogWarning(string message) {
            Log(LogLevel.Warning, message);
        }

        public void LogError(string message) {
            Log(LogLevel.Error, message);
        }
        
        private void Log(LogLevel level, string message) {
            // The lock keeps concurrent callers from interleaving lines, and each line is flushed
            // at once so nothing waits in the writer's buffer.
            if (level >= _logLevel) {
                lock (_writer) {
                    _writer.WriteLine($"{DateTime.Now} [{level}] {message}");
                    _writer.Flush();
                }
            }
        }

        /// <summary>
        /// The logger takes ownership: disposing it also disposes the writer it was given.
        /// </summary>
        public void Dispose() {
            _writer?.Flush();
            _writer?.Dispose();
        }

        public void LogError(string message, Exception exception) {
            Log(LogLevel.Error, $"{message}\n{exception}");
        }
    }
}
