/*
 * Describes one page: its size, the content items drawn on it, and the footer text. Document calls
 * Draw, then DrawFooter once for each page number that Draw used. Draw renders non-text items
 * before text, and the footer methods build small PdfText items as they draw. Size_ must be set
 * before most members are used, since width, height, scaler and the implicit PageSize conversion
 * all read Size_.Value.
 */
using PdfSharp.Drawing;
using Rhino.Display;
using Rhino.FileIO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace RENLAVIA.Pdf
{
  public class Page
  {
    public int Height_
    {
      get { return this.Size_.Value.Height; }
    }
    public int Width_
    {
      get { return this.Size_.Value.Width; }
    }
    public PageSize? Size_ { get; set; }
    public List<IPdfContent> Content { get; set; }

    /// <summary>
    /// Scaling factor from mm to dots in this page (or in a main document using this page)
    /// </summary>
    double? scaler = null;
    /// <summary>
    /// Computed on first read and then cached; a Size_ changed later does not update it unless the
    /// setter is used. At 300 DPI this is 300 / 25.4, about 11.81 dots per mm.
    /// </summary>
    public double Scaler_
    {
      get
      {
        if (scaler == null)
        {
          this.scaler = this.ToDots();
          return (double)this.scaler;
        }

        return (double)this.scaler;
      }

      set
      {
        this.scaler = value;
      }
    }

    /// <summary>
    /// Margin from the edge of the page to all other content.
    /// </summary>
    public float StandardMargin { get; set; } = 15;

    /// <summary>
    /// Footer is the little part of the page, which holds the page number (description etc...)
    /// </summary>
    public float FooterHeight { get; set; } = 8.5f;

    public bool ShowPageNumber { get; set; } = true;

    public Page(PageSize? size = null)
    {
      this.Size_ = size;

      // Without a size the scaler stays null and is computed on first read, once Size_ has been
      // filled in.
      if (size != null)
        this.scaler = this.ToDots();

      this.Content = new List<IPdfContent>();
    }
    /// <summary>
    /// Lets a page be passed wherever a PageSize is expected, such as FilePdf.AddPage; throws when
    /// Size_ is null.
    /// </summary>
    public static implicit operator PageSize(Page p) => p.Size_.Value;

    #region "footer"
    public string? Date { get; set; }
    public string? Author { get; set; }
    public string? Project { get; set; }
    public string? Revision { get; set; }
    public string? RevisionDate { get; set; }
    #endregion

    /// <summary>
    /// Text items whose AddToTOC is zero or more, as (text, AddToTOC) pairs; ContentForTOCnew below
    /// uses a strict greater-than-zero test and returns GUIDs instead.
    /// </summary>
    public List<(string, int)> ContentForTOC => this.Content.OfType<PdfText>().Where(p => p.AddToTOC >= 0).Select(p => (p.Text, p.AddToTOC)).ToList();
    public IEnumerable<System.Guid> ContentForTOCnew => this.Content.OfType<PdfText>().Where(p => p.AddToTOC > 0).Select(p => p.Guid);

    /// <summary>
    /// Text is drawn after all other items so it ends up above them; the base page uses exactly one
    /// page number.
    /// </summary>
    public virtual void Draw(FilePdf doc, ref int pageNumber)
    {
      foreach (var c in Content.Where(c => c is not PdfText))
        c.Draw(doc, this, in pageNumber);

      foreach (var c in Content.Where(c => c is PdfText))
        c.Draw(doc, this, in pageNumber);

      pageNumber = pageNumber + 1;
    }

    public virtual void DrawFooter(Document d, FilePdf doc, in int pageNumber, in int MaxPages)
    {
      if (ShowPageNumber)
        this.DrawPageNumber(d, doc, in pageNumber, in MaxPages);

      this.DrawFooterDescription(d, doc, in pageNumber);
    }

    public virtual void DrawPageNumber(Document d, FilePdf doc, in int pageNumber, in int MaxPages)
    {
      // Single-page documents get no number. With FromFirstPage, index 0 of 5 prints "Page 1 / 5";
      // with FromSecondPage, index 0 prints nothing and index 2 of 5 prints "Page 2 / 4". The text
      // is right-aligned at the right margin, x = 210 - 15 = 195 on A4 portrait.
      if (MaxPages > 1)
        if (d.Numbering == Document.PageNumbering.FromFirstPage || pageNumber > 0)
          new PdfText(d.Numbering == Document.PageNumbering.FromFirstPage ? $"Page {pageNumber + 1} / {MaxPages}" : $"Page {pageNumber} / {MaxPages - 1}", (float)(Size_.Value.Width - this.StandardMargin), this.StandardMargin, this.FooterHeight, "Arial")
          { HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Right }
              .Draw(doc, this, in pageNumber);

    }

    public virtual void DrawFooterDescription(Document d, FilePdf doc, in int pageNumber)
    {
      // Joins the filled fields with slashes, e.g. Date "X" and Author "Y" give " / Created X /
      // Author Y /"; nothing is drawn when all four checked fields are empty.
      var any = false;
      var footer = new StringBuilder("");
      if (!string.IsNullOrEmpty(Date))
      {
        footer.AppendFormat(" / Created {0}", Date);
        any = true;
      }

      if (!string.IsNullOrEmpty(Revision))
      {
        footer.AppendFormat(" / Revision {0}", Revision);
        any = true;
      }

      if (!string.IsNullOrEmpty(RevisionDate))
      {
        footer.AppendFormat(" / Revised Date {0}", RevisionDate);
        any = true;
      }

      if (!string.IsNullOrEmpty(Author))
      {
        footer.AppendFormat(" / Author {0}", Author);
        any = true;
      }
      footer.Append(" /");

      if (!any)
        return;

      var pdf_text = new PdfText(footer.ToString(), this.StandardMargin, this.StandardMargin, this.FooterHeight, "Arial");
      pdf_text.Draw(doc, this, in pageNumber);
    }

    public override string ToString() => $"PdfPage with {Content.Count} objects";

    public virtual void Preview(DisplayPipeline dp, ref Rhino.Geometry.Point3d anchor)
    {
      // Outline in page units with its lower-left corner at the anchor.
      var pPolyline = new Rhino.Geometry.Rectangle3d(new Rhino.Geometry.Plane(anchor, Rhino.Geometry.Vector3d.ZAxis), Size_.Value.Width, Size_.Value.Height).ToPolyline();

      dp.DrawPolyline(pPolyline, Color.Black);

      foreach (var c in this.Content)
        c.Preview(dp, this, in anchor);

      // Moves the anchor right by the page width plus 10, so the next page previews beside this
      // one.
      anchor += new Rhino.Geometry.Vector3d(this.Size_.Value.Width + 10, 0, 0);
    }

    /// <summary>
    /// A 60 by 60 box inset by the margin from the right edge; on A4 portrait its left is 210 - 60
    /// - 15 = 135 and its bottom is 15 + 60 = 75.
    /// </summary>
    public virtual PdfLocation MinimapLocation => new PdfLocation(Width_ - 60 - StandardMargin, StandardMargin + 60, 60, 60);

    /// <summary>
    /// Dots per millimetre of the given page, or of this page when none is passed; needs that
    /// page's Size_.
    /// </summary>
    public float ToDots(Page page = null)
    {
      if (page == null)
        page = this;
      return page.Size_.Value.DPI / 25.4f;
    }

  }
}
