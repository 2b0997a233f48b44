/*
 * Turns a hex RGB string into an opaque Color, or returns the given default when the string does
 * not parse.
 */
using System.Drawing;
using System.Globalization;

namespace MBView
{
    public class Colors
    {
        public static Color ColorFromString(string colorS, Color defaultColor)
        {
            if(!uint.TryParse(colorS, NumberStyles.HexNumber, null, out uint rgb))
            {
                return defaultColor;
            }
            
            // OR-ing in the alpha byte makes "80FF0000" opaque red as well.
            return Color.FromArgb((int)rgb | unchecked((int)0xff000000));
        }
    }
}
