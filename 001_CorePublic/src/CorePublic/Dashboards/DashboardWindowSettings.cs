using System;
using System.Drawing;
using GH_IO.Serialization;

namespace RENLAVIA.CorePublic.Dashboards;

/// <summary>
/// Settings that control the appearance of the standalone dashboard panel window.
/// Serializble via GH_IWriter/GH_IReader so it round-trips through .gh files
/// and can be shared across multiple dashboard components.
/// </summary>
public class DashboardWindowSettings
{
    /// <summary>Background RGBA color of the panel window (semi-transparent).</summary>
    public Color PanelBackgroundColor { get; set; } = Color.FromArgb(140, 0, 0, 0);

    /// <summary>Window alpha when the dashboard window loses focus (0-255).</summary>
    public int PanelInactiveAlpha { get; set; } = 40;

    /// <summary>Serializes settings to the GH_IO writer chunk.</summary>
    public void Write(GH_IWriter writer)
    {
        // Stored as one packed ARGB int, so alpha round-trips together with RGB.
        writer.SetInt32("WinBgArgb", PanelBackgroundColor.ToArgb());
        writer.SetInt32("WinInactiveAlpha", PanelInactiveAlpha);
    }

    /// <summary>Deserializes settings from the GH_IO reader chunk.</summary>
    public void Read(GH_IReader reader)
    {
        // Starts from the current value, so files without this key keep the existing or default
        // colour.
        int bgArgb = PanelBackgroundColor.ToArgb();
        if (reader.TryGetInt32("WinBgArgb", ref bgArgb))
            PanelBackgroundColor = Color.FromArgb(bgArgb);

        int alpha = PanelInactiveAlpha;
        if (reader.TryGetInt32("WinInactiveAlpha", ref alpha))
            PanelInactiveAlpha = Math.Clamp(alpha, 0, 255);
    }
}
