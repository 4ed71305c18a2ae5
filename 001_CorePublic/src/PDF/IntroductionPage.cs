/*
 * Builds an A4 portrait page with one block of caption text at the top-left margin. Long or
 * many-line captions get a smaller text size.
 */
using RENLAVIA.Core.Pdf;
using RENLAVIA.Pdf;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Linq;

namespace RENLAVIA.Pdf
{
    public class IntroductionPage : Page
    {
        public PdfText Caption { get; set; }
        public IntroductionPage(string caption) : base()
        {
            Caption = new PdfText(
                caption,
                StandardMargin,
                297 - StandardMargin * 2,
                10, // Text size
                "Arial", // Font
                Rhino.DocObjects.TextHorizontalAlignment.Left,
                Rhino.DocObjects.TextVerticalAlignment.Top // Alignment
            );
            Size_ = PageSize.A4_Portrait;

            var lines = Caption.Text.Split('\n');
            // Shrinks the text by 2 when any line is longer than 100 characters or there are more
            // than 30 lines. For example, size 10 becomes 8.
            if (lines.Max(x=> x.Length) > 100 ||
                lines.Length > 30)
                Caption.TextHeight -= 2;

            Content.Add(Caption);
        }
    }
}
