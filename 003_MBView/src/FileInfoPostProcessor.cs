/*
 * Finishes a loaded FileConfig by binding controls to registers and preparing their states. Each
 * control is matched to the non-bit register at its chosen address. Value-type controls just
 * receive the register, while state-type controls with an empty state list also receive states
 * built from the register's messages or range. A Combo left with no states and no source for them
 * is turned into a P control with one blank state. Finally, every state's text colour is set from
 * its control's foreColor.
 */
using ModBusPlusComponent;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace MBView
{
    public class FileInfoPostProcessor
    {
        private FileConfig _fileInfo;

        public FileInfoPostProcessor(FileConfig fileInfo)
        {
            _fileInfo = fileInfo;
        }

        /// <summary>
        /// Messages take precedence over Range; e.g. Range "0:Off, 1:On" gives states (0, "Off")
        /// and (1, "On"), and with neither the result is empty.
        /// </summary>
        private ControlData.State[] ConvertStates(RegisterInfo info)
        {
            if (info.Messages == null)
            {
                if (!info.HasRange)
                {
                    return Array.Empty<ControlData.State>();
                }

                return info.Range.Split(',')
                    .Select((s) =>
                    {
                        string[] arr = s.Split(':');
                        // Only the text up to any further colon is kept, so "1:a:b" yields "a".
                        return new ControlData.State(int.Parse(arr[0]), "", arr[1]);
                    }).ToArray();
            }

            return info.Messages
                .Select((kv) => new ControlData.State(kv.Key, "", kv.Value.AsString()))
                .ToArray();
        }

        public void Process()
        {
            //Get messages for each control
            foreach (RegisterInfo info in _fileInfo.Registers.Values.Where(info => !info.Address.IsBit))
            {
                //For each control where register address found, set register info for control
                foreach ((ControlData controlData, BitAddress addr) in
                    from page in _fileInfo.ControlsPages.Values
                    from controlData in page.Controls
                    let preferred = controlData.monitorAddress == controlData.writeAddress ? controlData.monitorAddress : controlData.writeAddress
                    let preferredOrMonitor = preferred ? preferred : controlData.monitorAddress
                    let addr = preferredOrMonitor ? preferredOrMonitor : controlData.writeAddress
                    where info.Address.address == addr.address
                    select (controlData, addr))
                {
                    // The chosen address is the write address when it converts to true, otherwise
                    // the monitor address when that does, otherwise the write address; only its
                    // address number is compared. Because Registers is keyed by that number, a
                    // control binds to at most one register.
                    switch (controlData.displayType)
                    {
                        // These types only need the register itself.
                        case ControlData.DisplayType.V:
                        case ControlData.DisplayType.A:
                            controlData.regInfo = info;
                            break;
                        case ControlData.DisplayType.T:
                        case ControlData.DisplayType.G:
                        case ControlData.DisplayType.Combo:
                        case ControlData.DisplayType.B:
                            // States are filled only when the control declares an empty list and
                            // the full address matches. Starting from empty, every converted state
                            // is added, except that a range repeating a value has its later text
                            // overwrite the earlier one.
                            if(controlData.states != null && info.Address == addr && controlData.states.Length == 0)
                            {
                                ControlData.State[] states = ConvertStates(info);
                                List<ControlData.State> controlStates = controlData.states.ToList();
                                foreach (ControlData.State controlState in states)
                                {
                                    ControlData.State value = controlStates.FirstOrDefault(s => s.value == controlState.value);
                                    if (value != null)
                                    {
                                        value.text = controlState.text;
                                    } else
                                    {
                                        controlStates.Add(new ControlData.State(controlState.value, controlState.image, controlState.text));
                                    }
                                }
                                controlData.states = controlStates.ToArray();
                            }
                            // Set even when the states were left alone.
                            controlData.regInfo = info;
                            break;
                        // Other display types are not bound to a register.
                        case ControlData.DisplayType.None:
                            break;
                    }
                }
            }


            foreach (ControlData data in from page in _fileInfo.ControlsPages.Values from controlData in page.Controls select controlData)
            {
                // A Combo that has states, or whose register has a range or messages, is left as
                // it is.
                if (data.displayType == ControlData.DisplayType.Combo)
                {
                    if (data.states == null || data.states.Length == 0)
                    {
                        if (data.regInfo == null || !(data.regInfo.HasRange || data.regInfo.Messages != null))
                        {
                            SetInvalid(data);
                        }
                    }
                }
            }

            foreach (ControlData data in from page in _fileInfo.ControlsPages.Values from controlData in page.Controls select controlData)
            {
                // A control without states has no texts to colour.
                foreach (ControlData.State controlState in data.states ?? Array.Empty<ControlData.State>())
                {
                    // An empty or unparsable foreColor gives black; a leading "!" overrides it
                    // with red.
                    controlState.textColor = Colors.ColorFromString(data.foreColor, Color.Black);
                    if(controlState.text.StartsWith("!"))
                    {
                        controlState.textColor = Color.Red;
                    }
                }
            }
        }

        /// <summary>
        /// The in modifier only stops the reference from being reassigned; the control object
        /// itself is still changed.
        /// </summary>
        private void SetInvalid(in ControlData data)
        {
            data.displayType = ControlData.DisplayType.P;
            data.states = new ControlData.State[] { new ControlData.State(0, "", "") };
        }

        public FileConfig FileInfo => _fileInfo;
    }
}
