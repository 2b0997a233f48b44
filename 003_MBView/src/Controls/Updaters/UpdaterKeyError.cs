/*
 * Exception for a register address missing from the read data; it carries that address in Address.
 */
using System;
using System.Windows.Forms;
using ModBusPlusComponent;
using static ModBusPlusComponent.ModBusPlus;

namespace MBView.Controls.Updaters
{
    public class UpdaterKeyError : Exception
    {
        public readonly int Address;
        public UpdaterKeyError(int address) : base($"Read data doesnt contain value by address {address}")
        {
            Address = address;
        }
    }
}
