/*
 * Places a bitmap on a PDF page and outlines its area in the Rhino viewport preview. Positions are
 * stored in page units and multiplied by the page's Scaler_ only when drawing. The explicit
 * IPdfContent members forward to the public methods.
 */
using Rhino.Geometry;
using Rhino.Display;
using Rhino;
using System.Drawing;

namespace RENLAVIA.Pdf
{
    public class PdfBitmap : IPdfContent
    {
        public enum FillMode
        {
            KeepRatio,
            KeepRatioDownScale,
            Stretch,
            StretchDownScale
        }

        /// <summary>
        /// Page-unit placement: Left from the left edge, Bottom up from the bottom edge, plus
        /// Width, Height and Rotation.
        /// </summary>
        private Bitmap Bitmap { get; set; }
        private float Left { get; set; }
        private float Bottom { get; set; }
        private float Width { get; set; }
        private float Height { get; set; }
        private float Rotation { get; set; }

        public PdfBitmap(
            Bitmap bitmap,
            float left, float top, float width, float height,
            FillMode fillMode = FillMode.KeepRatio,
            float rotation = 0)
        {
            Bitmap = bitmap;
            Left = left;
            // The value passed as top is stored as Bottom, and Draw measures it up from the bottom
            // edge.
            Bottom = top;
            Width = width;
            Height = height;
            Rotation = rotation;
        }

        public PdfBitmap(
            Bitmap bitmap,
            PdfLocation location,
            FillMode fillMode = FillMode.KeepRatio,
            float rotation = 0)
        {
            Bitmap = bitmap;
            Left = location.Left;
            Bottom = location.Bottom;
            Width = location.Width;
            Height = location.Height;
            Rotation = rotation;
        }

        public void Draw(
            Rhino.FileIO.FilePdf doc,
            Page page,
            in int pageNumber)
        {
            // pageNumber + 1 is passed, so callers supply a zero-based page index. The y value
            // becomes a distance from the top: with a page height of 800 and Bottom 650, y is 150
            // × Scaler_.
            doc.DrawBitmap(
                pageNumber + 1,
                Bitmap,
                (float)(Left * page.Scaler_),
                (float)((page.Size_.Value.Height - Bottom) * page.Scaler_),
                (float)(Width * page.Scaler_),
                (float)(Height * page.Scaler_),
                Rotation);
        }
        /// <summary>
        /// Draws a black outline of Width by Height in model space, offset from the anchor and
        /// unscaled.
        /// </summary>
        public void Preview(DisplayPipeline dp, Page page, in Point3d anchor)
        {
            dp.DrawPolyline(
                new Rectangle3d(new Plane(new Point3d(anchor.X + Left, anchor.Y + Bottom, 0), Vector3d.ZAxis), Width, Height).ToPolyline(),
                System.Drawing.Color.Black);
        }

        /// <summary>
        /// Returns the stored Left and Bottom as the point.
        /// </summary>
        public Point3d GetCenter()
        {
            return new Point3d(Left, Bottom, 0);
        }

        void IPdfContent.Draw(Rhino.FileIO.FilePdf doc, Page page, in int pageNumber)
        {
            Draw(doc, page, in pageNumber);
        }

        void IPdfContent.Preview(DisplayPipeline dp, Page page, in Point3d anchor)
        {
            Preview(dp, page, anchor);
        }
    }
}
