using System.Drawing;

namespace LINK.CorePublic.Utilities.Colors
{
    public static class ColorExtensions
    {
        // linear blend of every channel: t = 0 gives this colour, t = 1 gives the other
        public static Color Interpolate(this Color color, Color other, double t)
        {
            int Blend(int from, int to) => (int)Math.Round(from + (to - from) * t);
            return Color.FromArgb(Blend(color.A, other.A), Blend(color.R, other.R), Blend(color.G, other.G), Blend(color.B, other.B));
        }
    }
}
