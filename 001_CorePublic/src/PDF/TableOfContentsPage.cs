/*
 * Builds table-of-contents pages. Update must run first: it gathers a (page index, description,
 * nesting) entry from every non-null page's ContentForTOC. DrawTOC draws the header and caption,
 * then up to 20 entries as two text columns: indented descriptions on the left and right-aligned
 * page numbers. If entries remain, it adds another PDF page and calls itself again from the next
 * index. Forty-five entries, for example, fill three pages with 20, 20 and 5. The page's own
 * Content is drawn once, on the last of them.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace RENLAVIA.Pdf
{
    public class TableOfContentsPage : Page
    {
        public string Header { get; set; }
        public PdfText HeaderObject { get; set; }
        public string Caption { get; set; }
        /// <summary>
        /// Null until Update runs. DrawTOC throws if it is still null.
        /// </summary>
        protected List<(int pageNumber, string description, int nested)> Entries { get; set; }
        public TableOfContentsPage(
            string header = "Table of contents",
            string caption = "") : base(PageSize.A4_Portrait) 
        {
            Header = header;
            Caption = caption;
            HeaderObject = new PdfText(
                Header,
                StandardMargin,
                Height_ - 40,
                15, // Text size
                "Arial", // Font
                Rhino.DocObjects.TextHorizontalAlignment.Left,
                Rhino.DocObjects.TextVerticalAlignment.Top // Alignment
            );
        }

        public virtual void Update(Document doc)
        {
            Entries = new List<(int pageNumber, string description, int nested)>();
            for (int i = 0; i < doc.Pages.Count; i++)
            {
                // Null pages are skipped, but the loop index still counts them, so each entry
                // keeps its page's position in doc.Pages.
                if (doc.Pages[i] == null)
                    continue;
                var pageContent = doc.Pages[i].ContentForTOC;
                foreach (var (description, nested) in pageContent)
                {
                    Entries.Add((i,description, nested));
                }
            }
        }

        public override void Draw(Rhino.FileIO.FilePdf doc, ref int pageNumber)
        {
            // DrawTOC advances pageNumber for each extra page it adds, and the increment here
            // moves past the last one.
            DrawTOC(doc, ref pageNumber);
            pageNumber++;
        }

        protected virtual void DrawTOC(Rhino.FileIO.FilePdf doc, ref int pageNumber, int currentIndex = 0)
        {
            var entriesPerPage = 20;

            if (!string.IsNullOrEmpty(Header))
            {
                HeaderObject.Draw(doc, this, pageNumber);
            }

            if (!string.IsNullOrEmpty(Caption))
            {
                // The caption sits at a fixed height, and its MaxHeight of 57 stops its lines
                // before they run into the entry list.
                var caption = new PdfText(
                    Caption,
                    StandardMargin,
                    220,
                    8, // Text size
                    "Arial", // Font
                    Rhino.DocObjects.TextHorizontalAlignment.Left,
                    Rhino.DocObjects.TextVerticalAlignment.Top // Alignment
                )
                { MaxHeight = 57 };
                caption.Draw(doc, this, pageNumber);
            }

            if (Entries != null)
            {
                var allContent = new StringBuilder();
                var allPages = new StringBuilder();
                foreach ((var entryPageNumber, var description, var nested) in Entries.Skip(currentIndex).Take(entriesPerPage))
                {
                    // Each nesting level adds one leading space, so depth 2 gives two spaces.
                    allContent.AppendLine(new string(' ', nested) + description);
                    allPages.AppendLine(entryPageNumber.ToString());
                    // Counts up across pages, so the next recursive call continues where this page
                    // stopped.
                    currentIndex++;
                }
                new PdfText(
                    allContent.ToString(),
                    StandardMargin + 10,
                    Height_ - 80,
                    10, // Text size
                    "Arial", // Font
                    Rhino.DocObjects.TextHorizontalAlignment.Left,
                    Rhino.DocObjects.TextVerticalAlignment.Top // Alignment
                    ).Draw(doc, this, pageNumber);
                new PdfText(
                    allPages.ToString(),
                    Width_ - StandardMargin - 30,
                    Height_ - 80,
                    10, // Text size
                    "Arial", // Font
                    Rhino.DocObjects.TextHorizontalAlignment.Right,
                    Rhino.DocObjects.TextVerticalAlignment.Top // Alignment
                    ).Draw(doc, this, pageNumber);

                // Remaining entries go onto a new PDF page. The early return keeps this page from
                // also drawing Content, which leaves Content to the last page.
                if (Entries.Count > currentIndex)
                {
                    doc.AddPage(this);
                    pageNumber++;
                    DrawTOC(doc, ref pageNumber, currentIndex);
                    return;
                }
            }
            else
            {
                throw new System.NullReferenceException("Need to set the entries using TableOfContentPage.Update(Document doc)");
            }

            // Drawn after the entries, and reached only on the last table-of-contents page.
            foreach (var item in Content)
            {
                item.Draw(doc, this, pageNumber);
            }
        }

        public override string ToString() => "Pdf Frontpage";
    }
}
