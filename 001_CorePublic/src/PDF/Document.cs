/*
 * Collects pages, renders them into a Rhino FilePdf and writes the result to disk, and can also
 * preview the same pages in a Rhino viewport. Save resolves a path, asking with a dialog when none
 * is given. DrawAllContent then sizes, draws and adds footers to every page in list order, while a
 * running page number passes through each page's Draw. WriteToDrive stores the file and remembers
 * its path for OpenLastReport and LastFileExists. PdfException errors are gathered per page and
 * thrown together only after all pages have been attempted.
 */
using PdfSharp.Drawing;
using Rhino;
using Rhino.Geometry;
using Rhino.UI;
using StatusBar = Rhino.UI.StatusBar;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;


namespace RENLAVIA.Pdf
{
  public partial class Document
  {
    /// <summary>
    /// Set just before the file is written, and only when the target folder exists; while it is
    /// null, File.Exists returns false for the open and exists checks below.
    /// </summary>
    public string LastSavePath { get; set; }

    public static readonly PageSize DefaultPageSize = Pdf.PageSize.A4_Portrait;
    /// <summary>
    /// Never null after construction, since the constructor falls back to A4 portrait; pages
    /// without their own size take this value at draw time.
    /// </summary>
    public PageSize? PageSize { get; }
    public List<Page> Pages { get; set; } = new();

    public Rhino.Geometry.BoundingBox BB { get; set; } = Rhino.Geometry.BoundingBox.Unset;

    // Here, one can specify if the numbering starts already on the first page.
    public PageNumbering Numbering { get; set; } = Document.PageNumbering.FromSecondPage;

    public Document(Pdf.PageSize? pageSize = null)
    {
      this.PageSize = pageSize ?? Pdf.PageSize.A4_Portrait;
    }
    public void Save()
    {
      this.Save("");
    }
    public void Save(string filepath)
    {
      this.Save(filepath, openAfter: false);
    }
    public void Save(string filepath, bool openAfter)
    {
      this.Save(filepath, null, openAfter: openAfter);
    }
    public void Save(string filepath, Action<string, double> updateStatus, bool openAfter)
    {
      // An empty path means the user picks the file in a dialog, and that file is then opened
      // afterwards; cancelling the dialog leaves the path empty and returns before anything is
      // drawn.
      openAfter = string.IsNullOrEmpty(filepath) || openAfter;
      filepath = Document.GetFilePath(filepath);
      if (string.IsNullOrEmpty(filepath))
        return;

      var file = Rhino.FileIO.FilePdf.Create();

      this.DrawAllContent(file, updateStatus);

      // 0.99 sits above the 0.98 cap used while pages are drawn, so reported progress never goes
      // backwards.
      updateStatus?.Invoke("Saving file...", 0.99);
      this.WriteToDrive(file, filepath, openAfter);
      updateStatus?.Invoke("Saved file!", 1);
    }

    private void DrawAllContent(Rhino.FileIO.FilePdf doc, Action<string, double> updateStatus = null)
    {
      updateStatus?.Invoke($"Starting", 0);

      // Drop empty page slots
      this.Pages = this.Pages.Where(p => p != null).ToList();

      // Update the table of contents
      foreach (var t in this.Pages.OfType<TableOfContentsPage>().ToList())
      {
        // Tables of contents are refreshed before any page is drawn, so they read the final page
        // list with null entries already removed.
        t.Update(this);
      }

      //Draw all pages
      int running_pageNumber = 0;

      // Messages from failed pages are kept here so the remaining pages still get drawn.
      var reports = new List<string>();

      try
      {
        StatusBar.ShowProgressMeter(0, Pages.Count, $"STEP 2/2: Printing {Pages.Count} pages..", true, true);
        foreach (var p in Pages)
        {
          // Fraction of the page list done, e.g. number 4 with 10 pages gives 0.4; capped at 0.98
          // so the saving steps stay last.
          updateStatus?.Invoke($"Writing page {running_pageNumber} / {Pages.Count}", Math.Min((double)running_pageNumber / Pages.Count, 0.98));

          // Sizes must be filled in before AddPage, because the implicit PageSize conversion and
          // the scaler both read Size_.Value.
          if (p.Size_ == null)
            p.Size_ = this.PageSize ?? Document.DefaultPageSize;

          // AddPage takes a PageSize, so the Page converts implicitly through its Size_.
          doc.AddPage(p);

          var firstPageNumber = running_pageNumber;
          try
          {
            // Draw advances the running number past the pages it produced (the base Page by one),
            // and each number in between gets a footer whose total is the page-list count.
            p.Draw(doc, ref running_pageNumber);

            for (var i = firstPageNumber; i < running_pageNumber; i++)
              p.DrawFooter(this, doc, in i, Pages.Count);
          }
          catch (PdfException e)
          {
            reports.Add(e.Message);
          }

          StatusBar.UpdateProgressMeter(Pages.IndexOf(p) + 1, true);
        }
      }
      finally
      {
        // The meter is hidden even when drawing throws.
        StatusBar.HideProgressMeter();
      }

      this.SetBoundingBox();

      // Thrown only after every page has been attempted; Save then never reaches WriteToDrive, so
      // no file is written.
      if (reports.Any())
        throw new PdfException("Errors occured while drawing the pdf: " + string.Join("\n", reports));
    }

    private void SetBoundingBox()
    {
      foreach (var p in Pages)
        foreach (var c in p.Content)
        {
        }
    }

    /// <summary>
    /// Obtain a savepath for the pdf, which will be the destination. Overwrites existing files. 
    /// </summary>
    public static string GetFilePath(string filepath)
    {
      // With no path given, a save dialog asks for one; if the user cancels, the input is returned
      // unchanged.
      if (string.IsNullOrEmpty(filepath))
      {
        var dialog = new System.Windows.Forms.SaveFileDialog()
        {
          Filter = "Pdf|*.pdf",
          Title = "Save a pdf file"
        };

        dialog.ShowDialog();
        if (dialog.FileName != "")
          filepath = dialog.FileName;
      }

      // An existing target is opened for reading and then checked for the read-only flag, so a
      // file that cannot be opened or is read-only raises an exception before any drawing starts.
      if (File.Exists(filepath))
        using (FileStream stream = File.Open(filepath, FileMode.Open, FileAccess.Read))
          if (new FileInfo(filepath).IsReadOnly)
            throw new IOException("File is read only!");

      return filepath;
    }
    private void WriteToDrive(Rhino.FileIO.FilePdf doc, string filepath, bool openAfter)
    {
      // If the target folder does not exist, the call does nothing and raises no error.
      if (!string.IsNullOrEmpty(filepath) && Directory.Exists(new FileInfo(filepath).Directory.FullName))
      {
        this.LastSavePath = filepath;

        doc.Write(filepath);

        // A failure to launch the viewer is swallowed, since the file is already written by then.
        try
        {
          if (openAfter)
            Process.Start(new ProcessStartInfo(filepath) { UseShellExecute = true });
        }
        catch { }
      }
    }
    public void OpenLastReport()
    {
      if (File.Exists(this.LastSavePath))
        Process.Start(new ProcessStartInfo(this.LastSavePath) { UseShellExecute = true });
    }
    public bool LastFileExists() => File.Exists(this.LastSavePath);

    /// <summary>
    /// Narrows the double coordinates to float and forwards them unchanged to FilePdf.DrawBitmap.
    /// </summary>
    public static void DrawBitmapMM(Rhino.FileIO.FilePdf file, int pageNumber, Bitmap bitmap, double left, double top, double width, double height, float rotationInDegrees)
    {
      file.DrawBitmap(pageNumber, bitmap, (float)left, (float)top, (float)width, (float)height, rotationInDegrees);
    }


    /// <summary>
    /// Draws this document to a rhino viewport.
    /// </summary>
    public void DrawViewport(Rhino.Display.DisplayPipeline dp)
    {
      // Pages are laid out side by side: each Preview draws at the anchor and moves it to the
      // right.
      var anchor = Rhino.Geometry.Point3d.Origin;
      foreach (var page in this.Pages)
      {
        page.Preview(dp, ref anchor);
      }
    }

    /// <summary>
    /// DrawAllContent collects exceptions of this type per page instead of stopping the run.
    /// </summary>
    public class PdfException : Exception
    {
      public PdfException(string msg) : base(msg) { }
    }
  }
}
