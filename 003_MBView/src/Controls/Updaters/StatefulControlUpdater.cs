/*
 * Binds one form control to register addresses taken from ControlData: visibility, monitor and
 * write. The base constructor picks a value handler, attaches a click handler for the write mode
 * and builds a register tooltip. On each poll, Update takes the address-to-value snapshot, hides
 * the control when its visibility bit is clear, and otherwise refreshes the handler and passes the
 * monitored value to the subclass hook. Writes are not sent here; they are raised through
 * OnWriteValue for a subscriber to carry out.
 */
using ModBusPlusComponent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using static ModBusPlusComponent.ModBusPlus;

namespace MBView.Controls.Updaters
{
    /// <summary>
    /// Indexes reports the register addresses an updater reads or writes, and Update expects a
    /// snapshot keyed by such addresses.
    /// </summary>
    public interface IControlUpdater : IDisposable
    {
        int[] Indexes { get; }

        event EventHandler<WriteSingleEventArgs> OnWriteValue;
        void Update(Dictionary<int, int> data);

        Control Control { get; }
    }

    public abstract class AStatefulControlUpdater : IControlUpdater
    {
        /// <summary>
        /// Starts false so that the constructor's SetVisible(true) is not skipped by the equality
        /// check and actually reaches OnSetVisibility.
        /// </summary>
        protected bool _isVisible = false;
        protected readonly ControlData _data;
        protected Control _control;
        protected ScrollableToolTip _tooltip;
        protected readonly BitAddress _visibilityAddress;
        protected IValueHandler _valueHandler;
        protected readonly BitAddress _writeAddress;
        protected readonly BitAddress _monitorAddress;
        protected readonly View _view;
        protected readonly EventHandler _clickHandler;
        /// <summary>
        /// The value last shown in the tooltip; -1 means it still shows the text built at
        /// construction, which has no value line.
        /// </summary>
        private int _tooltipValue = -1;

        /// <summary>
        /// Write invokes this delegate without a null check, so a subscriber must be attached
        /// before any write handler fires.
        /// </summary>
        public EventHandler<WriteSingleEventArgs> OnWriteValue;

        event EventHandler<WriteSingleEventArgs> IControlUpdater.OnWriteValue
        {
            add { OnWriteValue += value; }
            remove { OnWriteValue -= value; }
        }

        public AStatefulControlUpdater(View view, ControlData data, Control control)
        {
            _view = view;
            _data = data;
            _control = control;
            // GetTooltip returns null when no address is configured, and then no tooltip object is
            // created.
            if (view.DisplayTooltips)
            {
                var tooltip = GetTooltip();
                if (tooltip != null)
                {
                    var t = new ScrollableToolTip(ScrollableToolTip.maxLines);
                    t.SetToolTip(control, tooltip);
                    _tooltip = t;
                }
            }

            _visibilityAddress = data.visibilityAddress;
            _monitorAddress = data.monitorAddress;
            _writeAddress = data.writeAddress;

            if (data.valueDisplayType == ControlData.ValueDisplayType.B2)
            {
                _valueHandler = new ValueHandlers.DoubleBitValueHandler(_writeAddress, _monitorAddress);
            }
            else
            {
                _valueHandler = new ValueHandlers.DefaultValueHandler(_writeAddress, _monitorAddress);
            }
            
            // A BitAddress converts to true when an address is set. Without a write mode and a
            // write address no click handler is attached, and G and A display types are disabled.
            if (_data.writeMode != ControlData.WriteMode.None && _writeAddress)
            {
                _clickHandler = GetEventHandler(_data.writeMode);
                _control.Click += _clickHandler;
            }
            else
            {
                switch (_data.displayType)
                {
                    case ControlData.DisplayType.G:
                    case ControlData.DisplayType.A:
                        _control.Enabled = false;
                        break;
                }
            }
            // Makes the control visible before the first poll; a visibility bit can hide it later
            // in Update.
            SetVisible(true);
        }

        private string GetTooltip(int value = -1)
        {
            // The write address wins whenever it is set, and the monitor address is the fallback.
            // For example, with monitor 40 and no write address, this line picks the unset write
            // address and the next line falls back to 40.
            var addr = _data.monitorAddress == _data.writeAddress ? _data.monitorAddress : _data.writeAddress;
            addr = addr ? addr : _data.monitorAddress;
            addr = addr ? addr : _data.writeAddress;
            if (!addr) return null;

            var sb = new StringBuilder();
            sb.Append(string.Format("Рег. {0}", addr));
            var regInfo = _data.regInfo;
            if (regInfo != null)
            {
                // The access level suffix appears only for read-write registers whose level
                // differs from the default Any.
                if (regInfo.IsRW && regInfo.Access != AccessLevel.Any)
                {
                    sb.Append($"  ({Utilities.AccessLevelToString(regInfo.Access)})");
                }
                // -1 marks the construction-time text, so a real value of -1 never gets a value
                // line.
                if (value != -1)
                {
                    sb.Append(string.Format("\nЗначение: {0}", value));
                }
                if (regInfo.HWAddr != string.Empty)
                {
                    sb.Append($"\n({regInfo.HWAddr})");
                }
                // A range with HasRange set is not shown on one line here; it is listed item by
                // item further down.
                if (regInfo.Range != string.Empty && !regInfo.HasRange)
                {
                    sb.Append($"\nДиапазон: {regInfo.Range}");
                }
                sb.Append('\n').Append(regInfo.Description);
            }
            else if (value != -1)
            {
                sb.Append(string.Format("\nЗначение: {0}", value));
            }
            // Combo controls get no value list in their tooltip.
            if (_data.displayType != ControlData.DisplayType.Combo)
            {
                if (addr.IsBit)
                {
                    sb.Append("\n0. Выкл\n1. Вкл");
                }
                else
                {
                    // Configured states are listed in value order once any of them has text.
                    // Otherwise each comma-separated part of the range gets its own line; for
                    // example, "0 - stop, 1 - run" gives two lines.
                    if (_data.states != null && _data.states.Any(s => !string.IsNullOrEmpty(s.text)))
                    {
                        foreach (var state in _data.states.OrderBy(s => s.value))
                        {
                            sb.Append('\n').Append(state.value).Append(". ").Append(state.text);
                        }
                    }
                    else if (regInfo != null && regInfo.HasRange)
                    {
                        foreach (var s in regInfo.Range.Split(','))
                        {
                            sb.Append('\n').Append(s.Trim());
                        }

                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Virtual so that a subclass can replace the handler. Unknown modes throw, but the
        /// constructor calls this only when the mode is not None.
        /// </summary>
        protected virtual EventHandler GetEventHandler(ControlData.WriteMode mode)
        {
            switch (mode)
            {
                case ControlData.WriteMode.Zero: return WriteZeroEventHandler;
                case ControlData.WriteMode.One: return WriteOneEventHandler;
                case ControlData.WriteMode.Invert: return InvertValueEventHandler;
                case ControlData.WriteMode.Analog: return HandleAnalogInput;
                case ControlData.WriteMode.Digital: return HandleDigitalInput;
                case ControlData.WriteMode.Value: return WriteValueEventHandler;
                case ControlData.WriteMode.Increment: return WriteIncrementedValueHandler;
                case ControlData.WriteMode.Decrement: return WriteDecrementedValueHandler;
                default: throw new Exception($"Unacceptable write mode {mode}");
            }
        }

        protected void Write(WriteMode mode, int value)
        {
            OnWriteValue(this, new WriteSingleEventArgs
            {
                Mode = mode,
                Address = _writeAddress,
                Value = value
            });
        }

        /// <summary>
        /// Increment, decrement and value writes all send the configured _data.value and differ
        /// only in the mode.
        /// </summary>
        private void WriteIncrementedValueHandler(object sender, EventArgs e)
        {
            Write(WriteMode.Increment, _data.value);
        }

        private void WriteDecrementedValueHandler(object sender, EventArgs e)
        {
            Write(WriteMode.Decrement, _data.value);
        }

        private void WriteValueEventHandler(object sender, EventArgs e)
        {
            Write(WriteMode.Overwrite, _data.value);
        }

        private void WriteZeroEventHandler(object sender, EventArgs e)
        {
            Write(WriteMode.SingleBit, 0);
        }

        private void WriteOneEventHandler(object sender, EventArgs e)
        {
            // Both the zero and the one handlers use SingleBit mode and differ only in the value they
            // send.
            Write(WriteMode.SingleBit, 1);
        }

        private void InvertValueEventHandler(object sender, EventArgs e)
        {
            Write(WriteMode.Invert, 0);
        }

        private void HandleInput(RegisterInputForm.InputType type)
        {
            // The input form opens unless the register info sets the access level to None, and the
            // current monitored value is passed as its starting value.
            if (_data.regInfo == null || (_data.regInfo != null && _data.regInfo.Access != AccessLevel.None))
            {
                _view.CreateInputForm(_valueHandler.ValueAtMonitorAddress, _data, type);
            }
        }

        private void HandleAnalogInput(object sender, EventArgs e)
            => HandleInput(RegisterInputForm.InputType.Analog);

        private void HandleDigitalInput(object sender, EventArgs e)
            => HandleInput(RegisterInputForm.InputType.Digital);

        public bool IsVisibilityControlledByBit => _visibilityAddress;

        /// <summary>
        /// Unset addresses (-1) are dropped, but duplicates stay. For example, with no visibility
        /// address and both monitor and write at 40, the result is [40, 40].
        /// </summary>
        public int[] Indexes => new BitAddress[] { _visibilityAddress, _monitorAddress, _writeAddress }
            .Select(a => a.address)
            .Where(v => v != -1)
            .ToArray();

        public Control Control => _control;

        /// <summary>
        /// Visibility is checked first. A hidden control returns before the value handler runs, so
        /// its value and tooltip stay stale until it shows again.
        /// </summary>
        public void Update(Dictionary<int, int> data)
        {
            if (IsVisibilityControlledByBit)
            {
                var v = GetValue(data, _visibilityAddress) != 0;
                SetVisible(v);
                if (!v) return;
            }
            _valueHandler.UpdateValue(data);
            var value = _valueHandler.ValueAtMonitorAddress;
            // The handler is refreshed even without a monitor address, but the hook and tooltip
            // change only when one is set.
            if (_monitorAddress)
            {
                OnValueUpdated(value);

                // The tooltip is rebuilt only when the value changes and the tooltip is active,
                // not on every poll.
                if (_tooltipValue != value && _tooltip != null && _tooltip.Active)
                {
                    _tooltip.SetToolTip(_control, GetTooltip(value));
                    _tooltipValue = value;
                }
            }
        }

        /// <summary>
        /// Repeated calls with the same state are ignored, so subclasses see only real changes.
        /// </summary>
        private void SetVisible(bool visible)
        {
            if (_isVisible == visible) return;

            _isVisible = visible;
            OnSetVisibility(visible);
        }
        protected abstract void OnSetVisibility(bool state);
        protected abstract void OnValueUpdated(int value);

        /// <summary>
        /// A missing address reads as 0, so a visibility address that is absent from the snapshot
        /// hides the control.
        /// </summary>
        public int GetValueByAddress(Dictionary<int, int> data, int address)
        {
            if (!data.TryGetValue(address, out var buff))
            {
                return 0;
            }
            return buff;
        }

        public int GetValue(Dictionary<int, int> data, BitAddress address)
        {
            return address.GetValue(GetValueByAddress(data, address.address));
        }

        /// <summary>
        /// Update must not be called after Dispose, since it dereferences _valueHandler, which is
        /// set to null here.
        /// </summary>
        public virtual void Dispose()
        {
            _tooltip?.RemoveAll();
            if (_clickHandler != null)
            {
                _control.Click -= _clickHandler;
            }
            _tooltip = null;
            _control = null;
            _valueHandler = null;
        }
    }
}
