/*
 * Implements IModBus on top of an IRegistersEmulator instead of a port, so ModBusPlus can run
 * without hardware. Open and Close do nothing, IsOpen is always true and slave ids are ignored.
 * Each read or write catches any exception, stores its message in Status and returns false, and on
 * success sets Status to "Ok". The emulator itself never changes NoAnswerCount or ResponseCount.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace ModBusPlusComponent
{
    public class ModBusEmulator : IModBus
    {
        private IRegistersEmulator _registers;
        private string _status;

        public ModBusEmulator(IRegistersEmulator registers)
        {
            _registers = registers;
        }

        public bool IsOpen
        {
            get
            {
                return true;
            }
        }

        public int NoAnswerCount { get; set; }
        public int ResponseCount { get; set; }

        public string Status
        {
            get
            {
                return _status;
            }
        }

        public void Close()
        {
        }

        public bool Open(string portName, int baudRate, int databits, Parity parity, StopBits stopBits)
        {
            return true;
        }

        public bool Read(byte slaveId, ushort start, ushort count, ref short[] ret)
        {
            try
            {
                // More values than ret can hold count as an error. Fewer values leave the rest of
                // ret as it was.
                IEnumerable<short> values = _registers.Read(start, count);
                int iteratorCount = 0;
                foreach (short value in values)
                {
                    if (iteratorCount >= ret.Length)
                    {
                        throw new Exception("Number of returned values exceed requested amount");
                    }

                    ret[iteratorCount] = value;
                    iteratorCount++;
                }
            }
            catch(Exception e)
            {
                _status = e.Message;
                return false;
            }
            _status = "Ok";
            return true;
        }

        public bool Write(byte slaveId, ushort address, short value)
        {
            try
            {
                _registers.Write(address, value);
            }
            catch (Exception e)
            {
                _status = e.Message;
                return false;
            }
            _status = "Ok";
            return true;
        }

        public bool Write(byte slaveId, ushort start, short[] values)
        {
            try
            {
                // Registers are written one at a time at start, start+1, and so on; if one write
                // fails, the ones before it stay written.
                for (ushort i = 0; i < values.Length; i++)
                {
                    _registers.Write((ushort)(start + i), values[i]);
                }
            }
            catch(Exception e)
            {
                _status = e.Message;
                return false;
            }
            _status = "Ok";
            return true;
        }
    }
}
