/*
 * Holds the labels that show a model's name, model, software and extra texts, fills or clears them
 * from a scan file, and colors them red where they differ from another instance's labels.
 * CompareWith compares the current label text, so both sides should be filled by SetInfo first;
 * ResetColors undoes the marking.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Modbus_Poll_CS
{
    class ModelInfoTexts
    {
        private readonly Label _name, _model, _sw;
        private readonly Label[] _texts;
        public ModelInfoTexts(Label name, Label model, Label sw, Label[] texts)
        {
            _name = name;
            _model = model;
            _sw = sw;
            _texts = texts;
        }

        public void SetInfo(MBScanFileInfo info)
        {
            _name.Text = info.Name;
            _model.Text = info.Model;
            _sw.Text = info.SW;
            for (int i = 0; i < _texts.Length; i++)
            {
                // A null Texts leaves every extra label empty; otherwise Texts needs at least as
                // many entries as there are labels.
                _texts[i].Text = info.Texts?[i];
            }
        }

        public void Clear()
        {
            _name.Text = null;
            _model.Text = null;
            _sw.Text = null;
            for (int i = 0; i < _texts.Length; i++)
            {
                _texts[i].Text = null;
            }
        }

        private static void MatchTexts(Label t1, Label t2, Color c1, Color c2)
        {
            t1.ForeColor = t1.Text == t2.Text ? c1 : c2;
        }

        private static void MarkLabel(Label t1, Label t2)
        {
            MatchTexts(t1, t2, SystemColors.ControlText, Color.Red);
        }

        public void CompareWith(ModelInfoTexts other)
        {
            MarkLabel(_name, other._name);
            MarkLabel(_model, other._model);
            MarkLabel(_sw, other._sw);
            // The loop stops at the shorter label array, leaving any extra labels uncolored; only
            // this instance's labels are recolored.
            for (int i = 0; i < _texts.Length && i < other._texts.Length; i++)
            {
                MarkLabel(_texts[i], other._texts[i]);
            }
        }

        public void ResetColors()
        {
            _name.ForeColor = SystemColors.ControlText;
            _model.ForeColor = SystemColors.ControlText;
            _sw.ForeColor = SystemColors.ControlText;
            for (int i = 0; i < _texts.Length; i++)
            {
                _texts[i].ForeColor = SystemColors.ControlText;
            }
        }
    }
}
