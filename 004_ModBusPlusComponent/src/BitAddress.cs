/*
 * Represents a register address written as "N" or "N.B", where B picks one bit of the register
 * value; -1 in either field means none, and Empty holds -1 in both. GetValue and SetValue read or
 * replace that one bit, or the whole value when no bit is set, and ModBusPlus uses them in its bit
 * write modes. Equality compares address and bit, and the bool conversion is true for anything
 * other than Empty.
 */
using System;
using System.Text.RegularExpressions;

namespace ModBusPlusComponent
{
    /// <summary>
    /// modbus address with optionally bit number
    /// </summary>
    public readonly struct BitAddress
    {
        public readonly int address;
        public readonly int bit;

        private static readonly Regex ADDRESS_REGEX = new Regex("\\d+\\.\\d+");
        private static readonly Regex NUMBER_REGEX = new Regex("\\d+");
        public static readonly BitAddress Empty = new BitAddress(-1, -1);

        public BitAddress(string addressString)
        {
            // An empty string gives the same (-1, -1) pair as Empty, so it converts to false.
            if(addressString == string.Empty)
            {
                address = -1;
                bit = -1;
            }
            else if (ADDRESS_REGEX.IsMatch(addressString))
            {
                // "12.3" splits into address 12 and bit 3.
                string[] split = addressString.Split('.');
                address = int.Parse(split[0]);
                bit = int.Parse(split[1]);
            }
            else if (NUMBER_REGEX.IsMatch(addressString))
            {
                address = int.Parse(addressString);
                bit = -1;
            }
            else
            {
                throw new ArgumentException("Invalid string for BitAddress: " + addressString);
            }
        }

        /// <summary>
        /// bit defaults to -1, which gives a whole-register address.
        /// </summary>
        public BitAddress(int address, int bit = -1)
        {
            this.address = address;
            this.bit = bit;
        }

        public bool IsBit { get { return bit != -1; } }

        public override string ToString()
        {
            if(IsBit)
            {
                // Produces the same N or N.B text that the string constructor parses.
                return address + "." + bit;
            }
            else
            {
                return address.ToString();
            }
        }
        
        public int GetValue(int value)
        {
            if(IsBit)
            {
                // Shifts the chosen bit down to position 0 and masks it, e.g. bit 3 of 0b1000
                // gives 1.
                return (value >> bit) & 1;
            }
            else
            {
                return value;
            }
        }

        public int SetValue(int oldValue, int value)
        {
            if(IsBit)
            {
                // Clears the bit in oldValue, then ORs in only the lowest bit of value; e.g. bit
                // 3, old 0xFF, value 0 gives 0xF7.
                return (oldValue & ~(1 << bit)) | ((value & 1) << bit);
            }
            else
            {
                return value;
            }
        }

        public override bool Equals(object obj)
        {
            if(obj is BitAddress)
            {
                BitAddress other = (BitAddress)obj;
                return other == this;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Mixes address and bit, so addresses that are equal under == also hash equally.
            int hashCode = -183300229;
            hashCode = hashCode * -1521134295 + address.GetHashCode();
            hashCode = hashCode * -1521134295 + bit.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(BitAddress a1, BitAddress a2)
        {
            // Defined through !=, so both operators compare address and bit.
            return !(a1 != a2);
        }
        
        public static bool operator !=(BitAddress a1, BitAddress a2)
        {
            return a1.address != a2.address || a1.bit != a2.bit;
        }

        public static implicit operator bool(BitAddress addr)
        {
            // Only (-1, -1) equals Empty, so a whole-register address such as BitAddress(5) still
            // converts to true.
            return addr != Empty;
        }
    }
}
