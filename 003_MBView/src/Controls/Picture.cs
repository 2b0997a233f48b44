/*
 * Displays the image chosen by a state value, and steps through animation frames when the same
 * value is set repeatedly. The constructor turns each state into a list of image paths keyed by
 * its value. GetCurImage tracks the last value and the current frame index. SetState loads the
 * chosen path, or hides the control when the path is empty.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LinqExtensions;

namespace MBView.Controls
{
    public class Picture : PictureBase
    {
        private static readonly string[] Postfixes = {"a", "b", "c"};
        private int _curImageIndex;
        private readonly Dictionary<int, string[]> _idToImages;
        private int _prevState = -1;

        public Picture(ControlData data) : base(data)
        {
            // An image ending in "a.png" becomes a three-frame animation: for "fana.png" the
            // frames are fana.png, fanb.png and fanc.png.
            _idToImages = data.states.Select(s => {
                if (s.image.EndsWith("a.png")) {
                    var baseImagePath = s.image.Substring(0, s.image.Length - 5);
                    return (s.value, Postfixes.Select(p => baseImagePath + p + ".png").ToArray());
                }
                return (s.value, new []{s.image});
            }).ToDictionary();
        }

        /// <summary>
        /// Repeating a value advances one frame, and a new value restarts at frame 0; value 1
        /// mapped to fana, fanb and fanc gives fana, fanb, fanc, fana over four calls.
        /// </summary>
        private string GetCurImage(int i)
        {
            if (i != _prevState)
            {
                _prevState = i;
                _curImageIndex = 0;
            }
            else
            {
                ++_curImageIndex;
            }
            // A value with no state yields the provider's error image path.
            if (!_idToImages.TryGetValue(i, out var images))
            {
                return ImageProvider.ErrorImagePath;
            }
            if (_curImageIndex >= images.Length)
            {
                _curImageIndex = 0;
            }
            return images[_curImageIndex];
        }

        public void SetState(int i)
        {
            var newImage = GetCurImage(i);
            if (newImage != "")
            {
                Image = ImageProvider.Provider[newImage];
                Visible = true;
            }
            else
            {
                Image = null;
                Visible = false;
            }
        }
    }
}
