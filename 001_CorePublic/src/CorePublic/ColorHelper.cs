/*
 * Hands out colours from a fixed ten-colour palette, one per call, cycling through a static
 * position that all callers share.
 */
using System.Drawing;

namespace RENLAVIA.CorePublic;

public static class ColorHelper
{
    // distinct, readable bar colours, handed out in turn
    private static readonly Color[] palette =
    {
        Color.FromArgb(79, 129, 189), Color.FromArgb(192, 80, 77), Color.FromArgb(155, 187, 89),
        Color.FromArgb(128, 100, 162), Color.FromArgb(75, 172, 198), Color.FromArgb(247, 150, 70),
        Color.FromArgb(44, 77, 117), Color.FromArgb(119, 44, 42), Color.FromArgb(95, 117, 48),
        Color.FromArgb(182, 87, 8),
    };
    private static int next;

    public static Color GetNextColor()
    {
        // The index is incremented after it is used, so the first call gives entry 0, the tenth
        // gives entry 9 and the eleventh wraps back to entry 0.
        return palette[next++ % palette.Length];
    }
}
