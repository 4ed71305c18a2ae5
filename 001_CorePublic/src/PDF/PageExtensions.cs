/*
 * Adds a page to a document when one is given and returns the same page, so calls can be chained.
 */
namespace RENLAVIA.Pdf
{
  public static class PageExtensions
  {
    public static Page ToDocument(this Page page, Document document)
    {
      document?.Pages.Add(page);
      return page;
    }
  }
}
