/*
 * Holds one register message and turns it into display text or a semicolon-separated record.
 */
using System;
using ModBusPlusComponent;

namespace MBView
{
    public class RegisterMessage
    {
        public int Index { get; set; }
        public int Value { get; set; }
        public string Res { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Description2 { get; set; } = string.Empty;
        public string HWAddr { get; set; } = string.Empty;

        /// <summary>
        /// Joins the description, second description and hardware address with single spaces,
        /// leaving out empty parts.
        /// </summary>
        public string AsString()
        {
            var res = Description;
            if (Description2 != string.Empty)
            {
                res += " " + Description2;
            }
            if (HWAddr != string.Empty)
            {
                res += " " + HWAddr;
            }
            return res;
        }

        /// <summary>
        /// The fourth field is always empty; index 5, value 1 and description "Overheat" give
        /// "msg;5;1;;Overheat;;".
        /// </summary>
        public string ToCSV()
        {
            return $"msg;{Index};{Value};;{Description};{Description2};{HWAddr}";
        }
    }
}
