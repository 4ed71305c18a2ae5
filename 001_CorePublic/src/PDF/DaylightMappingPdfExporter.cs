/*
 * Renders a list of source-to-target mapping items as a paginated PDF with two columns and curved
 * wires between them. Export first turns the items into two laid-out columns: sources grouped by
 * SourceGroupKey on the left, and targets grouped by TargetCategory on the right. It then builds
 * wire connections by matching items to column entries. Every page draws the same layout shifted
 * up by one page of content height, clipped between header and footer, so a tall column continues
 * across pages. All layout uses unshifted Y values from zero, and the page offset is applied only
 * at draw time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PdfSharp.Snippets.Font;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Fonts;

namespace RENLAVIA.CorePublic.Pdf;

/// <summary>
/// Wire item for Daylight Mapping PDF export.
/// All fields are flat strings, with SourceGroupKey and LayerColorHex explicitly passed by the Host.
/// Host performs final partitioning for paging — Client does not need to know page structure.
/// </summary>
public record DaylightMappingWireItem(
    string SourceLabel,
    string SourceGroupKey,
    bool IsGlass,
    string TargetLayerFull,
    string TargetLayerShort,
    string TargetCategory,
    string LayerColorHex);

/// <summary>
/// Exports the Daylight Mapping as a multi-page PDF.
/// Pairing: Client sends WireItem[] via bridge; Host performs grouping + positioning + drawing.
/// Font: falls back to a failsafe font resolver for cross-platform support.
/// </summary>
public static class DaylightMappingPdfExporter
{
    private static readonly XColor OpaqueWireColor = XColor.FromArgb(160, 168, 158);
    private static readonly XColor GlassWireColor = XColor.FromArgb(125, 181, 163);
    private static readonly XColor DefaultBoxColor = XColor.FromArgb(245, 244, 240);
    private static readonly XColor HeaderColor = XColor.FromArgb(80, 80, 80);
    private static readonly XColor GroupColor = XColor.FromArgb(136, 136, 136);
    private static readonly XColor TextColor = XColor.FromArgb(40, 40, 40);
    private static readonly XColor FooterColor = XColor.FromArgb(160, 160, 160);

    private const double PageWidth = 595.28;
    private const double PageHeight = 841.89;
    private const double Margin = 40;
    private const double HeaderHeight = 50;
    private const double FooterHeight = 25;
    private const double BoxWidth = 180;
    private const double BoxHeight = 18;
    private const double BoxMarginY = 3;
    private const double GroupHeaderHeight = 22;
    private const double FontSize = 8;
    private const double HeaderFontSize = 14;
    private const double GroupFontSize = 9;
    /// <summary>
    /// The wire band spans the gap between the columns. The left boxes end at Margin + BoxWidth =
    /// 220, so wires start 4 points later at 224. The right boxes start at PageWidth - Margin -
    /// BoxWidth = 375.28, so wires end 4 points earlier at 371.28.
    /// </summary>
    private const double WireColumnLeft = 224;
    private const double WireColumnRight = 371.28;
    private const double WireColumnWidth = WireColumnRight - WireColumnLeft;

    public static void Export(string filePath, List<DaylightMappingWireItem> items, string profileName, string? dateString = null)
    {
        // A null or empty list returns without creating or writing any file.
        if (items == null || items.Count == 0) return;

        // Ensure fallback font resolver is set
        if (PdfSharp.Capabilities.Build.IsCoreBuild && GlobalFontSettings.FontResolver == null)
        {
            GlobalFontSettings.FontResolver = new FailsafeFontResolver();
        }

        if (dateString == null) dateString = DateTime.Now.ToString("yyyy-MM-dd");

        var leftEntries = BuildLeftEntries(items);
        var rightEntries = BuildRightEntries(items);
        // Connections store indices into these two lists, so both lists must stay unchanged after
        // this call.
        var connections = BuildConnections(items, leftEntries, rightEntries);

        double topY = Margin + HeaderHeight;
        double bottomY = PageHeight - Margin - FooterHeight;
        // With these constants the content band per page is (841.89 - 40 - 25) - (40 + 50) =
        // 686.89 points.
        double pageContentLimit = bottomY - topY;

        double leftHeight = CalculateColumnHeight(leftEntries);
        double rightHeight = CalculateColumnHeight(rightEntries);
        double totalContentHeight = Math.Max(leftHeight, rightHeight);
        // The taller column decides the page count. For example, 1500 points of content gives 1500
        // / 686.89 ≈ 2.18, rounded up to 3 pages. Empty columns still give one page.
        int totalPages = Math.Max(1, (int)Math.Ceiling(totalContentHeight / pageContentLimit));

        using var doc = new PdfDocument();
        doc.Info.Title = FormattableString.Invariant($"Daylight Mapping — {profileName}");
        doc.Info.Author = "Nordvik Studio";

        for (int pageIdx = 0; pageIdx < totalPages; pageIdx++)
        {
            var page = doc.AddPage();
            page.Width = XUnit.FromPoint(PageWidth);
            page.Height = XUnit.FromPoint(PageHeight);

            // Each page gets its own graphics context, which is disposed at the end of the loop
            // iteration before the next page is added.
            using var gfx = XGraphics.FromPdfPage(page);

            // Page n shows layout Y values from n × 686.89 onward. Subtracting this offset moves
            // them into the page's content band.
            double yOffset = pageIdx * pageContentLimit;

            DrawHeader(gfx, profileName, dateString, pageIdx + 1, totalPages);

            double contentTop = topY;
            double clipTop = topY;
            double clipBottom = bottomY;

            var clip = gfx.Save();
            // Clipping to the band between header and footer lets entries that straddle a page
            // break be cut off cleanly, instead of drawing over the header or footer.
            gfx.IntersectClip(new XRect(0, clipTop, PageWidth, clipBottom - clipTop));

            DrawColumn(gfx, leftEntries, Margin, contentTop, yOffset, clipTop, clipBottom, items, true);
            DrawColumn(gfx, rightEntries, PageWidth - Margin - BoxWidth, contentTop, yOffset, clipTop, clipBottom, items, false);

            DrawWires(gfx, connections, leftEntries, rightEntries, contentTop, yOffset, clipTop, clipBottom);
            // The clip is restored before the footer is drawn, because the footer lies below
            // bottomY and would otherwise be clipped away.
            gfx.Restore(clip);

            DrawFooter(gfx, pageIdx + 1, totalPages);
        }

        doc.Save(filePath);
    }

    private static void DrawHeader(XGraphics gfx, string profileName, string dateString, int pageNum, int totalPages)
    {
        var titleFont = new XFont("Arial", HeaderFontSize, XFontStyleEx.Bold);
        var subtitleFont = new XFont("Arial", FontSize, XFontStyleEx.Regular);

        gfx.DrawString("Daylight Mapping", titleFont, new XSolidBrush(HeaderColor),
            new XRect(Margin, Margin, PageWidth - 2 * Margin, 20), XStringFormats.TopLeft);

        // The profile name and the date share one row 18 points below the top margin. The name is
        // left-aligned and the date is right-aligned in the same rectangle.
        gfx.DrawString(profileName, new XFont("Arial", 10, XFontStyleEx.Regular), new XSolidBrush(GroupColor),
            new XRect(Margin, Margin + 18, PageWidth - 2 * Margin, 16), XStringFormats.TopLeft);

        gfx.DrawString(dateString, subtitleFont, new XSolidBrush(FooterColor),
            new XRect(Margin, Margin + 18, PageWidth - 2 * Margin, 16), XStringFormats.TopRight);

        var linePen = new XPen(XColor.FromArgb(200, 200, 200), 0.5);
        // The divider is drawn at 40 + 50 - 6 = 84, just above where the content band starts at
        // 90.
        double lineY = Margin + HeaderHeight - 6;
        gfx.DrawLine(linePen, Margin, lineY, PageWidth - Margin, lineY);
    }

    private static void DrawFooter(XGraphics gfx, int pageNum, int totalPages)
    {
        var footerFont = new XFont("Arial", 7, XFontStyleEx.Regular);
        string footer = FormattableString.Invariant($"Page {pageNum} / {totalPages}  —  Nordvik Studio");
        // The footer text sits at 841.89 - 40 - 10 = 791.89, which is below the content band's
        // bottom of 776.89.
        gfx.DrawString(footer, footerFont, new XSolidBrush(FooterColor),
            new XRect(Margin, PageHeight - Margin - 10, PageWidth - 2 * Margin, 10), XStringFormats.TopRight);
    }

    private static void DrawColumn(XGraphics gfx, List<ColumnEntry> entries, double left, double contentTop,
        double yOffset, double clipTop, double clipBottom, List<DaylightMappingWireItem> items, bool isLeft)
    {
        var font = new XFont("Arial", FontSize, XFontStyleEx.Regular);
        var groupFont = new XFont("Arial", GroupFontSize, XFontStyleEx.Bold);

        // Build key → LayerColorHex map from items for this column
        var keyToColor = new Dictionary<string, string>();
        foreach (var item in items)
        {
            if (string.IsNullOrWhiteSpace(item.LayerColorHex)) continue;
            string colorKey = isLeft ? item.SourceLabel : item.TargetLayerFull;
            keyToColor.TryAdd(colorKey, item.LayerColorHex);
        }

        foreach (var entry in entries)
        {
            double yInPage = contentTop + entry.Y - yOffset;
            // An entry is skipped only when it lies wholly above or wholly below the band. For
            // example, on page 2 an entry at Y 700 lands at 90 + 700 - 686.89 = 103.11.
            if (yInPage + entry.Height < clipTop) continue;
            if (yInPage > clipBottom) continue;

            if (entry.IsGroupHeader)
            {
                gfx.DrawString(entry.Label, groupFont, new XSolidBrush(GroupColor),
                    new XRect(left + 4, yInPage + 6, BoxWidth - 8, 16), XStringFormats.TopLeft);
            }
            else
            {
                string colorStr = keyToColor.GetValueOrDefault(entry.Key, "");
                // An alpha of 102 out of 255 gives 40% opacity. Entries with no color, or a color
                // that cannot be parsed, fall back to DefaultBoxColor.
                var fillColor = TryParseColor(colorStr, alpha: 102); // ~40% opacity

                // The box is 18 points tall, while the entry's Height is 21, so a 3-point gap is
                // left below each box.
                var boxRect = new XRect(left, yInPage, BoxWidth, BoxHeight);
                gfx.DrawRoundedRectangle(new XSolidBrush(fillColor), boxRect, new XSize(3, 3));

                string displayText = TruncateText(entry.Label, font, BoxWidth - 12);
                gfx.DrawString(displayText, font, new XSolidBrush(TextColor),
                    new XRect(left + 6, yInPage, BoxWidth - 12, BoxHeight), XStringFormats.CenterLeft);
            }
        }
    }

    private static void DrawWires(XGraphics gfx, List<(int li, int ri, bool isGlass)> connections,
        List<ColumnEntry> leftEntries, List<ColumnEntry> rightEntries,
        double contentTop, double yOffset, double clipTop, double clipBottom)
    {
        foreach (var (li, ri, isGlass) in connections)
        {
            var leftE = leftEntries[li];
            var rightE = rightEntries[ri];

            // Each wire attaches to the vertical middle of its box, BoxHeight / 2 = 9 points below
            // the entry's Y.
            double y1 = contentTop + leftE.Y + BoxHeight / 2 - yOffset;
            double y2 = contentTop + rightE.Y + BoxHeight / 2 - yOffset;

            // A wire is culled only when both ends fall on the same side outside the band. A wire
            // that crosses a page break is drawn and then clipped.
            if (y1 < clipTop && y2 < clipTop) continue;
            if (y1 > clipBottom && y2 > clipBottom) continue;

            var wireColor = isGlass ? GlassWireColor : OpaqueWireColor;
            var wirePen = new XPen(wireColor, 1.0) { LineCap = XLineCap.Round };

            // The midpoint is 224 + 147.28 / 2 = 297.64. Both control points sit at this X, giving
            // an S-curve that leaves and enters horizontally.
            double midX = WireColumnLeft + WireColumnWidth / 2;

            var path = new XGraphicsPath();
            path.AddBezier(
                new XPoint(WireColumnLeft, y1),
                new XPoint(midX, y1),
                new XPoint(midX, y2),
                new XPoint(WireColumnRight, y2));

            gfx.DrawPath(wirePen, path);
        }
    }

    // ──── Layout Builders ────

    private record ColumnEntry(string Key, string Label, bool IsGroupHeader, double Y, double Height);

    /// <summary>
    /// Build left column entries: source SourceGroupKey → SourceLabel.
    /// Groups come pre-labeled from the Client — Host only needs to partition/sort:
    ///   - Group by SourceGroupKey
    ///   - Sort groups by SourceGroupKey
    ///   - Unique sources within each group sorted by SourceLabel
    ///   - Position items with group headers
    /// </summary>
    private static List<ColumnEntry> BuildLeftEntries(List<DaylightMappingWireItem> items)
    {
        var entries = new List<ColumnEntry>();
        double y = 0;

        // Distinct is applied to the pair of label and group key. A SourceLabel that appears under
        // two group keys therefore yields one entry in each group.
        var sourceGroups = items
            .Select(i => (SourceLabel: i.SourceLabel, SourceGroupKey: i.SourceGroupKey))
            .Distinct()
            .GroupBy(x => x.SourceGroupKey)
            .OrderBy(g => g.Key);

        foreach (var group in sourceGroups)
        {
            entries.Add(new ColumnEntry(group.Key, group.Key, IsGroupHeader: true, Y: y, Height: GroupHeaderHeight));
            // For example, a group with three sources takes up 22 + 3 × 21 = 85 points, and the
            // next group's header starts at that Y.
            y += GroupHeaderHeight;

            var sourcesInGroup = group.OrderBy(x => x.SourceLabel);
            foreach (var source in sourcesInGroup)
            {
                string key = source.SourceLabel;
                entries.Add(new ColumnEntry(key, key, IsGroupHeader: false, Y: y, Height: BoxHeight + BoxMarginY));
                y += BoxHeight + BoxMarginY;
            }
        }

        return entries;
    }

    /// <summary>
    /// Build right column entries: target TargetCategory groups → TargetLayerShort items.
    /// Groups come pre-labeled from the Client — Host only needs to partition/sort:
    ///   - Group by TargetCategory
    ///   - Sort groups by TargetCategory
    ///   - Unique targets within each group sorted by TargetLayerShort
    ///   - Position items with group headers
    /// </summary>
    private static List<ColumnEntry> BuildRightEntries(List<DaylightMappingWireItem> items)
    {
        var entries = new List<ColumnEntry>();
        double y = 0;

        var targetGroups = items
            .Select(i => (TargetLayerFull: i.TargetLayerFull, TargetLayerShort: i.TargetLayerShort, TargetCategory: i.TargetCategory))
            .Distinct()
            .GroupBy(x => x.TargetCategory)
            .OrderBy(g => g.Key);

        foreach (var group in targetGroups)
        {
            entries.Add(new ColumnEntry(group.Key, group.Key, IsGroupHeader: true, Y: y, Height: GroupHeaderHeight));
            y += GroupHeaderHeight;

            var targetsInGroup = group.OrderBy(x => x.TargetLayerShort);
            foreach (var target in targetsInGroup)
            {
                string key = target.TargetLayerFull;
                string label = target.TargetLayerShort;
                entries.Add(new ColumnEntry(key, label, IsGroupHeader: false, Y: y, Height: BoxHeight + BoxMarginY));
                y += BoxHeight + BoxMarginY;
            }
        }

        return entries;
    }

    /// <summary>
    /// Build connections (wires) between left and right entries.
    /// Uses pre-computed SourceLabel and TargetLayerFull from WireItem —
    /// no fragile prefix matching needed.
    /// </summary>
    private static List<(int li, int ri, bool isGlass)> BuildConnections(
        List<DaylightMappingWireItem> items,
        List<ColumnEntry> leftEntries,
        List<ColumnEntry> rightEntries)
    {
        // Group headers are left out so that a group name equal to a label cannot be matched. If a
        // key appears more than once, TryAdd keeps the first index, so wires attach to that entry.
        var leftLookup = new Dictionary<string, int>();
        for (int i = 0; i < leftEntries.Count; i++)
        {
            if (!leftEntries[i].IsGroupHeader)
                leftLookup.TryAdd(leftEntries[i].Key, i);
        }

        var rightLookup = new Dictionary<string, int>();
        for (int i = 0; i < rightEntries.Count; i++)
        {
            if (!rightEntries[i].IsGroupHeader)
                rightLookup.TryAdd(rightEntries[i].Key, i);
        }

        var seenConnections = new HashSet<(string, string)>();
        var result = new List<(int, int, bool)>();

        foreach (var item in items)
        {
            var connKey = (item.SourceLabel, item.TargetLayerFull);
            // Duplicate source–target pairs yield one wire. The IsGlass value of the first such
            // item decides its color.
            if (!seenConnections.Add(connKey)) continue;

            // Pairs whose ends are not found in either lookup are skipped instead of throwing an
            // error.
            if (!leftLookup.TryGetValue(item.SourceLabel, out int li)) continue;
            if (!rightLookup.TryGetValue(item.TargetLayerFull, out int ri)) continue;

            result.Add((li, ri, item.IsGlass));
        }

        return result;
    }

    private static double CalculateColumnHeight(List<ColumnEntry> entries)
    {
        // Entries are appended with increasing Y, so the last entry's bottom edge is the column's
        // total height, including its trailing 3-point margin.
        if (entries.Count == 0) return 0;
        var last = entries[^1];
        return last.Y + last.Height;
    }

    private static XColor TryParseColor(string hex, byte alpha)
    {
        if (string.IsNullOrWhiteSpace(hex)) return DefaultBoxColor;
        try
        {
            // For example, "#FF8000" becomes "FF8000", which gives r = 255, g = 128 and b = 0 with
            // the given alpha. Strings of any other length fall through to the default color.
            hex = hex.TrimStart('#');
            if (hex.Length == 6)
            {
                int r = Convert.ToInt32(hex.Substring(0, 2), 16);
                int g = Convert.ToInt32(hex.Substring(2, 2), 16);
                int b = Convert.ToInt32(hex.Substring(4, 2), 16);
                return XColor.FromArgb(alpha, r, g, b);
            }
        }
        catch { }
        return DefaultBoxColor;
    }

    private static string TruncateText(string text, XFont font, double maxWidth)
    {
        // Text width is estimated at 4.4 points per character rather than measured with the font.
        // With 168 points this allows 38 characters, and longer text is cut to 35 characters plus
        // "...".
        int maxChars = (int)(maxWidth / 4.4);
        return text.Length > maxChars ? text.Substring(0, Math.Max(3, maxChars - 3)) + "..." : text;
    }
}
