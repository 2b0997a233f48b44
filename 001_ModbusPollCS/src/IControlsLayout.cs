/*
 * Contracts that drive each row of register widgets. An IControlsLayout arranges a
 * RegisterControls group; an IDisplayMode shows a polled value, turns typed text into a
 * single-register write request, compares against another RegisterInfo, and blanks or hides the
 * row; an IRowDisplay binds one register description to the controls, feeds them values and
 * exports CSV.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using MBView;
using ModBusPlusComponent;

namespace Modbus_Poll_CS {
    public interface IControlsLayout {
        void ApplyLayout(RegisterControls controls);
    }

    public interface IDisplayMode {
        void Apply(RegisterControls controls);
        void ValueRead(RegisterControls controls, int value);
        ModBusPlus.WriteSingleEventArgs ValueWrite(RegisterControls controls, string value);
        void Compare(RegisterControls controls, RegisterInfo info);
        void Blank(RegisterControls controls);
        void SetVisible(RegisterControls controls, bool state);
    }

    public interface IRowDisplay {
        bool Active { get; }
        void Apply(RegisterControls controls, List<RegisterInfo> infos);
        void ValueChanged(RegisterControls controls, Dictionary<int, int> values);
        string ToCSV(Dictionary<int, int> values);
        string ToCSV();
        RegisterInfo GetInfo();
        void Blank(RegisterControls controls);
    }
}
