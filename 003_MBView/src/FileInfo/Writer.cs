/*
 * Turns control definitions back into the semicolon-separated line format that Reader parses, one
 * line per control. ControlDataToString adds the fields in the reader's order through
 * SeparatedStringBuilder, turning enums into their codes with the ToString mappers and addresses
 * with AddressToString. Write passes each line to the underlying stream.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ModBusPlusComponent;

namespace MBView.FileInfo
{
    public class Writer: StreamWriter
    {
        /// <summary>
        /// Thin wrapper over StringBuilder for joining fields; in auto mode each Append is followed
        /// by the separator, so the result ends with one.
        /// </summary>
        private class SeparatedStringBuilder
        {
            private readonly StringBuilder _builder;
            private readonly char _separator;
            private readonly bool _auto;
            public SeparatedStringBuilder(char separator, int capacity = 0, bool autoSep = false)
            {
                // The capacity argument is doubled for the starting buffer, so 16 reserves 32
                // characters.
                _builder = new StringBuilder(capacity * 2);
                _separator = separator;
                _auto = autoSep;
            }

            /// <summary>
            /// Appends a single separator; in auto mode Append already calls this.
            /// </summary>
            public SeparatedStringBuilder Sep()
            {
                _builder.Append(_separator);
                return this;
            }

            /// <summary>
            /// Generic, so numbers and strings go straight to StringBuilder; calls can be chained
            /// because each returns this builder.
            /// </summary>
            public SeparatedStringBuilder Append<T>(T value)
            {
                _builder.Append(value);
                if (_auto)
                {
                    Sep();
                }
                return this;
            }

            public override string ToString()
            {
                return _builder.ToString();
            }
        }

        /// <summary>
        /// Column titles of the layout file's header row.
        /// </summary>
        private const string Header =
            @"Поля:;Коорд.X;Коорд.Y;Ширина;Высота;Отображение;Тип;Чтение адр;Запись адр;Запись знач;Видимость адр;рез.Шрифт;Шрифт размер;Шрифт цвет;Знач.0;Изоб.0;Текст 0;Знач.1;Изоб.1;Текст 1;Знач.2;Изоб.2;Текст 2;Знач.3;Изоб.3;Текст 3;Знач.4;Изоб.4;Текст 4;Знач.5;Изоб.5;Текст 5;Знач.6;Изоб.6;Текст 6;Знач.7;Изоб.7;Текст 7;Знач.8;Изоб.8;Текст 8;Знач.9;Изоб.9;Текст 9;Знач.10;Изоб.10;Текст 10;Знач.11;Изоб.11;Текст 11;Знач.12;Изоб.12;Текст 12;Знач.13;Изоб.13;Текст 13;Знач.14;Изоб.14;Текст 14;Знач.15;Изоб.15;Текст 15;Знач.16;Изоб.16;Текст 16;Знач.17;Изоб.17;Текст 17;Знач.18;Изоб.18;Текст 18;Знач.19;Изоб.19;Текст 19";

        /// <summary>
        /// Must equal Reader.Separator, or written lines will not split back into the same fields.
        /// </summary>
        public const char Separator = ';';

        /// <summary>
        /// Each type is written as the reader's code for it; None is written as empty.
        /// </summary>
        public static string ControlDisplayTypeToString(ControlData.DisplayType type) {
            switch (type)
            {
            case ControlData.DisplayType.V: return "V";
            case ControlData.DisplayType.L: return "L";
            case ControlData.DisplayType.P: return "P";
            case ControlData.DisplayType.T: return "T";
            case ControlData.DisplayType.G: return "G";
            case ControlData.DisplayType.A: return "A";
            case ControlData.DisplayType.Combo: return "C";
            case ControlData.DisplayType.Rect: return "R";
            case ControlData.DisplayType.ScreenButton: return "S";
            case ControlData.DisplayType.B: return "B";
            case ControlData.DisplayType.PageNumber: return "PN";
            case ControlData.DisplayType.None:
            default:
                return string.Empty;
            }
        }

        /// <summary>
        /// T0 is written as empty, which reloads as T0.
        /// </summary>
        public static string ControlValueDisplayTypeToString(ControlData.ValueDisplayType type)
        {
            switch (type)
            {
            case ControlData.ValueDisplayType.U0: return "U0";
            case ControlData.ValueDisplayType.U1: return "U1";
            case ControlData.ValueDisplayType.U2: return "U2";
            case ControlData.ValueDisplayType.U3: return "U3";
            case ControlData.ValueDisplayType.S0: return "S0";
            case ControlData.ValueDisplayType.S1: return "S1";
            case ControlData.ValueDisplayType.S2: return "S2";
            case ControlData.ValueDisplayType.S3: return "S3";
            case ControlData.ValueDisplayType.T1: return "T1";
            case ControlData.ValueDisplayType.B1: return "B1";
            case ControlData.ValueDisplayType.B2: return "B2";
            case ControlData.ValueDisplayType.SL: return "SL";
            case ControlData.ValueDisplayType.SN: return "SN";
            case ControlData.ValueDisplayType.SP: return "SP";
            case ControlData.ValueDisplayType.T0:
            default:
                return string.Empty;
            }
        }

        /// <summary>
        /// None is written as empty, which reloads as None.
        /// </summary>
        public static string ControlWriteModeToString(ControlData.WriteMode mode)
        {
            switch (mode)
            {
            case ControlData.WriteMode.Zero: return "0";
            case ControlData.WriteMode.One: return "1";
            case ControlData.WriteMode.Invert: return "inv";
            case ControlData.WriteMode.Analog: return "ana";
            case ControlData.WriteMode.Digital: return "dig";
            case ControlData.WriteMode.Value: return "val";
            case ControlData.WriteMode.Increment: return "inc";
            case ControlData.WriteMode.Decrement: return "dec";
            case ControlData.WriteMode.None:
            default:
                return string.Empty;
            }
        }

        public static string ControlAlignmentToString(ControlData.Alignment alignment)
        {
            // Left, and any value not listed, both write "L", which the reader maps back to Left.
            switch (alignment)
            {
            case ControlData.Alignment.Center: return "C";
            case ControlData.Alignment.Right: return "R";
            case ControlData.Alignment.Left:
            default:
                return "L";
            }
        }

        /// <summary>
        /// Field order must match ControlDataFromString: the font field carries the alignment and
        /// a "1" for a border, the colour field the background colour after the fore colour.
        /// </summary>
        public static string ControlDataToString(ControlData data)
        {
            // Auto separation leaves a separator after the last field. On reading, that yields one
            // extra empty field, which becomes an all-empty state that the reader's trimming
            // removes. A control with two states splits into 14 + 6 + 1 = 21 parts, and the last
            // part becomes a third state that is then dropped.
            var builder = new SeparatedStringBuilder(Separator, 16, autoSep: true);
            // The font field writes the family and alignment, adding ",1" only when there is a
            // border, so Arial, centred, bordered gives "Arial,C,1". A size of 0 or less writes an
            // empty field, which reads back as 0, and other sizes use invariant dot formatting.
            // Colours are written as "fore,back", or just fore when back is empty.
            builder.Append(data.name)
                .Append(data.left)
                .Append(data.top)
                .Append(data.width)
                .Append(data.height)
                .Append(ControlDisplayTypeToString(data.displayType))
                .Append(ControlValueDisplayTypeToString(data.valueDisplayType))
                .Append(AddressToString(data.monitorAddress))
                .Append(AddressToString(data.writeAddress))
                .Append(ControlWriteModeToString(data.writeMode))
                .Append(AddressToString(data.visibilityAddress))
                .Append($"{data.fontFamily},{ControlAlignmentToString(data.alignment)}{(data.hasBorder ? ",1" : "")}")
                .Append(data.fontSize > 0 ? data.fontSize.ToString(CultureInfo.InvariantCulture) : "")
                .Append(data.backColor != "" ? $"{data.foreColor},{data.backColor}" : data.foreColor);
            // When states is null no state fields are written, and the line ends after the colours
            // field.
            if (data.states != null)
            {
                foreach (var state in data.states)
                {
                    // Each state is written as value, image, text, the order the reader expects.
                    builder.Append(state.value)
                        .Append(state.image)
                        .Append(state.text);
                }
            }
            // Returns the joined text with no line ending; Write adds one.
            return builder.ToString();
        }

        /// <summary>
        /// An unset address is written as an empty field, which the reader takes as unset.
        /// </summary>
        private static string AddressToString(BitAddress address) => address ? address.ToString() : string.Empty;

        public Writer(string path) : base(path)
        {
        }

        /// <summary>
        /// Writes one line per control, ended with the writer's line terminator.
        /// </summary>
        public void Write(ControlData controlData)
        {
            WriteLine(ControlDataToString(controlData));
        }

        /// <summary>
        /// Lines follow the order of the enumeration, and only control lines are written.
        /// </summary>
        public void Write(IEnumerable<ControlData> controlDatas)
        {
            foreach (var controlData in controlDatas)
            {
                Write(controlData);
            }
        }
    }
}
