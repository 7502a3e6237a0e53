/*
 * Holds fixed opaque RGB colours, each created once and exposed as a read-only static property.
 */
using System.Drawing;

namespace XlInterface.Constants
{
    public static class ColorLibrary
    {
        public static Color CommentColor { get; } = Color.FromArgb(255, 255, 225);

        public static Color ModelCheckGreen { get; } = Color.FromArgb(198, 239, 206);

        public static Color ModelCheckRed { get; } = Color.FromArgb(255, 199, 206);
    }
}
