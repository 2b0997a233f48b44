/*
 * Do-nothing ILogger: every method discards its message, and the shared Instance lets callers turn
 * logging off without null checks.
 */
using System;

namespace Modbus_Poll_CS.Logger {
    public class EmptyLogger : ILogger {
        public static readonly EmptyLogger Instance = new EmptyLogger();
        
        public void LogDebug(string message) {}

        public void LogError(string message) {}

        public void LogError(string message, Exception exception) {}

        public void LogInfo(string message) {}

        public void LogWarning(string message) {}
    }
}
