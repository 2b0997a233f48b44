/*
 * Holds one register's parsed description and writes it back as a "reg" line.
 */
using ModBusPlusComponent;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MBView
{
    public class RegisterInfo
    {
        public string Name { get; set; }
        public BitAddress Address { get; set; } = BitAddress.Empty;
        public bool IsBinary { get; set; }
        public AccessLevel Access { get; set; }
        /// <summary>
        /// Any level other than None counts as writable.
        /// </summary>
        public bool IsRW => Access != AccessLevel.None;
        public bool T { get; set; }
        public BitAddress VisibilityAddress { get; set; } = BitAddress.Empty;
        /// <summary>
        /// Relies on BitAddress converting to bool.
        /// </summary>
        public bool IsVisibilityControlledByAddress => VisibilityAddress;
        public bool Hidden { get; set; }
        public bool IsPassword { get; set; }
        public string Value { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Units { get; set; } = string.Empty;
        public string Range { get; set; } = string.Empty;
        public string HWAddr { get; set; } = string.Empty;
        public Dictionary<int, RegisterMessage> Messages { get; set; }
        public static readonly Regex CSV_REGEX = new Regex(@"^\d+:[^,]+(?:,\s*\d+:[^,]+)*$");
        public static readonly Regex DOT_RANGE_REGEX = new Regex(@"^\d+\.\.\d+$");
        /// <summary>
        /// True for lists like "0:Off, 1:On", which ConvertStates turns into control states;
        /// "0..100" or an empty string gives false.
        /// </summary>
        public bool HasRange => Range != "" && CSV_REGEX.IsMatch(Range) && !DOT_RANGE_REGEX.IsMatch(Range);

        public string ToCSV()
        {
            return ToCSV(Value);
        }

        /// <summary>
        /// Mirrors the field layout that LineParser.GetInfo reads, with the given value in field 7.
        /// Access Any writes an empty code, and the hidden flag and visibility address are not
        /// written, so reading the line back gives access None and no hidden flag.
        /// </summary>
        public string ToCSV(string value)
        {
            string accessS;
            switch(Access)
            {
                case AccessLevel.None:
                    accessS = "";
                    break;
                case AccessLevel.Factory:
                    accessS = "fa";
                    break;
                case AccessLevel.Engineer:
                    accessS = "en";
                    break;
                case AccessLevel.Operator:
                    accessS = "op";
                    break;
                default:
                    accessS = "";
                    break;
            }

            //reg;3.3;b;en;T;hdn;;535;All Over;;;;
            return $"reg;{Address};{(IsBinary ? "b" : "")};{accessS};{(T ? "T" : "")};;;{value};{Description};{Units};{Range};{HWAddr}";
        }
    }
}
