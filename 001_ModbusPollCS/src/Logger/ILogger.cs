/*
 * Logging contract with one method per severity, plus an error overload carrying an exception.
 */
using System;

namespace Modbus_Poll_CS.Logger {
    public interface ILogger {
        void LogDebug(string message);
        void LogInfo(string message);
        void LogWarning(string message);
        void LogError(string message);
        void LogError(string message, Exception exception);
    }
}
