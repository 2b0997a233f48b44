using System.Drawing;
using System.Windows.Forms;
using MBView;
using ModBusPlusComponent;
using Modbus_Poll_CS.Layouts;

namespace Modbus_Poll_CS;

/// <summary>
/// Display mode for a plain number register of a description file: the value is shown as a
/// whole number and, for writable registers, clicking opens an editor prefilled with it.
/// </summary>
class DataDisplay : IDisplayMode
{
    private const int offset = 4;
    protected readonly RegisterInfo _info;
    private readonly string _description;

    public DataDisplay(RegisterInfo info)
    {
        _info = info;
        // Units go in front of the description, as SelectorDisplay shows them.
        _description = _info.Units != string.Empty ? $"({_info.Units}) {_info.Description}" : _info.Description;
    }

    protected virtual IControlsLayout Layout => DataLayout.Layout;

    /// <summary>
    /// The control that shows the live value; the file value is placed right after it.
    /// </summary>
    protected virtual Control ValueControl(RegisterControls controls) => controls.Value;

    private string GetToolTip()
    {
        var text = $"Рег. {_info.Address}";
        if (_info.IsRW && _info.Access != AccessLevel.Any) text += $"  ({_info.Access.AccessLevelToString()})";
        if (_info.HWAddr != string.Empty) text += $"\n({_info.HWAddr})";
        return text;
    }

    public virtual void Apply(RegisterControls controls)
    {
        controls.Layout = Layout;
        controls.CanClick = _info.IsRW;
        controls.ClearOnClick = false;
        controls.Value.BackColor = _info.IsRW ? SystemColors.ControlLightLight : SystemColors.Control;
        controls.Index.Text = _info.Name;
        controls.Description.Text = _description;
        controls.ToolTip = GetToolTip();
        controls.CompareToolTip = null;
    }

    public virtual void Blank(RegisterControls controls)
    {
        controls.Value.Text = "";
    }

    public void Compare(RegisterControls controls, RegisterInfo info)
    {
        // Only a file entry for the same register is compared.
        if (info is null || _info.Address.address != info.Address.address)
            return;

        // The file value of a T register sits between the live value and the description.
        if (info.Value != string.Empty && info.T)
        {
            var value = ValueControl(controls);
            controls.FileValue.Visible = true;
            controls.FileValue.Text = info.Value;
            controls.FileValue.Left = value.Right + offset;
            controls.FileValue.Width = value.Width;
            controls.FileValue.TextAlign = controls.Value.TextAlign;
            controls.Description.Left = controls.FileValue.Right + offset;
        }
        if (_info.Description != info.Description)
        {
            controls.Description.ForeColor = Color.Red;
            controls.CompareToolTip = "Описание в файле:\n" + info.Description;
        }
    }

    public void SetVisible(RegisterControls controls, bool state)
    {
        controls.Layout = state ? Layout : HiddenLayout.Layout;
    }

    protected virtual string Format(int value) => value.ToString();

    public virtual void ValueRead(RegisterControls controls, int value)
    {
        controls.Value.Text = Format(value);
        MarkFileValue(controls, controls.Value.Text);
    }

    /// <summary>
    /// A shown file value that differs from the live one is drawn red.
    /// </summary>
    protected static void MarkFileValue(RegisterControls controls, string shown)
    {
        if (controls.FileValue.Visible)
        {
            controls.FileValue.ForeColor = controls.FileValue.Text != shown ? Color.Red : SystemColors.ControlText;
        }
    }

    /// <summary>
    /// int.Parse throws on empty or non-numeric text; RegisterControls.ValueWrite reports it.
    /// </summary>
    protected virtual int Parse(string value) => int.Parse(value);

    public virtual ModBusPlus.WriteSingleEventArgs ValueWrite(RegisterControls controls, string value)
    {
        return new ModBusPlus.WriteSingleEventArgs
        {
            Value = Parse(value),
            Address = new BitAddress(_info.Address.address, -1)
        };
    }
}
