/*
 * Draws text on a PDF page and as 3D text in the viewport preview. Draw splits the text on
 * newlines and draws one call per line. Each line is stepped down by a line height derived from
 * the text size and the page's Scaler_. An optional MaxHeight stops drawing once the lines reach
 * it. AsHeader marks the text with a TOC nesting depth.
 */
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using RENLAVIA.Core.Pdf;
using System;
using System.Drawing;
using System.Linq;
using Rhino;
using Rhino.Display;
using Rhino.Collections;

namespace RENLAVIA.Pdf
{
    public class PdfText : IPdfContent
    {
        /// <summary>
        /// Builds a new font from the first available face name on every access.
        /// </summary>
        public static Rhino.DocObjects.Font DefaultFont => 
            new Rhino.DocObjects.Font(Rhino.DocObjects.Font.AvailableFontFaceNames().First(), Rhino.DocObjects.Font.FontWeight.Normal, Rhino.DocObjects.Font.FontStyle.Upright, false, false);
        public const float MM_TO_POINTS = 0.35277f;
        public Rhino.DocObjects.Font Font { get; set; }
        public string Text { get; set; }
        public float Left { get; set; }
        public float Bottom { get; set; }
        public float TextHeight { get; set; }
        public float StrokeWidth { get; set; }
        public System.Drawing.Color FillColor { get; set; }
        public System.Drawing.Color? StrokeColor { get; set; }
        public float Rotation { get; set; }
        public TextHorizontalAlignment HorizontalAlignment { get; set; }
        public TextVerticalAlignment VerticalAlignment { get; set; }
        public Guid Guid { get; set; }
        /// <summary>
        /// -1 means not marked as a header; AsHeader sets a nesting depth.
        /// </summary>
        public int AddToTOC { get; set; } = -1;
        /// <summary>
        /// Height limit in page units; it is multiplied by Scaler_ before being compared with the
        /// drawn line heights.
        /// </summary>
        public float? MaxHeight { get; set; } = null;

        public UnitSystem Units { get; set; }
        public enum UnitSystem { MM, Pt };

        public PdfText(string text, 
            float left, 
            float bottom, 
            float textHeight, 
            string fontName = "Arial", 
            TextHorizontalAlignment horizontalAlignment = TextHorizontalAlignment.Left,
            TextVerticalAlignment verticalAlignment = TextVerticalAlignment.Top,
            UnitSystem units = UnitSystem.Pt,
            Rhino.DocObjects.Font.FontWeight weight = Rhino.DocObjects.Font.FontWeight.Normal,
            Rhino.DocObjects.Font.FontStyle style = Rhino.DocObjects.Font.FontStyle.Upright,
            System.Drawing.Color? fillColor = null,
            System.Drawing.Color? strokeColor = null,
            float rotation = 0)
        {
            Font = new Rhino.DocObjects.Font(fontName,weight,style,false, false);
            Text = text;
            Left = left;
            Bottom = bottom;
            Units = units;
            TextHeight = textHeight;
            Rotation = rotation;
            VerticalAlignment = verticalAlignment;
            HorizontalAlignment = horizontalAlignment;
            StrokeColor = strokeColor;
            // The fill defaults to black, and a null stroke falls back to the fill colour when
            // drawing.
            FillColor = fillColor ?? System.Drawing.Color.Black;
            // Every instance gets a new GUID.
            Guid = Guid.NewGuid();
        }

        public void Draw(
            Rhino.FileIO.FilePdf doc,
            Page page,
            in int pageNumber)
        {
            // Heights in MM units are multiplied by MM_TO_POINTS and Scaler_; Pt heights are used
            // unchanged.
            var mmScaler = Units == UnitSystem.MM ? MM_TO_POINTS * page.Scaler_ : 1;
            var textHeight = (float)(TextHeight * mmScaler);
            // The line step is 1.2 × height × Scaler_ × MM_TO_POINTS. For a 10 Pt text with
            // Scaler_ 2, that is 10 × 1.2 × 2 × 0.35277 ≈ 8.47.
            var normalLineHeight = (float)(1.2f * textHeight * (page.Scaler_ * MM_TO_POINTS));

            int lineIndex = 0;
            foreach (var text in Text.Split('\n'))
            {
                // y counts down from the top, so each later line adds one more line step.
                doc.DrawText(
                pageNumber + 1,
                text,
                (float)(Left * page.Scaler_),
                (float)((page.Size_.Value.Height - Bottom) * page.Scaler_ + (normalLineHeight * lineIndex++)),
                textHeight, 
                Font, 
                FillColor,
                StrokeColor ?? FillColor,
                StrokeWidth,
                Rotation,
                HorizontalAlignment,
                VerticalAlignment);

                // Checked after drawing, so the line that crosses the limit is still drawn. With
                // MaxHeight 57 and Scaler_ 2 the limit is 114, so 14 lines of 8.47 are drawn (13
                // lines total 110).
                if (MaxHeight != null)
                {
                    var currentHeight = lineIndex * normalLineHeight;
                    if (currentHeight >= MaxHeight.Value * page.Scaler_)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the same instance so the call can be chained onto a constructor.
        /// </summary>
        public PdfText AsHeader(int nestedDepth = 0)
        {
            AddToTOC = nestedDepth;
            return this;
        }
        public void Preview(DisplayPipeline dp, Page page, in Point3d anchor)
        {
            // Previews the whole string at once at the raw TextHeight, offset from the anchor,
            // with no line splitting or scaling.
            dp.Draw3dText(Text, FillColor, new Plane(new Point3d(anchor.X + Left, anchor.Y + Bottom, 0), Vector3d.ZAxis), TextHeight, Font.EnglishFaceName, false, false);
        }

        public Point3d GetCenter() => new Point3d(Left, Bottom, 0);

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
