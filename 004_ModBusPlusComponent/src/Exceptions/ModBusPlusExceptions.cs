/*
 * Exceptions that ModBusPlus throws when a bus request returns false. The read error and both
 * specific write errors increment the bus's NoAnswerCount in their constructors, so creating one
 * also counts a failed exchange. The write errors keep what was being written: the address and
 * value, or the inclusive range and the values.
 */
using ModBusPlusComponent.RangeReceivers;
using System;

namespace ModBusPlusComponent.Exceptions
{
    public class ModBusReadError : Exception
    {
        public ModBusReadError(IModBus mb, string message) : base(message)
        {
            mb.NoAnswerCount++;
        }
    }

    public class ModBusWriteError : Exception 
    {
        /// <summary>
        /// The base write error alone leaves the bus counters unchanged.
        /// </summary>
        public ModBusWriteError(string message) : base(message)
        {
            
        }
    }

    public class ModBusWriteSingleError : ModBusWriteError
    {
        public readonly int address;
        public readonly int value;
        /// <summary>
        /// The message joins the value, the address and the bus Status at the time of the failure.
        /// </summary>
        public ModBusWriteSingleError(IModBus mb, int address, int value) :
            base($"Ошибка записи значения {value} по адресу {address}:\n{mb.Status}")
        {
            this.address = address;
            this.value = value;
            mb.NoAnswerCount++;
        }
    }

    public class ModBusWriteMultipleError : ModBusWriteError
    {
        public readonly Range range;
        public readonly int[] values;
        public ModBusWriteMultipleError(IModBus mb, Range r, int[] values) :
            base($"Ошибка записи значений с {r.start} по {r.end}:\n{mb.Status}")
        {
            // As ModBusPlus builds it, range.end is inclusive, so it is start plus the value count
            // minus one.
            range = r;
            this.values = values;
            mb.NoAnswerCount++;
        }
    }
}
