/*
 * Rectangle given by its left and bottom edges plus width and height; Page uses it for its minimap
 * box.
 */
namespace RENLAVIA.Pdf
{
  public struct PdfLocation
  {
    public float Left { get; set; }
    public float Bottom { get; set; }
    public float Width { get; set; }
    public float Height { get; set; }

    public PdfLocation(float left, float bottom, float width, float height)
    {
      this.Left = left;
      this.Bottom = bottom;
      this.Width = width;
      this.Height = height;
    }
  }
}
