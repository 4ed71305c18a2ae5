/*
 * Adds a page sized in pixels as millimetres times DPI over 25.4, truncated; A4 at 300 DPI gives
 * 2480 by 3507.
 */
using Eto.Forms;
using Rhino.FileIO;
using System.Windows.Forms;

namespace RENLAVIA.Pdf
{
  public static class PdfExtensions
  {
    public static void AddPage(this Rhino.FileIO.FilePdf file, PageSize s)
    {
      file.AddPage((int)(s.Width * s.DPI / 25.4), (int)(s.Height * s.DPI / 25.4), s.DPI);
    }
  }
}
