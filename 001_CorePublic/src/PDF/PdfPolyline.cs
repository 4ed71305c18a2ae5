/*
 * Draws a single curve onto a PDF page or into a Rhino preview, either as a stroked outline or as
 * a filled shape. Every input shape is stored as a Curve, which Draw and Preview turn into a
 * polyline with the same settings. Draw maps the points to page dots with Y flipped, while Preview
 * offsets the curve by the page anchor. Static helpers fit or align a copy of a curve inside a
 * drawing rectangle and leave the input curve untouched.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;

using RENLAVIA.CorePublic;

using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Drawing;

using Rhino;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Geometry;

namespace RENLAVIA.Pdf
{
  public class PdfPolyline : IPdfContent
  {
    Curve Curve { get; set; }
    float StrokeWidth { get; set; }
    Color? FillColor { get; set; }
    Color StrokeColor { get; set; }

    public bool ShowDimensions { get; set; }

    public PdfPolyline(Rhino.Geometry.Polyline polyline, float strokeWidth, Color strokeColor, Color? fillColor)
    {
      this.Curve = polyline.ToPolylineCurve();
      this.StrokeWidth = strokeWidth;
      this.StrokeColor = strokeColor;
      this.FillColor = fillColor;
    }

    public PdfPolyline(Rhino.Geometry.Curve curve, float strokeWidth, Color strokeColor, Color? fillColor)
    {
      // Only the start and end points are checked for NaN; this constructor stores the given curve
      // object itself.
      if (double.IsNaN(curve.PointAtStart.Z) || double.IsNaN(curve.PointAtStart.Y) || double.IsNaN(curve.PointAtStart.X))
        throw new Exception("Curve has NaN values");
      if (double.IsNaN(curve.PointAtEnd.Z) || double.IsNaN(curve.PointAtEnd.Y) || double.IsNaN(curve.PointAtEnd.X))
        throw new Exception("Curve has NaN values");

      this.Curve = curve;
      this.StrokeWidth = strokeWidth;
      this.StrokeColor = strokeColor;
      this.FillColor = fillColor;
    }

    public PdfPolyline(Rhino.Geometry.Line line, float strokeWidth, Color strokeColor, Color? fillColor)
    {
      this.Curve = line.ToNurbsCurve();
      this.StrokeWidth = strokeWidth;
      this.StrokeColor = strokeColor;
      this.FillColor = fillColor;
    }

    public void Draw(FilePdf doc, Page page, in int pageNumber)
    {
      var scaler = page.Scaler_;

      var pPolyline = Curve.ToPolyline(-1, -1, 0.23, 0.005.FromMeter(), 200, 0.001.FromMeter(), 0.00005.FromMeter(), double.MaxValue, true)?.ToPolyline();

      // If the curve cannot be turned into a polyline, nothing is drawn.
      if (pPolyline is null)
        return;

      // Page units become dots with Y measured down from the top; on A4 at 300 DPI, the point (10,
      // 20) maps to about (118.1, 3271.7).
      var points = pPolyline.Select(p => new PointF((float)(p.X * scaler), (float)((page.Size_.Value.Height - p.Y) * scaler))).ToArray();

      // With a fill color, one DrawPolyline call fills and strokes the shape; the page index
      // passed to FilePdf is the running number plus one.
      if (this.FillColor is Color fillColor)
      {
        doc.DrawPolyline(pageNumber + 1, points, fillColor, this.StrokeColor, this.StrokeWidth);
        return;
      }

      // Without fill, each pair of neighbouring points becomes a separate line, so a single-point
      // result draws nothing.
      for (int i = 0; i < points.Length - 1; i++)
      {
        doc.DrawLine(pageNumber + 1, points[i], points[i + 1], this.StrokeColor, this.StrokeWidth);
      }
    }

    /// <summary>
    /// Picks the first scale at which the bounding box fits within the rectangle times that scale.
    /// With the default list, a 3000 by 1000 box in a 180 by 100 rectangle fails at 1, 2, 5 and 10
    /// and fits at 20. If nothing fits, the last scale is used; an empty list leaves the scale at
    /// 1.
    /// </summary>
    public static Curve PolylineScaledToRectangle(Curve c, Rectangle r, out double scale, out Transform transformation, IEnumerable<double> availableScales = null)
    {
      c = c.DuplicateCurve();

      availableScales ??= new List<double>() {
        1, 2, 5,
        10, 20, 50,
        100, 200, 500,
        1000, 2000, 5000,
        10000 };

      var bbox = c.GetBoundingBox(true);
      var width = bbox.Max.X - bbox.Min.X;
      var height = bbox.Max.Y - bbox.Min.Y;

      var mywidth = r.Width;
      var myheight = r.Height;

      var drawingwidth = width;
      var drawingheight = height;

      scale = 1; // will be overwritten anyway.

      // we are checking drawingwidth and height at the same about the minwidth since we dont want to draw huge whitespace margins for small drawings
      foreach (var s in availableScales)
      {
        if (drawingheight > s * myheight || drawingwidth > s * mywidth)
        {
          scale = s;
          continue;
        }
        scale = s;
        break;
      }

      //  1. move to center of the world plane
      //  2. scale it by 1/scale
      //  3. move the center of the world plane to be at the bottom left corner of page

      var C = new Point3d(bbox.Min.X + 0.5 * (bbox.Max.X - bbox.Min.X), bbox.Min.Y + 0.5 * (bbox.Max.Y - bbox.Min.Y), 0); // center of bounding box
      var P = new Point3d(r.X + 0.5 * r.Width, r.Y + 0.5 * r.Height, 0); // center of pdf drawing area

      var S = Transform.Scale(C, 1 / scale); // scalematrix

      var T = Transform.Translation(P - C); // translation matrix to move curve to new loc

      var P2W = Transform.PlanarProjection(Rhino.Geometry.Plane.WorldXY);

      // The out scale is the FromMeter-converted value, while the transform above uses the raw
      // list value.
      scale = scale.FromMeter();

      // Applied right to left: flatten onto world XY, scale by 1/scale about the box centre, then
      // move that centre onto the rectangle centre.
      transformation = T * S * P2W;

      c.Transform(transformation);

      return c;
    }

    public static Curve ToTopLeft(Curve curve, Rectangle rectangle, out Vector3d translation)
    {
      curve = curve.DuplicateCurve();

      var bbox = curve.GetBoundingBox(true);

      // Aligns the box's left edge with the rectangle's X and its top edge with Y + Height,
      // treating Y as growing upward.
      translation = new Vector3d(rectangle.X - bbox.Min.X, rectangle.Y + rectangle.Height - bbox.Max.Y, 0);

      curve.Translate(translation);

      return curve;
    }

    public static Curve ToLowerLeft(Curve curve, Rectangle rectangle, out Vector3d translation)
    {
      curve = curve.DuplicateCurve();

      var bbox = curve.GetBoundingBox(true);

      // Moves the box's minimum corner onto the rectangle's X, Y corner.
      translation = new Vector3d(rectangle.X - bbox.Min.X, rectangle.Y - bbox.Min.Y, 0);

      curve.Translate(translation);

      return curve;
    }

    public void Preview(DisplayPipeline dp, Page page, in Point3d anchor)
    {
      // The copy is shifted by the anchor, so the stored curve keeps its page coordinates.
      var curve = Curve.DuplicateCurve();
      curve.Translate(anchor - Point3d.Origin);

      var pPolyline = curve.ToPolyline(-1, -1, 0.23, 0.005.FromMeter(), 200, 0.001.FromMeter(), 0.00005.FromMeter(), double.MaxValue, true)?.ToPolyline();

      if (pPolyline is null)
        return;

      dp.DrawPolyline(pPolyline, this.StrokeColor);

      // Fill is previewed as hatches built from the curve, using the active document's absolute
      // tolerance.
      if (this.FillColor is Color fillColor)
        foreach (var h in Hatch.Create(curve, 0, 0, 1, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance))
          dp.DrawHatch(h, fillColor, this.StrokeColor);
    }

    public Point3d GetCenter()
    {
      // Returns the curve's start point rather than a true centre, or the origin when no curve is
      // set.
      return Curve?.PointAtStart ?? new Point3d(0, 0, 0);
    }

    void IPdfContent.Draw(FilePdf doc, Page page, in int pageNumber)
    {
      this.Draw(doc, page, in pageNumber);
    }

    void IPdfContent.Preview(DisplayPipeline dp, Page page, in Point3d anchor)
    {
      this.Preview(dp, page, in anchor);
    }
  }
}
