/*
 * Base row binding one RegisterInfo to a slot of register widgets. The display mode is picked once
 * from the register description and cached, so every Apply hands the same IDisplayMode instance to
 * whichever controls the row is drawn into. ValueChanged feeds polled values and may hide the row,
 * and the CSV methods format the value through the register info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MBView;
using System.Windows.Forms;

namespace Modbus_Poll_CS.Rows {
    internal class PageRegisterRow : IRowDisplay {
        protected readonly RegisterInfo _info;
        private IDisplayMode _mode;
        private bool _active = true;

        public PageRegisterRow(RegisterInfo info) {
            _info = info;
        }

        /// <summary>
        /// Created on first use and then kept; subclasses change the choice by overriding
        /// GetDisplayMode.
        /// </summary>
        protected IDisplayMode Mode => _mode = _mode ?? GetDisplayMode();

        public bool Active => _active;

        /// <summary>
        /// First match wins: message list, then value range, then binary, else plain data; message
        /// entries become key:text selector items.
        /// </summary>
        public virtual IDisplayMode GetDisplayMode() {
            if (_info.Messages != null) {
                return new SelectorDisplay(_info,
                    _info.Messages.Select(kv => $"{kv.Key}:{kv.Value.AsString()}").ToArray());
            }

            if (_info.HasRange) {
                return new SelectorDisplay(_info);
            }

            if (_info.IsBinary) {
                return new BinaryDisplay(_info);
            }

            return new DataDisplay(_info);
        }

        public void Apply(RegisterControls controls, List<RegisterInfo> infos) {
            controls.Index.Text = _info.Address.address.ToString();
            controls.Display = Mode;
        }

        public void ValueChanged(RegisterControls controls, Dictionary<int, int> values) {
            if (_info.IsVisibilityControlledByAddress) {
                // The controlling register must be in values or the lookup throws; its value after
                // VisibilityAddress.GetValue decides visibility, and 0 hides the row, marks it
                // inactive and skips the value update.
                int value = values[_info.VisibilityAddress.address];
                if (_info.VisibilityAddress.GetValue(value) == 0) {
                    controls.Display.SetVisible(controls, false);
                    _active = false;
                    return;
                }

                controls.Display.SetVisible(controls, true);
                _active = true;
            }

            int index = _info.Address.address;
            if (!values.ContainsKey(index)) {
                throw new Exception($"Couldnt find value for register {index}");
            }

            controls.ValueRead(values[index]);
        }

        public virtual string ToCSV(Dictionary<int, int> values) {
            int index = _info.Address.address;
            if (!values.ContainsKey(index)) {
                throw new Exception($"Couldnt find value for register {index}");
            }

            int value = values[index];
            // Binary registers are written as Utilities.FormatBinary text, others as decimal.
            string val = _info.IsBinary ? Utilities.FormatBinary(value) : value.ToString();

            return _info.ToCSV(val);
        }

        public virtual string ToCSV() {
            return _info.ToCSV();
        }

        public RegisterInfo GetInfo() {
            return _info;
        }

        public void Blank(RegisterControls controls) {
            controls.Blank();
        }
    }
}
