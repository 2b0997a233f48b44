/*
 * Stands in for a device's register bank, reading ranges and writing single values.
 */
using System.Collections.Generic;

namespace ModBusPlusComponent
{
    public interface IRegistersEmulator
    {
        IEnumerable<short> Read(ushort start, ushort count);
        void Write(ushort address, short value);
    }
}
