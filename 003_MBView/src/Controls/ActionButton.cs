/*
 * Builds a picture-box button from a control definition that must have exactly one state. It shows
 * that state's text and image, and its page index is the monitor address minus one, so address 3
 * gives pageId 2.
 */
using System;
using System.Windows.Forms;

namespace MBView.Controls
{
    public class ActionButton: PictureBase
    {
        public readonly int pageId;

        public ActionButton(ControlData data) : base(data)
        {
            if (data.states.Length != 1)
            {
                throw new Exception("Action Button must be provided with 1 state");
            }
            Text = data.states[0].text;
            Image = ImageProvider.Provider[data.states[0].image];
            this.pageId = data.monitorAddress.address - 1;
        }
    }
}
