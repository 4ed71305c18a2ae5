/*
 * Contract for content placed on PDF pages. Draw writes it onto a numbered page of a FilePdf,
 * Preview draws it in a Rhino display pipeline at an anchor point, and GetCenter returns its
 * centre.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using RENLAVIA.CorePublic.Dashboards;
using PdfSharp.Snippets.Font;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Runtime;

namespace RENLAVIA.Pdf
{
    public interface IPdfContent
    {
        void Draw(FilePdf doc, Page page, in int pageNumber);
        void Preview(DisplayPipeline dp, Page page, in Point3d anchor);

        Point3d GetCenter();
    }
}
