/*
 * Severity order; Logger drops messages whose level is numerically below its threshold.
 */
namespace Modbus_Poll_CS.Logger {
    public enum LogLevel
    {
        Debug = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }
}
