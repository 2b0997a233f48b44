/*
 * Holds one control as parsed from a configuration line: its geometry, display and write modes,
 * colours still kept as hex strings, its addresses and optional states, plus the register that
 * FileInfoPostProcessor later binds to it.
 */
using ModBusPlusComponent;
using System.Drawing;

namespace MBView
{
    public class ControlData
    {
        public int id;
        public int top, left, width, height;
        public DisplayType displayType;
        public ValueDisplayType valueDisplayType;
        public WriteMode writeMode;
        public int value;
        public float fontSize;
        public bool hasBorder;
        public Alignment alignment;
        public string fontFamily = "Arial";
        /// <summary>
        /// Parsed for each state by Colors.ColorFromString during post-processing; empty or
        /// unparsable text gives black.
        /// </summary>
        public string foreColor = string.Empty;
        public string backColor = string.Empty;

        public string name = string.Empty;

        public BitAddress monitorAddress = BitAddress.Empty;
        public BitAddress writeAddress = BitAddress.Empty;
        public BitAddress visibilityAddress = BitAddress.Empty;

        /// <summary>
        /// Null means the control has no states; an empty array is filled from the bound register's
        /// messages or range.
        /// </summary>
        public State[] states;
        public RegisterInfo regInfo;

        public class State
        {
            public int value;
            public string image;
            public string text;
            /// <summary>
            /// Starts black and is replaced during post-processing from the control's foreColor, or
            /// with red for texts starting with "!".
            /// </summary>
            public Color textColor;

            public State(int value, string image, string text)
            {
                this.value = value;
                this.image = image;
                this.text = text;
                textColor = Color.Black;
            }
        }

        public enum DisplayType
        {
            None, V, L, P, T, G, A, Combo, Rect, ScreenButton, B, PageNumber
        }

        public enum ValueDisplayType
        {
            T0, T1, B1, B2, U0, U1, U2, U3, S0, S1, S2, S3, SL, SN, SP
        }

        public enum WriteMode
        {
            None, Zero, One, Invert, Analog, Digital, Value, Increment, Decrement
        }

        public enum Alignment
        {
            Left, Center, Right
        }
    }
}
