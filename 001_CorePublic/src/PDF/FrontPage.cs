/*
 * Builds the A4 portrait cover page of a PDF. Draw places the header, then the subheader, then an
 * optional bitmap at fixed distances below the top edge, each only when it is set. It then hands
 * over to the base Page drawing. The page-number override is empty, so no number is drawn here.
 */
using System.Drawing;

namespace RENLAVIA.Pdf
{
    public class FrontPage : Page
    {
        public Bitmap? Bitmap { get; set; }
        public string Header { get; set; }
        public string SubHeader { get; set; }
        public FrontPage(string header, 
            string date, 
            string author, 
            string project, 
            string subHeader = "", 
            string revision = "", 
            string revisionDate = "", 
            Bitmap? bitmap=null) :
            base(PageSize.A4_Portrait)
        {
            Bitmap = bitmap;
            Header = header;
            SubHeader = subHeader;
            // Revision, RevisionDate, Date, Author and Project are base Page properties, so the
            // base drawing can use them.
            Revision = revision;
            RevisionDate = revisionDate;
            Date = date;
            Author = author;
            Project = project;
        }

        public override void Draw(Rhino.FileIO.FilePdf doc, ref int pageNumber)
        {
            // Bottom values count up from the page bottom, so Height_ - 70 places the header 70
            // units below the top. The subheader follows at 90 and the bitmap at 150.
            if (!string.IsNullOrEmpty(Header))
            {
                var header = new PdfText(
                    Header,
                    StandardMargin,
                    Height_ - 70,
                    15, // Text size
                    "Arial", // Font
                    Rhino.DocObjects.TextHorizontalAlignment.Left,
                    Rhino.DocObjects.TextVerticalAlignment.Top // Alignment
                );
                header.Draw(doc, this, pageNumber);
            }

            if (!string.IsNullOrEmpty(SubHeader))
            {
                var subheader = new PdfText(
                    SubHeader,
                    StandardMargin,
                    Height_ - 90,
                    10, // Text size
                    "Arial", // Font
                    Rhino.DocObjects.TextHorizontalAlignment.Left,
                    Rhino.DocObjects.TextVerticalAlignment.Top // Alignment
                );
                subheader.Draw(doc, this, pageNumber);
            }

            // The bitmap is drawn in a 100 by 100 box at the left margin.
            if (Bitmap != null)
            {
                var bitmap = new PdfBitmap(
                    Bitmap,
                    StandardMargin,
                    Height_ - 150,
                    100, 100,
                    PdfBitmap.FillMode.KeepRatio);
                bitmap.Draw(doc, this, pageNumber);
            }
            // Runs after the cover-specific items so the base Page drawing comes last.
            base.Draw(doc, ref pageNumber);
        }
        /// <summary>
        /// Left empty so the cover page carries no page number.
        /// </summary>
        public override void DrawPageNumber(Document d, Rhino.FileIO.FilePdf doc, in int pageNumber, in int MaxPages)
        {
        }
        public override string ToString() => "Pdf Frontpage";
    }
}
