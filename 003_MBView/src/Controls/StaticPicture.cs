/*
 * Picture box that shows the first state's image, set once at construction; further states are
 * ignored, and having no state throws.
 */
using System;

namespace MBView.Controls
{
    public class StaticPicture: PictureBase
    {
        public StaticPicture(ControlData data) : base(data)
        {
            if (data.states.Length < 1) {
                throw new ArgumentException("Static picture expects 1 state");
            }
            Image = ImageProvider.Provider[data.states[0].image];
        }
    }
}
