/*
 * Turns dashboard items and, by recursion, their children into rows of horizontal bars for PDF
 * output. ToPdf builds an A4 Document through AddPdfItem, which writes each row into a page and
 * starts a new page when the cursor nears the bottom margin. GetDashboardPdfObject and GetPdfItem
 * build a nested PdfContentGroup from a start point, with no paging. Both paths pass a cursor
 * point by ref that drops by height plus pad per row, plus one more pad after a parent's children,
 * and they indent each child level by 5. Each row is an outlined rectangle, an inner bar scaled by
 * Value/MaxValue, the name on the left and optionally the value with units on the right.
 */
using RENLAVIA.Pdf;
using Rhino.Geometry;
using System.Drawing;
using System.Collections.Generic;
using LINK.CorePublic.Utilities.Colors;
using System.Linq;

namespace RENLAVIA.CorePublic.Dashboards
{
    public static class PdfExtensions
    {
        /// <summary>
        /// Convert a dashboard item to its PDF equivalent.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static Document ToPdf(this DashboardItem item)
        {
            // Wraps the single item in a one-element array so both overloads share the same layout
            // and paging.
            return ToPdf(new DashboardItem[] { item });
            
        }
        /// <summary>
        /// Convert a list of dashboard items to their corresponding PDF.
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static Document ToPdf(this IEnumerable<DashboardItem> items)
        {
            // Create a new A4 PDF document.
            PageSize pSize = PageSize.A4_Portrait;
            // The first page is created but not added here; AddPdfItem adds it once the first row
            // is drawn into it.
            Document doc = new Document(pSize);
            doc.Numbering = Document.PageNumbering.FromFirstPage;
            Page page = new Page(pSize);

            // Adapt margins with the selected paper margins.
            float offset = page.StandardMargin;
            // Usable width is the page width less the standard margin on both sides.
            double width = page.Width_ - offset * 2;

            double height = 13; // Nominal height of the items.
            double pad = 2; // Padding.

            // Starts at the top-left inside the margins; Y decreases as rows move down the page,
            // and the int casts drop any fraction.
            Point3d pt = new Point3d((int)offset, (int)(page.Height_ - offset), 0);
            foreach (DashboardItem item in items)
            {
                // The prepared page is passed only while the document has none; after that null is
                // passed, so AddPdfItem takes the last page, which may be one it opened on a page
                // break.
                AddPdfItem(item, ref pt, doc, doc.Pages.Count == 0 ? page : null, offset, width, height, pad);
            }
            
            return doc;
        }
        
        /// <summary>
        /// Lays items out from startPoint without any page breaks, so items that run past the page
        /// bottom are not moved to a new page.
        /// </summary>
        public static PdfContentGroup GetDashboardPdfObject(this IEnumerable<DashboardItem> items,
            Point3d startPoint,
            double width = 20, double itemHeight = 13, double pad = 2,
            double margins = 15)
        {
            List<IPdfContent> contents = new List<IPdfContent>();
            foreach (var item in items)
            {
                // startPoint is passed by ref, so each item starts below the previous item and all
                // of its children.
                contents.Add(GetPdfItem(item, ref startPoint, width, itemHeight, pad, margins));
            }

            return new PdfContentGroup(contents);
        }

        /// <summary>
        /// Outline and bar x-values are relative to pt.X: the left edge moves with offset and the
        /// right edge stays at pt.X + width. For example, pt.X 0, width 20 and offset 5 give an
        /// outline from x 5 to 20. margins only moves the text.
        /// </summary>
        static public PdfContentGroup GetPdfItem(this DashboardItem item, ref Point3d pt,
            in double width, in double height, in double pad, in double margins, double offset = 0)
        {
            List<IPdfContent> contents = new List<IPdfContent>();

            Polyline pl = new Polyline();
            pl.Add(pt + new Point3d(offset, 0, 0));
            pl.Add(pt + new Point3d(width, 0, 0));
            pl.Add(pt + new Point3d(width, -height, 0));
            pl.Add(pt + new Point3d(offset, -height, 0));
            pl.Add(pt + new Point3d(offset, 0, 0));

            // Background is the item color interpolated toward white by 0.5, so the full-color bar
            // stands out against it.
            System.Drawing.Color backgroundColor = item.Color.Interpolate(System.Drawing.Color.White, 0.5); ;
            PdfPolyline contourLine = new PdfPolyline(pl, 2, System.Drawing.Color.Black, backgroundColor);
            contents.Add(contourLine);

            double safetyMargin = 0.3;
            // Bar length is the value's share of the indented width minus 1; for example Value 30,
            // MaxValue 60, width 180, offset 5 gives 0.5 × 174 = 87.
            var itemWidth = (item.Value / item.MaxValue) * (width - offset - 1);
            // The bar is inset by safetyMargin on every side, so at full value its right edge is
            // at width - 0.7, inside the outline.
            Polyline box = new Polyline();
            {
                box.Add(pt + new Point3d(safetyMargin + offset, -safetyMargin, 0));
                box.Add(pt + new Point3d(offset + safetyMargin + itemWidth, -safetyMargin, 0));
                box.Add(pt + new Point3d(offset + safetyMargin + itemWidth, -height + safetyMargin, 0));
                box.Add(pt + new Point3d(offset + safetyMargin, -height + safetyMargin, 0));
                box.Add(pt + new Point3d(offset + safetyMargin, -safetyMargin, 0));
            }
            PdfPolyline bar = new PdfPolyline(box, 0, System.Drawing.Color.Black, item.Color);
            contents.Add(bar);

            // Text sits just above the row's mid-height; the font scales with the row, and 13 ×
            // 1.7 = 22.1 truncates to 22.
            float y = (float)(pt.Y - height * 0.5 + safetyMargin);
            int fontSize = (int)(height * 1.7);
            PdfText name = new PdfText(item.Name,
                (float)(pt.X + (margins + offset + 2)), y,
                fontSize, "Arial",
                Rhino.DocObjects.TextHorizontalAlignment.Left,
                Rhino.DocObjects.TextVerticalAlignment.Top);
            contents.Add(name);
            if (item.ShowValueInName)
            {
                PdfText value = new PdfText($"{item.PreUnits} {item.ValueFormatted} {item.Units}",
                    (float)(pt.X + (-margins + width - 2)), y,
                    fontSize, "Arial",
                    Rhino.DocObjects.TextHorizontalAlignment.Right,
                    Rhino.DocObjects.TextVerticalAlignment.Top);
                contents.Add(value);
            }

            // Moves the shared cursor below this row before the children, so they follow it
            // directly.
            pt.Y -= height + pad;

            foreach(DashboardItem child in item.Children)
            {
                // Each child level is indented 5 more, and the recursive call moves pt past the
                // child's own rows.
                contents.Add(child.GetPdfItem(ref pt, width, height, pad, margins, offset + 5));
            }
            // One extra pad separates a group of children from the next sibling.
            if(item.Children.Count > 0)
            {
                pt.Y -= pad;
            }
            return new PdfContentGroup(contents);
        }

        /// <summary>
        /// Same row layout as GetPdfItem, but it adds the content straight to a page of doc and
        /// handles page breaks; it relies on doc and pt being shared across all calls.
        /// </summary>
        static public void AddPdfItem(DashboardItem item, ref Point3d pt,
            Document doc, Page page,
            double margins, in double width, in double height, in double pad, double offset = 0)
        {
            // Children get a null page, so they take the last page; the first page is created here
            // only if the document is still empty.
            if(page == null)
            {
                if(doc.Pages.Count == 0)
                {
                    page = new Page(doc.PageSize);
                }
                else
                {
                    page = doc.Pages.Last();
                }
            }
            
            // Starts a new page when the cursor falls below margins + 15; with margins 15 that
            // happens once Y < 30. The cursor resets to the top-left, and the new page is added at
            // once.
            if(pt.Y < (margins + 15d))
            {
                page = new Page(page.Size_);
                pt = new Point3d((int)margins, (int)(page.Height_ - margins), 0);
                doc.Pages.Add(page);
            }

            Polyline pl = new Polyline();
            pl.Add(pt + new Point3d(offset, 0, 0));
            pl.Add(pt + new Point3d(width, 0, 0));
            pl.Add(pt + new Point3d(width, -height , 0));
            pl.Add(pt + new Point3d(offset, -height, 0));
            pl.Add(pt + new Point3d(offset, 0, 0));

            System.Drawing.Color backgroundColor = item.Color.Interpolate(System.Drawing.Color.White, 0.5); ;
            PdfPolyline contourLine = new PdfPolyline(pl, 2, System.Drawing.Color.Black, backgroundColor);
            page.Content.Add(contourLine);

            double safetyMargin = 0.3;
            var itemWidth = (item.Value / item.MaxValue) * (width - offset - 1);
            Polyline box = new Polyline();
            {
                box.Add(pt + new Point3d(safetyMargin + offset, -safetyMargin, 0));
                box.Add(pt + new Point3d(offset + safetyMargin + itemWidth, -safetyMargin, 0));
                box.Add(pt + new Point3d(offset + safetyMargin + itemWidth, -height + safetyMargin, 0));
                box.Add(pt + new Point3d(offset + safetyMargin , -height + safetyMargin, 0));
                box.Add(pt + new Point3d(offset + safetyMargin , -safetyMargin, 0));
            }
            PdfPolyline bar = new PdfPolyline(box, 0, System.Drawing.Color.Black, item.Color);
            page.Content.Add(bar);

            int safety = 9;
            // Unlike GetPdfItem, the text x-values here are absolute and do not add pt.X. y is
            // pt.Y - height + 9, so 13-high rows put text at pt.Y - 4, and the font is 13 × 1.3 =
            // 16.9, truncated to 16.
            PdfText name = new PdfText(item.Name,
                (float)(margins + offset + 2), (float)(pt.Y - height + safety),
                (int)(height * 1.3), "Arial",
                Rhino.DocObjects.TextHorizontalAlignment.Left,
                Rhino.DocObjects.TextVerticalAlignment.Top);
            page.Content.Add(name);
            if (item.ShowValueInName)
            {
                // The value font is slightly smaller, 13 × 1.2 = 15.6, truncated to 15, and is
                // right-aligned at the right margin.
                PdfText value = new PdfText($"{item.PreUnits} {item.ValueFormatted} {item.Units}",
                    (float)(margins + width - 2), (float)(pt.Y - height + safety),
                    (int)(height * 1.2), "Arial",
                    Rhino.DocObjects.TextHorizontalAlignment.Right,
                    Rhino.DocObjects.TextVerticalAlignment.Top);
                page.Content.Add(value);
            }

            pt.Y -= height + pad;

            // If this is the first page, we have to add it now.
            // If not, it will be added creating a new page.
            if(doc.Pages.Count == 0)
            {
                doc.Pages.Add(page);
            }
            foreach (DashboardItem child in item.Children)
            {
                // Passing null makes each child find its page again, so a break opened by one
                // child carries over to its siblings.
                AddPdfItem(child, ref pt, doc, null, margins, width, height, pad, offset + 5);
            }
            // Adds one extra pad after a group of children, matching GetPdfItem.
            if(item.Children.Count > 0)
            {
                pt.Y -= pad;
            }
        }
    }
}
