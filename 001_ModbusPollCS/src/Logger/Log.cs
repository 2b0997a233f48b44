/*
 * Global logger, writing to the console at Info level by default; it can be reassigned.
 */
using System;

namespace Modbus_Poll_CS.Logger {
    public class Log {
        public static ILogger Logger = new Logger(Console.Out, Modbus_Poll_CS.Logger.Logger.DefaultLogLevel());
    }
}
