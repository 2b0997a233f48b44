/*
 * Describes a Modbus master on a serial line. It opens with line settings, then reads or writes
 * 16-bit values of a slave, returning success flags and keeping counters of answered and missed
 * requests.
 */
using System.IO.Ports;

namespace ModBusPlusComponent
{
    public interface IModBus
    {
        bool IsOpen { get; }
        bool Open(string portName, int baudRate, int databits, Parity parity, StopBits stopBits);
        bool Read(byte slaveId, ushort start, ushort count, ref short[] ret);
        bool Write(byte slaveId, ushort address, short value);
        bool Write(byte slaveId, ushort start, short[] values);
        void Close();
        string Status { get; }
        int NoAnswerCount { get; set; }
        int ResponseCount { get; set; }
    }
}
