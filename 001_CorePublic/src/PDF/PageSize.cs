/*
 * Page size in millimetres plus a DPI, with presets and orientation helpers.
 */
namespace RENLAVIA.Pdf
{
  public struct PageSize
  {
    public int Width { get; set; }
    public int Height { get; set; }
    public int DPI { get; set; }

    /// <summary>
    /// Height comes before width, so A4_Portrait's (297, 210) gives Width 210 and Height 297.
    /// </summary>
    public PageSize(int height, int width, int dpi)
    {
      this.Width = width;
      this.Height = height;
      this.DPI = dpi;
    }

    /// <summary>
    /// Swaps the sides only when needed and returns the result; called on a variable, it also
    /// changes that variable, and square sizes stay as they are.
    /// </summary>
    public PageSize AsPortrait()
    {
      if (this.Height < this.Width)
        (this.Width, this.Height) = (this.Height, this.Width);
      return this;
    }

    public PageSize AsLandscape()
    {
      if (this.Height > this.Width)
        (this.Width, this.Height) = (this.Height, this.Width);
      return this;
    }

    public static PageSize A4_Portrait => new PageSize(297, 210, 300);
    public static PageSize A4_Landscape => new PageSize(210, 297, 300);
    public static PageSize A3_Portrait => new PageSize(420, 297, 300);
    public static PageSize A3_Landscape => new PageSize(297, 420, 300);
  }
}
