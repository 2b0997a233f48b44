/*
 * Parses a semicolon-separated layout file into control definitions, one line per control. ReadAll
 * reads the lines and passes each one to ControlDataFromString. That method walks the fields in a
 * fixed order through a StringsReader cursor, converts codes with the FromString mappers and
 * checks addresses through ValidateAddress. Lines that are too short or entirely empty are skipped
 * and use no id. Any exception is rethrown, wrapped with the text of the line that caused it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ModBusPlusComponent;

namespace MBView.FileInfo
{
    public class Reader : StreamReader
    {
        public const char Separator = ';';

        /// <summary>
        /// Forward-only cursor over one line's fields. Each Next call consumes one field, and the
        /// OrDefault forms return their default instead of throwing once the fields run out.
        /// </summary>
        private class StringsReader
        {
            private readonly string[] _strings;
            private int _index;

            public StringsReader(string[] strings)
            {
                _index = 0;
                _strings = strings;
            }

            /// <summary>
            /// Reading past the last field throws, so a line missing a required field fails here.
            /// </summary>
            public string NextString() {
                if (IsEoL) {
                    throw new Exception("Unexpected end of string sequence");
                }
                var s = _strings[_index];
                ++_index;
                return s;
            }

            /// <summary>
            /// An empty field reads as 0; any other text that does not parse as an int throws, with
            /// the field text in the message.
            /// </summary>
            public int NextInt() {
                var s = NextString();
                if (s == "") {
                    return 0;
                }
                if (!int.TryParse(s, out var res)) {
                    throw new Exception("Expected int value, but got \"" + s + "\"");
                }
                return res;
            }

            public float NextFloat() {
                var s = NextString();
                if (s == "") {
                    return 0;
                }
                // The file's decimal separator is a dot, whatever the system's culture.
                if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var res)) {
                    throw new Exception("Expected float value, but got \"" + s + "\"");
                }
                return res;
            }

            /// <summary>
            /// Only the state fields use these forms, so a line may end partway through its last
            /// state.
            /// </summary>
            public int NextIntOrDefault(int def) =>
                IsEoL ? def : NextInt();

            public string NextStringOrDefault(string def) =>
                IsEoL ? def : NextString();

            public string NextStringOrDefault() => NextStringOrDefault(string.Empty);

            public bool IsEoL => _index >= _strings.Length;
        }

        /// <summary>
        /// Maps the one- or two-letter display code to its type; empty gives None, and an unknown
        /// code throws.
        /// </summary>
        public static ControlData.DisplayType ControlDisplayTypeFromString(string s) {
            switch (s) {
                case "":
                    return ControlData.DisplayType.None;
                case "V":
                    return ControlData.DisplayType.V;
                case "L":
                    return ControlData.DisplayType.L;
                case "P":
                    return ControlData.DisplayType.P;
                case "T":
                    return ControlData.DisplayType.T;
                case "G":
                    return ControlData.DisplayType.G;
                case "A":
                    return ControlData.DisplayType.A;
                case "C":
                    return ControlData.DisplayType.Combo;
                case "R":
                    return ControlData.DisplayType.Rect;
                case "S":
                    return ControlData.DisplayType.ScreenButton;
                case "B":
                    return ControlData.DisplayType.B;
                case "PN":
                    return ControlData.DisplayType.PageNumber;
                default:
                    throw new ArgumentException("Unrecognized DisplayType \"" + s + "\".");
            }
        }

        /// <summary>
        /// Empty and "T0" both give T0, each other code maps to the type of the same name, and
        /// unknown codes throw.
        /// </summary>
        public static ControlData.ValueDisplayType ControlValueDisplayTypeFromString(string s) {
            switch (s) {
                case "U0":
                    return ControlData.ValueDisplayType.U0;
                case "U1":
                    return ControlData.ValueDisplayType.U1;
                case "U2":
                    return ControlData.ValueDisplayType.U2;
                case "U3":
                    return ControlData.ValueDisplayType.U3;
                case "S0":
                    return ControlData.ValueDisplayType.S0;
                case "S1":
                    return ControlData.ValueDisplayType.S1;
                case "S2":
                    return ControlData.ValueDisplayType.S2;
                case "S3":
                    return ControlData.ValueDisplayType.S3;
                case "":
                case "T0":
                    return ControlData.ValueDisplayType.T0;
                case "T1":
                    return ControlData.ValueDisplayType.T1;
                case "B1":
                    return ControlData.ValueDisplayType.B1;
                case "B2":
                    return ControlData.ValueDisplayType.B2;
                case "SL":
                    return ControlData.ValueDisplayType.SL;
                case "SN":
                    return ControlData.ValueDisplayType.SN;
                case "SP":
                    return ControlData.ValueDisplayType.SP;
                default:
                    throw new ArgumentException("Unrecognized ValueDisplayType \"" + s + "\".");
            }
        }

        /// <summary>
        /// "0" and "1" give Zero and One, the three-letter codes give the remaining modes, and
        /// empty gives None; anything else throws.
        /// </summary>
        public static ControlData.WriteMode ControlWriteModeFromString(string s)
        {
            switch (s)
            {
                case "0":
                    return ControlData.WriteMode.Zero;
                case "1":
                    return ControlData.WriteMode.One;
                case "inv":
                    return ControlData.WriteMode.Invert;
                case "ana":
                    return ControlData.WriteMode.Analog;
                case "dig":
                    return ControlData.WriteMode.Digital;
                case "val":
                    return ControlData.WriteMode.Value;
                case "inc":
                    return ControlData.WriteMode.Increment;
                case "dec":
                    return ControlData.WriteMode.Decrement;
                case "":
                    return ControlData.WriteMode.None;
                default:
                    throw new ArgumentException("Unrecognized WriteMode \"" + s + "\".");
            }
        }

        /// <summary>
        /// Unlike the other mappers this one has no empty case, so an empty alignment throws and
        /// the caller must supply its own default.
        /// </summary>
        public static ControlData.Alignment ControlAlignmentFromString(string s) {
            switch (s) {
                case "L":
                    return ControlData.Alignment.Left;
                case "C":
                    return ControlData.Alignment.Center;
                case "R":
                    return ControlData.Alignment.Right;
                default:
                    throw new ArgumentException("Unrecognized Alignment \"" + s + "\".");
            }
        }

        /// <summary>
        /// Accepts an empty field, or digits with an optional dot followed by more digits: "123"
        /// and "123.1" pass, while "1.2.3", "-1" and " 12" fail.
        /// </summary>
        public static bool IsValidAddress(string address) =>
            address == "" || Regex.IsMatch(address, @"^\d+(\.\d+)?$");

        /// <summary>
        /// An empty address passes the check and goes to BitAddress unchanged.
        /// </summary>
        public static BitAddress ValidateAddress(string address) {
            if (!IsValidAddress(address)) {
                throw new Exception("Expected address with format like \"123.1\", but got \"" + address + "\"");
            }
            return new BitAddress(address);
        }

        public static ControlData ControlDataFromString(string line, int id)
        {
            var items = line.Split(Separator);
            // Fourteen fields are required, from name through colours; a shorter line, or one made
            // only of separators, returns null and ReadAll skips it.
            if (items.Length < 14 || items.All(string.IsNullOrEmpty))
            {
                return null;
            }
            var reader = new StringsReader(items);
            // Object initializer members run in the order written, so each Next call takes the
            // next field; reordering these lines shifts every field that follows.
            var res = new ControlData
            {
                id = id,
                name = reader.NextString(),
                left = reader.NextInt(),
                top = reader.NextInt(),
                width = reader.NextInt(),
                height = reader.NextInt(),
                displayType = ControlDisplayTypeFromString(reader.NextString()),
                valueDisplayType = ControlValueDisplayTypeFromString(reader.NextString()),
                monitorAddress = ValidateAddress(reader.NextString()),
                writeAddress = ValidateAddress(reader.NextString()),
                writeMode = ControlWriteModeFromString(reader.NextString()),
                visibilityAddress = ValidateAddress(reader.NextString()),
            };
            var fontFamilyAndAlignment = reader.NextString();
            // The font field is family[,alignment[,border]], so "Arial,C,1" gives Arial, centred,
            // with a border. An empty field gives Arial, left-aligned, and more than three parts
            // throws.
            if (fontFamilyAndAlignment != "") {
                var parts = fontFamilyAndAlignment.Split(',');
                switch (parts.Length) {
                    case 0:
                        res.fontFamily = "Arial";
                        res.alignment = ControlData.Alignment.Left;
                        break;
                    case 1:
                        res.fontFamily = parts[0];
                        res.alignment = ControlData.Alignment.Left;
                        break;
                    case 2:
                        res.fontFamily = parts[0];
                        res.alignment = ControlAlignmentFromString(parts[1]);
                        break;
                    case 3:
                        res.fontFamily = parts[0];
                        res.alignment = ControlAlignmentFromString(parts[1]);
                        res.hasBorder = parts[2] == "1";
                        break;
                    default: throw new Exception("Invalid font family and alignment expected between 0 and 2");
                }
            } else {
                res.fontFamily = "Arial";
                res.alignment = ControlData.Alignment.Left;
            }
            // An empty size field reads as 0.
            res.fontSize = reader.NextFloat();
            // Colours are fore[,back]. An empty field splits into one empty part, so foreColor
            // becomes empty and backColor keeps its default. One or two parts both jump to case 0
            // to parse the states; three or more throw.
            var colors = reader.NextString().Split(',');
            switch (colors.Length){
                case 1:
                    res.foreColor = colors[0];
                    goto case 0;
                case 2:
                    res.foreColor = colors[0];
                    res.backColor = colors[1];
                    goto case 0;
                case 0:
                    var states = new List<ControlData.State>();
                    // The remaining fields are read three at a time as states. A short last group
                    // fills its missing parts with 0 and empty strings, so a trailing separator
                    // adds one all-empty state.
                    while (!reader.IsEoL)
                    {
                        states.Add(new ControlData.State(
                                reader.NextIntOrDefault(0),
                                reader.NextStringOrDefault(),
                                reader.NextStringOrDefault()
                            )
                        );
                    }
                    // Removes trailing all-empty states, those with value 0 and empty strings. The
                    // loop stops once one state is left, so several empty states leave one behind,
                    // while a single empty state is removed, such as the one made by a trailing
                    // separator.
                    if (states.Count > 0) {
                        do {
                            var lastState = states[states.Count - 1];
                            if (lastState.value != 0 || lastState.text != "" || lastState.image != "") {
                                break;
                            }
                            states.RemoveAt(states.Count - 1);
                        } while (states.Count > 1);
                    }
                    res.states = states.ToArray();
                    // For type B the starting value is the first state's value, or 0 when there
                    // are no states.
                    if (res.displayType == ControlData.DisplayType.B) {
                        res.value = res.states.Length > 0 ? res.states[0].value : 0;
                    }
                    return res;
                default:
                    throw new Exception("Invalid color count expected between 0 and 2");
            }
        }

        public Reader(string path) : base(path)
        {
        }

        public ControlData[] ReadAll()
        {
            var datas = new List<ControlData>();
            string line;
            var id = 0;
            // The id counts only accepted lines: a data line, a blank line and a data line give
            // ids 0 and 1.
            while ((line = ReadLine()) != null) {
                try {
                    var data = ControlDataFromString(line, id);
                    if (data == null) {
                        continue;
                    }
                    datas.Add(data);
                    ++id;
                } catch (Exception e) {
                    throw new Exception("Error during processing of line \"" + line + "\"", e);
                }
            }
            return datas.ToArray();
        }
    }
}
