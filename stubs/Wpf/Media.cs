// Stand-in for WPF's System.Windows.Media and System.Windows.Media.Animation (PresentationCore), which Mono
// doesn't have: colours and brushes as values; an animation only names its end value (no clock runs here).
namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }

    public static class Colors
    {
        public static Color GhostWhite => Color.FromArgb(0xFF, 0xF8, 0xF8, 0xFF);
    }

    public abstract class Brush { }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public abstract class AnimationTimeline
    {
        public Duration Duration { get; set; }
    }

    public class DoubleAnimation : AnimationTimeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
    }
}
