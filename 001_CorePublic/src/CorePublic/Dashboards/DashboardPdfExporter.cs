/*
 * Renders a list of dashboard items as horizontal bars into a multi-page A4 PDF with PdfSharp.
 * Export first turns the on-screen sizes (width, line height, padding, indent and font size,
 * scaled by Scale) into PDF point sizes. It then walks each item and its children depth-first,
 * indenting each level further. Two local functions share the current page, its graphics object,
 * the page number and the vertical cursor y, and EnsurePage starts a new page with a header
 * whenever the next bar would not fit. Footers are drawn in a second pass after all bars, because
 * the total page count is only known then.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;

namespace RENLAVIA.CorePublic.Dashboards
{
    public static class DashboardPdfExporter
    {
        private static readonly XColor HeaderColor   = XColor.FromArgb(60, 60, 60);
        private static readonly XColor FooterColor   = XColor.FromArgb(160, 160, 160);
        private static readonly XColor TextOnBar     = XColor.FromArgb(255, 255, 255);
        /// <summary>
        /// Alpha 80 of 255 makes the half-point offset shadow faint behind the white bar text.
        /// </summary>
        private static readonly XColor TextShadow    = XColor.FromArgb(80, 0, 0, 0);
        /// <summary>
        /// A target marker is green when the item's value is at or above the target and red
        /// otherwise; both colours are partly transparent (alpha 210).
        /// </summary>
        private static readonly XColor TargetHitColor  = XColor.FromArgb(210, 10, 100, 10);
        private static readonly XColor TargetMissColor = XColor.FromArgb(210, 150, 0, 0);

        // ================================================================
        // Page layout constants (points, A4 portrait)
        // ================================================================
        private const double PageWidth    = 595.28;
        private const double PageHeight   = 841.89;
        private const double Margin       = 40;
        /// <summary>
        /// Reserves room for what DrawHeader draws at 0, 20 and 44 points below the top margin; the
        /// content starts at 40 + 50 = 90.
        /// </summary>
        private const double HeaderHeight = 50;
        /// <summary>
        /// Kept clear above the bottom margin; DrawFooter places the page label 15 points into this
        /// band.
        /// </summary>
        private const double FooterHeight = 25;
        private const double BarCornerRadius = 3;
        private const double TextInset    = 5;
        private const double TargetWidth  = 3;
        private const double FontSizeHeader = 14d;

        /// <summary>
        /// Returns without writing a file when items is null or holds only nulls; otherwise the PDF
        /// is saved to filePath. A null props falls back to a default DashboardProperties, and a
        /// null title falls back to the first item's name.
        /// </summary>
        public static void Export(
            IEnumerable<DashboardItem> items,
            string filePath,
            DashboardProperties props = null,
            string title = null)
        {
            if (items == null) return;

            // Only top-level nulls are dropped here; null children are skipped in
            // DrawItemRecursive.
            var itemList = items.Where(i => i != null).ToList();
            if (itemList.Count == 0) return;

            // Resolve font provider when running the core build
            if (PdfSharp.Capabilities.Build.IsCoreBuild && GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new FailsafeFontResolver();

            // ---- Resolve settings ----
            if (props == null) props = new DashboardProperties();

            if (title == null) title = itemList.First().Name;
            string dateString = DateTime.Now.ToString("yyyy-MM-dd");

            // Bars span the printable width: 595.28 - 2 * 40 = 515.28 points.
            const double pdfBarWidth = PageWidth - Margin * 2;

            double pdfScale = props.Scale;
            double rhBarWidth = props.Width * pdfScale;
            double rhBarHeight = props.LineHeight * pdfScale;
            // With the defaults (Scale 1.2, Width 200, LineHeight 17), the on-screen bar is 240 by
            // 20.4, which gives an aspect of 0.085.
            double rhAspect = rhBarHeight / Math.Max(1, rhBarWidth);

            // The bar keeps the on-screen aspect but is clamped to 12..40 points; with the
            // defaults, 515.28 * 0.085 = 43.8, so it is clamped to 40.
            double pdfBarHeight = Math.Max(12, Math.Min(Margin, pdfBarWidth * rhAspect));
            // Padding grows by the same ratio as the bar height; with the defaults, 2 * 1.2 * (40
            // / 20.4) is about 4.71.
            double pdfBarPadding = Math.Max(1, props.Padding * pdfScale * (pdfBarHeight / rhBarHeight));
            // Indent per nesting level; with the defaults, 15 * (515.28 / 240) is about 32.2
            // points.
            double pdfNestIndent = Math.Max(5, props.HorizontalOffset * (pdfBarWidth / rhBarWidth));
            // With the defaults, 12 * 1.2 * 0.55 = 7.92 points for names, and the value text is
            // 85% of that (about 6.73).
            double pdfFontSize = Math.Max(6, props.FontSize * pdfScale * 0.55);
            double pdfValueFontSize = pdfFontSize * 0.85;
            // Rubik is used only when FontBar is null, which the long DashboardProperties
            // constructor can produce.
            string fontName = props.FontBar ?? "Rubik";

            using (var doc = new PdfDocument())
            {
                doc.Info.Title = title;
                const double contentTop    = Margin + HeaderHeight;
                const double contentBottom = PageHeight - Margin - FooterHeight;

                // State shared by the local functions below; y is the top edge of the next bar, in
                // points.
                PdfPage    page   = null;
                XGraphics  gfx    = null;
                int  pageNum      = 0;
                double y          = 0;

                void EnsurePage()
                {
                    // Starts a page on the first call, or when a bar at y would cross
                    // contentBottom (841.89 - 40 - 25 = 776.89). With 40-point bars, a break comes
                    // once y passes 736.89.
                    if (page == null || y > contentBottom - pdfBarHeight)
                    {
                        // The previous page's graphics object is released before the next page is
                        // opened.
                        gfx?.Dispose();
                        page = doc.AddPage();
                        page.Width  = XUnit.FromPoint(PageWidth);
                        page.Height = XUnit.FromPoint(PageHeight);
                        gfx  = XGraphics.FromPdfPage(page);
                        pageNum++;
                        // The header is drawn on each page as soon as the page exists, so the bars
                        // start below it at contentTop.
                        DrawHeader(gfx, title, dateString, pageNum);
                        y = contentTop;
                    }
                }

                // ----------------------------------------------------------
                // Recursive item draw
                // ----------------------------------------------------------
                void DrawItemRecursive(DashboardItem item, double indent)
                {
                    // Every bar, children included, checks for room first, so a parent and its
                    // children can be split across pages.
                    EnsurePage();

                    // Deeper levels move the left edge right, while the right edge stays aligned
                    // at the margin.
                    double xPos  = Margin + indent;
                    double bWidth = pdfBarWidth - indent;

                    // Background bar (light tint of item colour)
                    XColor bgCol = BlendWithWhite(item.Color, 0.50);
                    // The background is the item colour moved halfway to white, and it is opaque
                    // because BlendWithWhite drops alpha.
                    XRect  bgRect = new XRect(xPos, y, bWidth, pdfBarHeight);
                    gfx.DrawRoundedRectangle(new XSolidBrush(bgCol), bgRect, new XSize(BarCornerRadius, BarCornerRadius));

                    // Value bar
                    double pct = (item.MaxValue != item.MinValue)
                        ? (item.Value - item.MinValue) / (item.MaxValue - item.MinValue)
                        : 1.0;
                    // Without CapMinMax, a value below MinValue gives a negative width, which is
                    // not drawn, and a value above MaxValue gives a fill wider than its
                    // background. Example: Min 0, Max 200, Value 50 gives 0.25. When min equals
                    // max, the fraction is 1 and the bar is full.
                    if (item.CapMinMax) pct = Math.Min(1.0, Math.Max(0.0, pct));
                    if (item.Value == 0 && item.MaxValue == 0 && item.MinValue == 0) pct = 1.0;

                    double valWidth = bWidth * pct;
                    // Fills under one point are skipped; this also covers zero and negative
                    // fractions.
                    if (valWidth > 1)
                    {
                        // Unlike the background, the fill keeps the item colour's own alpha.
                        XColor valCol = ToXColor(item.Color);
                        XRect valRect = new XRect(xPos, y, valWidth, pdfBarHeight);
                        gfx.DrawRoundedRectangle(new XSolidBrush(valCol), valRect, new XSize(BarCornerRadius, BarCornerRadius));
                    }

                    // ---- TARGETS ----
                    foreach (var tgt in props.ShowTargets ? item.Targets : new List<DashboardTarget>())
                    {
                        // Targets are not clamped, so one outside the range is drawn outside the
                        // bar. When min equals max, the marker sits at the left edge.
                        double tPct = (item.MaxValue != item.MinValue)
                            ? (tgt.Value - item.MinValue) / (item.MaxValue - item.MinValue)
                            : 0.0;
                        
                        double tX = xPos + (bWidth * tPct);
                        // The hit test compares raw values, so it does not depend on the fraction
                        // or its clamping.
                        bool hit = item.Value >= tgt.Value;
                        XColor tCol = hit ? TargetHitColor : TargetMissColor;
                        
                        // The marker is 3 points wide from the target position and extends 1 point
                        // above and below the bar.
                        gfx.DrawRectangle(new XSolidBrush(tCol), tX, y - 1, TargetWidth, pdfBarHeight + 2);
                    }

                    // ---- TEXT ----
                    var fBold  = ResolveFont(fontName, pdfFontSize, XFontStyleEx.Bold);
                    var fValue = ResolveFont(fontName, pdfValueFontSize, XFontStyleEx.Regular);
                    var textRect = new XRect(xPos + TextInset, y, bWidth - TextInset * 2, pdfBarHeight);
                    
                    // Shadow text is drawn first, half a point down and right, so the white text
                    // sits on top of it.
                    var shadowRect = new XRect(textRect.X + 0.5, textRect.Y + 0.5, textRect.Width, textRect.Height);
                    gfx.DrawString(item.Name, fBold, new XSolidBrush(TextShadow), shadowRect, XStringFormats.CenterLeft);
                    gfx.DrawString(item.Name, fBold, new XSolidBrush(TextOnBar),  textRect,   XStringFormats.CenterLeft);

                    if (item.ShowValueInName)
                    {
                        // Trim removes the spaces at the ends left by an empty PreUnits or Units.
                        // The value is right-aligned in the same rectangle as the left-aligned
                        // name.
                        string valStr = $"{item.PreUnits} {item.ValueFormatted} {item.Units}".Trim();
                        gfx.DrawString(valStr, fValue, new XSolidBrush(TextShadow), shadowRect, XStringFormats.CenterRight);
                        gfx.DrawString(valStr, fValue, new XSolidBrush(TextOnBar),  textRect, XStringFormats.CenterRight);
                    }

                    // With the defaults, the cursor advances 40 + 4.71 = 44.71 points per bar.
                    y += pdfBarHeight + pdfBarPadding;

                    foreach (var child in item.Children)
                    {
                        if (child == null) continue;
                        DrawItemRecursive(child, indent + pdfNestIndent);
                    }
                    // A group with children gets an extra gap of two paddings after its last
                    // child.
                    if (item.Children.Count > 0) y += pdfBarPadding * 2;
                }

                // Start
                EnsurePage();

                // Page 1 already exists from the EnsurePage call above; top-level items start at
                // indent 0.
                foreach (var item in itemList)
                    DrawItemRecursive(item, 0);

                // Releases the last page's graphics object before the footer pass opens a new one
                // on each page.
                gfx?.Dispose();

                // Footers
                for (int i = 0; i < doc.PageCount; i++)
                {
                    // Each page gets a new graphics object that draws on top of its existing
                    // content and is disposed at the end of the iteration.
                    using var fg = XGraphics.FromPdfPage(doc.Pages[i]);
                    DrawFooter(fg, i + 1, doc.PageCount);
                }

                doc.Save(filePath);
            }
        }

        /// <summary>
        /// Draws the title in 14-point bold, the date 20 points below it, and a grey rule at 44
        /// points, just above contentTop.
        /// </summary>
        private static void DrawHeader(XGraphics gfx, string title, string dateString, int pageNum)
        {
            var fTitle  = ResolveFont("Arial", FontSizeHeader, XFontStyleEx.Bold);
            var fSmall  = ResolveFont("Arial", 8, XFontStyleEx.Regular);

            gfx.DrawString(title, fTitle, new XSolidBrush(HeaderColor),
                new XRect(Margin, Margin, PageWidth - Margin * 2, 20), XStringFormats.TopLeft);

            gfx.DrawString(dateString, fSmall, new XSolidBrush(FooterColor),
                new XRect(Margin, Margin + 20, PageWidth - Margin * 2, 16), XStringFormats.TopLeft);

            var pen = new XPen(XColor.FromArgb(200, 200, 200), 0.5);
            gfx.DrawLine(pen, Margin, Margin + 44, PageWidth - Margin, Margin + 44);
        }

        private static void DrawFooter(XGraphics gfx, int pageNum, int totalPages)
        {
            var fSmall = ResolveFont("Arial", 7, XFontStyleEx.Regular);
            // Invariant formatting keeps the "Page n / N" digits the same under any culture.
            string label = FormattableString.Invariant($"Page {pageNum} / {totalPages}");
            gfx.DrawString(label, fSmall, new XSolidBrush(FooterColor),
                new XRect(Margin, PageHeight - Margin - FooterHeight + 15, PageWidth - Margin * 2, 10),
                XStringFormats.TopRight);
        }

        /// <summary>
        /// Falls back to Arial when the requested font cannot be created; if Arial also fails, the
        /// exception propagates.
        /// </summary>
        private static XFont ResolveFont(string name, double size, XFontStyleEx style)
        {
            try   { return new XFont(name, size, style); }
            catch { return new XFont("Arial", size, style); }
        }

        /// <summary>
        /// Moves each channel toward 255 by the fraction t and truncates the result; with t = 0.5,
        /// R = 100 becomes 100 + 155 * 0.5 = 177.5, giving 177. The result is always opaque.
        /// </summary>
        private static XColor BlendWithWhite(Color c, double t)
        {
            int r = (int)(c.R + (255 - c.R) * t);
            int g = (int)(c.G + (255 - c.G) * t);
            int b = (int)(c.B + (255 - c.B) * t);
            return XColor.FromArgb(r, g, b);
        }

        private static XColor ToXColor(Color c) => XColor.FromArgb(c.A, c.R, c.G, c.B);
    }
}
