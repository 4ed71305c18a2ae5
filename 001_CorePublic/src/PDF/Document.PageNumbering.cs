namespace RENLAVIA.Pdf
{

  public partial class Document
  {
    /// <summary>
    /// Do we count pages with 0 being the first page or 0 being the first page with a page number 
    /// Example. Title page is first page, do you want it to be called "page 0 / 5" or "page 1 / 5" (where the title page is the first page in both cases).
    /// </summary>
    public enum PageNumbering
    {
      /// <summary>
      /// FromFirstPage labels the first page 1. FromSecondPage leaves the first page unlabelled, so
      /// the second page is page 1.
      /// </summary>
      FromFirstPage
      , FromSecondPage
    }
  }
}
