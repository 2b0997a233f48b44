/*
 * Loads a semicolon-separated configuration file into a FileConfig and dispatches each line on its
 * first field. Register lines go through LineParser into RegisterInfo objects indexed by address
 * and by name. Message lines expand into one message per listed register index. Control lines are
 * added to whichever page the latest page line opened, so a page line must come before its
 * controls. After reading, messages are attached to their registers, control lists and state
 * images are adjusted, debug mode widens access, the register count is finalised and
 * FileInfoPostProcessor binds controls to registers.
 */
using ModBusPlusComponent;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace MBView
{
    public class FileConfig
    {
        /// <summary>
        /// Interprets the fields of one semicolon-split line; index 0 holds the line keyword, so
        /// the field positions below start at 1.
        /// </summary>
        private class LineParser
        {
            /// <summary>
            /// Unanchored, so it matches a digits-dot-digits run anywhere in the field, such as
            /// "12.3".
            /// </summary>
            private static readonly Regex BIT_ADDRESS_REGEX = new Regex(@"\d+\.\d+");
            private readonly string[] _line;

            public LineParser(string[] line)
            {
                _line = line;
            }

            /// <summary>
            /// Returns field 8 only when every other field after the keyword is empty, with field 5
            /// ignored, so "x;;;;;hdn;;;Hello" gives "Hello". Any other non-empty field gives null,
            /// and so does a line with fewer than nine fields.
            /// </summary>
            public string IsString
            {
                get
                {
                    string value = null;
                    for (int i = 1; i < _line.Length; i++)
                    {
                        if(i == 8) //value, must pass through
                        {
                            value = _line[i];
                        } else if (_line[i] != string.Empty && i != 5)
                        {
                            return null;
                        }
                    }
                    return value;
                }
            }

            /// <summary>
            /// Also true for a line holding only the keyword, since All over an empty sequence is
            /// true.
            /// </summary>
            public bool IsEmpty => _line.Skip(1).All(string.IsNullOrEmpty);
            /// <summary>
            /// Needs at least two fields.
            /// </summary>
            public bool IsBit => BIT_ADDRESS_REGEX.IsMatch(_line[1]);

            /// <summary>
            /// Field layout: 1 address and name, 2 "b" for binary, 3 access code, 4 "T" flag, 5
            /// "hdn" or a visibility address, 7 value, 8 description, then optional units, range
            /// and hardware address; field 6 is not read.
            /// </summary>
            public RegisterInfo GetInfo()
            {
                int partsCount = _line.Length;
                // With fewer than nine fields the description cannot be reached, so null is
                // returned and AddRegister logs the line instead.
                if (partsCount < 9) return null;
                RegisterInfo info = new RegisterInfo
                {
                    Name = _line[1],
                    Address = new BitAddress(_line[1]),
                    IsBinary = "b" == _line[2]
                };
                // Access codes are case-insensitive; anything unknown, including an empty field,
                // leaves the register with no write access.
                switch (_line[3].ToLower())
                {
                    case "op":
                        info.Access = AccessLevel.Operator;
                        break;
                    case "en":
                        info.Access = AccessLevel.Engineer;
                        break;
                    case "fa":
                        info.Access = AccessLevel.Factory;
                        break;
                    case "rw":
                        info.Access = AccessLevel.Any;
                        break;
                    default:
                        info.Access = AccessLevel.None;
                        break;
                }
                // Field 4 must be exactly "T"; like the "b" marker it is case-sensitive, while the
                // "hdn" check below is not.
                info.T = _line[4] == "T";
                info.Hidden = _line[5].ToLower() == "hdn";
                if (!info.Hidden)
                {
                    info.VisibilityAddress = new BitAddress(_line[5]);
                }

                info.Value = _line[7];
                info.Description = _line[8];
                // Checked on the raw description, before any access tag is stripped.
                info.IsPassword = info.Description.Contains("Уровень доступа");

                // A "rw" code can be narrowed by a tag at the start of the description: "  <en>
                // Speed" becomes Engineer access with the description "Speed", and without a tag
                // the access stays Any.
                if (info.Access == AccessLevel.Any)
                {
                    string accessLevelS = info.Description.Trim();
                    bool hasLevel = false;
                    // A shorter description is compared whole and so matches no tag.
                    if(accessLevelS.Length >= 4)
                    {
                        accessLevelS = accessLevelS.Substring(0, 4);
                    }
                    switch (accessLevelS)
                    {
                        case "<op>":
                            info.Access = AccessLevel.Operator;
                            hasLevel = true;
                            break;
                        case "<en>":
                            info.Access = AccessLevel.Engineer;
                            hasLevel = true;
                            break;
                        case "<fa>":
                            info.Access = AccessLevel.Factory;
                            hasLevel = true;
                            break;
                    }

                    if (hasLevel)
                    {
                        info.Description = info.Description.Trim().Substring(4).Trim();
                    }
                }

                // These optional trailing fields replace the empty-string defaults only when they
                // are present and non-empty.
                if (partsCount >= 10 && _line[9] != "")
                {
                    info.Units = _line[9];
                }

                if (partsCount >= 11 && _line[10] != "")
                {
                    info.Range = _line[10];
                }

                if (partsCount >= 12 && _line[11] != "")
                {
                    info.HWAddr = _line[11];
                }

                return info;
            }
        }

        /// <summary>
        /// Its message lists each file on its own line under a header and re-reads the sequence
        /// every time Message is read.
        /// </summary>
        public class NotFoundFilesException : Exception
        {
            private readonly IEnumerable<string> _files;

            public NotFoundFilesException(IEnumerable<string> files)
            {
                _files = files;
            }

            public override string Message
            {
                get
                {
                    System.Text.StringBuilder builder = new System.Text.StringBuilder();
                    builder.Append("Given files not found:\n");
                    foreach (string file in _files)
                    {
                        builder.Append(file).Append("\n");
                    }

                    return builder.ToString();
                }
            }
        }

        /// <summary>
        /// Set by a "debug" line; after loading, it gives level Any to every register that has no
        /// access.
        /// </summary>
        public bool IsDebug;
        /// <summary>
        /// Starts from a "regs" line and is raised after loading to at least the highest register
        /// address plus one.
        /// </summary>
        public int RegCount { get; set; }
        /// <summary>
        /// Counts every message read, including one that is then rejected as a duplicate.
        /// </summary>
        public int MsgCount { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Date { get; set; } = string.Empty;
        public string Model { get; set; } = string.Empty;
        public string SW { get; set; } = string.Empty;
        /// <summary>
        /// Six slots filled by the "txt1" to "txt6" lines.
        /// </summary>
        public string[] Texts { get; set; } = { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
        public List<string> Titles { get; set; } = new List<string>();
        /// <summary>
        /// Maps register index to message value to message; entries for indexes that have no
        /// register stay only here.
        /// </summary>
        public Dictionary<int, Dictionary<int, RegisterMessage>> Messages { get; set; } = new Dictionary<int, Dictionary<int, RegisterMessage>>();
        /// <summary>
        /// Keyed by the register's address number; with duplicates the first line wins, here and in
        /// RegisterToName.
        /// </summary>
        public Dictionary<int, RegisterInfo> Registers { get; set; } = new Dictionary<int, RegisterInfo>();
        public Dictionary<string, RegisterInfo> RegisterToName { get; set; } = new Dictionary<string, RegisterInfo>();
        public Dictionary<int, ControlsPage> ControlsPages { get; set; } = new Dictionary<int, ControlsPage>();

        /// <summary>
        /// Unparsable short lines are written to the console rather than raising an error.
        /// </summary>
        private void AddRegister(string[] line)
        {
            LineParser parser = new LineParser(line);
            RegisterInfo info = parser.GetInfo();
            if (info == null)
            {
                Console.WriteLine(string.Join(";", line));
                return;
            }

            if (!Registers.ContainsKey(info.Address.address))
            {
                Registers.Add(info.Address.address, info);
            }

            if (!RegisterToName.ContainsKey(info.Name))
            {
                RegisterToName.Add(info.Name, info);
            }
        }

        /// <summary>
        /// T only needs a parameterless constructor, so derived configuration types load through
        /// the same parser. Unknown keywords are ignored. Exceptions from "pag" and "regs" number
        /// parsing, from a repeated page index or from a file with no registers are not caught and
        /// leave this method.
        /// </summary>
        public static T FromFile<T>(string path)
            where T : FileConfig, new()
        {
            T fileInfo = new T();
            // Counter handed to the control reader; it advances only after a control has been
            // stored on a page.
            int controlDataId = 0;
            // The page that the following "grf" lines are added to; it stays 0 until a "pag" line
            // sets it.
            int controlsPageIndex = 0;
            using (StreamReader reader = new StreamReader(path))
            {
                string rawLine;
                while ((rawLine = reader.ReadLine()) != null)
                {
                    // Split always yields at least one element, so line[0] exists even for a blank
                    // line, which then matches no case.
                    string[] line = rawLine.Split(';');
                    int lineSize = line.Length;

                    switch (line[0])
                    {
                        case "reg":
                            fileInfo.AddRegister(line);
                            break;
                        case "msg":
                            try
                            {
                                Dictionary<int, RegisterMessage> messages = ProcessMsgLine(line);
                                if (messages == null)
                                {
                                    break;
                                }

                                // Messages added before a duplicate stay stored; the duplicate and
                                // the rest of the line are dropped once the exception is caught
                                // below.
                                foreach (RegisterMessage message in messages.Values)
                                {
                                    fileInfo.MsgCount++;
                                    int index = message.Index, value = message.Value;
                                    if (!fileInfo.Messages.ContainsKey(index))
                                    {
                                        fileInfo.Messages.Add(index, new Dictionary<int, RegisterMessage>());
                                    }
                                    Dictionary<int, RegisterMessage> regMessages = fileInfo.Messages[index];
                                    if (regMessages.ContainsKey(value))
                                    {
                                        throw new Exception($"Duplicated message value {value} for register {index}");
                                    }
                                    regMessages.Add(value, message);
                                }
                            }
                            catch (Exception e)
                            {
                                // The error is shown and loading continues with the next line.
                                new ErrorMessageBox(new Exception("Error during processing of message \"" + rawLine + "\"", e)).Show();
                            }
                            break;
                        case "grf":
                            try
                            {
                                // A null result from the reader skips the line without an error.
                                ControlData controlData = MBView.FileInfo.Reader.ControlDataFromString(rawLine, controlDataId);
                                if (controlData == null)
                                {
                                    break;
                                }
                                // A control that comes before any "pag" line finds no page and is
                                // reported as an error.
                                if (!fileInfo.ControlsPages.TryGetValue(controlsPageIndex, out ControlsPage page))
                                {
                                    throw new Exception("Controls page wasn't set");
                                }
                                page.Controls.Add(controlData);
                                controlDataId++;
                            }
                            catch (Exception e)
                            {
                                new ErrorMessageBox(new Exception("Error during processing of line \"" + rawLine + "\"", e)).Show();
                            }
                            break;
                        case "pag":
                            if(lineSize < 3)
                            {
                                break;
                            }
                            // From here on, "grf" lines go to this page; a repeated index makes
                            // Add throw.
                            controlsPageIndex = int.Parse(line[1]);
                            string rawPageName = line[2];
                            fileInfo.ControlsPages.Add(controlsPageIndex, new ControlsPage
                            {
                                Name = rawPageName,
                                Index = controlsPageIndex,
                                Controls = new List<ControlData>()
                            });
                            break;
                        case "name":
                            if(lineSize < 2)
                            {
                                break;
                            }
                            fileInfo.Name = line[1];
                            break;
                        case "model":
                            if (lineSize < 2)
                            {
                                break;
                            }
                            fileInfo.Model = line[1];
                            break;
                        case "sw":
                            if (lineSize < 2)
                            {
                                break;
                            }
                            fileInfo.SW = line[1];
                            break;
                        case "txt1":
                            if (lineSize < 2)
                            {
                                break;
                            }
                            fileInfo.Texts[0] = line[1];
                            break;
                        case "txt2":
                            if (lineSize < 2)
                            {
                                break;
                            }
                            fileInfo.Texts[1] = line[1];
                            break;
                        case "txt3":
                            if (lineSize < 2)
                            {
                                break;
                            }
                            fileInfo.Texts[2] = line[1];
                            break;
                        case "txt4":
                            if (lineSize < 2)
                            {
                                break;
                            }
                            fileInfo.Texts[3] = line[1];
                            break;
                        case "txt5":
                            if (lineSize < 2)
                            {
                                break;
                            }
                            fileInfo.Texts[4] = line[1];
                            break;
                        case "txt6":
                            if (lineSize < 2)
                            {
                                break;
                            }
                            fileInfo.Texts[5] = line[1];
                            break;
                        case "regs":
                            if (lineSize < 2)
                            {
                                break;
                            }
                            fileInfo.RegCount = int.Parse(line[1]);
                            break;
                        case "debug":
                            fileInfo.IsDebug = true;
                            break;
                    }
                }
            }

            // Each register receives the same dictionary object that Messages holds, not a copy.
            foreach (KeyValuePair<int, Dictionary<int, RegisterMessage>> kv in fileInfo.Messages.Where(kv => fileInfo.Registers.ContainsKey(kv.Key)))
            {
                fileInfo.Registers[kv.Key].Messages = kv.Value;
            }

            foreach (List<ControlData> controls in fileInfo.ControlsPages.Values.Select(p => p.Controls))
            {
                // After this, each page lists its controls in the reverse of file order.
                controls.Reverse();
                foreach (ControlData control in controls.Where(c => c.states != null))
                {
                    // Non-empty image names become paths, e.g. "pump" becomes
                    // "./Std/pngs/pump.png"; the State objects are changed in place.
                    control.states = control.states
                        .Select(s =>
                        {
                            if (s.image != "")
                            {
                                s.image = "./Std/pngs/" + s.image + ".png";
                            }
                            return s;
                        })
                        .ToArray();
                }
            }

            if (fileInfo.IsDebug)
            {
                foreach (RegisterInfo info in fileInfo.Registers.Values)
                {
                    // Only registers with no access are changed; Operator, Engineer and Factory
                    // levels are kept.
                    info.Access = info.Access == AccessLevel.None ? AccessLevel.Any : info.Access;
                }
            }

            // E.g. "regs;100" with a highest address of 120 gives 121, and with a highest of 40
            // gives 100; Max throws if no register was read.
            fileInfo.RegCount = Math.Max(fileInfo.Registers.Max(kv => kv.Key) + 1, fileInfo.RegCount);
            // Runs last, after messages are attached to registers, because filling states reads
            // those messages.
            new FileInfoPostProcessor(fileInfo).Process();
            return fileInfo;
        }

        /// <summary>
        /// Matches only a bare "from-to" item: " 5-7" with a leading space fails it and then fails
        /// int.Parse, while " 5" alone still parses.
        /// </summary>
        public static readonly Regex RANGE_REGEX = new Regex(@"^\d+\-\d+$");

        /// <summary>
        /// Fields: 1 a comma list of register indexes or ranges, 2 the message value, 4 the
        /// description, then an optional second description in 5 and a hardware address in 6; field
        /// 3 is not read. "msg;3,10-12;1;;Open" yields messages for registers 3, 10, 11 and 12,
        /// each with value 1 and text "Open".
        /// </summary>
        private static Dictionary<int, RegisterMessage> ProcessMsgLine(string[] line)
        {
            int lineSize = line.Length;
            // Returning null makes the caller skip the line silently.
            if (lineSize < 5)
            {
                return null;
            }

            string[] indexes = line[1].Split(',');
            // Keyed by register index; a repeated index within one line, whether from the list or
            // a range, makes Add throw, and the whole line is rejected.
            Dictionary<int, RegisterMessage> messages = new Dictionary<int, RegisterMessage>(indexes.Length);
            foreach (string index in indexes)
            {
                if (RANGE_REGEX.IsMatch(index))
                {
                    string[] range = index.Split('-');
                    int from = int.Parse(range[0]), to = int.Parse(range[1]);
                    // A reversed range such as "7-5" adds nothing.
                    for (int i = from; i <= to; i++)
                    {
                        messages.Add(i, new RegisterMessage
                        {
                            Index = i
                        });
                    }
                    continue;
                }

                int regIndex = int.Parse(index);
                messages.Add(regIndex, new RegisterMessage
                {
                    Index = regIndex
                });
            }

            // The value is parsed only after the index list, so a bad value also rejects the line;
            // these fields are then copied onto every expanded message.
            RegisterMessage fieldMessage = new RegisterMessage
            {
                Value = int.Parse(line[2]),
                Description = line[4],
                Description2 = lineSize > 5 ? line[5] : "",
                HWAddr = lineSize > 6 ? line[6] : ""
            };

            foreach (RegisterMessage message in messages.Values)
            {
                message.Value = fieldMessage.Value;
                message.Description = fieldMessage.Description;
                message.Description2 = fieldMessage.Description2;
                message.HWAddr = fieldMessage.HWAddr;
            }

            return messages;
        }

    }
}
