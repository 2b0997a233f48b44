/*
 * Label that shows a register value formatted by the definition's value display type, and changes
 * its text only when the value changes.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace MBView.Controls
{
    public class ValueText : BaseText
    {

        /// <summary>
        /// Starts at -1, so if the first value is -1 the text is left unchanged.
        /// </summary>
        private int _prevValue = -1;

        /// <summary>
        /// Both helpers keep only the low 16 bits, read them as signed or unsigned, and divide by
        /// the scale. 65526 reads as -10 signed, so S1 shows -1.0; U2 of 1234 shows 12.34.
        /// </summary>
        static float ToSignedFloat(int val, int div) =>
            (short) val / (float) div;

        static float ToUnsignedFloat(int val, int div) =>
            (ushort) val / (float) div;

        /// <summary>
        /// The U and S types show 0 to 3 decimals to match their divisor, and T0 and every other
        /// type print the raw integer. The decimal separator follows the current culture.
        /// </summary>
        private string FormatValueByType(int value, ControlData.ValueDisplayType type)
        {
            switch (type)
            {
                case ControlData.ValueDisplayType.U0:
                    return ((ushort) value).ToString();
                case ControlData.ValueDisplayType.U1:
                    return $"{ToUnsignedFloat(value, 10):F1}";
                case ControlData.ValueDisplayType.U2:
                    return $"{ToUnsignedFloat(value, 100):F2}";
                case ControlData.ValueDisplayType.U3:
                    return $"{ToUnsignedFloat(value, 1000):F3}";
                case ControlData.ValueDisplayType.S0:
                    return ((short) value).ToString();
                case ControlData.ValueDisplayType.S1:
                    return $"{ToSignedFloat(value, 10):F1}";
                case ControlData.ValueDisplayType.S2:
                    return $"{ToSignedFloat(value, 100):F2}";
                case ControlData.ValueDisplayType.S3:
                    return $"{ToSignedFloat(value, 1000):F3}";
                case ControlData.ValueDisplayType.T0: return value.ToString();
                default: return value.ToString();
            }
        }

        public ValueText(ControlData data): base(data) {
            if (data.hasBorder) {
                BorderStyle = BorderStyle.FixedSingle;
            }
        }

        public void SetValue(int value)
        {
            if (value != _prevValue)
            {
                Text = FormatValueByType(value, _data.valueDisplayType);
                _prevValue = value;
            }
        }
    }
}
