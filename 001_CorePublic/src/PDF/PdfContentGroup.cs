/*
 * Bundles several content items so they draw and preview as one, passing the page, page number and
 * anchor to each child in list order.
 */
using Eto.Drawing;

using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Drawing;

using Rhino;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.UI;
using Rhino.UI.Controls;

using System.Collections.Generic;

namespace RENLAVIA.Pdf
{
  public class PdfContentGroup : IPdfContent
  {
    /// <summary>
    /// Copies the items into a new list, so later changes to the source collection do not affect
    /// the group.
    /// </summary>
    public PdfContentGroup(IEnumerable<IPdfContent> content)
    {
      Content = new();
      foreach (var c in content)
        Content.Add(c);
    }

    public PdfContentGroup()
    {
      this.Content = new List<IPdfContent>();
    }

    public List<IPdfContent> Content { get; set; }

    public void Draw(FilePdf doc, Page page, in int pageNumber)
    {
      foreach (var c in Content)
        c.Draw(doc, page, in pageNumber);
    }

    public void Preview(DisplayPipeline dp, Page page, in Point3d anchor)
    {
      foreach (var c in Content)
        c.Preview(dp, page, in anchor);
    }

    /// <summary>
    /// Always returns the origin, regardless of the children.
    /// </summary>
    public Point3d GetCenter() => new Point3d(0, 0, 0);

    void IPdfContent.Draw(FilePdf doc, Page page, in int pageNumber) => this.Draw(doc, page, in pageNumber);

    void IPdfContent.Preview(DisplayPipeline dp, Page page, in Point3d anchor) => this.Preview(dp, page, in anchor);
  }
}
